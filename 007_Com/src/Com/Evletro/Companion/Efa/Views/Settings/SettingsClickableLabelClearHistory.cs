/*
 * Shows a tappable settings label that asks the user to confirm and, only on confirmation, clears
 * the stored history through ProfileManager. Both constructors pass the same title and subtitle
 * I18n keys to the base label, and Copy goes through the second constructor.
 */
using Com.Evletro.Common.Efa.Views.Settings;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views.Settings;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Settings
{
    public class SettingsClickableLabelClearHistory : SettingsClickableLabel
    {
        public SettingsClickableLabelClearHistory() : base("Settings_ClearHistory_Label_Title",
                                                          "Settings_ClearHistory_Label_Subtitle")
        {
            // The key is set here only; the second constructor reads nothing from its argument.
            this.Key = "clearHistory";
        }

        public SettingsClickableLabelClearHistory(SettingsClickableLabelClearHistory inputClickableLabelClearHistory) :
            base("Settings_ClearHistory_Label_Title", "Settings_ClearHistory_Label_Subtitle")
        {
        }

        public override ISettingsType Copy()
        {
            return new SettingsClickableLabelClearHistory(this);
        }

        protected override async void OnTapped(object sender, System.EventArgs e)
        {
            // DisplayAlert resolves to true only when the "Confirm" button is chosen, so
            // cancelling or dismissing leaves the history untouched; the handler is async void
            // because it is an event callback.
            if (await Application.Current.MainPage.DisplayAlert(I18n.Get("Settings_ClearHistory_Label_Title"), I18n.Get("ConfirmationTitle"), I18n.Get("Confirm"), I18n.Get("Cancel")))
            { 
                ProfileManager.Instance.ClearHistory();
            }
        }
    }
}
