using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace Com.Evletro.Common.Droid.I18n
{
    /// <summary>
    /// Reads a translation file in Android's string resource form,
    /// &lt;resources&gt;&lt;string name="Key"&gt;Text&lt;/string&gt;...&lt;/resources&gt;, into Translations.
    /// A key already there is kept, so the first file parsed wins over the fallbacks parsed after it.
    /// </summary>
    public class StringsXMLParser
    {
        public Dictionary<string, string> Translations { get; set; } = new Dictionary<string, string>();

        public void ParseXML(Stream stream)
        {
            using (stream)
            {
                foreach (var element in XDocument.Load(stream).Root.Elements("string"))
                {
                    var name = (string)element.Attribute("name");
                    if (name != null && !Translations.ContainsKey(name))
                    {
                        Translations.Add(name, Unescape(element.Value));
                    }
                }
            }
        }

        /// <summary>
        /// Android's escapes: \n, \t, \', \", \\ and \@.
        /// </summary>
        private static string Unescape(string text)
        {
            var result = new System.Text.StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\\' && i + 1 < text.Length)
                {
                    char next = text[++i];
                    result.Append(next == 'n' ? '\n' : next == 't' ? '\t' : next);
                }
                else
                {
                    result.Append(text[i]);
                }
            }
            return result.ToString();
        }
    }
}
