/*
 * Debug settings page for switching the active EFA configuration and the map GIS configuration,
 * setting or clearing a fake location, toggling fake flight mode and remote test URLs for booking
 * on demand, opening logs, showing the notification device token and forcing a crash. OnAppearing
 * refills the pickers and switches from ProfileManager and GlobalDataManager each time the page is
 * shown, and the event handlers write changes straight back to those stores. The fake location is
 * a round trip: typing asks the StopFinderPageController for suggestions, and a chosen suggestion
 * comes back through OnCommandTriggered, which converts its coordinates and stores the position.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Maps;
using Com.Evletro.Common.Maps.GIS;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Template.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Location;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Companion.Controller.Page;
using Com.Evletro.Companion.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Com.Evletro.Common.Commands;

namespace Com.Evletro.Companion.Template.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DebugMenuPage : EvletroContentPage, PageControllerListener
    {
        /// <summary>
        /// Static and shared by every instance, but its buttons are built only in the constructor,
        /// so entries added later show up only on pages constructed afterwards; each factory runs
        /// on every tap of its button.
        /// </summary>
        public static readonly List<Tuple<string, Func<EvletroContentPage>>> AdditionalPages = new List<Tuple<string, Func<EvletroContentPage>>>();

        /// <summary>
        /// Name of the chosen GIS configuration in GlobalDataManager; when it is removed, the
        /// picker shows the "Default" entry.
        /// </summary>
        private const string KEY_ACTIVE_GISCONFIGURATION = "KEY_ACTIVE_GISCONFIGURATION";

        public StopFinderPageController StopFinderPageController => _stopfinderPageController;
        private readonly StopFinderPageController _stopfinderPageController = new StopFinderPageController(false) { UsageType = StopFinderPageController.USAGETYPE_DEBUG, DoNotUpdateHistory = true };


        public DebugMenuPage()
        {
            InitializeComponent();
            BindingContext = this;
            // On UWP the navigation bar is hidden and the page's own title area is shown instead;
            // other platforms show the page Title.
            if (Xamarin.Forms.Device.RuntimePlatform == "UWP")
            {
                NavigationPage.SetHasNavigationBar(this, false);
                TitleArea.IsVisible = true;
            }
            else
            {
                Title = "Debug Menu";
            }

            // The page is the controller's listener, so selected suggestions reach
            // OnCommandTriggered.
            StopFinderPageController.ControllerListener = this;

            foreach (var pair in AdditionalPages)
            {
                var btn = new Button()
                {
                    Text = pair.Item1,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // Since C# 5 each foreach iteration has its own pair, so each button pushes the
                // page from its own entry.
                btn.Command = new Command(() =>
                {
                    NavigationManager.Instance.PushAsync(pair.Item2(), false, false);
                });
                ButtonsLayout.Children.Add(btn);
            }

            InitAutomationProperties();
        }

        private void InitAutomationProperties()
        {
            TitleLabel.SetAutomationProperties("DebugMenuPage.Label.Title");
            LogsButton.SetAutomationProperties("DebugMenuPage.Button.Logs");
            CrashButton.SetAutomationProperties("DebugMenuPage.Button.Crash");
            OverviewStackLayout.SetAutomationProperties("DebugMenuPage.Picker.EfaConfigSelection");
            FakeFlightModeLabel.SetAutomationProperties("DebugMenuPage.Label.FakeFlightMode");
            FakeFlightModeSwitch.SetAutomationProperties("DebugMenuPage.Switch.FakeFlightMode");
            DeleteFakeLocationButton.SetAutomationProperties("DebugMenuPage.Button.DeleteFakeLocation");
            FakeLocation.SetAutomationProperties("DebugMenuPage.Label.FakeLocation");
            FakeLocationEntry.SetAutomationProperties("DebugMenuPage.Entry.FakeLocation");
            RootLayout.SetAutomationProperties("DebugMenuPage.Root");
            BookingOnDemandUseRemoteTestUrlsLabel.SetAutomationProperties("DebugMenuPage.Label.BookingOnDemandUseRemoteTestUrls");
            BookingOnDemandUseRemoteTestUrlsSwitch.SetAutomationProperties("DebugMenuPage.Switch.BookingOnDemandUseRemoteTestUrls");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            FillEfaConfigSelection();
            FillMapGISConfigurationSelection();
            // When no fake location is stored, the entry and the delete button are left as they
            // are.
            if (ProfileManager.Instance.GetFakeLocation() != null)
            {
                FakeLocationEntry.Text = ProfileManager.Instance.GetFakeLocation().Label;
                DeleteFakeLocationButton.IsVisible = true;
            }
            // OnAppearing runs on every appearance, so removing before adding keeps exactly one
            // subscription.
            FakeLocationEntry.TextChanged -= FakeLocationEntry_TextChanged;
            FakeLocationEntry.TextChanged += FakeLocationEntry_TextChanged;

            // A missing key counts as off; the cast expects the bool written by
            // FakeFlightModeSwitch_OnToggled.
            FakeFlightModeSwitch.IsToggled = GlobalDataManager.Instance.HasGlobalValue("FakeFlightModeEnabled") && (bool)GlobalDataManager.Instance.GetGlobalValue("FakeFlightModeEnabled");
            BookingOnDemandUseRemoteTestUrlsSwitch.IsToggled = GlobalDataManager.Instance.HasGlobalValue(Keys.Debug_BookingOnDemandUseRemoteTestUrls) && (bool)GlobalDataManager.Instance.GetGlobalValue(Keys.Debug_BookingOnDemandUseRemoteTestUrls);

            // The token row is shown only when a notification profile base URL is configured and
            // the token is non-empty.
            if (CompanionAppConfig.Instance.Companion_Notification_Profile_BaseUrl != null)
            {
                string deviceToken = global::Evletro.Companion.CloudMessaging.CompanionNotificationManager.Instance.GetNotificationProfile().DeviceToken;
                if (!string.IsNullOrEmpty(deviceToken))
                {
                    FirebaseToken.Text = deviceToken;
                    FirebaseTokenLayout.IsVisible = true;
                }
            }
            
        }

        void LogsButton_Clicked(object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new LogPage());
        }

        void FirebaseTokenHint_OnToggled(object sender, ToggledEventArgs e)
        {
            FirebaseToken.IsVisible = e.Value;
        }

        void CrashButton_Clicked(object sender, System.EventArgs e)
        {
            EvletroLogger.e("Forcing a crash");

            // The divisor is a variable because a constant zero divisor does not compile; at
            // runtime the integer division throws DivideByZeroException, so the log line after it
            // is never reached.
            int denominator = 0;
        int crashtest = 1 / denominator;
            EvletroLogger.e($"{crashtest}");
        }


       

        /// <summary>
        /// Picker positions follow the enumeration order of the EfaConfigs keys; for keys [A, B, C]
        /// with B active, index 1 is selected, and when no key matches, index 0 is selected.
        /// </summary>
        void FillEfaConfigSelection()
        {
            EfaConfigSelection.Items.Clear();
            var selectedIndex = 0;
            var itemCount = 0;
            foreach (var configKey in AppConfig.Instance.EfaConfigs.Keys)
            {
                EfaConfigSelection.Items.Add(configKey);
                if (configKey.Equals(ProfileManager.Instance.GetActiveEfaKey()))
                {
                    selectedIndex = itemCount;
                }
                itemCount++;
            }
            EfaConfigSelection.SelectedIndex = selectedIndex;
        }

        void EfaConfigSelection_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // -1 means nothing is selected, as in a freshly cleared picker, so there is no key to
            // store.
            if (EfaConfigSelection.SelectedIndex == -1)
            {
                return;
            }
            var selectedConfigKey = EfaConfigSelection.Items[EfaConfigSelection.SelectedIndex];
            ProfileManager.Instance.SetActiveEfaKey(selectedConfigKey);
        }

        /// <summary>
        /// "Default" is always at index 0, so remote configurations start at index 1; remote keys
        /// [X, Y] with X stored give items [Default, X, Y] and index 1, and when no key equals the
        /// stored value, Default stays selected.
        /// </summary>
        void FillMapGISConfigurationSelection()
        {
            GISConfigurationSelection.Items.Clear();

            int selectedIndex = 0;
            GISConfigurationSelection.Items.Add("Default");
            int itemCount = 1;
            
            if (AppConfig.Instance.Map_Remote_GISConfigurations != null)
            {
                foreach (var c in AppConfig.Instance.Map_Remote_GISConfigurations)
                {
                    GISConfigurationSelection.Items.Add(c.Key);
                    if (c.Key.Equals(GlobalDataManager.Instance.GetGlobalValue(KEY_ACTIVE_GISCONFIGURATION)))
                    {
                        selectedIndex = itemCount;
                    }
                    itemCount++;
                }
            }
            GISConfigurationSelection.SelectedIndex = selectedIndex;
        }

        void GISConfigurationSelection_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (GISConfigurationSelection.SelectedIndex == -1)
            {
                return;
            }
            // Default removes the stored name and passes null to UpdateGisConfig.
            if(GISConfigurationSelection.SelectedIndex == 0)
            {
                GlobalDataManager.Instance.RemoveGlobalValue(KEY_ACTIVE_GISCONFIGURATION);
                CommonMapHandler.UpdateGisConfig(null);
                return;
            }
            // The name is matched back to its configuration entry; if no key matches, nothing is
            // stored or updated.
            var selectedConfigName = GISConfigurationSelection.Items[GISConfigurationSelection.SelectedIndex];
            if (AppConfig.Instance.Map_Remote_GISConfigurations != null)
            {
                foreach (var config in AppConfig.Instance.Map_Remote_GISConfigurations)
                {
                    if (config.Key.Equals(selectedConfigName))
                    {
                        GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(KEY_ACTIVE_GISCONFIGURATION, selectedConfigName);
                        CommonMapHandler.UpdateGisConfig(config);
                        return;
                    }
                }
            }
        }

        void DeleteFakeLocationButton_Clicked(object sender, System.EventArgs e)
        {
            // Clearing the text raises TextChanged, but the handler ignores empty text, so no
            // suggestion is requested.
            FakeLocationEntry.Text = "";
            ProfileManager.Instance.RemoveFakeLocation();
            DeleteFakeLocationButton.IsVisible = false;
        }

        void FakeLocationEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty text sends no request, which covers clearing the entry.
            if (e.NewTextValue.Length > 0)
            {
                StopFinderPageController.RequestOdvSuggest(e.NewTextValue);
            } 
        }

        /// <summary>
        /// Only ITEM_SELECTED commands are handled. The selected Odv's coordinates are transformed
        /// out of its map's coordinate system, and element 0 of the result is used as longitude and
        /// element 1 as latitude.
        /// </summary>
        public void OnCommandTriggered(PageController source, EvletroCommand cmd)
        {
            if (cmd.CommandAction.Equals(EvletroCommandAction.ITEM_SELECTED))
            {
                var odv = (global::Com.Evletro.Common.Efa.Basic.Odv)cmd.GetParameter(EvletroCommandParameter.ODV);
                double[] srcCoords = new double[] { odv.CoordX, odv.CoordY };
                double[] targetCoords;
                Mdv.CoordTrafo.CoordTrafo.Instance.Transform(odv.MapName, srcCoords, out targetCoords);
                var pos = new EvletroPosition() { Label = odv.Name, Latitude = targetCoords[1], Longitude = targetCoords[0] };
                ProfileManager.Instance.UpdateFakeLocation(pos);
                // The handler is detached while the chosen name is written in, so the name itself
                // does not start another suggestion request.
                FakeLocationEntry.TextChanged -= FakeLocationEntry_TextChanged;
                FakeLocationEntry.Text = odv.Name;
                FakeLocationEntry.TextChanged += FakeLocationEntry_TextChanged;
                DeleteFakeLocationButton.IsVisible = true;
            }
        }

        void FakeFlightModeSwitch_OnToggled(object sender, ToggledEventArgs e)
        {
            // Stored under the same key that OnAppearing reads to set the switch.
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("FakeFlightModeEnabled", e.Value);
        }

        

        void BookingOnDemandUseRemoteTestUrlsSwitch_OnToggled(object sender, ToggledEventArgs e)
        {
         // Stored as a bool under the key that OnAppearing reads back for this switch.
         GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(Keys.Debug_BookingOnDemandUseRemoteTestUrls, e.Value);
        }
    }
}
