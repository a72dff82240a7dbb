/*
 * Parses a stop finder XML response as a stream of element events and turns each point element
 * into an Odv. StartElement creates a fresh Odv when a point opens and a fresh link when a link
 * opens. EndElement then copies the closing element's inner text into the matching field, chosen
 * by the full element path in _currentPath. When a point closes, it is kept only if it has a name
 * or place name, and the listener is told about it. The server time element is used to store the
 * client-minus-server clock offset as a global value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Common.Efa.Http.Point
{
    /// <summary>
    /// special parser for the stop finder
    /// The result of the stop finder request contains a list of possible matches. The request object will be notified as soon as a object was parsed. If any errors occur while parsing the possibleMatches list will not be changed!
    /// </summary>
    public class StopFinderResponseHandler : AbstractEFAResponseHandler
    {
        // the point that encapsulates a link
         private Odv.Link _currentPointLink = null;

        // the parsed points
        private List<Odv> _possibleMatches;

        // the parser name
        public override string Name
        {
            get
            {
                return "StopFinderResponseHandler";
            }
        }

        // Getters and Setters
        public List<Odv> PossibleMatches
        {
            get
            {
                return this._possibleMatches;
            }
            set
            {
                this._possibleMatches = value;
            }
        }

        /// <summary>
        /// the odv that is curently parsed
        /// </summary>
        public Odv CurrentOdv { get; set; }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public StopFinderResponseHandler() : base()
        {
            // A handler built this way owns its own list; it is emptied again by StartDocument at
            // the start of every parsed document.
            this._possibleMatches = new List<Odv>();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="possibleMatches">The list that should be filled with points.</param>
        public StopFinderResponseHandler(List<Odv> possibleMatches)
            : base()
        {
            // The caller's list is filled in place and is cleared by StartDocument, so whatever it
            // held before parsing is lost.
            this._possibleMatches = possibleMatches;
        }

        /// <summary>
        /// Runs once per closing element, while _currentPath still names that element and
        /// _innerText holds its text. Any exception from a branch is logged and the element is
        /// skipped, but parsing of the rest of the document goes on.
        /// </summary>
        protected override void EndElement(string localName, string qName)
        {
            try
            {
                /*
                 * ENDE
                 */
                if (_currentPath.Equals(@"/efa/now"))
                {
                    try
                    {
                        DateTime currentServerTime;

                        // The 'T' between date and time is turned into a space so the text fits
                        // the pattern; text in any other form leaves the offset at 0.
                        if (DateTime.TryParseExact(_innerText.Replace('T', ' '), @"yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out currentServerTime))
                        {
                            DateTime currentClientTime = DateTime.Now;
                            // The offset is positive when the client clock runs ahead. For
                            // example, client 10:00:05 against server 10:00:00 gives (5 s in
                            // ticks) / 10,000 = 5000 ms.
                            long serverTimeDifferenceMs = (currentClientTime.Ticks - currentServerTime.Ticks) / TimeSpan.TicksPerMillisecond;

                            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("ServerTimeDifference", serverTimeDifferenceMs);
                        }
                        else 
                        {
                            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("ServerTimeDifference", 0);
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure here is kept local, so the offset is reset to 0 and the
                        // point parsing is not affected.
                        GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("ServerTimeDifference", 0);
                        EvletroLogger.w(e);
                    }
                }

                else if (_currentPath.Equals(@"/efa/sf/p/n"))
                {
                    // The server text carries placeholders for the crossing separator and the four
                    // compass directions, which are swapped for their translations before the name
                    // is stored.
                    if(_innerText != null)
                    {
                        // replace @scripts from translation
                        string xIntSeperator = I18n.I18n.Get("CROSSING_SEPARATOR");
                        _innerText = _innerText.Replace(@"$XINT$", xIntSeperator);

                        string north = I18n.I18n.Get("NORTH");
                        _innerText = _innerText.Replace(@"$N$", north);

                        string east = I18n.I18n.Get("EAST");
                        _innerText = _innerText.Replace(@"$E$", east);

                        string south = I18n.I18n.Get("SOUTH");
                        _innerText = _innerText.Replace(@"$S$", south);

                        string west = I18n.I18n.Get("WEST");
                        _innerText = _innerText.Replace(@"$W$", west);

                    }

                    // Text that is exactly UNKNOWN_POINT, contains the $UNKNOWN_POINT$
                    // placeholder, or is empty gets the translated unknown-point label. When the
                    // point closes, that label may still be replaced by the place name.
                    if (_innerText.Equals(@"UNKNOWN_POINT") || _innerText.Contains(@"$UNKNOWN_POINT$")|| _innerText.Equals(string.Empty))
                    {
                        CurrentOdv.Name = I18n.I18n.Get("UnknownPoint");
                    }
                    else
                    {
                        CurrentOdv.Name = _innerText;
                    }
                }

                else if (_currentPath.Equals(@"/efa/sf/p/ty"))
                {
                    CurrentOdv.Type = _innerText;
                }
                else if (_currentPath.Equals(@"/efa/sf/p/r/stateless"))
                {
                    CurrentOdv.StatelessID = _innerText;
                }
                else if (_currentPath.Equals(@"/efa/sf/p/r/id"))
                {
                    CurrentOdv.Id = _innerText;
                }
                else if (_currentPath.Equals(@"/efa/sf/p/r/gid"))
                {
                    if (CurrentOdv.AdditionalStopInfo == null)
                    {
                        CurrentOdv.AdditionalStopInfo = new Odv.AdditionalStopInformation();
                    }
                    CurrentOdv.AdditionalStopInfo.GlobalId = _innerText;
                }

                else if (_currentPath.Equals(@"/efa/sf/p/r/omc"))
                {
                    // Int32.Parse throws on text that is not a number. The outer catch logs it,
                    // and Omc keeps its previous value while the rest of the point still parses.
                    CurrentOdv.Omc = Int32.Parse(_innerText);
                } 
                else if (_currentPath.Equals(@"/efa/sf/p/r/pid"))
                {
                    CurrentOdv.PlaceID = Int32.Parse(_innerText);
                }
                else if (_currentPath.Equals(@"/efa/sf/p/ms"))
                {
                    int result = -1;
                    // The element may hold a comma separated list, and only its first entry is
                    // used. For example, "5,7" gives 5, while "x,7" or empty text gives -1.
                    if (!Int32.TryParse(_innerText.Split(',')[0], out result))
                    {
                        result = -1;
                    }

                    CurrentOdv.MajorMot = result;
                }
                else if (_currentPath.Equals(@"/efa/sf/p/ds")) //Routed Distance
                {
                    CurrentOdv.Attributes.Add("RoutedDistance", _innerText);
                }
                else if (_currentPath.Equals(@"/efa/sf/p/r/pc")) //Place
                {
                    CurrentOdv.PlaceName = _innerText;
                }

                else if (_currentPath.Equals(@"/efa/sf/p/r/c"))
                {
                    // A coordinate arrives as "x,y". Text that does not split into exactly two
                    // parts leaves CoordX and CoordY untouched.
                    String[] coords = _innerText.Split(',');
                    // longitude and latitude have to be there!
                    if (coords.Length == 2)
                    {
                        // A fixed culture makes '.' the decimal separator whatever the device
                        // locale is. So "9.25,48.5" gives longitude 9.25 and latitude 48.5, and a
                        // part that cannot be parsed becomes -1.
                        CultureInfo ci = new CultureInfo("en-Us");

                        double longitude = -1;
                        double latitude = -1;
                        if (!Double.TryParse(coords[0], NumberStyles.Any, ci, out longitude))
                        {
                            longitude = -1;
                        }
                        if (!Double.TryParse(coords[1], NumberStyles.Any, ci, out latitude))
                        {
                            latitude = -1;
                        }

                        CurrentOdv.CoordX = longitude;
                        CurrentOdv.CoordY = latitude;
                    }
                }

                else if (_currentPath.Equals(@"/efa/sf/p/qal"))
                {
                    // int.Parse throws on text that is not a number; the outer catch logs it and
                    // the quality is not set.
                    CurrentOdv.MatchQuality = int.Parse(_innerText);
                }

                else if (_currentPath.Equals(@"/efa/sf/p/lis/lk")) // closes link
                {
                    // The finished link is attached to the point, and the field is cleared so the
                    // next link starts from the instance StartElement creates.
                    CurrentOdv.AddLink(this._currentPointLink);
                    this._currentPointLink = null;
                }

                else if (_currentPath.Equals(@"/efa/sf/p/lis/lk/n")) 
                {
                    // The link's child elements write into the instance created when the link
                    // opened. Outside a link this field is null, so the assignment would throw and
                    // be logged.
                    this._currentPointLink.Label = this._innerText;
                }
                else if (_currentPath.Equals(@"/efa/sf/p/lis/lk/ty")) 
                {
                    this._currentPointLink.Type = this._innerText;
                } 
                else if (_currentPath.Equals(@"/efa/sf/p/lis/lk/hr")) 
                {
                    this._currentPointLink.Url = this._innerText;
                }

                else if (_currentPath.Equals(@"/efa/sf/p")) // closes point
                {
                    //update the name if all candidates are unknown
                    if (CurrentOdv.Name != null && CurrentOdv.Name.Equals(I18n.I18n.Get("UnknownPoint")) && CurrentOdv.PlaceName != null && CurrentOdv.PlaceName.Length > 0 && !CurrentOdv.PlaceName.Equals(I18n.I18n.Get("UnknownPoint")))
                    {
                        // A point whose own name resolved to the unknown-point label takes its
                        // place name instead, if that place name is non-empty and not itself the
                        // unknown label.
                        CurrentOdv.Name = CurrentOdv.PlaceName;
                    }

                    // only add points with a name to the result set
                    if ((CurrentOdv.Name != null && CurrentOdv.Name.Length > 0) || (CurrentOdv.PlaceName != null && CurrentOdv.PlaceName.Length > 0))
                    {
                        // The point is added to the result list before the listener runs, so it is
                        // kept even if the listener throws.
                        this.PossibleMatches.Add(CurrentOdv);
                        if (Listener != null)
                        {
                            try
                            {
                                this.Listener.OnNewObjectParsed(this, CurrentOdv);
                                this.CurrentOdv = null; // remove the reference, otherwise the next point would override the old value of the parser
                            }
                            catch (Exception e)
                            {
                                // A failing listener is only logged. In that case CurrentOdv is
                                // not cleared here, but StartElement replaces it at the next
                                // point.
                                EvletroLogger.e(e);
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // The path and text are logged to show which element failed.
                EvletroLogger.e("xPath="+_currentPath+" innertext="+this._innerText);
                EvletroLogger.e(e);
            }
            // Called after handling so the path in _currentPath still names the closing element while it is
            // processed.
            base.EndElement(localName, qName);
        }

        protected override void StartElement(string localName, string name)
        {
            // The base call must come first so _currentPath already includes the element being opened.
            base.StartElement(localName, name);
            // A new Odv per point element keeps the fields of one match from leaking into the
            // next.
            if (_currentPath.Equals(@"/efa/sf/p"))
            {
                CurrentOdv = new Odv();
            }
            else if (_currentPath.Equals(@"/efa/sf/p/lis/lk"))
            {
                this._currentPointLink = new Odv.Link();
            }
        }

        /// <summary>
        /// The result list is emptied when each document starts, so a reused handler or list holds
        /// only the matches of the latest response.
        /// </summary>
        protected override void StartDocument()
        {
            PossibleMatches.Clear();
        }

    }
}
