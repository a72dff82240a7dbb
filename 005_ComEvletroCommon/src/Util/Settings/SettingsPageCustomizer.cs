namespace Com.Evletro.Common.Util.Settings
{
    /// <summary>
    /// Defaults to no action, so subclasses only override the reset when they have custom settings.
    /// </summary>
    public class SettingsPageCustomizer
    {
        public virtual void ResetCustomSettings()
        {
            //You can now extend this class and overwrite this method to implement your own logic
        }
    }
}
