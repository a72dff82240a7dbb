using Com.Evletro.Common.Util;

namespace Com.Evletro.Common.Droid.Profile
{
    /// <summary>
    /// The older app version kept its settings in the same shared preferences, with values of
    /// other types (int, float, long, boolean); each is rewritten once as the string this version
    /// reads, through the settings container's own repair.
    /// </summary>
    public class AndroidLegacySettings : ILegacySettings
    {
        public void ConvertLegacySettings()
        {
            foreach (string containerName in new[] { null, "efa_prefs" })
            {
                AndroidSettingsContainer container = new AndroidSettingsContainer { ContainerName = containerName };
                container.InitContainer();
                foreach (string key in container.GetSettingKeys())
                {
                    container.GetSetting(key, null);
                }
            }
        }
    }
}
