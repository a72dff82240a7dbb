/*
 * Turns the streamed XML trip answer into Trip objects, building one trip and one leg at a time as
 * their elements open and close. StartElement creates the current trip or leg, or empties the
 * shared value and link buffers when a point, passed stop, line, note or ticket block opens.
 * EndElement either handles a known path or files the element's text into those buffers through
 * StoreValue. When a block closes, its buffered values become a point, line, note or tickets on
 * the current leg or trip; a finished leg is attached to its trip, and a finished trip is appended
 * to the caller's list and announced to the listener.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Common.Efa.Http.Trip
{
    using Trip = Com.Evletro.Common.Efa.Basic.Trip;

    /// <summary>
    /// Streamed parser of the trip answer. Each /efa/ts/tp is one trip, each ls/l in it one leg
    /// with its points (ps/p, origin first), line (m), passed stops (pss/p), route (pt) and notes
    /// (ns/n); tcs/tc are the trip's tickets and zs/z its tariff zones. Texts of a block are
    /// collected under their relative paths and turned into objects when the block closes.
    /// Every trip goes into the given list and to the listener.
    /// </summary>
    public class TripResponseHandler : AbstractEFAResponseHandler
    {
        /// <summary>
        /// Absolute paths compared for equality with the current path; elements below these blocks
        /// are matched by prefix in StoreValue.
        /// </summary>
        private const string TRIP_PATH = "/efa/ts/tp";
        private const string LEG_PATH = TRIP_PATH + "/ls/l";
        private const string POINT_PATH = LEG_PATH + "/ps/p";
        private const string PASSED_STOP_PATH = LEG_PATH + "/pss/p";
        private const string LINE_PATH = LEG_PATH + "/m";
        private const string NOTE_PATH = LEG_PATH + "/ns/n";
        private const string TICKET_PATH = TRIP_PATH + "/tcs/tc";

        /// <summary>
        /// Fares are parsed with a dot as decimal separator whatever the device culture is.
        /// </summary>
        private static readonly CultureInfo EnUs = new CultureInfo("en-US");

        /// <summary>
        /// Belongs to the caller; this handler only appends to it.
        /// </summary>
        private readonly List<Trip> _trips;
        /// <summary>
        /// Texts of the open block keyed by their path relative to it, e.g. POINT_PATH +
        /// "/lis/lk/n" is kept as "lis/lk/n".
        /// </summary>
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        /// <summary>
        /// Links of the open point or passed stop, attached to it when that point closes.
        /// </summary>
        private readonly List<Odv.Link> _links = new List<Odv.Link>();
        private Trip _currentTrip;
        private PartialTrip _currentLeg;

        public override string Name
        {
            get { return "TripResponseHandler"; }
        }

        public TripResponseHandler(List<Trip> trips)
        {
            _trips = trips;
        }

        protected override void StartElement(string localName, string name)
        {
            base.StartElement(localName, name);
            if (_currentPath.Equals(TRIP_PATH))
            {
                _currentTrip = new Trip();
            }
            else if (_currentPath.Equals(LEG_PATH))
            {
                _currentLeg = new PartialTrip();
            }
            else if (_currentPath.Equals(POINT_PATH) || _currentPath.Equals(PASSED_STOP_PATH) || _currentPath.Equals(LINE_PATH) || _currentPath.Equals(NOTE_PATH) || _currentPath.Equals(TICKET_PATH))
            {
                // The buffers are shared by all block types, so each block starts empty and
                // inherits no value from the one before.
                _values.Clear();
                _links.Clear();
            }
        }

        protected override void EndElement(string localName, string qName)
        {
            try
            {
                if (_currentPath.Equals("/efa/now"))
                {
                    EfaXmlValues.SaveServerTime(_innerText);
                }
                else if (_currentPath.Equals(TRIP_PATH + "/ic"))
                {
                    // A non-numeric count throws and is logged by the catch below, leaving
                    // InterchangeCount unchanged.
                    _currentTrip.InterchangeCount = int.Parse(_innerText);
                }
                else if (_currentPath.Equals(TRIP_PATH + "/zs/z"))
                {
                    _currentTrip.TariffZones.Add(_innerText);
                }
                else if (_currentPath.Equals(LEG_PATH + "/pt"))
                {
                    _currentLeg.CoordString = _innerText;
                }
                else if (_currentPath.Equals(LEG_PATH + "/realtime"))
                {
                    _currentLeg.IsRealtimeMonitored = "1".Equals(_innerText);
                }
                else if (_currentPath.Equals(POINT_PATH + "/lis/lk") || _currentPath.Equals(PASSED_STOP_PATH + "/lis/lk"))
                {
                    // The link children were buffered by StoreValue under "lis/lk/..." relative to
                    // the enclosing point or passed stop.
                    _links.Add(new Odv.Link { Label = Value("lis/lk/n"), Type = Value("lis/lk/ty"), Url = Value("lis/lk/hr") });
                }
                else if (_currentPath.Equals(POINT_PATH))
                {
                    Odv point = CreatePoint();
                    // The departure point is the leg's origin, the arrival point its destination.
                    if ("arrival".Equals(Value("u")) || (_currentLeg.Origin != null && !"departure".Equals(Value("u"))))
                    {
                        _currentLeg.Destination = point;
                    }
                    else
                    {
                        // Reached for "departure", or for an unlabelled point while no origin is
                        // set; e.g. two unlabelled points give origin, then destination.
                        _currentLeg.Origin = point;
                    }
                }
                else if (_currentPath.Equals(PASSED_STOP_PATH))
                {
                    // Passed stops are kept in document order.
                    _currentLeg.PassedStops.Add(CreatePoint());
                }
                else if (_currentPath.Equals(LINE_PATH))
                {
                    // Fills the leg's existing Line object from the line block's values;
                    // TowardsText is copied afterwards, so it follows what FillLine set.
                    EfaXmlValues.FillLine(_currentLeg.Line, _values);
                    _currentLeg.TowardsText = _currentLeg.Line.DestinationText;
                    _currentLeg.TripCode = Value("tc");
                }
                else if (_currentPath.Equals(NOTE_PATH))
                {
                    _currentLeg.Notes.Add(EfaXmlValues.ToNote(_values));
                }
                else if (_currentPath.Equals(TICKET_PATH))
                {
                    AddTickets();
                }
                else if (_currentPath.Equals(LEG_PATH))
                {
                    // Point, line and note blocks close before their leg does, so the leg is
                    // complete when it is attached here.
                    _currentTrip.AddPartialTrip(_currentLeg);
                    _currentLeg = null;
                }
                else if (_currentPath.Equals(TRIP_PATH))
                {
                    // The trip is added to the list before the listener hears of it, so the
                    // listener can already find it there.
                    _trips.Add(_currentTrip);
                    if (Listener != null)
                    {
                        Listener.OnNewObjectParsed(this, _currentTrip);
                    }
                    _currentTrip = null;
                }
                else
                {
                    // Text inside an open block is buffered; any other unhandled element is
                    // dropped.
                    StoreValue();
                }
            }
            catch (Exception e)
            {
                // A bad value costs only its own element; parsing goes on.
                EvletroLogger.e("xPath=" + _currentPath + " innertext=" + _innerText);
                EvletroLogger.e(e);
            }
            // Runs even after a failure, so the base class's path tracking stays in step with the
            // document.
            base.EndElement(localName, qName);
        }

        /// <summary>
        /// Keeps the text under its path relative to the innermost open block.
        /// </summary>
        private void StoreValue()
        {
            // No block path here is a prefix of another followed by "/", so at most one block
            // matches.
            foreach (string block in new[] { POINT_PATH, PASSED_STOP_PATH, LINE_PATH, NOTE_PATH, TICKET_PATH })
            {
                if (_currentPath.StartsWith(block + "/"))
                {
                    // E.g. POINT_PATH + "/lis/lk/hr" is stored under "lis/lk/hr"; a repeated path
                    // overwrites the earlier text.
                    _values[_currentPath.Substring(block.Length + 1)] = _innerText;
                    return;
                }
            }
        }

        private Odv CreatePoint()
        {
            Odv point = EfaXmlValues.ToOdv(_values);
            foreach (Odv.Link link in _links)
            {
                point.AddLink(link);
            }
            return point;
        }

        /// <summary>
        /// One tc gives an adult and a child ticket, each kept only with a fare above zero; a
        /// ticket whose name holds the single-ticket identifier goes first.
        /// </summary>
        private void AddTickets()
        {
            string key = Value("n");
            // Both tickets start from the same name key; the child's key gets "_Child" so the two
            // stay apart.
            Ticket adult = new Ticket { Key = key, Name = Ticket.GetTranslatedName(key) };
            Ticket child = new Ticket { Key = key + "_Child", Name = Ticket.GetTranslatedNameChild(key) };
            adult.Fare = ParseFare(Value("fa"));
            child.Fare = ParseFare(Value("fc"));
            foreach (Ticket ticket in new[] { adult, child })
            {
                ticket.TrafficNetworkId = Value("net");
                ticket.Person = Value("pe");
                ticket.UnitName = Value("un");
                ticket.Category = Value("cat");
            }
            adult.Units = Value("ua");
            child.Units = Value("uc");
            // The adult id falls back from ida to id, and the start index from fromPR to ix; an
            // absent or non-numeric index becomes -1.
            adult.Uid = Value("ida") ?? Value("id");
            child.Uid = Value("idc");
            adult.FromPr = int.TryParse(Value("fromPR") ?? Value("ix"), out int fromPr) ? fromPr : -1;
            adult.ToPr = int.TryParse(Value("toPR"), out int toPr) ? toPr : -1;

            // A missing or unreadable fare parses as -1, so e.g. fa "2.50" keeps the adult ticket
            // while an absent fc drops the child ticket.
            if (adult.Fare > 0)
            {
                if (AppConfig.Instance.Ticket_SingleTicketIdentifier != null && adult.Name != null && adult.Name.Contains(AppConfig.Instance.Ticket_SingleTicketIdentifier))
                {
                    // Inserting at index 0 puts the single ticket ahead of those already added to
                    // this trip.
                    _currentTrip.AddTicket(0, adult);
                }
                else
                {
                    _currentTrip.AddTicket(adult);
                }
            }
            if (child.Fare > 0)
            {
                _currentTrip.AddTicket(child);
            }
        }

        private static float ParseFare(string text)
        {
            // Only digits and one decimal point are allowed, so a sign or thousands separator
            // fails, e.g. "1,234" yields -1.
            return float.TryParse(text, NumberStyles.AllowDecimalPoint, EnUs, out float fare) ? fare : -1f;
        }

        private string Value(string key)
        {
            // Null when the key was not buffered in the current block.
            _values.TryGetValue(key, out string value);
            return value;
        }
    }
}
