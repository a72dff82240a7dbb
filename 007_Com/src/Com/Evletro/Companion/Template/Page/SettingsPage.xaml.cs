/*
 * Rebuilds the page's list of setting-group views each time it appears or is navigated to, and can
 * scroll to a group or open a picker named by the navigation bundle. OnNavigatedTo reads
 * "settingsSubPage" or "subSetting" from Bundle into two target fields, clears Bundle, then calls
 * Init, and OnAppearing also calls Init. Init clears the layout, adds each group's view, makes
 * hierarchical groups open a detail page on tap, and appends a debug-unlock grid. The toolbar's
 * reset button asks for confirmation and then calls Init with resetSettings true, which restores
 * the defaults.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Analytics;
using Com.Evletro.Common.Efa.Views.Settings;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Analytics;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.Views.Settings;
using Com.Evletro.Companion.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Com.Evletro.Companion.Template.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : EvletroContentPage
    {

        /// <summary>
        /// Holds the matched subsetting so the delayed callback in ScrollToElement can call Open on
        /// it. Open is resolved at run time, so it works on any of the three accepted picker types.
        /// </summary>
        private dynamic _settingPicker;
        /// <summary>
        /// Matched case-insensitively against group titles. It is built as "SettingsGroup_" plus
        /// the bundle value, so "Display" becomes "SettingsGroup_Display".
        /// </summary>
        private string _startingSubpage = "";
        private string _startingSubsetting = "";

        public SettingsPage() : base()
        {
            _analyticsPageName = "SettingsPage";

            InitializeComponent();
            InitAutomationProperties();
        }

        private void InitAutomationProperties()
        {
            RootScrollView.SetAutomationProperties("SettingsPage.ScrollView.Root");
        }

        protected virtual void Init(bool resetSettings)
        {
            // Init does nothing when the layout is absent, so the target fields and Bundle stay as
            // they are.
            if (this.SettingsLayout is null)
            {
                return;
            }

            this.SettingsLayout.Children.Clear();
            // Cleared so that a picker found by an earlier Init is not opened again after a
            // rebuild.
            _settingPicker = null;
            List<ISettingsGroup> settings = SettingsHelper.GetSettings();
            View elementToDisplay = null;

            foreach (ISettingsGroup entry in settings)
            {
                View view = entry.GetView();
                if (view != null)
                {
                   // Navigate to specified Setting/Group
                   if (entry.Title.ToLower().Equals(this._startingSubpage.ToLower()))
                   {
                        elementToDisplay = view;
                   }

                   // The search stops once a picker is found, so only the first matching key
                   // counts. A later group whose title matches still replaces elementToDisplay.
                   if (string.IsNullOrEmpty(_startingSubsetting) == false && _settingPicker == null)
                   {
                        foreach (ISettingsType child in entry.GetSubsettings())
                        {
                            if (child.Key.ToLower().Equals(_startingSubsetting.ToLower()))
                            {
                                // The runtime type must match exactly, so a subclass does not
                                // qualify. A key match of any other type is ignored and the search
                                // goes on.
                                if (child.GetType() == typeof(SettingsPicker) || child.GetType() == typeof(SettingsPickerLanguage)  || child.GetType() == typeof(global::Evletro.Companion.Efa.Views.Settings.SettingsPickerOpeningPages))
                                {
                                    elementToDisplay = view;
                                    this._settingPicker = child;
                                    break;
                                }
                            }
                        }
                   }

                   if (entry.Mode.Equals("hierarchicalMode"))
                   {
                       var recognizer = new TapGestureRecognizer();
                       // Each lambda captures its own entry, so every recognizer opens the detail
                       // page of its own group. The push is animated on iOS only.
                       recognizer.Tapped += (a, d) =>
                       {
                           Navigation.PushAsync(new SettingsDetailPage((entry as SettingsGroup).GetSettingsGroupDetail(),
                               I18n.Get((entry as SettingsGroup).Title)), Device.RuntimePlatform == Device.iOS);
                       };
                       view.GestureRecognizers.Add(recognizer);
                   }
                   this.SettingsLayout.Children.Add(view);
                }

                // This runs for every group, including those whose view is null. A group with null
                // subsettings is skipped, and the remaining groups are still added and reset.
                if (resetSettings)
                {
                    List<ISettingsType> setSettings = entry.GetSubsettings();
                    // Skipping here also skips ResetCustomSettings for this group. For every other
                    // group it runs once per group, so it can run several times in one reset.
                    if (setSettings is null) continue;
                    foreach (var types in setSettings)
                    {
                        types.SetToDefaultValue();
                    }
                    AppConfig.Instance.SettingsPageCustomizer.ResetCustomSettings();
                }
            }

            if (elementToDisplay != null)
            {
                ScrollToElement(elementToDisplay);
            }

            // A new lock grid is created on each rebuild and kept out of the accessibility tree.
            // Unlocking it pushes DebugMenuPage.
            var lockGrid = new DebugMenuLockGrid();
            lockGrid.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
            lockGrid.OnUnlocked += LockGrid_OnUnlocked;
            this.SettingsLayout.Children.Add(lockGrid);
        }

        /// <summary>
        /// Waits one second and then opens the stored picker, if there is one, before scrolling to
        /// the element. Returning false makes the timer fire only once.
        /// </summary>
        async void ScrollToElement(Element element)
        {
            try
            {
                // Timer to wait before scrolling, because otherwise RootScrollView can be null
                Device.StartTimer(TimeSpan.FromSeconds(1), () => {
                    if (this._settingPicker != null)
                    {
                        this._settingPicker.Open();
                    }
                    RootScrollView.ScrollToAsync(element, ScrollToPosition.Start, true);
                    return false;
                });
            }
            catch (Exception e)
            {
                EvletroLogger.e("Failed to scroll to element in SettingsPage: " + e);
            }
        }

        private void LockGrid_OnUnlocked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new DebugMenuPage());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Init(false);
            
            AnalyticsManager.Instance.TrackUserTrackingEvent(AnalyticsUserTrackingEvents.SETTINGS);
        }

        public override void OnNavigatedTo(NavigationMode mode, Type previousPageType)
        {
            base.OnNavigatedTo(mode, previousPageType);

            // Cleared on every navigation so that the target from an earlier visit is not reused
            // when the new Bundle has none.
            this._startingSubpage = "";
            this._startingSubsetting = "";

            if (Bundle != null)
            {
                if (Bundle.HasValue("settingsSubPage"))
                {
                    // "PushNotification" matches in any letter case. It targets the app-settings
                    // group and also pushes NotificationPage.
                    if (((string)Bundle.GetObject("settingsSubPage")).ToLower().Equals("PushNotification".ToLower()))
                    {
                        this._startingSubpage = "SettingsGroup_AppSettings";
                        NavigationManager.Instance.PushAsync(new NotificationPage(), false, false);
                    }
                    else
                    {
                        this._startingSubpage = "SettingsGroup_" + (string)Bundle.GetObject("settingsSubPage");
                    }
                    
                }
                else if (Bundle.HasValue("subSetting"))
                {
                    this._startingSubsetting = (string)Bundle.GetObject("subSetting");
                }

                // Bundle is cleared so its values are used only once.
                Bundle = null;
            }
            
            Init(false);
        }

        protected override void UpdateToolbar()
        {
            this.ToolbarItems.Clear();
            // The reset button appears only when the config flag is set. The toolbar is cleared
            // first, so the button is never added twice.
            if (AppConfig.Instance.Settings_ShowResetAllButton)
            {
                var toolbarItem = new ToolbarItem(I18n.Get("Settings_Reset_All"),
                    ImageHelper.GetIconPath("toolbar_reset_settings"), () =>
                    {
                        AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.SETTINGS_RESET_ALL);
                        ResetSettings();
                    }, ToolbarItemOrder.Primary, 0);
                toolbarItem.SetAutomationProperties("SettingsPage.Toolbar.ResetAll", I18n.Get("Settings_Reset_All"));
                this.ToolbarItems.Add(toolbarItem);
            }
            
        }
        async void ResetSettings()
        {
            var success = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(
                I18n.Get("Settings_Reset_Title"),
                I18n.Get( "Settings_Reset_All"),
                I18n.Get("Confirm"),
                I18n.Get("Cancel"));

            // Cancel leaves everything as it is. Confirm rebuilds the layout and resets every
            // group's subsettings to their defaults.
            if (success)
            {
                Init(true);
            }
        }
        }
}
