/*
 * Streams an XML string through XmlReader and fills Odv, connection stop-list or Line objects,
 * chosen by the ParsingType. Open element names are kept as a slash-joined path in _xPath. Each
 * start tag appends a segment and clears _innerText, each text node overwrites _innerText, and
 * each end tag first dispatches on the full path, then trims its segment. A value is therefore
 * read when its closing tag arrives. Results stay in the public Current* properties after
 * ParseString returns, and fields such as _xPath and the date and time integers persist on the
 * instance between calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Math = System.Math;

namespace Com.Evletro.Common.Droid.Common.Util
{

    public class AndroidHistoryParser
    {
        /// <summary>
        /// Odv and Connection share the same handlers and differ only in whether elements sit under
        /// a top-level connection element.
        /// </summary>
        public enum ParsingType
        {
            Odv,
            Connection,
            Line
        }


        /// <summary>
        /// Text of the most recent text node, cleared at each start tag, so an element without text
        /// reads as empty at its end.
        /// </summary>
        private string _innerText;
        /// <summary>
        /// Planned and real date and time parsed from st children; they are combined when st closes
        /// and are not cleared between stops.
        /// </summary>
        private int _date, _time, _rdate, _rtime;

        //Odv
        private string _name;
        /// <summary>
        /// Name and value of one attrs/attr pair, buffered until the attr element closes.
        /// </summary>
        private string _value;
        /// <summary>
        /// Path of the currently open element local names, for example "/connection/p/st" while
        /// inside a stop time.
        /// </summary>
        private string _xPath;

        /// <summary>
        /// Replaced by a new Odv at every p start, so after parsing it holds the last stop read.
        /// </summary>
        public Odv CurrentOdv { get; private set; }
        public Line CurrentLine { get; set; }
        /// <summary>
        /// Created when a connection element opens; p elements are only collected into it while it
        /// is non-null.
        /// </summary>
        public List<Odv> CurrentConnectionOdvList { get; private set; }

        public string CurrentOdvLabel { get; private set; }
        public string CurrentConnectionLabel { get; private set; }

        /// <summary>
        /// DTDs are ignored and whitespace and comments skipped, so the only text nodes seen are
        /// element content.
        /// </summary>
        public virtual void ParseString(string inputString, ParsingType type)
        {
            var settings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Ignore,
                IgnoreWhitespace = true,
                IgnoreComments = true
            };

            using (var reader = XmlReader.Create(new StringReader(inputString), settings))
            {
                while (reader.Read())
                {
                    // Self-closing elements produce no end tag, so skipping them keeps start and
                    // end handling balanced and _xPath consistent; their value is never read.
                    if (reader.IsEmptyElement) continue;

                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (type == ParsingType.Odv || type == ParsingType.Connection)
                            {
                                StartElementForOdvOrConnection(reader.LocalName);
                            }
                            else if (type == ParsingType.Line)
                            {
                                StartElementForLine(reader.LocalName);
                            }
                            break;
                        case XmlNodeType.Text:
                            _innerText = reader.Value;
                            break;
                        case XmlNodeType.EndElement:
                            if (type == ParsingType.Odv || type == ParsingType.Connection)
                            {
                                EndElementForOdvOrConnection(reader.LocalName, reader.Name);
                            }
                            else if (type == ParsingType.Line)
                            {
                                EndElementForLine(reader.LocalName, reader.Name);
                            }
                            break;

                    }
                }
                
               
               reader?.Dispose();
            }
           

        }

        private void StartElement(string localName)
        {
            // Starts from null or an empty string, e.g. appending "p" to "/connection" gives
            // "/connection/p".
            _xPath += "/" + localName;

            _innerText = "";
        }

        protected virtual void StartElementForOdvOrConnection(string localName)
        {
            StartElement(localName);

            // A new stop begins at a top-level p or at a p directly inside connection.
            if (_xPath.Equals("/p") || _xPath.Equals("/connection/p")) CurrentOdv = new Odv();

            if (_xPath.Equals("/connection"))
                CurrentConnectionOdvList = new List<Odv>();
        }

        protected virtual void StartElementForLine(string localName)
        {
            StartElement(localName);

            if (_xPath.Equals("/m")) CurrentLine = new Line();
        }

        private void EndElement(string localName)
        {
            // Cuts the slash and the local name starting at the last slash, e.g. "/connection/p"
            // with "p" removes two characters at index 11, giving "/connection".
            _xPath = _xPath.Remove(_xPath.LastIndexOf("/", StringComparison.Ordinal), localName.Length + 1);
        }

        protected virtual void EndElementForOdvOrConnection(string localName, string name)
        {
            // Adds the finished stop to the connection list when both exist; this check is
            // separate from the field chain below.
            if (_xPath.Equals("/p") || _xPath.Equals("/connection/p"))
            {
                if (CurrentOdv != null && CurrentConnectionOdvList != null)
                    CurrentConnectionOdvList.Add(CurrentOdv);
            }

            // Each branch matches the path of the element now closing, which still includes its
            // own segment until EndElement pops it at the end.
            if (_xPath.Equals("/p/n") || _xPath.Equals("/connection/p/n"))
                CurrentOdv.Name = _innerText;

            else if (_xPath.Equals("/p/de") || _xPath.Equals("/connection/p/de"))
                CurrentOdv.Description = _innerText;

            else if (_xPath.Equals("/p/u") || _xPath.Equals("/connection/p/u"))
                CurrentOdv.Attributes.Add("usage", _innerText);

            else if (_xPath.Equals("/p/ty") || _xPath.Equals("/connection/p/ty"))
                CurrentOdv.Type = _innerText;

            else if (_xPath.Equals("/p/st") || _xPath.Equals("/connection/p/st"))
            {
                // st closes after its da, t, rda and rt children, so the four integers are already
                // set here.
                CurrentOdv.PlannedTime = DateTimeHelper.GetStamp(_date, _time);
                CurrentOdv.RealTime = DateTimeHelper.GetStamp(_rdate, _rtime);
            }
            else if (_xPath.Equals("/p/st/da") || _xPath.Equals("/connection/p/st/da"))
            {
                // A parse failure is logged and leaves the previous value in place; the same holds
                // for the other integer fields below.
                try
                {
                    _date = int.Parse(_innerText);
                }
                catch (Exception e)
                {
                    EvletroLogger.e(e);
                }
            }

            else if (_xPath.Equals("/p/st/t") || _xPath.Equals("/connection/p/st/t"))
            {
                try
                {
                    _time = int.Parse(_innerText);
                }
                catch (Exception e)
                {
                    EvletroLogger.e(e);
                }
            }

            else if (_xPath.Equals("/p/st/rda") || _xPath.Equals("/connection/p/st/rda"))
            {
                try
                {
                    _rdate = int.Parse(_innerText);
                }
                catch (Exception e)
                {
                    EvletroLogger.e(e);
                }
            }

            else if (_xPath.Equals("/p/st/rt") || _xPath.Equals("/connection/p/st/rt"))
            {
                try
                {
                    _rtime = int.Parse(_innerText);
                }
                catch (Exception e)
                {
                    EvletroLogger.e(e);
                }
            }

            else if (_xPath.Equals("/p/r/id") || _xPath.Equals("/connection/p/r/id"))
                CurrentOdv.Id = _innerText;

            else if (_xPath.Equals("/p/r/gid") || _xPath.Equals("/connection/p/r/gid"))
                CurrentOdv.AdditionalStopInfo.GlobalId = _innerText;

            else if (_xPath.Equals("/p/r/stateless") || _xPath.Equals("/connection/p/r/stateless"))
                CurrentOdv.StatelessID = _innerText;

            else if (_xPath.Equals("/p/r/omc") || _xPath.Equals("/connection/p/r/omc"))
            {
                try
                {
                    CurrentOdv.Omc = int.Parse(_innerText);
                }
                catch (Exception e)
                {
                    EvletroLogger.e(e);
                }
            }

            else if (_xPath.Equals("/p/r/pc") || _xPath.Equals("/connection/p/r/pc"))
                CurrentOdv.PlaceName = _innerText;

            else if (_xPath.Equals("/p/r/pid") || _xPath.Equals("/connection/p/r/pid"))
            {
                try
                {
                    CurrentOdv.PlaceID = int.Parse(_innerText);
                }
                catch (Exception e)
                {
                    EvletroLogger.e(e);
                }
            }

            else if (_xPath.Equals("/p/r/a") || _xPath.Equals("/connection/p/r/a"))
                CurrentOdv.PlatformString = _innerText;

            else if (_xPath.Equals("/p/r/c") || _xPath.Equals("/connection/p/r/c"))
            {
                try
                {
                    // Expects "x,y" with invariant-culture decimals, e.g. "8.54,47.37" gives
                    // CoordX 8.54 and CoordY 47.37; without a comma the index error is caught
                    // after CoordX is already set.
                    var coords = _innerText.Split(',');

                    CurrentOdv.CoordX = double.Parse(coords[0], NumberStyles.Float, CultureInfo.InvariantCulture);
                    CurrentOdv.CoordY = double.Parse(coords[1], NumberStyles.Float, CultureInfo.InvariantCulture);
                }
                catch (Exception e)
                {
                    EvletroLogger.e(e);
                }
            }

            else if (_xPath.Equals("/p/r/mt") || _xPath.Equals("/connection/p/r/mt"))
                CurrentOdv.MapName = _innerText;

            else if (_xPath.Equals("/p/r/ms") || _xPath.Equals("/connection/p/r/ms"))
            {
                try
                {
                    CurrentOdv.MajorMot = int.Parse(_innerText);
                }
                catch (Exception e)
                {
                    EvletroLogger.e(e);
                }
            }


            else if (_xPath.Equals("/p/attrs/attr") || _xPath.Equals("/connection/p/attrs/attr"))
            {
                // An attr pair is added only when both n and v were seen and the name is not
                // already a key, so the first occurrence wins, including over the usage key set
                // from u.
                if (_name != null && _value != null &&
                    !CurrentOdv.Attributes.Keys.Contains(_name))
                {
                    //if the current keys list does not already contain the elem which is supposed to be added...
                    CurrentOdv.Attributes.Add(_name, _value);
                }

                // Cleared so the next attr cannot reuse this pair's name or value.
                _name = null;
                _value = null;
            }

            else if (_xPath.Equals("/p/attrs/attr/n") || _xPath.Equals("/connection/p/attrs/attr/n"))
                _name = _innerText;

            else if (_xPath.Equals("/p/attrs/attr/v") || _xPath.Equals("/connection/p/attrs/attr/v"))
                _value = _innerText;


            else if (_xPath.Equals("/p/label") || _xPath.Equals("/connection/p/label"))
                CurrentOdvLabel = _innerText;

            else if (_xPath.Equals("/connection/label"))
                CurrentConnectionLabel = _innerText;

            // Popped only after dispatch, so the branches above compare against the full path of
            // the closing element.
            EndElement(localName);
        }

        /// <summary>
        /// Fills CurrentLine, which the m start tag creates; only paths under a top-level m are
        /// handled.
        /// </summary>
        protected virtual void EndElementForLine(string localName, string name)
        {
            if (_xPath.Equals("/m/n"))
                CurrentLine.Name = _innerText;

            else if (_xPath.Equals("/m/nu"))
                CurrentLine.Number = _innerText;

            else if (_xPath.Equals("/m/ty"))
            {
                try
                {
                    // The same ty integer seeds both MotCode and MotType; MotType may later be
                    // remapped when dv/li closes.
                    CurrentLine.MotCode = int.Parse(_innerText);
                    CurrentLine.MotType = int.Parse(_innerText);
                }
                catch (Exception e)
                {
                    EvletroLogger.e(e);
                }
            }

            else if (_xPath.Equals("/m/des"))
                CurrentLine.DestinationText = _innerText;

            else if (_xPath.Equals("/m/de"))
                CurrentLine.Description = _innerText;

            else if (_xPath.Equals("/m/dv/branch"))
                CurrentLine.Branch = _innerText;

            else if (_xPath.Equals("/m/dv/li"))
            {
                // Values of three or more characters are split: the first two become Branch,
                // overriding dv/branch if that closed earlier, and the rest become Id, e.g.
                // "ab1234" gives Branch "ab" and Id "1234".
                if (!_innerText.Equals("") && _innerText.Length > 2)
                {
                    CurrentLine.Branch = _innerText.Substring(0, 2);
                    CurrentLine.Id = _innerText.Substring(2, (_innerText.Length - 2));

                    // The remap uses whatever MotType holds at this point, so it depends on ty
                    // closing before dv/li in the document.
                    if (AppConfig.Instance.MotTranslationTable != null &&
                        AppConfig.Instance.MotTranslationTable.ContainsKey(CurrentLine.MotType))
                    {
                        CurrentLine.MotType = AppConfig.Instance.MotTranslationTable.GetValueOrDefault(CurrentLine.MotType);
                    }
                }
            }

            else if (_xPath.Equals("/m/dv/su"))
                CurrentLine.Extension = !string.IsNullOrEmpty(_innerText) ? _innerText : " ";

            else if (_xPath.Equals("/m/dv/pr"))
                CurrentLine.Project = _innerText;

            else if (_xPath.Equals("/m/dv/dct"))
                CurrentLine.Direction = _innerText;

            else if (_xPath.Equals("/m/dv/ne"))
                CurrentLine.Net = _innerText;

            EndElement(localName);
        }
    }
}
