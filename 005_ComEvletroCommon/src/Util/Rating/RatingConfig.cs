/*
 * Holds the app-rating prompt settings and counters, stores each field as a string app setting
 * under its own key, and decides on each ShouldShowDialog call whether the prompt is due.
 * SavedInstance and Save form a round trip: numbers and bools are written with ToString and read
 * back with Parse. The Title key alone decides whether any saved state exists. A newer remote
 * reset date clears an earlier review answer, so the user is asked again.
 */
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util.Helpers;

namespace Com.Evletro.Common.Util.Rating
{
    public class RatingConfig
    {
        /// <summary>
        /// Title and Message are resource keys passed to I18n. The prompt is withheld while either
        /// is null or empty, and the three button titles are optional.
        /// </summary>
        public string Title;
        public string Message;
        public string NowTitle;
        public string LaterTitle;
        public string NeverTitle;
        public long RemoteResetDate = -1;
        public long LocalResetDate = -1;
        /// <summary>
        /// The number of ShouldShowDialog calls to wait before asking. Any value up to 1 asks on
        /// the first due call, because the counter is at least 1 after its increment.
        /// </summary>
        public int WaitStarts = -1;
        public long LastQuestioning = -1;
        public bool HasMadeAReview = false;
        public int AppStartsSinceLastQuestioning = 0;
        public bool RemoteEnabled = false;
        public bool UserEnabled = true;

        public static RatingConfig SavedInstance()
        {
            // When no Title key is saved, the defaults are returned and any other stored keys are
            // ignored.
            if(!ProfileManager.Instance.HasAppSetting("AppRatingsHelper_Config_Title"))
            {
                return new RatingConfig();
            }

            ProfileManager profile = ProfileManager.Instance;
            RatingConfig config = new RatingConfig();
            config.Title = (string)profile.GetAppSetting("AppRatingsHelper_Config_Title", null);
            config.Message = (string)profile.GetAppSetting("AppRatingsHelper_Config_Message", null);
            config.NowTitle = (string)profile.GetAppSetting("AppRatingsHelper_Config_NowTitle", null);
            config.LaterTitle = (string)profile.GetAppSetting("AppRatingsHelper_Config_LaterTitle", null);
            config.NeverTitle = (string)profile.GetAppSetting("AppRatingsHelper_Config_NeverTitle", null);
            // Each value is read as a string, with a default that matches its field initializer.
            // bool.Parse accepts the "True" and "False" that Save writes because it ignores case.
            config.RemoteResetDate = long.Parse((string)profile.GetAppSetting("AppRatingsHelper_Config_RemoteResetDate", "-1"));
            config.LocalResetDate = long.Parse((string)profile.GetAppSetting("AppRatingsHelper_Config_LocalResetDate", "-1"));
            config.WaitStarts = int.Parse((string)profile.GetAppSetting("AppRatingsHelper_Config_WaitStarts", "-1"));
            config.LastQuestioning = long.Parse((string)profile.GetAppSetting("AppRatingsHelper_Config_LastQuestioning", "-1"));
            config.HasMadeAReview = bool.Parse((string)profile.GetAppSetting("AppRatingsHelper_Config_HasMadeAReview", "false"));
            config.AppStartsSinceLastQuestioning = int.Parse((string)profile.GetAppSetting("AppRatingsHelper_Config_AppStartsSinceLastQuestioning", "0"));
            config.RemoteEnabled = bool.Parse((string)profile.GetAppSetting("AppRatingsHelper_Config_RemoteEnabled", "false"));
            config.UserEnabled = bool.Parse((string)profile.GetAppSetting("AppRatingsHelper_Config_UserEnabled", "true"));
            
            return config;
        }

        /// <summary>
        /// Removes all thirteen keys that Save writes, so the next SavedInstance call yields
        /// defaults.
        /// </summary>
        public static void RemoveSavedInstance()
        {
            ProfileManager profile = ProfileManager.Instance;
            profile.RemoveAppSetting("AppRatingsHelper_Config_Title");
            profile.RemoveAppSetting("AppRatingsHelper_Config_Message");
            profile.RemoveAppSetting("AppRatingsHelper_Config_NowTitle");
            profile.RemoveAppSetting("AppRatingsHelper_Config_LaterTitle");
            profile.RemoveAppSetting("AppRatingsHelper_Config_NeverTitle");
            profile.RemoveAppSetting("AppRatingsHelper_Config_RemoteResetDate");
            profile.RemoveAppSetting("AppRatingsHelper_Config_LocalResetDate");
            profile.RemoveAppSetting("AppRatingsHelper_Config_WaitStarts");
            profile.RemoveAppSetting("AppRatingsHelper_Config_LastQuestioning");
            profile.RemoveAppSetting("AppRatingsHelper_Config_HasMadeAReview");
            profile.RemoveAppSetting("AppRatingsHelper_Config_AppStartsSinceLastQuestioning");
            profile.RemoveAppSetting("AppRatingsHelper_Config_RemoteEnabled");
            profile.RemoveAppSetting("AppRatingsHelper_Config_UserEnabled");
        }

        public void Save()
        {
            ProfileManager profile = ProfileManager.Instance;
            profile.AddAppSetting("AppRatingsHelper_Config_Title", Title);
            profile.AddAppSetting("AppRatingsHelper_Config_Message", Message);
            profile.AddAppSetting("AppRatingsHelper_Config_NowTitle", NowTitle);
            profile.AddAppSetting("AppRatingsHelper_Config_LaterTitle", LaterTitle);
            profile.AddAppSetting("AppRatingsHelper_Config_NeverTitle", NeverTitle);
            profile.AddAppSetting("AppRatingsHelper_Config_RemoteResetDate", RemoteResetDate.ToString());
            profile.AddAppSetting("AppRatingsHelper_Config_LocalResetDate", LocalResetDate.ToString());
            profile.AddAppSetting("AppRatingsHelper_Config_WaitStarts", WaitStarts.ToString());
            profile.AddAppSetting("AppRatingsHelper_Config_LastQuestioning", LastQuestioning.ToString());
            profile.AddAppSetting("AppRatingsHelper_Config_HasMadeAReview", HasMadeAReview.ToString());
            profile.AddAppSetting("AppRatingsHelper_Config_AppStartsSinceLastQuestioning", AppStartsSinceLastQuestioning.ToString());
            profile.AddAppSetting("AppRatingsHelper_Config_RemoteEnabled", RemoteEnabled.ToString());
            profile.AddAppSetting("AppRatingsHelper_Config_UserEnabled", UserEnabled.ToString());
        }

        /// <summary>
        /// Counts one app start per call and saves on every path, so it must be called once per
        /// start and not once per check. Example with WaitStarts 3 and a counter of 0: calls one
        /// and two raise the counter to 1 and 2 and return false. Call three reaches 3, passes the
        /// check, resets the counter to 0 and returns true.
        /// </summary>
        public bool ShouldShowDialog()
        {
            // When remote prompting is disabled, this returns before the counter moves, so starts
            // made while disabled do not count toward WaitStarts.
            if(!RemoteEnabled)
            {
                Save();
                return false;
            }

            // A remote reset date newer than the last one applied reopens the prompt and forgets
            // an earlier review or refusal. The new date is stored, so this happens only once per
            // remote change.
            if(LocalResetDate < RemoteResetDate)
            {
                LocalResetDate = RemoteResetDate;
                HasMadeAReview = false;
                LastQuestioning = -1;
            }

            AppStartsSinceLastQuestioning++;
            if(
                HasMadeAReview 
                || !RemoteEnabled
                || !UserEnabled
                || WaitStarts > AppStartsSinceLastQuestioning 
                || string.IsNullOrEmpty(Title) 
                || string.IsNullOrEmpty(Message) )
            {
                Save();
                return false;
            }

            LastQuestioning = DateTimeHelper.Now();
            AppStartsSinceLastQuestioning = 0;
            Save();
            return true;
        }

    }
}
