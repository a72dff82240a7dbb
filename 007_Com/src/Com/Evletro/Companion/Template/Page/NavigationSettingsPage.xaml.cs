/*
 * Builds a navigation settings page whose settings list is rebuilt from the helper's navigation
 * entries each time the page appears. Entries in hierarchical mode get a tap handler that opens a
 * detail page for their group. A secondary toolbar item asks for confirmation. If the user
 * confirms, it rebuilds the list the same way and also resets every subsetting to its default
 * value.
 */
using Com.Evletro.Common.Util.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using I18n = Com.Evletro.Common.I18n.I18n;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Companion.Util;

namespace Com.Evletro.Companion.Template.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationSettingsPage : Common.Page.EvletroContentPage
    {
        public NavigationSettingsPage()
        {
            _analyticsPageName = "NavigationSettingsPage";

            InitializeComponent();
            
            InitAutomationProperties();
        }

        private void InitAutomationProperties()
        {
            RootScrollView.SetAutomationProperties("NavigationSettingsPage.ScrollView.Root");
        }

        private void Init(bool resetSettings)
        {
            // Init may run before the XAML layout exists, and reading Children on a null layout
            // would throw.
            if (SettingsLayout == null)
            {
                return;
            }

            // Clearing first keeps repeated appearances of the page from stacking duplicate views.
            SettingsLayout.Children.Clear();
            foreach (var entry in SettingsHelper.GetNavigationSettings(true, true))
            {
                var view = entry.GetView();
                if (view != null)
                {
                    if (entry.Mode.Equals("hierarchicalMode"))
                    {
                        var tapGestureRecognizer = new TapGestureRecognizer();
                        // Each loop pass captures its own entry, so every handler opens the group
                        // it was attached to. The second push argument animates the transition
                        // only on iOS.
                        tapGestureRecognizer.Tapped += (a, d) =>
                        {
                            // Handle the tap
                            Navigation.PushAsync(new SettingsDetailPage((entry as Common.Views.Settings.SettingsGroup).GetSettingsGroupDetail(), I18n.Get((entry as Common.Views.Settings.SettingsGroup).Title)), Device.RuntimePlatform == "iOS");
                        };

                        view.GestureRecognizers.Add(tapGestureRecognizer);
                    }

                    SettingsLayout.Children.Add(view);
                }

                // Resetting sits outside the view check, so entries without a view are still
                // reset.
                if (resetSettings)
                {
                    var subsetting = entry.GetSubsettings();
                    if (subsetting == null)
                    {
                        // A group without subsettings has nothing to reset; move on to the next entry.
                        continue;
                    }

                    foreach (var settingsType in subsetting)
                    {
                        settingsType.SetToDefaultValue();
                    }
                }
            }
        }
        
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Passing false rebuilds the views without changing stored values.
            Init(false);
        }

        protected override void UpdateToolbar()
        {
            // Clearing first keeps a rebuilt toolbar from holding two reset items.
            ToolbarItems.Clear();

            var resetAsTipsItem = new ToolbarItem(I18n.Get("Settings_Reset_All"), ImageHelper.GetIconPath("toolbar_reset_settings"), () =>
            {
                ResetSettings();
            }) { Order = ToolbarItemOrder.Secondary };
            resetAsTipsItem.SetAutomationProperties("SettingsPage.Toolbar.ResetAll");

            ToolbarItems.Add(resetAsTipsItem);
        }

        private async void ResetSettings()
        {
            // DisplayAlert yields true only when the confirm button is chosen.
            var decision = await Application.Current.MainPage.DisplayAlert(
                I18n.Get("Settings_Reset_Title"),
                I18n.Get("Settings_Reset_All"),
                I18n.Get("Confirm"),
                I18n.Get("Cancel"));

            if (decision)
            {
                // Each entry's view is created and added before that entry's subsettings are
                // reset.
                Init(true);
            }
        }
    }
}
