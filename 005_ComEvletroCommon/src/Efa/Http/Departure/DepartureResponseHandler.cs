using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Common.Efa.Http.Departure
{
    using Departure = Com.Evletro.Common.Efa.Basic.Departure;

    /// <summary>
    /// Streamed parser of the departure monitor answer: /efa/dm/p is the stop the departures
    /// belong to, each /efa/dps/dp one departure or arrival, with the stops of its run in pss/p
    /// (from the departure on, or up to the arrival). The texts of a block are collected
    /// under their relative paths and turned into objects when the block closes.
    /// </summary>
    public class DepartureResponseHandler : AbstractEFAResponseHandler
    {
        private const string POINT_PATH = "/efa/dm/p";
        private const string DEPARTURE_PATH = "/efa/dps/dp";

        /// <summary>
        /// The caller's list, filled in place and cleared at each document start.
        /// </summary>
        private readonly List<Departure> _departures;
        /// <summary>
        /// Keys are paths relative to the open block, e.g. "/efa/dps/dp/m/tc" is kept as "m/tc".
        /// </summary>
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        private readonly List<Note> _notes = new List<Note>();
        private readonly List<Odv> _nextStops = new List<Odv>();

        public override string Name
        {
            get { return "DepartureResponseHandler"; }
        }

        /// <summary>
        /// The stop of the answer; null until /efa/dm/p has been read.
        /// </summary>
        public Odv DeparturePoint { get; private set; }

        public DepartureResponseHandler(List<Departure> departures)
        {
            _departures = departures;
        }

        protected override void StartDocument()
        {
            // Only departures of the current answer remain in the caller's list.
            _departures.Clear();
            DeparturePoint = null;
        }

        protected override void StartElement(string localName, string name)
        {
            base.StartElement(localName, name);
            // A new stop or departure block clears the texts, notes and stops collected for the
            // one before.
            if (_currentPath.Equals(POINT_PATH) || _currentPath.Equals(DEPARTURE_PATH))
            {
                _values.Clear();
                _notes.Clear();
                _nextStops.Clear();
            }
        }

        protected override void EndElement(string localName, string qName)
        {
            try
            {
                // The exact paths must be checked before the prefix ones: a closing ns/n or pss/p
                // also starts with the departure path and would otherwise be stored as a plain
                // text.
                if (_currentPath.Equals("/efa/now"))
                {
                    EfaXmlValues.SaveServerTime(_innerText);
                }
                else if (_currentPath.Equals(POINT_PATH))
                {
                    DeparturePoint = EfaXmlValues.ToOdv(_values);
                }
                else if (_currentPath.Equals(DEPARTURE_PATH + "/ns/n"))
                {
                    // Its child texts were stored under "ns/n/"; they are removed once read, so
                    // the next note and the departure do not see them.
                    _notes.Add(EfaXmlValues.ToNote(EfaXmlValues.Below(_values, "ns/n/")));
                    RemoveValuesBelow("ns/n/");
                }
                else if (_currentPath.Equals(DEPARTURE_PATH + "/pss/p"))
                {
                    // Same as for notes: each stop is built from its "pss/p/" texts, which are
                    // then removed.
                    _nextStops.Add(EfaXmlValues.ToOdv(EfaXmlValues.Below(_values, "pss/p/")));
                    RemoveValuesBelow("pss/p/");
                }
                else if (_currentPath.Equals(DEPARTURE_PATH))
                {
                    Departure departure = CreateDeparture();
                    _departures.Add(departure);
                    // Each departure is handed out as soon as it is complete, before the whole
                    // answer is read.
                    if (Listener != null)
                    {
                        Listener.OnNewObjectParsed(this, departure);
                    }
                }
                else if (_currentPath.StartsWith(POINT_PATH + "/"))
                {
                    // The +1 drops the slash, e.g. "/efa/dm/p/n" becomes "n".
                    _values[_currentPath.Substring(POINT_PATH.Length + 1)] = _innerText;
                }
                else if (_currentPath.StartsWith(DEPARTURE_PATH + "/"))
                {
                    _values[_currentPath.Substring(DEPARTURE_PATH.Length + 1)] = _innerText;
                }
            }
            catch (Exception e)
            {
                // A bad value costs only its own element; parsing goes on.
                EvletroLogger.e("xPath=" + _currentPath + " innertext=" + _innerText);
                EvletroLogger.e(e);
            }
            // Called last, also after a caught error.
            base.EndElement(localName, qName);
        }

        private Departure CreateDeparture()
        {
            Departure departure = new Departure();
            // Built from the departure's own texts; the note and stop texts were already removed.
            departure.DeparturePoint = EfaXmlValues.ToOdv(_values);
            departure.Platform = departure.DeparturePoint.Platform;
            // Only "arrival" in "u" marks an arrival; a missing or other value means a departure.
            departure.IsArrival = "arrival".Equals(Value("u"));
            // Only "1" counts as realtime-monitored.
            departure.IsRealtimeMonitored = "1".Equals(Value("realtime"));
            departure.RealtimeStatus = Odv.RealtimeStatusParse(Value("rts"));
            // Counts as cancelled if either the trip or this departure is cancelled.
            departure.IsCanceled = departure.RealtimeStatus == Odv.RealtimeStatus.TripCancelled || departure.RealtimeStatus == Odv.RealtimeStatus.DepartureCancelled;

            EfaXmlValues.FillLine(departure.Line, EfaXmlValues.Below(_values, "m/"));
            departure.TowardsText = departure.Line.DestinationText;
            departure.TripCode = Value("m/tc");
            departure.FromText = Value("from");
            // A missing or non-numeric "occ" leaves EFAOccupancy unset.
            if (int.TryParse(Value("occ"), out int occupancy))
            {
                departure.EFAOccupancy = occupancy;
            }
            // The collected items are added, not the lists, so clearing them at the next block
            // leaves this departure intact.
            departure.Notes.AddRange(_notes);
            departure.NextStops.AddRange(_nextStops);
            return departure;
        }

        private void RemoveValuesBelow(string prefix)
        {
            // The keys are copied first, since removing entries while enumerating the dictionary
            // would throw.
            foreach (string key in new List<string>(_values.Keys))
            {
                if (key.StartsWith(prefix)) _values.Remove(key);
            }
        }

        private string Value(string key)
        {
            // A missing key yields null.
            _values.TryGetValue(key, out string value);
            return value;
        }
    }
}
