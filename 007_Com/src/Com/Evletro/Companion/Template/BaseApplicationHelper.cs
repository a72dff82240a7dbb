/*
 * Drives application startup and lifecycle. InitApplication runs a fixed sequence: essentials and
 * settings, remote config, legacy data conversion, managers, line loading, page overrides and
 * notification profile checks. OnLaunched, OnResuming and OnSuspending start and stop the shared
 * MainLoop, and saving the database on suspend. The helper is also the IHttpListener for the
 * remote config and user-id registration requests it starts, so their responses come back through
 * OnResponseReceived and OnAborted. Page overrides, settings reset and custom controls are handed
 * to the IEvletroBaseApplication given to the constructor.
 */
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Template;
using Com.Evletro.Common.Util;
using static Com.Evletro.Common.Util.AppConfig;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Config;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Util.Storage;
using Xamarin.Forms;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Maps;
using Com.Evletro.Common.Efa.Basic;
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Util.Analytics;
using Xamarin.Essentials;
using Com.Evletro.Common.Efa.MobileCommunity.Http;
using Com.Evletro.Common.Profile.File;
using Evletro.Companion.CloudMessaging.Model;
using Com.Evletro.Common.I18n;
using Evletro.Companion.Util;
using Com.Evletro.Companion.Util;
using Evletro.Companion.CloudMessaging;
using System.Threading.Tasks;
using System;
using Com.Evletro.Common.Sharing;

namespace Com.Evletro.Companion.Template
{
    public class BaseApplicationHelper : IHttpListener
    {
        public static string LANGUAGE = "en";
        /// <summary>
        /// Receives the OverridePages, ResetSettings and SetCustomizedControls calls.
        /// </summary>
        IEvletroBaseApplication _application;

        /// <summary>
        /// Stored as the global "StartupAssembly" value in InitEssentials, so it must be assigned
        /// before InitApplication runs; otherwise the empty string from the constructor is stored.
        /// </summary>
        public string AssemblyName { get; set; }

        public BaseApplicationHelper(IEvletroBaseApplication application)
        {
            this.AssemblyName = "";
            _application = application;
        }

        /// <summary>
        /// Launch and resume both revive the main loop, so a suspend followed by a resume restarts
        /// it.
        /// </summary>
        public void OnLaunched()
        {
            MainLoop.Instance.Revive();
        }

        public void OnResuming()
        {
            MainLoop.Instance.Revive();
        }

        /// <summary>
        /// Only a FileProfileManager that reports DBSavingRequired saves here; any other profile
        /// manager just has its loop stopped.
        /// </summary>
        public void OnSuspending()
        {
            MainLoop.Instance.StopLoop();
            if(ProfileManager.Instance is FileProfileManager && ((FileProfileManager)ProfileManager.Instance).DBSavingRequired)
            {
                EvletroLogger.d("App is deactivated...saving database");
                ProfileManager.Instance.SaveDatabase();
            }
            
        }

        /// <summary>
        /// InitEssentials runs first because later steps read settings and the language it loads.
        /// ConvertLegacyHistory comes after ResetSettings, which InitEssentials reaches through
        /// InitSettings.
        /// </summary>
        public void InitApplication()
        {
            InitEssentials();
            DeleteTempFolder();
            SetRemoteConfig();
            SetTripOverviewMode();
            ConvertLegacyHistory();

            Mdv.CoordTrafo.CoordTrafo.Instance.GetAllAvailableMaps();

            InitMobileCommunity();
            InitModeSharing();
            ParkingManager.Instance.InitCustomData();

            NetOperatorManager.Instance.Initialize();

            // The handler is attached before LoadLines so it is in place when the lines loaded
            // event fires. MatchFavDisruptionLines sets the MatchedDisruptionLines flag, so later
            // launches skip this.
            if (AppConfig.Instance.MotTranslationTable != null && !ProfileManager.Instance.GetBoolAppSettings(Keys.MatchedDisruptionLines, false))
            {
                GlobalDataManager.Instance.OnLinesLoaded += delegate (object sender, System.EventArgs e)
                {
                    MatchFavDisruptionLines();
                };              
            }

            GlobalDataManager.Instance.LoadLines();

            OverridePages();

            SetCustomizedControls();
            HandlesChangedMapName();

            // Legacy profile conversion runs before validation, so validation sees the converted
            // profile.
            if (CompanionAppConfig.Instance.Companion_Notification_Profile_BaseUrl != null) 
            {
                ConvertLegacyNotificationProfile();
                ValidateNotificationProfile();
            }

            AnalyticsManager.Instance.InitAnalyticsTool();

            // The service may be unregistered (null-conditional), and any exception from the font
            // adjustment is swallowed so startup continues.
            try
            {
                var fontAccessibility = DependencyService.Get<IFontAccessibilityUtil>();
                fontAccessibility?.AdjustDefaultFonts(Application.Current.Resources);
            }
            catch { }

            AddExceptionHandler();

            // Returning false makes the timer fire once, after 5 seconds. AppRatingHelper is read
            // when the timer fires, so a value set by a remote config response that arrived in the
            // meantime is used.
            Device.StartTimer(TimeSpan.FromSeconds(5), () =>
            {
                if(AppConfig.Instance.AppRatingHelper != null)
                {
                    AppConfig.Instance.AppRatingHelper.ShowDialog();
                }
                return false;
            });
        }

        /// <summary>
        /// InitSettings runs before LoadLocalization because the language is read from the settings
        /// it prepares.
        /// </summary>
        public void InitEssentials()
        {
            GlobalDataManager.Instance.ApplicationResources = Application.Current.Resources;
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("StartupAssembly", AssemblyName);
            Lifecycle.Setup(Lifecycle.RunningMode.Foreground);
            VersionTracking.Track();

            InitSettings();
            LoadLocalization();
        }

        /// <summary>
        /// A null local profile does nothing. An empty ProfileId configures a new profile.
        /// Otherwise the server is asked whether the profile exists: a null reply configures a new
        /// profile, and a differing device token is sent to UpdateTokenOnServer with the server's
        /// token.
        /// </summary>
        private void ValidateNotificationProfile()
        {
            CompanionNotificationProfile notificationProfile = CompanionNotificationManager.Instance.GetNotificationProfile();
            if (notificationProfile == null)
            {
                return;
            }

            // If we do not have an existing profile, then there is nothing to do.
            if(string.Empty.Equals(notificationProfile.ProfileId))
            {
                CompanionNotificationManager.Instance.ConfigureNewNotificationProfile();
                return;
            }

            // Perform actions based on what the server is sending.
            Action<CompanionNotificationProfile> okAction = delegate (CompanionNotificationProfile notificationProfileFromServer)
            {
                // Device token has been reset, need to create another profile.
                if (notificationProfileFromServer == null)
                {
                    CompanionNotificationManager.Instance.ConfigureNewNotificationProfile();
                    return;
                }

                // Need to update the device token on the server.
                if (!notificationProfile.DeviceToken.Equals(notificationProfileFromServer.DeviceToken))
                {
                    // Success and error callbacks are empty, so the update result is not acted on.
                    CompanionNotificationManager.Instance.UpdateTokenOnServer(notificationProfile, notificationProfileFromServer.DeviceToken, delegate { }, delegate (global::Evletro.Companion.CloudMessaging.Http.ServiceErrors error) { });
                }
            };

            // Perform an action when there is an error.
            Action errorAction = delegate { };

            // Actually perform the API call.
            CompanionNotificationManager.Instance.CheckIfProfileExists(okAction, errorAction);
        }

        void DeleteTempFolder()
        {
            var file = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance);
            file.DeleteFolder("temp", true);
        }

        /// <summary>
        /// Registration is started only when a base URL is configured and no ID is stored.
        /// Otherwise polling starts at once. When the registration request responds or aborts,
        /// OnResponseReceived or OnAborted starts the same poll.
        /// </summary>
        void InitMobileCommunity()
        {
            if (AppConfig.Instance.MobileCommunity_BaseUrl != null && 
                ProfileManager.Instance.GetMobileCommunityID() == null)
            {
                new RegisterUserIdRequest(this).Start();
            } else
            {
                AddInfoManager.Instance.PollAddInfoAndMobileCommunity();                
            }
        }

        void InitModeSharing()
        {
            if (AppConfig.Instance.ModeSharingRequest_BaseUrl != null)
            {
                ModeSharingManager.Instance.Initialize();
            } else
            {
                ModeSharingManager.Instance.InitDefaultSettings(false);
            }
        }

        /// <summary>
        /// The first configured view mode becomes the default only when no mode is stored yet. An
        /// empty array leaves the setting unset.
        /// </summary>
        void SetTripOverviewMode()
        {
            if (AppConfig.Instance.TripOverview_ViewModes.Length >= 1 && ProfileManager.Instance.GetAppSetting("TripOverViewMode", null) == null)
            {
                ProfileManager.Instance.AddAppSetting("TripOverViewMode", AppConfig.Instance.TripOverview_ViewModes[0]);
            }
        }

        void SetRemoteConfig()
        {
            if (AppConfig.Instance.RemoteConfig != null)
            {
                // The listener is set before loading, so the RemoteConfigRequest response arrives
                // in OnResponseReceived.
                AppConfig.Instance.httpListener = this;
                AppConfig.Instance.LoadRemoteConfig(AppConfig.Instance.RemoteConfig);               
            }
        }

        void InitSettings()
        {
            ConvertLegacySettings();
            ResetSettings();

            // Custom SharedDefaultSettings must always be called after ConvertLegacySettings
            ProfileManager.Instance.InitDefaultSettings();

            // Custom SharedDefaultSettings must always be called after ProfileManager init
            AppConfig.Instance.Request_Customizer.InitCustomDefaultSettings();
        }

        /// <summary>
        /// Runs only when "MoveToMRCV" is stored and parses to false: history is cleared and the
        /// flag set to "True", so the clear happens once. A missing setting does nothing, and a
        /// value bool.Parse cannot read throws.
        /// </summary>
        void HandlesChangedMapName()
        {
            if(ProfileManager.Instance.HasAppSetting("MoveToMRCV") && !bool.Parse(ProfileManager.Instance.GetAppSetting("MoveToMRCV", null) as string))
            {
                ProfileManager.Instance.ClearHistory();
                ProfileManager.Instance.AddAppSetting("MoveToMRCV", bool.TrueString);
            }
        }

        void AddExceptionHandler()
        {
            // The handler only logs. A logging failure is swallowed so the handler itself never
            // throws.
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => 
            {
                try
                {
                    EvletroLogger.e("[CRITICAL GLOBALLY HANDLED EXCEPTION] - Critical exception has been hit", (Exception)e.ExceptionObject);
                }
                catch
                {
                    // Fails silently.
                }
            };
        }

        void ConvertLegacySettings()
        {
            new SettingsConverter().ConvertSettings();
        }

        // must be called after reset settings
        void ConvertLegacyHistory()
        {
            new HistoryConverter().ConvertHistory();
        }

        void ConvertLegacyNotificationProfile()
        {
            if(ProfileManager.Instance.HasAppSetting("Legacy_Notification_profile_to_delete"))
            {
                string profileId = (string) ProfileManager.Instance.GetAppSetting("Legacy_Notification_profile_to_delete", null);
                // The setting is removed only in the success callback, so a failed disable is
                // tried again on the next launch. The converter below runs either way.
                CompanionNotificationManager.Instance.DisableLegacyNotification(profileId, delegate { ProfileManager.Instance.RemoveAppSetting("Legacy_Notification_profile_to_delete"); }, delegate (global::Evletro.Companion.CloudMessaging.Http.ServiceErrors ServiceError) { });
            }
            NotificationConverter converter = new NotificationConverter();
            converter.ConvertNotificationProfile();
        }

        void OverridePages()
        {
            _application.OverridePages();
        }

        /// <summary>
        /// Each favourite is looked up in the loaded lines by Number, Net and Id. A match is
        /// removed and re-created from the loaded line; unmatched favourites are left as they are.
        /// The flag is set even with no favourites, and subscribers to the MatchedDisruptionLines
        /// message are notified.
        /// </summary>
        private void MatchFavDisruptionLines()
        {
            List<FavouriteLine> favLines = ProfileManager.Instance.GetFavouriteDisruptionLines();
            List<FavouriteLine> updatedLines = new List<FavouriteLine>();

            if (favLines.Count > 0) {
                foreach (FavouriteLine line in favLines)
                {
                    Line matchedWithDbLine = GlobalDataManager.Instance.Lines.FirstOrDefault(l => l.Number == line.Number && l.Net == line.Net && l.Id == line.Id);                
                    if(matchedWithDbLine != null)
                    {
                        var favLine = new FavouriteLine(matchedWithDbLine);
                        ProfileManager.Instance.RemoveFavouriteDisruptionLine(line);
                        updatedLines.Add(favLine);
                    }        
                }

                ProfileManager.Instance.UpdateFavouriteDisruptionLines(updatedLines);
            }

            ProfileManager.Instance.SetBoolAppSettings(Keys.MatchedDisruptionLines, true);
            MessagingCenter.Send<object>(this, Keys.MatchedDisruptionLines);
        }

        // does not require reset settings
        public void LoadLocalization()
        {
            string lang = ProfileManager.Instance.GetAppSetting(AppConfig.Instance.SettingsLanguageKey, null) as string;
            // A missing value or "sys" follows the system language; any other value is passed to
            // I18n.SetLanguage.
            if (lang == null || lang.Equals("sys"))
            {
                I18n.SetSystemLanguage();
            }
            else
            {
                I18n.SetLanguage(lang);
            }
            // Requires EfaConfigs to contain "Efa1"; its label is taken from the language just
            // set.
            AppConfig.Instance.EfaConfigs["Efa1"].Label = I18n.Get("DefaultEFALabel");
        }

        public void ResetSettings()
        {
            _application.ResetSettings();
        }

        // does not require reset settings
        public void SetCustomizedControls()
        {
            _application.SetCustomizedControls();
        }

        /// <summary>
        /// Only an aborted registration starts polling, so polling still begins when registration
        /// fails. Other aborted requests are ignored.
        /// </summary>
        public void OnAborted(HttpRequest request)
        {
            if(request is RegisterUserIdRequest)
            {
                AddInfoManager.Instance.PollAddInfoAndMobileCommunity(); 
            }
        }

        public void OnContentUpdate(HttpRequest request, object newObject)
        {
            
        }

        public void OnResponseReceived(HttpRequest request)
        {
            // Copies GIS configurations, rating helper, imprints and network plans from the remote
            // config into AppConfig.Instance. The sidebar is then refreshed on the main thread,
            // and a cast or refresh failure is only logged.
            if(request is RemoteConfigRequest)
            {
                AppConfig remoteConfig = ((RemoteConfigRequest) request).RemoteConfig;
                AppConfig.Instance.Map_Remote_GISConfigurations = remoteConfig.Map_Remote_GISConfigurations;
                AppConfig.Instance.AppRatingHelper = remoteConfig.AppRatingHelper;

                AppConfig.Instance.Imprints = remoteConfig.Imprints;
                // Imprints are loaded from the local definition and then updated from the server
                // list, only when the server sent one.
                if (AppConfig.Instance.Imprints != null)
                {
                    // Load Imprints from a local file, that later can be rewritten from the server.
                    RemoteImprintManager remoteImprintmanager = new RemoteImprintManager();
                    remoteImprintmanager.LoadFromDefinition();
                    remoteImprintmanager.TryUpdateImprintList(AppConfig.Instance.Imprints);
                }

                AppConfig.Instance.NetworkPlans = remoteConfig.NetworkPlans;
                // Unlike imprints, network plans are initialised even when the remote value is
                // null.
                NetworkplanManager.Instance.LoadFromDefinition();
                NetworkplanManager.Instance.InitNetworkPlans(AppConfig.Instance.NetworkPlans);

                CommonMapHandler.CheckClearCachedDate();

                MainThreadHelper.CheckedInvokeOnMainThread(() =>
                {
                    try
                    {
                        Page.MainPage mainPage = (Page.MainPage)Application.Current.MainPage;
                        mainPage.refreshSidebar();
                    } catch (Exception e)
                    {
                        EvletroLogger.e("Could not refresh sidebar", e);
                    }
                });

            } else if(request is RegisterUserIdRequest) 
            {
                AddInfoManager.Instance.PollAddInfoAndMobileCommunity();
            }
        }

        /// <summary>
        /// begin is a millisecond count on the DateTime tick scale. diff is the minimum show time
        /// minus the time already elapsed, and waiting happens only when more than 500 ms remain.
        /// For example, with a 2000 ms minimum, 1200 ms elapsed gives a diff of 800, so it waits
        /// 800 ms; 1600 ms elapsed gives a diff of 400, so there is no wait.
        /// </summary>
        public async Task DelaySplashScreen(long begin)
        {
            long diff = AppConfig.Instance.SplashScreenMinShowTime - ((DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) - begin);
            if (diff > 500)
            {
                await Task.Delay(TimeSpan.FromMilliseconds(int.Parse(diff.ToString() + "")));
            }
        }
    }
}
