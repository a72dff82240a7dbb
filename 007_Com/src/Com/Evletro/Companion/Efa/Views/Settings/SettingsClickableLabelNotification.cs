/*
 * Provides a settings row for notifications that opens the notification page when tapped. Its copy
 * constructor carries over only the indicator flag.
 */
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Efa.Views.Settings;
using Com.Evletro.Companion.Template.Page;

namespace Com.Evletro.Companion.Efa.Views.Settings
{
    public class SettingsClickableLabelNotification : Common.Views.Settings.SettingsClickableLabel
    {
        public SettingsClickableLabelNotification(bool showIndicatorLabel = false) : base("Settings_Notification_Label_Title", "Settings_Notification_Label_Subtitle", showIndicatorLabel){}

        /// <summary>
        /// A copy gets the same fixed title and subtitle keys and keeps the source's
        /// _showIndicatorLabel value.
        /// </summary>
        public SettingsClickableLabelNotification(SettingsClickableLabelNotification inputClickableLabelPush) : base("Settings_Notification_Label_Title", "Settings_Notification_Label_Subtitle", inputClickableLabelPush._showIndicatorLabel){}

        public override ISettingsType Copy()
        {
            return new SettingsClickableLabelNotification(this);
        }
        protected override void OnTapped(object sender, System.EventArgs e)
        {
            // A new page is created on every tap, and the push is not awaited.
            NotificationPage page = new NotificationPage();
            NavigationManager.Instance.PushAsync(page, false, false);
        }
    }
}
