/*
 * Builds the side menu page. The constructor may create a personal area view, then fills
 * MasterPageLayout with a top spacer, a header and a scrolling list of menu entries. Config
 * decides whether the personal area sits above that scroll view or at the top of its list. A tap
 * on an entry goes to an external ticket page, the system launcher, a browser, or subscribers of
 * OnItemSelected. The public OnIsPresented and OnIsNotPresented pair refreshing the personal area
 * when the menu opens with removing its location listeners when it closes, and refreshSidebar
 * rebuilds all content.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Evletro.Companion.Views;
using System.Collections.Generic;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.I18n;
using Evletro.Companion.Util;
using Xamarin.Forms.Shapes;
using Com.Evletro.Companion.Views;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.Analytics;
using Com.Evletro.Common.Util.Analytics;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Views.Effects;
using Com.Evletro.Common.Util.Helpers;
using Evletro.Companion.CloudMessaging;
using Evletro.Companion.CloudMessaging.Model;
using Evletro.Companion.Template.Page;
using Com.Evletro.Companion.Template.Sidebar;
using Com.Evletro.Companion.Util;
using Com.Evletro.Companion.Efa.Views.PersonalArea;
using Xamarin.Essentials;

namespace Com.Evletro.Companion.Template.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterPage : ContentPage
    {
        /// <summary>
        /// Stays null unless the constructor's config check creates it, so every use checks for
        /// null first.
        /// </summary>
        private PersonalAreaView _personalAreaView;

        /// <summary>
        /// Raised only for entries that none of the tap handler's special cases catch; sender is
        /// this page and the argument is the tapped item view.
        /// </summary>
        public event EventHandler<MasterPageItemView> OnItemSelected;

        /// <summary>
        /// Tracks the open event in analytics, focuses the page, then refreshes the personal area
        /// if one exists.
        /// </summary>
        public void OnIsPresented()
        {
            AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.SIDEBARMENU_OPENED);

            this.Focus();

            if (_personalAreaView != null)
            {
                _personalAreaView.Refresh();
            }
        }

        /// <summary>
        /// Only removes the personal area's location listeners; nothing else is torn down.
        /// </summary>
        public void OnIsNotPresented()
        {
            if (_personalAreaView != null)
            {
                _personalAreaView.RemoveLocationListeners();
            }
        }

        public MasterPage()
        {
            InitializeComponent();

            // Any one of three settings is enough: disruption display on, a non-zero ODV maximum,
            // or ticketing configured. This must run before AddContentToScrollView, which reads
            // the field.
            if (AppConfig.Instance.PersonalArea_ShowDisruption || (AppConfig.Instance.PersonalArea_MaxNumberOfOdvs != 0) || (AppConfig.Instance.EvletroTicketingConfig != null))
            {
                _personalAreaView = PersonalAreaView.CreateInstance();
            }

            AddContentToScrollView();

            Icon = (FileImageSource)ImageHelper.GetImageSource("menu_icon", true);

            Title = I18n.Get("app_name");
        }

        private View CreateUpperPadding()
        {
            // Starts at zero height, so on non-iOS platforms it is an empty placeholder.
            BoxView backgroundView = new BoxView() { HeightRequest = 0, HorizontalOptions = LayoutOptions.FillAndExpand };

            if (Device.RuntimePlatform == Device.iOS)
            {
                IDeviceAndAppInfo appInfo = DependencyService.Get<IDeviceAndAppInfo>(DependencyFetchTarget.GlobalInstance);

                // Padding for home button and notch
                backgroundView.HeightRequest = (appInfo.HasNotch) ? 40 : 19.99;

                // PrimaryColor is read unconditionally; StatusBarBackgroundColor replaces it only
                // when that resource exists.
                Color color = (Color)Application.Current.Resources["PrimaryColor"];
                if (Application.Current.Resources.ContainsKey("StatusBarBackgroundColor"))
                {
                    color = (Color)Application.Current.Resources["StatusBarBackgroundColor"];
                }

                backgroundView.BackgroundColor = color;
            }

            return backgroundView;
        }

        /// <summary>
        /// Every entry awaits its hint first. The branches are then tried in order: ticket shop
        /// key, additional page opened externally, modal browser entry, and finally the event.
        /// </summary>
        async void MasterPageItemView_Tapped(object sender, EventArgs e)
        {
            MasterPageItemView view = (MasterPageItemView)sender;
            Com.Evletro.Common.Util.AppConfig.SidebarMenuEntry entry = view.Entry;
            await entry.ShowHintOnSelection();

            if (entry.Key.Equals(AppConfig.SidebarMenuEntry.EXTERNALTICKETSHOP))
            {
                await this.Navigation.PushModalAsync(new ExternalTicketPage());
            } else if (entry is AppConfig.AdditionalPageSidebarMenuEntry addSidebarEntry && addSidebarEntry.OpenExternally)
            {
                Dictionary<string, string> urlDict;

                // If either platform key exists, only the current platform's key is read. If only
                // the other platform's key is set, urlDict is null and the check below returns.
                if (entry.Bundle.HasValue(Keys.URL_KEY_ANDROID) || entry.Bundle.HasValue(Keys.URL_KEY_IOS))
                {
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        urlDict = entry.Bundle.GetValue(Keys.URL_KEY_IOS, default(Dictionary<string, string>));
                    }
                    else
                    {
                        urlDict = entry.Bundle.GetValue(Keys.URL_KEY_ANDROID, default(Dictionary<string, string>));
                    }
                }
                else
                {
                    urlDict = entry.Bundle.GetValue(Keys.URL_KEY, default(Dictionary<string, string>));
                }

                // The dictionary maps language codes to URLs. A missing dictionary, a missing
                // current language or a null URL logs an error and returns without opening
                // anything.
                if (urlDict == null || !urlDict.ContainsKey(I18n.LANGUAGE) || urlDict[I18n.LANGUAGE] == null)
                {
                    EvletroLogger.e("WebPage has no url to load !");
                    return;
                }

                // Hands the URL to the platform's default handler via Launcher.
                await Launcher.OpenAsync(urlDict[I18n.LANGUAGE]);
            } else if (entry is AppConfig.ModalBrowserSidebarMenuEntry modalEntry)
            {
                Dictionary<string, string> urlDict = entry.Bundle.GetValue(Keys.URL_KEY, default(Dictionary<string, string>));

                if (urlDict == null || !urlDict.ContainsKey(I18n.LANGUAGE) || urlDict[I18n.LANGUAGE] == null)
                {
                    EvletroLogger.e("WebPage has no url to load !");
                    return;
                }

                // Uses Browser instead of Launcher and only reads the generic URL key, not the
                // platform keys.
                await Xamarin.Essentials.Browser.OpenAsync(urlDict[I18n.LANGUAGE]);
            }
            else if (OnItemSelected != null)
            {
                // With no subscribers, a tap on a regular entry does nothing beyond the hint.
                OnItemSelected.Invoke(this, view);
            }
        }

        private void AddContentToScrollView()
        {
            // Clearing first lets refreshSidebar call this again without duplicating children. The
            // order is spacer, header, optional personal area, then the menu.
            MasterPageLayout.Children.Clear();

            MasterPageLayout.Children.Add(CreateUpperPadding());
            MasterPageLayout.Children.Add(SidebarHeaderView.CreateInstance());

            // The personal area appears in exactly one place: here when the flag is false, or
            // inside the scroll list when it is true.
            if (!AppConfig.Instance.SidebarMenu_AddPersonalAreaToScrollView && _personalAreaView != null)
            {
                MasterPageLayout.Children.Add(_personalAreaView);
            }

            MasterPageLayout.Children.Add(CreateSidebarMenuLayout());

        }

        public void refreshSidebar()
        {
			EvletroLogger.e("MASTERPAGE - RERESH");
            // Creates a new header and new item views, but re-adds the same _personalAreaView
            // instance.
            AddContentToScrollView();
        }

        private View CreateSidebarMenuLayout()
        {
            StackLayout listLayout = new StackLayout();

            if (_personalAreaView != null && AppConfig.Instance.SidebarMenu_AddPersonalAreaToScrollView)
            {
                listLayout.Children.Add(_personalAreaView);
            }


            // One recognizer is shared by all item views; the handler tells them apart by sender.
            TapGestureRecognizer tapRecognizer = new TapGestureRecognizer();
            tapRecognizer.Tapped += new System.EventHandler(MasterPageItemView_Tapped);


            foreach (Com.Evletro.Common.Util.AppConfig.SidebarMenuEntry entry in CompanionAppConfig.Instance.SidebarMenu_Entries)
            {
                if (!entry.HasMetConditionToShow())
                {
                    continue;
                }

                MasterPageItemView itemView = MasterPageItemView.CreateInstance();
                // For a key "Settings", the title resource is "Sidebar_Settings", the subtitle is
                // "Sidebar_Settings_Subtitle" and the icon name is "sidebar_settings".
                itemView.Init(I18n.Get("Sidebar_" + entry.Key), I18n.Get("Sidebar_" + entry.Key + "_Subtitle"), "sidebar_" + entry.Key.ToLower(), entry);
                itemView.GestureRecognizers.Add(tapRecognizer);
                listLayout.Children.Add(itemView);
            }

            // The version footer always follows the visible entries.
            listLayout.Children.Add(MasterPageItemView.CreateInstance().VersionNumber());

            // A label with this id is added only when GetNotificationProfileId finds one.
            string notificationProfileId = GetNotificationProfileId();

            if (notificationProfileId != null)
            {
                Label pushDeviceId = new Label() { TextColor = (Color)Xamarin.Forms.Application.Current.Resources["SidebarMenuPrimaryTextColor"] };
                pushDeviceId.Margin = EvletroThickness.Thickness(16, 0, 16, 16);
                pushDeviceId.Text = "Push DeviceID: " + notificationProfileId;

                listLayout.Children.Add(pushDeviceId);
            }

            ScrollView view = new ScrollView() { Orientation = ScrollOrientation.Vertical, VerticalOptions = LayoutOptions.FillAndExpand };
            view.SetAutomationProperties("MasterPage.View.MenuScrollView", I18n.Get("Accessibility_AppMenu"));

            // Notched iPhones get a 40 bottom margin, matching the 40 top spacer from
            // CreateUpperPadding.
            if (Device.iOS == Device.RuntimePlatform && DependencyService.Get<IDeviceAndAppInfo>(DependencyFetchTarget.GlobalInstance).HasNotch)
            {
                view.Margin = EvletroThickness.Thickness(0, 0, 0, 40);
            }

            // Turns on the scroll effect with overscroll disabled.
            ScrollViewEffect.SetIsEnabled(view, true);
            ScrollViewEffect.SetIsOverscrollEnabled(view, false);
            view.Content = listLayout;

            return view;
        }

        private string GetNotificationProfileId()
        {
            // The profile's id wins over InfoCenterPushId. Empty strings count as missing, and
            // null is returned when neither is set.
            CompanionNotificationProfile profile = CompanionNotificationManager.Instance.GetNotificationProfile();

            if (profile != null && !string.IsNullOrEmpty(profile.ProfileId))
            {
                return profile.ProfileId;
            }
            else if (!string.IsNullOrEmpty(AppConfig.Instance.InfoCenterPushId))
            {
                return AppConfig.Instance.InfoCenterPushId;
            }

            return null;
        }
    }

    /// <summary>
    /// Holds a title, an icon source and a target type, with no behavior; MasterPage does not use
    /// it.
    /// </summary>
    public class MasterPageItem
    {
        public string Title { get; set; }
        public string IconSource { get; set; }

        public Type TargetType
        {
            get; set;
        }
    }
}
