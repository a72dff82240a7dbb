/*
 * Reads an XML response with root efa and turns each child of addInfo/ns into a Note. Each note is
 * appended to the caller's list and passed to the listener as it is made. Before the notes are
 * read, the server's now value is compared with the local clock and the difference is stored
 * globally. Helper methods build each note's lines, stops, links, validity periods and map
 * position from short child elements. Missing elements give null, -1 or empty results instead of
 * errors.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using System.Globalization;
using System.IO;

namespace Com.Evletro.Common.Efa.Http.AddInfo
{
    public class AddInfoResponseHandler : AbstractEFAResponseHandler
    {
        public override string Name { get { return "AddInfoResponseHandler";} }
        /// <summary>
        /// The en-US number format makes '.' the decimal separator when map coordinates are read,
        /// whatever the device culture.
        /// </summary>
        CultureInfo cultureInfo = new CultureInfo("en-Us");
        /// <summary>
        /// The caller's list. Notes are only appended, so whatever was already in it stays.
        /// </summary>
        private List<Note> _results;
        public AddInfoResponseHandler(List<Note> results) : base()
        {
            _results = results;

        }

        public override void ParseResponse(Stream inputStream)
        {
            XmlDocument document = new XmlDocument();
            document.Load(inputStream);

            XmlNode efaNode = document.SelectSingleNode("/efa");

            if(efaNode == null)
            {
                return;
            }

            // Runs before the addInfo checks, so the time difference is updated even when the
            // response holds no notes.
            ParseServerTime(efaNode);

            XmlNode addInfosNode = efaNode.SelectSingleNode("addInfo");
            
            if(addInfosNode == null)
            {
                return;
            }

            XmlNode nsList = addInfosNode.SelectSingleNode("ns");

            if(nsList == null || !nsList.HasChildNodes)
            {
                return;
            }

            foreach(XmlNode noteNode in nsList.ChildNodes)
            {
                // Every field reads an optional child element: a missing one gives null through
                // ?., or -1 from ParseDateTime. ContentType is always 0 here.
                Note note = new Note
                {
                    Appearance = noteNode.SelectSingleNode("apc")?.InnerText,
                    ContentType = 0,
                    CreationTime = ParseDateTime(noteNode.SelectSingleNode("created")),
                    Header = ParseHeader(noteNode.SelectSingleNode("he")),
                    Id = noteNode.SelectSingleNode("id")?.InnerText,
                    Location = ParseSpecialTrafficLocation(noteNode.SelectSingleNode("specialTrafficLocation")?.InnerText),
                    Priority = noteNode.SelectSingleNode("pri")?.InnerText,
                    Provider = noteNode.SelectSingleNode("sid")?.InnerText,
                    ReferenceLink = noteNode.SelectSingleNode("hr")?.InnerText,
                    SequenceID = noteNode.SelectSingleNode("seqId")?.InnerText,
                    Subject = noteNode.SelectSingleNode("sj")?.InnerText,
                    Text = ParseText(noteNode.SelectSingleNode("tx")),
                    Type = noteNode.SelectSingleNode("ty")?.InnerText,
                    Net = noteNode.SelectSingleNode("pv")?.InnerText
                };

                if(note.Provider != null)
                {
                    // The provider id is replaced by its localized text.
                    note.Provider = I18n.I18n.Get(note.Provider);
                }

                foreach(Line line in ParseLines(noteNode.SelectSingleNode("lns")))
                {
                    note.AddConcernedLine(line);
                }

                foreach(Odv stop in ParseStops(noteNode.SelectSingleNode("stops")))
                {
                    note.AddConcernedStop(stop);
                }

                foreach (Note.Link link in ParseLinks(noteNode.SelectSingleNode("lis")))
                {
                    note.Links.Add(link);
                }

                foreach (Note.Validity validity in ParseValidities(noteNode.SelectSingleNode("validities")))
                {
                    note.Validities.Add(validity);
                    // Each pass overwrites ValidFrom and ValidUntil, so they end up holding the
                    // last period, while Validities keeps all of them.
                    note.ValidFrom = validity.From;
                    note.ValidUntil = validity.Until;
                }

                // Runs after Location was set from specialTrafficLocation, and replaces it when
                // the incident has coordinates.
                ParseITIncident(note, noteNode.SelectSingleNode("itIncident"));

                // A note with neither header nor text is dropped, even if it has lines or stops,
                // and the listener never sees it.
                if(!string.IsNullOrEmpty(note.Header) || !string.IsNullOrEmpty(note.Text))
                {
                    _results.Add(note);

                    if (Listener != null)
                    {
                        // A listener exception is logged and swallowed, so the remaining notes are
                        // still parsed.
                        try
                        {
                            Listener.OnNewObjectParsed(this, note);
                        }
                        catch (Exception e)
                        {
                            EvletroLogger.e(e);
                        }
                    }
                }



            }
        }

        /// <summary>
        /// An iterator that yields one Line per child of lns, and nothing when the node is missing
        /// or empty.
        /// </summary>
        private IEnumerable<Line> ParseLines(XmlNode lnsNode)
        {
            if(lnsNode != null)
            {
                if(!lnsNode.HasChildNodes)
                {
                    yield break;
                }

                foreach(XmlNode lineNode in lnsNode.ChildNodes)
                {
                    Line line = new Line
                    {
                        Number = lineNode.SelectSingleNode("nu")?.InnerText,
                        Name = lineNode.SelectSingleNode("n")?.InnerText,
                        DestinationText = lineNode.SelectSingleNode("des")?.InnerText,
                        Net = lineNode.SelectSingleNode("net")?.InnerText,
                        MotType = ParseNumber(lineNode.SelectSingleNode("co")?.InnerText),
                        MotCode = ParseNumber(lineNode.SelectSingleNode("ty")?.InnerText)
                    };

                    // dv is applied only when present, after the initializer fields have been set.
                    string efaID = lineNode.SelectSingleNode("dv")?.InnerText;

                    if(efaID != null)
                    {
                        line.SetFromEfaID(efaID);
                    }

                    // Name and number stand in for each other. If both are missing, both stay
                    // null. If one is an empty string, the other becomes empty too.
                    if(line.Name == null)
                    {
                        line.Name = line.Number; 
                    }

                    if(line.Number == null)
                    {
                        line.Number = line.Name;
                    }
                    // If there is still no name, a localized transport-mode name is used when I18n
                    // has the key Mot_ plus MotTypeOrCode, such as Mot_5. Otherwise the name stays
                    // null or empty.
                    if(string.IsNullOrEmpty(line.Name))
                    {
                        int val = line.MotTypeOrCode;

                        if (I18n.I18n.Has("Mot_" + val))
                        {
                            line.Name = I18n.I18n.Get("Mot_" + val);
                        }
                    }

                    yield return line;
                }
            }
        }

        private IEnumerable<Note.Link> ParseLinks(XmlNode linksNode)
        {
            if(linksNode != null)
            {
                if(!linksNode.HasChildNodes)
                {
                    yield break;
                }

                foreach(XmlNode linkNode in linksNode.ChildNodes)
                {
                    Note.Link link = new Note.Link
                    {
                        Label = linkNode.SelectSingleNode("n")?.InnerText,
                        Url = linkNode.SelectSingleNode("hr")?.InnerText
                    };

                    yield return link;
                }
            }
        }

        private IEnumerable<Odv> ParseStops(XmlNode stopsNode)
        {
            if(stopsNode != null)
            {
                if(!stopsNode.HasChildNodes)
                {
                    yield break;
                }

                foreach(XmlNode stopNode in stopsNode.ChildNodes)
                {
                    // Every stop gets the type stop. omc becomes -1 when it is missing or not a
                    // number.
                    Odv odv = new Odv
                    {
                        Type = "stop",
                        Name = stopNode.SelectSingleNode("n")?.InnerText,
                        Id = stopNode.SelectSingleNode("id")?.InnerText,
                        Omc = ParseNumber(stopNode.SelectSingleNode("omc")?.InnerText)
                    };

                    yield return odv;
                }
            }
        }

        private IEnumerable<Note.Validity> ParseValidities(XmlNode validitiesNode)
        {
            if(validitiesNode != null)
            {
                if(!validitiesNode.HasChildNodes)
                {
                    yield break;
                }

                foreach(XmlNode validityNode in validitiesNode.ChildNodes)
                {
                    Note.Validity validity = new Note.Validity
                    {
                        From = ParseDateTime(validityNode.SelectSingleNode("from")),
                        Until = ParseDateTime(validityNode.SelectSingleNode("until"))
                    };
                    yield return validity;
                }
            }
        }

        /// <summary>
        /// Returns def (-1 by default) for null or non-integer text: "12a" gives -1 and "42" gives
        /// 42.
        /// </summary>
        private int ParseNumber(string str, int def = -1)
        {
            if(str == null)
            {
                return def;
            }

            if(!int.TryParse(str, out int value))
            {
                return def;
            }

            return value;
        }

        /// <summary>
        /// Returns -1 unless both da and t children exist. The stamp itself comes from
        /// DateTimeHelper.GetStamp.
        /// </summary>
        private long ParseDateTime(XmlNode node)
        {
            if(node == null || !node.HasChildNodes)
            {
                return -1;
            }

            string date = node.SelectSingleNode("da")?.InnerText;
            string time = node.SelectSingleNode("t")?.InnerText;

            if(date != null && time != null)
            {
                return DateTimeHelper.GetStamp(date, time);
            }

            return -1;

        }

        private string ParseHeader(XmlNode node)
        {
            if(node == null)
            {
                return null;
            }

            // InnerText already decodes XML entities, so these replacements turn a second, doubly
            // escaped layer of &lt; and &gt; into angle brackets.
            return node.InnerText.Replace("&lt;", "<").Replace("&gt;", ">").Trim();
        }

        private string ParseText(XmlNode node)
        {
            if(node == null)
            {
                return null;
            }

            // Unescapes the same way as ParseHeader, and also removes literal CDATA markers left
            // in the text.
            return node.InnerText.Replace("&lt;", "<").Replace("&gt;", ">").Replace("<![CDATA[", "").Replace("]]>", "").Trim();
        }

        private Odv ParseSpecialTrafficLocation(string str)
        {
            if(str == null)
            {
                return null;
            }

            // Keeps the text before the first ':' and then the text before the first '_':
            // "Main_3:x" gives the name Main. Split always returns at least one element, so index
            // 0 exists even when there are no separators.
            string[] bits = str.Split(':');
            string[] loc = bits[0].Split('_');

            return new Odv
            {
                Name = loc[0]
            };
        }

        private void ParseITIncident(Note note, XmlNode node)
        {
            if(node == null || !node.HasChildNodes)
            {
                return;
            }

            XmlNode sym = node.SelectSingleNode("roads/symbol");

            if(sym == null || !sym.HasChildNodes)
            {
                return;
            }

            note.MapSymbolType = sym.SelectSingleNode("ty")?.InnerText;

            // c holds "x,y". Any further comma-separated parts are ignored.
            string str = sym.SelectSingleNode("c")?.InnerText;

            if(str != null)
            {
                string[] strings = str.Split(',');

                if(strings.Length >= 2)
                {
                    double x = -1, y = -1;
                    // TryParse sets its output to 0 when parsing fails, so an unreadable
                    // coordinate becomes 0 instead of keeping -1.
                    double.TryParse(strings[0], NumberStyles.Any, cultureInfo.NumberFormat, out x);
                    double.TryParse(strings[1], NumberStyles.Any, cultureInfo.NumberFormat, out y);
                    Odv odv = new Odv
                    {
                        CoordX = x,
                        CoordY = y
                    };

                    note.Location = odv;
                }
            }
        }

        private void ParseServerTime(XmlNode efaNode)
        {
            if(efaNode == null)
            {
                return;
            }

            XmlNode nowNode = efaNode.SelectSingleNode("now");

            if(nowNode == null)
            {
                return;
            }

            string timeStr = nowNode.InnerText;

            try
            {
                if (DateTime.TryParseExact(timeStr, "yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime now))
                {
                    // Ticks divided by 10000 give milliseconds, and a positive value means the
                    // local clock is ahead. For example, local 12:00:05 against server 12:00:00
                    // stores 5000.
                    var diff = (DateTime.Now.Ticks - now.Ticks) / 10000;
                    GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("ServerTimeDifference", diff);
                }
                else
                {
                    EvletroLogger.e("Could not parse dateTime " + timeStr);
                    // A time that cannot be parsed stores 0, which overwrites any earlier
                    // difference.
                    GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("ServerTimeDifference", 0);
                }
            }
            catch (Exception e)
            {
                // Any exception also resets the stored difference to 0 before it is logged as a
                // warning.
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("ServerTimeDifference", 0);
                EvletroLogger.w(e);
            }
        }

    }
}
