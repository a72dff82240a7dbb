/*
 * Parses the XML line finder response into Line objects and stores the difference between the
 * local clock and the server clock. ParseResponse loads the whole document, reads the server time
 * from "now", and builds one Line for each child of "ms" from its short child elements. Extra
 * fields such as branch, id and project are read only when the entry has a "dv" element. Each call
 * appends to Lines.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Com.Evletro.Common.Efa.Http.LineFinder
{
    public class LineFinderResponseHandler : AbstractEFAResponseHandler
    {
        public List<Line> Lines { get; private set; }

        public override string Name
        {
            get { return "LineFinderResponseHandler"; }
        }

        public LineFinderResponseHandler()
        {
            Lines = new List<Line>();
        }

        public override void ParseResponse(Stream inputStream)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external DTDs and entities in the response are not fetched.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(inputStream);

            XmlNode rootNode = xmlDoc.SelectSingleNode("/efa");
            // A document without an "efa" root gives no lines and no time update.
            if (rootNode == null) return;

            UpdateTime(rootNode.SelectSingleNode("now"));

            XmlNode messageLines = rootNode.SelectSingleNode("ms");

			if (messageLines == null) return;

            foreach (XmlNode messageLine in messageLines)
            {
                Line line = new Line();

                // Missing child elements leave the matching string fields null.
                line.Name = messageLine.SelectSingleNode("n")?.InnerText;
                line.Number = messageLine.SelectSingleNode("nu")?.InnerText;
                line.MotType = ParseMOT(messageLine.SelectSingleNode("ty")?.InnerText);
                line.MotCode = ParseMOT(messageLine.SelectSingleNode("co")?.InnerText);
                line.DestinationText = messageLine.SelectSingleNode("des")?.InnerText;
                line.Description = messageLine.SelectSingleNode("de")?.InnerText;

                if(messageLine.SelectSingleNode("dv")!=null)
                {
                    String compositeId = messageLine.SelectSingleNode("li")?.InnerText;

                    if (compositeId != null)
                    {
                        // Ids of at least five characters carry a two character branch prefix:
                        // "12345" gives Branch "12" and Id "345", while "1234" is kept whole as
                        // Id.
                        if (compositeId.Length >= 5)
                        {
                            line.Branch = compositeId.Substring(0, 2);
                            line.Id = compositeId.Substring(2);
                        }
                        else
                        {
                            line.Id = compositeId;
                        }
                    }
                    line.Extension = messageLine.SelectSingleNode("su")?.InnerText;
                    line.Project = messageLine.SelectSingleNode("pr")?.InnerText;
                    line.Direction = messageLine.SelectSingleNode("dct")?.InnerText;
                    line.Net = messageLine.SelectSingleNode("ne")?.InnerText;
                }

				Lines.Add(line);
            }
        }

        /// <summary>
        /// Returns the parsed integer, or int.MaxValue when the text is missing or is not an
        /// integer.
        /// </summary>
        private int ParseMOT(String innerText)
        {
            int motType = -1;
            if (innerText != null && int.TryParse(innerText, out motType))
            {
                return motType;
            }
            return int.MaxValue;
        }

        private void UpdateTime(XmlNode xmlNode)
        {
            if (xmlNode == null) return;
            try
            {
                DateTime serverTime;
                // An ISO style value with "T" between date and time becomes "yyyy-MM-dd HH:mm:ss"
                // once the "T" is replaced by a space.
                if (DateTime.TryParseExact(xmlNode.InnerText.Replace("T", " "), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out serverTime))
                {
                    // The value is local time minus server time in milliseconds, so it is positive
                    // when the device clock is ahead of the server.
                    GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("ServerTimeDifference", (DateTime.Now.Ticks - serverTime.Ticks)/TimeSpan.TicksPerMillisecond);
                }
                else
                {
                    // A time that does not parse resets the difference to 0 instead of keeping an
                    // old value.
                    GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("ServerTimeDifference", 0);
                }
            }
            catch (Exception e)
            {
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("ServerTimeDifference", 0);
                EvletroLogger.w(e);
            }
        }
    }
}
