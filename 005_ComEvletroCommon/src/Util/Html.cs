using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Com.Evletro.Common.Util
{
    /// <summary>
    /// This class provides Html markup format options
    /// </summary>
    public class Html
    {

        /// <summary>
        /// text format to bold
        /// </summary>
        /// <param name="text">text to format bold</param>
        /// <returns>Html Markup bold text</returns>
        public static string Bold(string text)
        {
            return "<strong>"+ text + "</strong>";
        }


        /// <summary>
        /// text format to paragraph
        /// </summary>
        /// <param name="text">text to format paragraph</param>
        /// <returns>Html Markup as paragraph</returns>
        public static string Paragraph(string text)
        {
            return "<p>"+ text+ "</p>";
        }


        /// <summary>
        /// break line
        /// </summary>
        /// <returns>Html Markup new line</returns>
        public static string Break()
        {
            return "<br/>";
        }


        /// <summary>
        /// Encloses text between an 'font' tag with optional color and face specifications
        /// </summary>
        /// <param name="text">text to enclose</param>
        /// <param name="color">[optional] color specification as Hex-Color ('#000000', '#FF0000', etc.)</param>
        /// <param name="face">[optional] font face specification, e.g. 'sans-serif'</param>
        /// <returns>Html Markup with font tag</returns>
        public static string Font(string text, string color, string face, int size)
        {
            // Each attribute is added only when given; a size of 0 or less leaves the size out,
            // e.g. ("x", "#FF0000", null, 0) gives <font color="#FF0000">x</font>.
            string retVal = "<font";
            if (color != null)
            {
                retVal += " color=\"" + color + "\"";
            }
            if (face != null)
            {
                retVal += " face=\"" + face + "\"";
            }
            if(size > 0)
            {
                retVal += " size=\"" + size.ToString() + "\"";
            }
            retVal += ">";
            retVal += text;
            retVal += "</font>";

            return retVal;
        }

        public static string[] ExtractLinksFromHtml(string html)
        {

            // Non-greedy match that captures the href value in either quote style and the link
            // text up to the first closing </a>.
            var regex = @"<a.*?href=[""'](?<url>.*?)[""'].*?>(?<name>.*?)</a>";
            var matches = Regex.Matches(html, regex, RegexOptions.IgnoreCase);

            string[] retVal = new string[matches.Count];
            int i = 0;
            foreach (Match m in matches)
            {
                retVal[i] = m.Groups["url"].Value;
                i++;
            }
            return retVal;
        }

        /// <summary>
        /// converts Html to plain text
        /// </summary>
        /// <param name="html">Html Markup</param>
        /// <returns>Html Markup converted as plain text</returns>
        public static string FromHTML(string html)
        {
            // Strips every tag and then decodes only &nbsp; and the German umlaut and ß entities;
            // other entities stay as they are.
            Regex r = new Regex(@"<[^>]+>", RegexOptions.IgnoreCase);
            return r.Replace(html, "").Replace("&nbsp;", " ")
                .Replace("&Auml;", "Ä")
                .Replace("&auml;", "ä")
                .Replace("&Ouml;", "Ö")
                .Replace("&ouml;", "ö")
                .Replace("&Uuml;", "Ü")
                .Replace("&uuml;", "ü")
                .Replace("&szlig;", "ß");
        }

        /// <summary>
        /// links href text
        /// </summary>
        /// <param name="url">text for href</param>
        /// <param name="text">text for link</param>
        /// <returns>Html Link</returns>
        public static string Link(string url, string text)
        {
            return "<a href=\"" + url + "\" >"+ text + "</a>";
        }

        /// <summary>
        /// Generates an Html image tag
        /// </summary>
        /// <param name="src">Source of the image</param>
        /// <returns>The image tag</returns>
        public static string Image(string src)
        {
            return Image(src, null);
        }
        
        public static string Image(string src, string style)
        {
            string retVal = "<img";
            retVal += " src=\"" + src + "\" ";
            // An empty style string is treated like null and emits no style attribute.
            if (style != null && !style.Equals(string.Empty))
            {
                retVal += "style=\"" + style + "\" ";
            }
            retVal += "/>";

            return retVal;
        }

        /// <summary>
        /// This methods takes a text that contain html links and converts it for a FormattedString
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static FormattedString GenerateFormattedString(string text)
        {
            // Each link is replaced by a "-linkN-" marker so the text can be split into plain runs
            // and link runs; marker N equals the match index.
            string pattern = @"<a.*?href=[""'](?<url>.*?)[""'].*?>(?<name>.*?)</a>";
            var matches = Regex.Matches(text, pattern, RegexOptions.IgnoreCase);
            int i = 0;
            foreach (Match m in matches)
            {
                // Replace changes every occurrence of identical link markup at once, so a repeated
                // link leaves later marker indices unused and shifts the mapping below.
                text = text.Replace(m.Value,"-link"+i+"-");
                i++;
            }

            string regexSplit = @"(-link\d+-)";
            // The capturing group keeps the markers in the split result; empty pieces between
            // adjacent markers are skipped.
            var splits = Regex.Split(text, regexSplit);

            FormattedString retVal = new FormattedString();
            i = 0;
            foreach (var match in splits)
            {
                if(!string.Empty.Equals(match))
                {
                    Span myString = new Span();
                    if (Regex.IsMatch(match, regexSplit))
                    {
                        // The i-th marker found maps to the i-th regex match, relying on markers
                        // appearing in the same order as the matches.
                        Match matchh = matches[i];
                        myString.Text = matchh.Groups["name"].Value;
                        myString.TextColor = Color.Blue;
                        myString.TextDecorations = TextDecorations.Underline;
                        TapGestureRecognizer tapGesture = new TapGestureRecognizer();
                        tapGesture.Tapped += (sender, e) => { if (System.Uri.TryCreate(matchh.Groups["url"].Value, System.UriKind.Absolute, out System.Uri uri)) Device.OpenUri(uri); };
                        myString.GestureRecognizers.Add(tapGesture);
                        i++;
                        
                    } else
                    {
                        myString.Text = match;
                    }
                    retVal.Spans.Add(myString);
                }
            }
            return retVal;
        }

    }
}
