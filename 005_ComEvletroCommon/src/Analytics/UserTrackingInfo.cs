/*
 * Collects user location, profile and session values as public string fields and turns them into a
 * named parameter map for analytics events, refreshing two profile-backed fields on each request.
 */
using Com.Evletro.Common.Profile;
using System.Collections.Generic;

namespace Com.Evletro.Common.Analytics
{
    public class UserTrackingInfo
    {
        public string ZipCode;
        public string Country;
        public string City;
        public string Lat;
        public string Long;
        public string WalkingSpeed;
        public string Status;
        public string StartScreen;
        public string PreviousEvent;

        public UserTrackingInfo()
        {
        }

        /// <summary>
        /// Builds a new dictionary on every call, so changes made to the result do not touch these
        /// fields; any field still unset goes in as a null value rather than being left out.
        /// </summary>
        public Dictionary<string, string> GetParameterDictionary()
        {
            // Walking speed and start screen are re-read from the profile first, so they reflect
            // current settings and overwrite anything assigned to those fields; all other fields
            // keep what callers set.
            ReloadData();

            return new Dictionary<string, string>()
            {
                { "user_zipcode", ZipCode },
                { "user_country", Country },
                { "user_city", City },
                { "user_latitude", Lat },
                { "user_longitude", Long },
                { "user_walking_speed", WalkingSpeed },
                { "login_status", Status },
                { "start_screen", StartScreen },
                { "previous_event", PreviousEvent }
            };
        }

        private void ReloadData()
        {
            WalkingSpeed = ProfileManager.Instance.GetEfaSetting ("changeSpeed", null);
            StartScreen = ProfileManager.Instance.GetSetting ("OpeningPage", null);
        }
    }
}
