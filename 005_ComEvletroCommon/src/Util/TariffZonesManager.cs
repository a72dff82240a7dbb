/*
 * Decides which dated set of tariff zones is in force and tracks the zones subscribed from that
 * set. The constructor picks the newest set whose start date has passed, then compares that date
 * with the one stored in app settings and clears the stored zone selection when a newer set has
 * come into force. Subscriptions live in a private set and only accept zones of the chosen set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Extensions;

namespace Com.Evletro.Common.Util
{
    public class TariffZonesManager
    {
        public List<string> CurrentAvailableZones { get; private set; } = new List<string>();

        /// <summary>
        /// Each entry pairs a start date in dd.MM.yyyy form with the zones valid from that date.
        /// </summary>
        private readonly List<(string, String[])> _allAvailableZones;
        private DateTime _validityDate;
        private static readonly string DATEFORMAT = "dd.MM.yyyy";

        private readonly HashSet<string> _subscribedZones = new HashSet<string>();

        public TariffZonesManager(List<(string, String[])> allAvailableZones)
        {
            _allAvailableZones = allAvailableZones;
            CalculateCurrentAvailableZones();
        }

        private void CalculateCurrentAvailableZones()
        {
            DateTime timeNow = DateTime.Now;
            if(_allAvailableZones == null || _allAvailableZones.Count == 0)
            {
                return;
            }
            foreach ((string, string[]) zone in _allAvailableZones)
            {
                DateTime zoneValidity = DateTime.ParseExact(zone.Item1, DATEFORMAT, CultureInfo.InvariantCulture);
                // Keeps the latest start date that is not after now, whatever the list order.
                // _validityDate starts at DateTime.MinValue, so if no set has started yet the zone
                // list stays empty. A string that does not match DATEFORMAT makes ParseExact
                // throw.
                if (timeNow >= zoneValidity && _validityDate < zoneValidity)
                {
                    _validityDate = zoneValidity;
                    CurrentAvailableZones = zone.Item2.ToList();
                }
            }
            CleanupSelectedZonesIfNeeded();
        }


        /// <summary>
        /// This method checks if the user has selected tariffzones for a validitydate that expired.
        /// If yes we delete the selected zones
        /// </summary>
        private void CleanupSelectedZonesIfNeeded()
        {
            if(!ProfileManager.Instance.HasAppSetting("TariffZonesValidity"))
            {
                // With no stored date, the selection is kept when there is only one set or the
                // first listed set is the chosen one. Otherwise any saved TariffZones value is
                // removed and the reset flag is raised.
                if(_allAvailableZones.Count == 1 || _allAvailableZones.First().Item1.Equals(_validityDate.ToString(DATEFORMAT))){
                    ProfileManager.Instance.AddAppSetting("TariffZonesValidity", _validityDate.ToString(DATEFORMAT));
                }else{
                    if (ProfileManager.Instance.HasAppSetting("TariffZones"))
                    {
                        ProfileManager.Instance.RemoveAppSetting("TariffZones");
                        NotifiyTariffZonesReset();
                    }
                    ProfileManager.Instance.AddAppSetting("TariffZonesValidity", _validityDate.ToString(DATEFORMAT));
                }
                
            }
            else
            {
                DateTime storedValidity = DateTime.ParseExact((string)ProfileManager.Instance.GetAppSetting("TariffZonesValidity"), DATEFORMAT, CultureInfo.InvariantCulture);
                // A stored date older than the chosen one means a newer set now applies, so the
                // saved selection is cleared and the stored date replaced. An equal or later
                // stored date changes nothing.
                if (storedValidity < _validityDate)
                {
                    if (ProfileManager.Instance.HasAppSetting("TariffZones"))
                    {
                        ProfileManager.Instance.RemoveAppSetting("TariffZones");
                        NotifiyTariffZonesReset();
                    }
                    ProfileManager.Instance.RemoveAppSetting("TariffZonesValidity");
                    ProfileManager.Instance.AddAppSetting("TariffZonesValidity", _validityDate.ToString(DATEFORMAT));
                }
            }
        }

        private void NotifiyTariffZonesReset()
        {
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("TariffZonesValidity", true);
        }

        public bool AddSubscribedZone(string zone)
        {
            // Because of the &&, a zone outside the current set is never added. False is also
            // returned for a zone that is already subscribed.
            return CurrentAvailableZones.Contains(zone) && _subscribedZones.Add(zone);
        }

        public bool RemoveSubscribedZone(string zone) => _subscribedZones.Remove(zone);

        public IEnumerable<string> SubscribedZones => CurrentAvailableZones.Where(IsZoneSubscribed);

        public bool IsZoneSubscribed(string zone) => _subscribedZones.Contains(zone);

        public string ShortSubsribedZonesString() {

            // Pairs each zone with its position in the current list, keeps the subscribed ones,
            // groups runs whose positions follow one another and prints each run as first-last.
            // With zones A to E and A, B, C, E subscribed, the result is "A-C, E-E".
            IEnumerable<string> grouped = CurrentAvailableZones
                .Select((zone, idx) => (zone, idx) )
                .Where( arg => IsZoneSubscribed(arg.zone))
                .GroupAdjacentBy( (arg1, arg2) => arg1.idx + 1 == arg2.idx)
                .Select( arg => new string[] {arg.First().zone, arg.Last().zone})
                .Select( arg => string.Join("-", arg));

            return string.Join(", ", grouped);
        }
    }
}
