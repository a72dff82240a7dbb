/*
 * Compares the running app version with three version thresholds stored as app settings and picks
 * the update dialog mode when the singleton is first created. The minimum allowed version comes
 * first, then the remind version, then the hint version. The hint applies only once per hint
 * version, which SetHintShown records. Nothing in this class recomputes CurrentDialogMode
 * afterwards.
 */
using Com.Evletro.Common.Profile;
using Xamarin.Essentials;

namespace Com.Evletro.Common.Util
{
    public class VersionRequirementsManager
    {
        private static VersionRequirementsManager _instance;
        public static VersionRequirementsManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new VersionRequirementsManager();
                }
                return _instance;
            }
        }

        public DialogMode CurrentDialogMode { get; set; }

        private string RemindToUpdateVersion = string.Empty;
        private string HintToUpdateVersion = string.Empty;
        private string MinAllowedVersion = string.Empty;

        private VersionRequirementsManager()
        {
            HintToUpdateVersion = (string)ProfileManager.Instance.GetAppSetting(Keys.VersionRequirements.HintToUpdateVersion, string.Empty);
            MinAllowedVersion = (string)ProfileManager.Instance.GetAppSetting(Keys.VersionRequirements.MinAllowedVersion, string.Empty);
            RemindToUpdateVersion= (string)ProfileManager.Instance.GetAppSetting(Keys.VersionRequirements.RemindToUpdateVersion, string.Empty);
            DetermineDialogMode();
        }

        private void DetermineDialogMode()
        {
            string current = VersionTracking.CurrentVersion;

            if(!string.IsNullOrEmpty(MinAllowedVersion) && VersionIsHigherThan(MinAllowedVersion, current))
            {
                CurrentDialogMode = DialogMode.Denied;
            }
            else if (!string.IsNullOrEmpty(RemindToUpdateVersion) && VersionIsHigherThan(RemindToUpdateVersion, current))
            {
                CurrentDialogMode = DialogMode.Always;
            }
            else if (!string.IsNullOrEmpty(HintToUpdateVersion) && VersionIsHigherThan(HintToUpdateVersion, current))
            {
                // Once is chosen only if no hint was recorded or the stored hint is newer than the
                // recorded one. Otherwise CurrentDialogMode keeps its default value.
                string lastShown = (string)ProfileManager.Instance.GetAppSetting(Keys.VersionRequirements.LastShownHintToUpdateVersion, string.Empty);
                if(string.IsNullOrEmpty(lastShown) || VersionIsHigherThan(HintToUpdateVersion, lastShown))
                {
                    CurrentDialogMode = DialogMode.Once;
                }
            }
        }

        
        /// <summary>
        /// Returns true only when v1 is strictly newer, comparing dot-separated parts as integers
        /// up to the shorter length. For example, "2.1" vs "2.0.9" is true at the second part and
        /// "1.10" vs "1.9" is true. "2.0" vs "2.0.1" is false because the shared parts are equal. A
        /// part that is not an integer is logged and gives false.
        /// </summary>
        private bool VersionIsHigherThan( string v1, string v2)
        {
            try
            {
                string[] s1 = v1.Trim().Split('.');
                string[] s2 = v2.Trim().Split('.');

                int length = System.Math.Min(s1.Length, s2.Length);
                for (int i = 0; i < length; i++)
                {
                    int c1 = int.Parse(s1[i]);
                    int c2 = int.Parse(s2[i]);
                    if (c1 > c2)
                    {
                        return true;
                    }
                    else if (c1 < c2)
                    {
                        return false;
                    }
                }
                return false;
            }
            catch (System.Exception e)
            {
                EvletroLogger.e("VersionIsHigherThan(a,b) exception!", e);
                return false;
            }
        }

        public void SetHintShown(bool shown)
        {
            // Recording the current hint makes later starts skip Once until a higher hint version
            // is stored.
            if (shown)
            {
                ProfileManager.Instance.AddAppSetting(Keys.VersionRequirements.LastShownHintToUpdateVersion, HintToUpdateVersion);
            }
            else
            {
                ProfileManager.Instance.RemoveAppSetting(Keys.VersionRequirements.LastShownHintToUpdateVersion);                
            }
        }
    }
}
