/*
 * Keeps one shared Evletro profile in memory and in app settings, and runs the two profile
 * requests that refresh or validate it. Callers start CheckTokenValidity or RequestUserData, and
 * the request calls back into this class as its IHttpListener. This class saves a received
 * profile, drops the stored one after a 401 token check, and then passes the callback on to
 * AdditionalHttpListener. That extra listener is cleared after a response or an abort, so it
 * serves one request and must be set again before the next. GetEvletroProfile loads the profile
 * from settings on first use.
 */
using System;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Evletro.Companion.EvletroProfile.Http;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace Evletro.Companion.EvletroProfile
{
    public class EvletroProfileManager : IHttpListener
    {

        /// <summary>
        /// Settings key under which the profile JSON is stored and removed.
        /// </summary>
        public const String APP_SETTINGS_EVLETRO_PROFILE = "APP_SETTINGS_EVLETRO_PROFILE";

        private static EvletroProfileManager _instance;

        private EvletroProfile _profile;
        private EvletroProfilePersonalDataRequest _personalDataRequest;
        private EvletroProfileTokenValidityRequest _tokenValidityRequest;

        public EventHandler OnProfileLoaded;

        public IHttpListener AdditionalHttpListener { get; set; }

        private EvletroProfileManager()
        {
        }

        /// <summary>
        /// Created on first access; every caller shares this instance and its cached profile.
        /// </summary>
        public static EvletroProfileManager Instance { get
            {
                if(_instance == null)
                {
                    _instance = new EvletroProfileManager();
                }
                return _instance;
            } }




        /// <summary>
        /// Replaces any earlier validity request; only the latest one is referenced here.
        /// </summary>
        public void CheckTokenValidity(AccessToken token)
        {
            _tokenValidityRequest = new EvletroProfileTokenValidityRequest(token, this);
            _tokenValidityRequest.Start();
        }


        public void RequestUserData(AccessToken token)
        {
            _personalDataRequest = new EvletroProfilePersonalDataRequest(token, this);

            _personalDataRequest.Start();
        }


        public void OnAborted(HttpRequest request)
        {
            // Only a 401 from the validity check deletes the stored profile; other failures and
            // personal-data aborts leave it as it is.
            if(request is EvletroProfileTokenValidityRequest && request.HttpStatusCode == 401)
            {
                Instance.DeleteProfileLocally();
            }

            if (AdditionalHttpListener != null)
            {
                AdditionalHttpListener.OnAborted(request);
                // One-shot: cleared after forwarding, unlike in OnContentUpdate.
                AdditionalHttpListener = null;

                
            }
        }

        public void OnContentUpdate(HttpRequest request, object newParsedObject)
        {
            if (AdditionalHttpListener != null)
            {
                AdditionalHttpListener.OnContentUpdate(request, newParsedObject);
                
            }
        }

        /// <summary>
        /// The profile is saved before OnProfileLoaded fires, so handlers can read it through
        /// GetEvletroProfile.
        /// </summary>
        public void OnResponseReceived(HttpRequest request)
        {
            if (request is EvletroProfilePersonalDataRequest)
            {
                // Profile stays null when the service returned an empty "value" array; the stored
                // profile is then kept.
                EvletroProfile receivedProfile = ((EvletroProfilePersonalDataRequest)request).Profile;
                if (receivedProfile != null)
                {
                    SaveProfile(receivedProfile);
                }

                
                // Fires even when no profile arrived, so handlers cannot assume the stored profile
                // changed.
                OnProfileLoaded?.Invoke(this, null);
            }


            if (AdditionalHttpListener != null)
            {
                AdditionalHttpListener.OnResponseReceived(request);
                AdditionalHttpListener = null;

            }
        }

        public void SaveProfile(EvletroProfile profile)
        {
            this._profile = profile;
            // The whole profile, access token included, is serialized into one string kept under
            // the fixed key.
            String def = JsonConvert.SerializeObject(_profile);

            ProfileManager.Instance.AddAppSetting(EvletroProfileManager.APP_SETTINGS_EVLETRO_PROFILE, def);
        }

        public void DeleteProfileLocally()
        {
            ProfileManager.Instance.RemoveAppSetting(EvletroProfileManager.APP_SETTINGS_EVLETRO_PROFILE);

            // With the setting removed, the next GetEvletroProfile call builds a fresh empty
            // profile.
            _profile = null;
        }

        /// <summary>
        /// With nothing stored, an empty profile is used, so GetEvletroProfile never returns null on
        /// that path.
        /// </summary>
        private void DeserializeProfile()
        {
            String def = (String)ProfileManager.Instance.GetAppSetting(EvletroProfileManager.APP_SETTINGS_EVLETRO_PROFILE, null);

            if (String.IsNullOrEmpty(def))
            {
                _profile = new EvletroProfile();
            }
            else
            {
                _profile = JsonConvert.DeserializeObject<EvletroProfile>(def);
            }
        }

        public EvletroProfile GetEvletroProfile()
        {
            // Null at startup and after DeleteProfileLocally; both cases reload from settings.
            if (_profile == null)
            {
                DeserializeProfile();
            }
            return _profile;
        }
    }
}
