/*
 * Builds the app's root master-detail page and routes startup, sidebar and back-button navigation
 * through the shared NavigationManager. The constructor registers the page, creates the sidebar,
 * and opens either the stored opening page or, on first start, the configured default plus a
 * picker. It then queues startup dialogs (tariff-zone hint, terms, analytics consent) and
 * subscribes to app start and resume messages for the version-requirement dialog.
 * _openingPageSideBarEntry is filled by UpdateOpeningPageEntry and then read by GoToOpeningPage
 * and OnBackButtonPressed. _showSidebarOnAppstart is set inside GoToOpeningPage and read
 * afterwards by the constructor, so that order matters.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Xamarin.Forms;
using System.Linq;
using Com.Evletro.Common.Util.Location;
using Com.Evletro.Common.Util.Location.Providers;
using Com.Evletro.Common.UserEngagement;
using Com.Evletro.Companion.Util;
using Com.Evletro.Common.Util.Basic;
using I18n = Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util.Analytics;
using Com.Evletro.Common.Analytics;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Sharing;

namespace Com.Evletro.Companion.Template.Page
{
    /// <summary>
    /// Acts as the app's master-detail root: the constructor hands the instance to
    /// NavigationManager, and the back-button logic reads the navigation stack of Detail.
    /// </summary>
    public class MainPage : MasterDetailPage, IEvletroMasterDetailPage
    {
        /// <summary>
        /// Set to true only by GoToOpeningPage when the stored opening page is SIDEBAR. The
        /// constructor reads it once, after the opening-page branch has run.
        /// </summary>
        private bool _showSidebarOnAppstart;
        /// <summary>
        /// Current sidebar page, replaced by SetMasterPage and ResetMasterPage; the presented-state
        /// handler and refreshSidebar forward calls to whichever instance is current.
        /// </summary>
        private MasterPage _masterPage;
        /// <summary>
        /// Sidebar entry matching the stored opening-page tag, or null when none matches;
        /// UpdateOpeningPageEntry recomputes it before each read.
        /// </summary>
        private AppConfig.SidebarMenuEntry _openingPageSideBarEntry;

        public MainPage()
        {
            // Sets this page's own direction from Layout_RTL; the sidebar's direction is set
            // separately when it is created.
            UpdateFlowDirection();

            //Initializing the NavigationManager
            NavigationManager.Instance.MainPageType = GetType();

            // Creates _masterPage before the IsPresentedChanged subscription, whose handler
            // dereferences it.
            SetMasterPage();
            MasterBehavior = MasterBehavior.Default;

            // Registration comes before the SwitchToSection calls further down in the constructor.
            NavigationManager.Instance.MasterDetailPage = this;

            IsPresentedChanged += MainPage_IsPresentedChanged;

            SetValue(AutomationProperties.NameProperty, I18n.I18n.Get("Accessibility_AppMenu"));

            //clear navigation stack for language changes etc.
            NavigationManager.Instance.ClearNavigationStack();

            // An existing "OpeningPage" setting means this is not the first start, so the stored
            // choice is honoured.
            if (ProfileManager.Instance.HasAppSetting("OpeningPage"))
            {
                string openingPage = ProfileManager.Instance.GetAppSetting("OpeningPage").ToString();
                GoToOpeningPage(openingPage);
            }
            else
            {
                // On first start the configured default is stored and shown, then the picker is
                // offered; a choice made there overwrites "OpeningPage".
                ProfileManager.Instance.AddAppSetting("OpeningPage", CompanionAppConfig.Instance.OpeningScreenFirstAppStart);
                NavigationManager.Instance.SwitchToSection(CompanionAppConfig.Instance.OpeningScreenFirstAppStart);
                CreateOpeningPageDialog();
            }

            // Must follow the opening-page branch, because GoToOpeningPage is what sets the flag.
            // On first start the flag stays false and the drawer is closed.
            if (_showSidebarOnAppstart)
            {
                IsPresented = true;
            }
            else
            {
                IsPresented = false;
            }

            // Messages for user with language dependend decisions
            HandleOtherNotifications();

            // Enable usage of Firebase Analytics
            HandleAnalyticsDialog();

            // Subscribe to OnAppStart to check version requirements
            MessagingCenter.Subscribe<Application>(this, "OnAppStart", (sender) =>
            {
                // The dialog runs only when the current mode is not None. The resume subscription
                // below repeats the same check on every resume.
                if (VersionRequirementsManager.Instance.CurrentDialogMode != DialogMode.None)
                {
                    HandleVersionVerificationDialog();
                }
            });

            // Subscribe to OnAppResume to check version requirements on every app resume.
            MessagingCenter.Subscribe<Application>(this, "OnAppResume", (sender) =>
            {
                if (VersionRequirementsManager.Instance.CurrentDialogMode != DialogMode.None)
                {
                    HandleVersionVerificationDialog();
                }
            });
        }

        /// <summary>
        /// Shows the version hint and acts once it is dismissed. Denied closes the app through the
        /// platform ICloseApplication, if one is registered. Once records that the hint was shown.
        /// Any other mode only shows the alert.
        /// </summary>
        private void HandleVersionVerificationDialog()
        {
            MainThreadHelper.InvokeOnMainThread(async () =>
            {
                await this.DisplayAlert(I18n.I18n.Get("Hint"), I18n.I18n.Get("VersionRequirementDialog_Description"), I18n.I18n.Get("Confirm"));
                if (VersionRequirementsManager.Instance.CurrentDialogMode == DialogMode.Denied)
                {
                    var closer = DependencyService.Get<ICloseApplication>();
                    if (closer != null)
                    {
                        closer.CloseApplication();
                    }
                }
                else if (VersionRequirementsManager.Instance.CurrentDialogMode == DialogMode.Once)
                {
                    //Mark hint dialog as shown
                    VersionRequirementsManager.Instance.SetHintShown(true);
                }
            });
        }

        /// <summary>
        /// Resolves a stored opening-page tag to a section and falls back to
        /// OpeningScreenFirstAppStart whenever the tag cannot be used. Example: "TRIPS_MAP" saves
        /// TripOpeningPage = "Map" and switches to the TRIPS section.
        /// </summary>
        private void GoToOpeningPage(string openingPage)
        {
            // Must run first, because the TicketPage branch below reads the refreshed
            // _openingPageSideBarEntry.
            UpdateOpeningPageEntry(openingPage);

            // One-shot override: the flag is removed as it is used, so only this call skips the
            // stored preference and shows the default.
            if (GlobalDataManager.Instance.HasGlobalValue(Keys.IgnoreStartupPageMechanism))
            {
                GlobalDataManager.Instance.RemoveGlobalValue(Keys.IgnoreStartupPageMechanism);
                NavigationManager.Instance.SwitchToSection(CompanionAppConfig.Instance.OpeningScreenFirstAppStart);
                return;
            }

            // LASTUSED reopens "LastUsedPage" only if that tag is listed in
            // OpeningPageValidLastUsedTags. Because of short-circuiting, SwitchToSection is called
            // only for listed tags, and a false result falls back to the default.
            if (openingPage.Equals(AppConfig.SidebarMenuEntry.LASTUSED))
            {
                if (ProfileManager.Instance.HasAppSetting("LastUsedPage"))
                {
                    string lastUsedPageTag = ProfileManager.Instance.GetAppSetting("LastUsedPage").ToString();
                    if (!AppConfig.Instance.OpeningPageValidLastUsedTags.Contains(lastUsedPageTag) || !NavigationManager.Instance.SwitchToSection(lastUsedPageTag))
                    {
                        NavigationManager.Instance.SwitchToSection(CompanionAppConfig.Instance.OpeningScreenFirstAppStart);
                        return;
                    }
                }
                else
                {
                    NavigationManager.Instance.SwitchToSection(CompanionAppConfig.Instance.OpeningScreenFirstAppStart);
                    return;
                }
            }
            else if (openingPage.Equals(AppConfig.SidebarMenuEntry.SIDEBAR))
            {
                // The default section stays behind the drawer; the flag makes the constructor open
                // the drawer afterwards.
                NavigationManager.Instance.SwitchToSection(CompanionAppConfig.Instance.OpeningScreenFirstAppStart);
                _showSidebarOnAppstart = true;
            }
            else if (_openingPageSideBarEntry != null && _openingPageSideBarEntry.PageType.Equals(typeof(TicketPage)) && Device.RuntimePlatform == Device.Android)
            {
                // On Android the ticket page is pushed modally over the default section instead of
                // being switched to as a section, and it receives the entry's Bundle. The push is
                // not awaited.
                NavigationManager.Instance.SwitchToSection(CompanionAppConfig.Instance.OpeningScreenFirstAppStart);
                EvletroContentPage evletroContentPage = (EvletroContentPage)Activator.CreateInstance(_openingPageSideBarEntry.PageType);
                evletroContentPage.Bundle = _openingPageSideBarEntry.Bundle;
                Navigation.PushModalAsync(evletroContentPage);
            }
            else
            {
                // TRIPS_MAP has no section of its own. It is rewritten to TRIPS, with a global
                // value telling that page to start on its map.
                if (openingPage.Equals(AppConfig.SidebarMenuEntry.TRIPS_MAP))
                {
                    GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("TripOpeningPage", "Map");
                    openingPage = AppConfig.SidebarMenuEntry.TRIPS;
                }
                // Unknown tags, or tags the manager refuses, land on the default section.
                if (!NavigationManager.Instance.SwitchToSection(openingPage))
                {
                    NavigationManager.Instance.SwitchToSection(CompanionAppConfig.Instance.OpeningScreenFirstAppStart);
                }
            }
        }

        /// <summary>
        /// Runs only when the analytics tool is Firebase, compared case-insensitively. The consent
        /// dialog is tied to the app version: the key "AnalyticsInitDialogShown_" plus VersionName
        /// marks it as handled. Example: under version 2.3 with UseAnalytics "0" and no such key,
        /// the dialog appears again.
        /// </summary>
        private void HandleAnalyticsDialog()
        {
            if (!"Firebase".Equals(AppConfig.Instance.AnalyticsTool, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            MainThreadHelper.InvokeOnMainThread(async () =>
            {
                IDeviceAndAppInfo deviceAndAppInfo = DependencyService.Get<IDeviceAndAppInfo>(DependencyFetchTarget.NewInstance);
                string[] appSettingKeys = ProfileManager.Instance.GetAppSettingKeys();

                bool showDialog = true;
                // Any stored value other than the string "1" counts as disabled, so users who
                // already enabled analytics are never asked again.
                bool analyticsEnabled = "1".Equals(ProfileManager.Instance.GetAppSetting("UseAnalytics"));
                foreach (string key in appSettingKeys)
                {
                    if (key.Equals("AnalyticsInitDialogShown_" + deviceAndAppInfo.VersionName))
                    {
                        showDialog = false;
                    }
                }

                // Removes every leftover "AnalyticsInitDialogAccepted_" setting, whatever version
                // suffix it carries.
                foreach (string key in appSettingKeys)
                {
                    if (key.StartsWith("AnalyticsInitDialogAccepted_"))
                    {
                        ProfileManager.Instance.RemoveAppSetting(key);
                    }
                }

                if (showDialog && !analyticsEnabled)
                {
                    bool accepted = await DisplayAlert(null, I18n.I18n.Get("Analytics_EnableDialog_Description"), I18n.I18n.Get("Analytics_EnableDialog_Yes"), I18n.I18n.Get("Analytics_EnableDialog_No"));
                    // The choice is stored before the events are tracked, and both a dialog event
                    // and a user-tracking event record the answer.
                    ProfileManager.Instance.AddAppSetting("UseAnalytics", accepted ? "1" : "0");
                    AnalyticsManager.Instance.TrackEvent(accepted ? AnalyticsEvents.ANALYTICS_DIALOG_CONFIRMED : AnalyticsEvents.ANALYTICS_DIALOG_NOTCONFIRMED);
                    AnalyticsManager.Instance.TrackUserTrackingEvent(accepted ? AnalyticsUserTrackingEvents.TRACKING_ACCEPTED : AnalyticsUserTrackingEvents.TRACKING_DECLINED);
                }

                // Marked for this version even when the dialog was skipped, so later starts of the
                // same version skip it.
                ProfileManager.Instance.AddAppSetting("AnalyticsInitDialogShown_" + deviceAndAppInfo.VersionName, "1");

                if (AppConfig.Instance.UseUserTrackingAnalyticsEvents)
                {
                    // With user-tracking events enabled, starts a single coarse location request
                    // with a 20-second timeout. Its result is not used here.
                    EvletroLocationManager locationManager = new EvletroLocationManager(new OfficialAndLEBeaconLocationProvider());
                    locationManager.GetLocationOnce(EvletroDesiredAccuracy.COARSE, TimeSpan.FromSeconds(20));
                }
            });
        }

        /// <summary>
        /// Dialogs are awaited one after another on the main thread, so the tariff-zone hint always
        /// comes before the terms dialog.
        /// </summary>
        private void HandleOtherNotifications()
        {
            MainThreadHelper.InvokeOnMainThread(async () =>
            {
                // Show hint if the tariff zones were reset
                if (GlobalDataManager.Instance.HasGlobalValue("TariffZonesValidity"))
                {
                    await this.DisplayAlert(I18n.I18n.Get("Information"), I18n.I18n.Get("Settings_TariffZonesReset"), I18n.I18n.Get("Confirm"));
                    // Cleared only after the alert is dismissed, so the hint returns if the app
                    // ends while it is showing.
                    GlobalDataManager.Instance.RemoveGlobalValue("TariffZonesValidity");
                }

                // Show AGB Dialog
                if (I18n.I18n.Has("AGB_Dialog_Description") && !ProfileManager.Instance.HasAppSetting("AGBShown"))
                {
                    // Shown only when a localized description exists, and only once per profile;
                    // the title falls back to "Information" when no specific title is defined.
                    await this.DisplayAlert(I18n.I18n.Has("AGB_Dialog_Title") ? I18n.I18n.Get("AGB_Dialog_Title") : I18n.I18n.Get("Information"), I18n.I18n.Get("AGB_Dialog_Description"), I18n.I18n.Get("Ok"));
                    ProfileManager.Instance.AddAppSetting("AGBShown", "1");
                }
            });
        }

        /// <summary>
        /// Offers the user a choice of opening page on first start, unless "SkipOpeningPageDialog"
        /// is set; that flag is read here but not removed. Each configured tag is labelled with
        /// "OpeningPageDialog_&lt;tag&gt;" if such a text exists, otherwise with
        /// "Sidebar_&lt;tag&gt;".
        /// </summary>
        private void CreateOpeningPageDialog()
        {
            if (GlobalDataManager.Instance.HasGlobalValue("SkipOpeningPageDialog"))
            {
                return;
            }

            List<string> availableActions = new List<string>();
            List<string> allOpeningPages = AppConfig.Instance.OpeningPageList;
            Dictionary<string, string> openingPagesDictionary = new Dictionary<string, string>();
            foreach (var page in allOpeningPages)
            {
                // Labels become dictionary keys, so two tags with the same label make Add throw
                // ArgumentException.
                string openingPageDialogPrefix = "OpeningPageDialog_";
                string sidebarPrefix = "Sidebar_";
                if (I18n.I18n.Has(openingPageDialogPrefix + page))
                {
                    openingPagesDictionary.Add(I18n.I18n.Get(openingPageDialogPrefix + page), page);
                }
                else
                {
                    openingPagesDictionary.Add(I18n.I18n.Get(sidebarPrefix + page), page);
                }
            }
            // Nothing is shown when no opening pages are configured.
            if (openingPagesDictionary.Count > 0)
            {
                foreach (KeyValuePair<string, string> kvPair in openingPagesDictionary)
                {
                    availableActions.Add(I18n.I18n.Get(kvPair.Key));
                }
                // Cancel is appended as the last button.
                availableActions.Add(I18n.I18n.Get("Cancel"));

                MainThreadHelper.InvokeOnMainThread(async () =>
                {
                    // The cancel and destruction buttons are null, so every choice, including
                    // Cancel, appears in the button list. A null answer means the sheet was
                    // dismissed.
                    var answer = await this.DisplayActionSheet(I18n.I18n.Get("OpeningPageDialog_Title"), null, null, availableActions.ToArray());
                    if (answer == null || answer.Equals(I18n.I18n.Get("Cancel")))
                    {
                        return;
                    }
                    foreach (KeyValuePair<string, string> kvPair in openingPagesDictionary)
                    {
                        // Uses the same I18n.Get(kvPair.Key) transform that produced the button
                        // texts, so the selected text matches its entry.
                        if (answer.Equals(I18n.I18n.Get(kvPair.Key)))
                        {
                            string tag = kvPair.Value;
                            ProfileManager.Instance.AddAppSetting("OpeningPage", tag);
                            AnalyticsManager.Instance.TrackUserTrackingEvent(AnalyticsUserTrackingEvents.HOME_SCREEN_SELECTED);
                            // LASTUSED, SIDEBAR and the default need no navigation now, because
                            // the constructor already switched to the default section.
                            if (!tag.Equals(AppConfig.SidebarMenuEntry.LASTUSED) && !tag.Equals(CompanionAppConfig.Instance.OpeningScreenFirstAppStart) && !tag.Equals(AppConfig.SidebarMenuEntry.SIDEBAR))
                            {
                                AppConfig.SidebarMenuEntry myEntry = null;
                                // The loop does not break, so the last matching entry wins. For
                                // TRIPS_MAP the TRIPS entry is chosen.
                                foreach (AppConfig.SidebarMenuEntry entry in CompanionAppConfig.Instance.SidebarMenu_Entries)
                                {
                                    if (tag.Equals(entry.Key))
                                    {
                                        myEntry = entry;
                                    }
                                    if (tag.Equals(AppConfig.SidebarMenuEntry.TRIPS_MAP) && entry.Key.Equals(AppConfig.SidebarMenuEntry.TRIPS))
                                    {
                                        myEntry = entry;
                                    }
                                }
                                // Same Android rule as in GoToOpeningPage: the ticket page opens
                                // modally over the default section.
                                if (myEntry.PageType.Equals(typeof(TicketPage)) && Device.RuntimePlatform == Device.Android)
                                {
                                    NavigationManager.Instance.SwitchToSection(CompanionAppConfig.Instance.OpeningScreenFirstAppStart);
                                    EvletroContentPage evletroContentPage = (EvletroContentPage)Activator.CreateInstance(myEntry.PageType);
                                    evletroContentPage.Bundle = myEntry.Bundle;
                                    await Navigation.PushModalAsync(evletroContentPage);
                                }
                                else if (tag.Equals(AppConfig.SidebarMenuEntry.TRIPS_MAP))
                                {
                                    GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("TripOpeningPage", "Map");
                                    NavigationManager.Instance.SwitchToSection(AppConfig.SidebarMenuEntry.TRIPS);
                                }
                                else
                                {
                                    NavigationManager.Instance.SwitchToSection(tag);
                                }
                            }

                            // Choosing SIDEBAR opens the drawer right away instead of waiting for
                            // the next start.
                            if (tag.Equals(AppConfig.SidebarMenuEntry.SIDEBAR))
                            {
                                IsPresented = true;
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Finds the first sidebar entry whose Key equals the tag, or the TRIPS entry when the tag
        /// is TRIPS_MAP. It resets the field to null first, so an unmatched tag does not leave a
        /// stale entry behind.
        /// </summary>
        private void UpdateOpeningPageEntry(string openingPage)
        {
            _openingPageSideBarEntry = null;
            foreach (AppConfig.SidebarMenuEntry entry in CompanionAppConfig.Instance.SidebarMenu_Entries)
            {
                if (entry.Key.Equals(openingPage))
                {
                    _openingPageSideBarEntry = entry;
                    break;
                }
                else
                {
                    if (entry.Key.Equals(AppConfig.SidebarMenuEntry.TRIPS) && openingPage.Equals(AppConfig.SidebarMenuEntry.TRIPS_MAP))
                    {
                        _openingPageSideBarEntry = entry;
                        break;
                    }
                }
            }
        }

        #region Master Page Stuff

        /// <summary>
        /// Creates the sidebar with the configured direction and routes its selections to
        /// MasterPage_OnItemSelected.
        /// </summary>
        private void SetMasterPage()
        {
            _masterPage = new MasterPage();
            _masterPage.FlowDirection = AppConfig.Instance.Layout_RTL ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            _masterPage.OnItemSelected += MasterPage_OnItemSelected;
            Master = _masterPage;
        }

        /// <summary>
        /// Resets the masterpage, should be called if a language change occurs or the sidebar content has otherwise changed
        /// </summary>
        public void ResetMasterPage()
        {
            ((MasterPage)Master).OnItemSelected -= MasterPage_OnItemSelected;
            // The handler was removed from the old Master first, so selections from the discarded
            // sidebar no longer reach this page. The cast assumes Master is still a MasterPage.
            _masterPage = new MasterPage();
            _masterPage.FlowDirection = AppConfig.Instance.Layout_RTL ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            _masterPage.OnItemSelected += MasterPage_OnItemSelected;
            Master = _masterPage;
        }

        /// <summary>
        /// Tells the sidebar whether it is shown. On opening, it also hides the soft keyboard if it
        /// is up; each call fetches a new IKeyboardHelper instance.
        /// </summary>
        private void MainPage_IsPresentedChanged(object sender, EventArgs e)
        {
            if (IsPresented)
            {
                _masterPage.OnIsPresented();

                if (DependencyService.Get<IKeyboardHelper>(DependencyFetchTarget.NewInstance).KeyboardIsShown())
                {
                    DependencyService.Get<IKeyboardHelper>(DependencyFetchTarget.NewInstance).HideKeyboard();
                }
            }
            else
            {
                _masterPage.OnIsNotPresented();
            }
        }

        /// <summary>
        /// Routes a sidebar tap, and the first matching case wins: the ticket page modally on
        /// Android, an external app, an email, or otherwise a user-engagement hit and a
        /// SwitchToSection call with the entry's Bundle. The drawer is closed afterwards in every
        /// case.
        /// </summary>
        private void MasterPage_OnItemSelected(object sender, MasterPageItemView view)
        {
            AppConfig.SidebarMenuEntry entry = view.Entry;
            // Unlike the opening-page branches, this one checks PageType for null, so entries
            // without a page type fall through to the later cases.
            if (entry.PageType != null && entry.PageType.Equals(typeof(TicketPage)) && Device.RuntimePlatform == Device.Android)
            {
                EvletroContentPage evletroContentPage = (EvletroContentPage)Activator.CreateInstance(entry.PageType);
                evletroContentPage.Bundle = entry.Bundle;
                Navigation.PushModalAsync(evletroContentPage);
            }
            else if (entry.Key.Equals(AppConfig.SidebarMenuEntry.EXTERNAL_APP))
            {
                // Entries keyed EXTERNAL_APP must be ExternalAppSidebarMenuEntry instances, or
                // this cast throws InvalidCastException.
                AppConfig.ExternalAppSidebarMenuEntry entry_external = (AppConfig.ExternalAppSidebarMenuEntry)entry;
                IOpenExternalApp openExternalApp = DependencyService.Get<IOpenExternalApp>();
                
                MainThreadHelper.InvokeOnMainThread(async () =>
                {
                    if (openExternalApp != null)
                    {   
                        // Android uses the intent action and package name; other platforms use the
                        // App Store link and the iOS app name.
                        string intentOrLink = Device.RuntimePlatform == Device.Android ? entry_external.IntentAction : entry_external.AppStoreLink;
                        string packageOrAppName = Device.RuntimePlatform == Device.Android ? entry_external.PackageName : entry_external.AppNameIOS;
                        // Launch gets the same arguments whether the app is installed or the user
                        // agrees to the store prompt. Without a registered IOpenExternalApp, the
                        // tap does nothing.
                        if (await openExternalApp.CheckExternalAppIsInstalled(intentOrLink, packageOrAppName))
                        {
                            openExternalApp.Launch(intentOrLink, packageOrAppName, null);
                        }
                        else if (await Application.Current.MainPage.DisplayAlert(I18n.I18n.Get("ExternalApp_OpenStore_Title"), I18n.I18n.Get("ExternalApp_OpenStore_Text"), I18n.I18n.Get("Confirm"), I18n.I18n.Get("Cancel")))
                        {
                            openExternalApp.Launch(intentOrLink, packageOrAppName, null);
                        }
                    }
                });
            }
            else if (entry is AppConfig.SendEmailSidebarMenuEntry)
            {
                AppConfig.SendEmailSidebarMenuEntry sendEmailSidebarEntry = (AppConfig.SendEmailSidebarMenuEntry)entry;
                MainThreadHelper.InvokeOnMainThread(async () =>
                {
                    // Opens an email draft from the entry's address, subject and content, using a
                    // new ISharingService instance.
                    DependencyService.Get<ISharingService>(DependencyFetchTarget.NewInstance).ShareViaEmail(sendEmailSidebarEntry.Address, sendEmailSidebarEntry.Subject, sendEmailSidebarEntry.Content);
                });
            }
            else
            {
                // handle user engagement hits
                HandleUserEngagement(entry.Key);
                // switch page
                NavigationManager.Instance.SwitchToSection(entry.Key, entry.Bundle);
            }

            //we need to delay the closure a bit, because the page could be still under construction
            if (Device.RuntimePlatform == Device.Android)
            {
                // On Android the drawer closes 50 ms later, via a background delay and then back
                // on the main thread. Other platforms close it immediately.
                Task.Run(async () =>
                {
                    await Task.Delay(50);
                    MainThreadHelper.InvokeOnMainThread(() =>
                    {
                        IsPresented = false;
                    });
                });
            }
            else
            {
                IsPresented = false;
            }
        }

        /// <summary>
        /// Records a hit only for the four listed tags; any other tag records none. The
        /// message-of-the-day setup runs for every tag.
        /// </summary>
        private void HandleUserEngagement(string tag)
        {
            if (AppConfig.SidebarMenuEntry.INTERACTIVEMAP.Equals(tag))
            {
                UserEngagementManager.Instance.HitTag(UserEngagementTags.SIDEBAR_INTERACTIVEMAP_SELECTED);
            }
            else if (AppConfig.SidebarMenuEntry.LINES.Equals(tag))
            {
                UserEngagementManager.Instance.HitTag(UserEngagementTags.SIDEBAR_LINESPAGE_SELECTED);
            }
            else if (AppConfig.SidebarMenuEntry.DEPARTURES.Equals(tag))
            {
                UserEngagementManager.Instance.HitTag(UserEngagementTags.SIDEBAR_DEPARTUREPAGE_SELECTED);
            }
            else if (AppConfig.SidebarMenuEntry.INFO.Equals(tag))
            {
                UserEngagementManager.Instance.HitTag(UserEngagementTags.SIDEBAR_INFOPAGE_SELECTED);
            }

            InitMessageOfTheDay(tag);
        }

        private void InitMessageOfTheDay(string tag)
        {
            // Runs only when the sidebar message of the day is enabled in AppConfig.
            if (AppConfig.Instance.MessageOfTheDay_Sidebar)
            {
                DependencyService.Get<global::Evletro.Companion.Util.ISidebarMessageOfTheDay>().InitSidebarMessageOfTheDay(tag);
            }
        }

        #endregion

        /// <summary>
        /// Returns true on every path, so the platform never performs its own back action; the
        /// result of base.OnBackButtonPressed is ignored.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // suppress back button
            if (GlobalDataManager.Instance.HasGlobalValue(Keys.SupressOnBackPressed))
            {
                // Returning true reports the press as handled and skips all logic below,
                // including the OnBackPressed message.
                return true;
            }
            // mainPage is this and is never null, so the null test below only acts through the
            // MapBottomViewIsOpen check.
            MainPage mainPage = this;
            int navigationStackCount = mainPage.Detail.Navigation.NavigationStack.Count;
            // While the map bottom view is open, the close and opening-page logic is skipped, but
            // OnBackPressed is still sent.
            if (mainPage != null && !GlobalDataManager.Instance.HasGlobalValue(Keys.MapBottomViewIsOpen))
            {
                // The constructor has already ensured that "OpeningPage" exists; the entry is
                // refreshed because the setting may have changed since.
                string openingPage = ProfileManager.Instance.GetAppSetting("OpeningPage").ToString();
                UpdateOpeningPageEntry(openingPage);
                // Any exception here is swallowed, so the OnBackPressed message below is still
                // sent.
                try
                {
                    // Treats the user as already on the opening page in three cases: a LASTUSED
                    // setting at stack root, a current page of the entry's type, or a TicketPage
                    // entry at stack root. Example: with DEPARTURES stored and its page showing,
                    // the close dialog appears.
                    if ((openingPage.Equals(AppConfig.SidebarMenuEntry.LASTUSED) && navigationStackCount == 1) || _openingPageSideBarEntry?.PageType == NavigationManager.Instance.CurrentPage.GetType() || (navigationStackCount == 1 && _openingPageSideBarEntry?.PageType == typeof(TicketPage))) //Page onBack is the same you can just close the app
                    {
                        ShowCloseAppDialog();
                    }
                    else if ((navigationStackCount == 1 && !Device.RuntimePlatform.Equals(Device.UWP)) || (navigationStackCount == 1))
                    { //go back to the app opening page
                        // The condition on the previous line amounts to navigationStackCount == 1,
                        // so at stack root on any other page, back returns to the opening page.
                        // Deeper stacks get only the message and the base call.
                        GoToOpeningPage(openingPage);

                        // With SIDEBAR, a first back press opens the drawer. A press while it is
                        // already open offers to close the app, and the drawer is set open either
                        // way.
                        if (openingPage.Equals(AppConfig.SidebarMenuEntry.SIDEBAR))
                        {
                            if (IsPresented)
                            {
                                ShowCloseAppDialog();
                            }
                            IsPresented = true;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            // Sent after the page's own handling, so subscribers see the state that results from
            // it.
            MessagingCenter.Send<object>(this, "OnBackPressed");
            base.OnBackButtonPressed();

            return true;
        }

        /// <summary>
        /// Asks for confirmation only when ShowCloseAppDialog is enabled, otherwise closes at once;
        /// without a registered ICloseApplication nothing happens.
        /// </summary>
        private void ShowCloseAppDialog()
        {
            MainThreadHelper.InvokeOnMainThread(async () =>
            {
                if (AppConfig.Instance.ShowCloseAppDialog)
                {
                    bool answer = await this.DisplayAlert(null, I18n.I18n.Get("AreYouSureYouWantToExit"), I18n.I18n.Get("Confirm"), I18n.I18n.Get("Cancel"));
                    if (answer)
                    {
                        var closer = DependencyService.Get<ICloseApplication>();
                        if (closer != null)
                        {
                            closer.CloseApplication();
                        }
                    }
                }
                else
                {
                    var closer = DependencyService.Get<ICloseApplication>();
                    if (closer != null)
                    {
                        closer.CloseApplication();
                    }
                }
            });
        }

        public void UpdateFlowDirection()
        {
            // Affects only this page; the sidebar's direction is set in SetMasterPage and
            // ResetMasterPage.
            FlowDirection = AppConfig.Instance.Layout_RTL ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        }

        public void refreshSidebar()
        {
            // Forwards to the current sidebar instance, which ResetMasterPage may have replaced.
            _masterPage.refreshSidebar();
        }
    }
}
