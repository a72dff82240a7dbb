/*
 * Builds a page that lists notification rules. It has an entry that opens NotificationDetailPage
 * to add a rule and a switch that turns all push notifications on or off.
 * NotificationPageController supplies the Notifications list and the subscription count, and it
 * reports back through OnCommandTriggered, which refreshes the list, reverts the switch after a
 * failed toggle, or shows a snackbar. The switch state is stored as the NotificationsEnabled app
 * setting ("1" or "0") and is rebuilt from that setting and the OS permission on every navigation
 * to the page. The _ignoreToggleChanged flag lets code change the switch without the Toggled
 * handler acting on it.
 */
using Com.Evletro.Companion.Controller.Page;
using Com.Evletro.Common.Analytics;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Analytics;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Xamarin.Forms;
using Evletro.Companion.CloudMessaging;
using Evletro.Companion.Util;
using static Evletro.Companion.CloudMessaging.CompanionNotificationManager;
using Com.Evletro.Companion.Util;
using Com.Evletro.Common.Profile;

namespace Com.Evletro.Companion.Template.Page
{
    public class NotificationPage : EvletroAnchorPage, PageControllerListener
    {
        Label _noRuleSetLabel;
        ListView _listView;
        Switch _allNotificationSwitch;
        StackLayout _notificationView;
        Label _noNotificationView;
        /// <summary>
        /// Code sets this just before it assigns IsToggled itself, and the next Toggled event
        /// clears it and returns, so a programmatic revert is not handled as a user action.
        /// </summary>
        bool _ignoreToggleChanged;


        private NotificationPageController PageController { get; set; }

        public NotificationPage() : base()
        {
            Title = I18n.Get("Title_PushNotificationPage");
            _analyticsPageName = "NotificationPage";
            BackgroundColor = Color.White;
            // The controller gets this page as its listener, so its commands arrive at
            // OnCommandTriggered, and it must exist before UpdateListView reads its Notifications.
            PageController = new NotificationPageController(this);
            UpdateListView();
        }

        void UpdateListView()
        {
            // Relies on _listView having been built by InitNotificationListView already; the list
            // still stays hidden until UpdateNotificationViewVisibility shows it.
            _listView.ItemsSource = PageController.Notifications;
        }

        /// <summary>
        /// Stacks, top to bottom, the add-rule row, a separator, and the wrapper that holds the
        /// switch, the empty-state label and the list.
        /// </summary>
        protected override View CreatePageLayout()
        {
            StackLayout layout = new StackLayout();

            // Adding views
            layout.Children.Add(GetAddNewRuleView());
            layout.Children.Add(GetHorizontSeparator());
            layout.Children.Add(GetNotifiactionWrapper());
            return layout;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

			// Tracked on every appearance of the page, not only the first one.
			AnalyticsManager.Instance.TrackUserTrackingEvent(AnalyticsUserTrackingEvents.PUSH_SERVICE);
		}

        void UpdateNotificationViewVisibility()
        {
            // A positive count shows the list and hides the empty-state label, and zero does the
            // reverse, so exactly one of the two is visible.
            if (PageController.GetNotificationLineSubscriptionCount() > 0)
            {
                _listView.IsVisible = true;
                _noNotificationView.IsVisible = false;
            }
            else
            {
                _listView.IsVisible = false;
                _noNotificationView.IsVisible = true;
            }
        }

        View GetNotifiactionWrapper()
        {
            // The single star-height row lets the wrapped StackLayout fill the height left below
            // the add-rule row.
            Grid grid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Order matters: SetNotificationView adds _noNotificationView as a child, so the label
            // has to be created first.
            SetNoNotificationView();
            SetNotificationView();

            // Only _notificationView goes into the grid; the empty-state label and the list are
            // its children.
            grid.Children.Add(_notificationView);

            return grid;
        }

        void SetNoNotificationView()
        {
            // Starts hidden, and UpdateNotificationViewVisibility shows it when the subscription
            // count is zero.
            _noNotificationView = new Label
            {
                VerticalOptions = LayoutOptions.Start,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                Text = I18n.Get("NotificationPage_No_Notification_Set"),
                Margin = EvletroThickness.Thickness(16, 16, 16, 16),
                IsVisible = false
            };
            _noNotificationView.SetAutomationProperties(
                            "NotificationPage.View.NoNotificationView"
                            );
        }

        void SetNotificationView()
        {
            _notificationView = new StackLayout();
            _notificationView.SetAutomationProperties(
                            "NotificationPage.View.NotificationView"
                            );
            _notificationView.Children.Add(GetDisableAllNotificationsView());
            _notificationView.Children.Add(GetHorizontSeparator());
            _notificationView.Children.Add(_noNotificationView);

            InitNotificationListView();
            _notificationView.Children.Add(_listView);
        }

        View GetDisableAllNotificationsView()
        {
            Grid grid = new Grid { Padding = new Thickness(16, 16, 16, 16) };
            grid.SetAutomationProperties(
                "NotificationPage.View.DisableAllNotifications"
                );
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            Label descriptionLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                Text = I18n.Get("NotificationPage_Disable_All_Notifications")
            };

            // Shown only when the app config flag enables the subtitle.
            Label subTitleLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                Text = I18n.Get("NotificationPage_Disable_All_Notifications_Subtitle"),
                IsVisible = CompanionAppConfig.Instance.NotifcationPage_ShowDisableButtonSubtitle,
            };

            descriptionLabel.SetAutomationProperties(
                "NotificationPage.View.DisableAllNotifications.Label.DisableAndEnable"
            );

            _allNotificationSwitch = new Switch();
            _allNotificationSwitch.SetAutomationProperties(
                "NotificationPage.View.DisableAllNotifications.Switch.DisableAndEnable"
            );
            // Every change of IsToggled, from the user or from code, reaches
            // AllNotificationSwitch_Toggled.
            _allNotificationSwitch.Toggled += AllNotificationSwitch_Toggled;

            grid.Children.Add(descriptionLabel, 0, 0);
            grid.Children.Add(subTitleLabel, 0, 1);
            // The switch sits in column 1 of row 0, beside the description, while the subtitle
            // takes column 0 of row 1.
            grid.Children.Add(_allNotificationSwitch, 1, 0);

            return grid;
        }

        async void AllNotificationSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            // Consumes the one-shot flag, so an event caused by a programmatic change is dropped
            // and the flag is reset.
            if (_ignoreToggleChanged)
            {
                _ignoreToggleChanged = false;
                return;
            }

            //-------------Check if the user has given the permission for notification
            var isPermissionGiven = await DependencyService.Get<IPermissionManager>(DependencyFetchTarget.NewInstance).CheckAndAskForPermission(new EvletroPermission("Notification", "Notification", "null", ""));

            // Only switching on is blocked by a missing permission, and switching off goes ahead.
            // The revert sets the flag first so the Toggled event it causes is ignored, and
            // nothing is stored.
            if (!isPermissionGiven && _allNotificationSwitch.IsToggled)
            {
                SetSnackbar(I18n.Get("PermissionDenied_Description_Notification"), EvletroSnackbar.SnackbarDuration.Long);
                _ignoreToggleChanged = true;
                _allNotificationSwitch.IsToggled = false;
                return;
            }

            // Subscribing/unsubscribing is only possible when a notification profile with an id exists
            // and the switch differs from the current state. The app setting is stored in any case.
            if(CompanionNotificationManager.Instance.GetNotificationProfile() != null
                && !string.IsNullOrEmpty(CompanionNotificationManager.Instance.GetNotificationProfile().ProfileId)
                && _allNotificationSwitch.IsToggled != CompanionNotificationManager.Instance.IsPushNotificationEnabled())
            {
                // If this fails, a TOGGLE_NOTIFICATION_FAILED command flips the switch back in
                // OnCommandTriggered.
                PageController.HandleAllNotificationSwitchToggle(_allNotificationSwitch.IsToggled);
            }

            // Stored even when no profile id exists or the state already matched, so OnNavigatedTo
            // can restore the user's choice.
            ProfileManager.Instance.AddAppSetting("NotificationsEnabled", _allNotificationSwitch.IsToggled ? "1" : "0");
        }

        View GetAddNewRuleView()
        {
            Grid grid = new Grid { Padding = new Thickness(16, 16, 16, 16) };
            grid.SetAutomationProperties(
                            "NotificationPage.View.NewRule"
                            );
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            // Each tap creates a new NotificationDetailPage, and the push is not awaited.
            tapGestureRecognizer.Tapped += (s, e) => NavigationManager.Instance.PushAsync(new NotificationDetailPage(), false);
            grid.GestureRecognizers.Add(tapGestureRecognizer);

            Image addImage = new Image
            {
                HeightRequest = 20,
                WidthRequest = 20,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Source = ImageHelper.GetImageSource("notification_add", true)
            };
            addImage.SetAutomationProperties(
                            "NotificationPage.Image.NewRule"
                            );

            Label newRuleLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                Text = I18n.Get("NotificationPage_Add_New_Rule"),
                Margin = EvletroThickness.Thickness(16, 0, 0, 0),
            };
            newRuleLabel.SetAutomationProperties(
                "NotificationPage.Label.NewRule"
                );
            grid.Children.Add(addImage, 0, 0);
            grid.Children.Add(newRuleLabel, 1, 0);

            return grid;
        }

        View GetHorizontSeparator()
        {
            // A gray Label one unit high serves as the divider line.
            Label horizontalSeparator = new Label { HeightRequest = 1, BackgroundColor = Color.Gray };
            horizontalSeparator.SetAutomationProperties(
                "NotificationPage.View.Separator"
                );
            return horizontalSeparator;
        }

        void InitNotificationListView()
        {
            // Starts hidden and without ItemsSource; the constructor and UPDATEHISTORY commands
            // fill it, and HasUnevenRows lets each row take its own height.
            _listView = new ListView(ListViewCachingStrategy.RetainElement)
            {
                HasUnevenRows = true,
                IsGroupingEnabled = false,
                IsPullToRefreshEnabled = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = DataTemplateManager.Instance.NotificationViewDataTemplate,
                IsVisible = false
            };
            _listView.SetAutomationProperties(
                "NotificationPage.ListView.Notifications"
                );
        }

        void InitNoNotificationView()
        {
            _noRuleSetLabel = new Label
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                Text = I18n.Get("Notification_NoRuleSet"),
                Margin = EvletroThickness.Thickness(16, 16, 16, 16),
                IsVisible = false
            };
            _noRuleSetLabel.SetAutomationProperties(
                "NotificationPage.Label.NoRuleSet"
                );
        }

        public async override void OnNavigatedTo(NavigationMode mode, System.Type previousPageType)
        {
            base.OnNavigatedTo(mode, previousPageType);
            // Asks the controller to reload notifications on every navigation to this page.
            PageController.UpdateNotifications();
            var isPermissionGiven = await DependencyService.Get<IPermissionManager>(DependencyFetchTarget.NewInstance).CheckAndAskForPermission(new EvletroPermission("Notification", "Notification", "null", ""));
            //Set this because in the Android when we checkAndAskForPermission, we jump to setting page and perform permission process
            //So we need to refresh notification switch when user come back from setting page
            if (_allNotificationSwitch != null)
            {
                // No flag is set here, so if the value changes, the Toggled handler runs and
                // checks permission again. Example: permission is granted and no setting is
                // stored, so the default "1" applies and the switch turns on; if permission is
                // refused, it turns off whatever is stored.
                _allNotificationSwitch.IsToggled = isPermissionGiven && "1".Equals(ProfileManager.Instance.GetAppSetting("NotificationsEnabled", "1"));
            }            
        }

        /// <summary>
        /// Command Triggered by an action (EvletroCommand)
        /// </summary>
        public void OnCommandTriggered(PageController source, EvletroCommand cmd)
        {
            // Every branch runs its work through MainThreadHelper, because each one changes views.
            if (cmd.CommandAction.Equals(EvletroCommandAction.UPDATEHISTORY))
            {
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    // Choose DataTemplateManager for NotificationView to reset hidden TextCells to 0 height
                    _listView.ItemTemplate = DataTemplateManager.Instance.NotificationViewDataTemplate;
                    _listView.ItemsSource = PageController.Notifications;
                    UpdateNotificationViewVisibility();
                });
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.TOGGLE_NOTIFICATION_FAILED))
            {
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    if (_allNotificationSwitch != null)
                    {
                        // Set before the flip so that the Toggled handler ignores this revert
                        // instead of trying the subscription again.
                        _ignoreToggleChanged = true;
                    }
                    _allNotificationSwitch.IsToggled = !_allNotificationSwitch.IsToggled;

                    // Stores the reverted state so that the saved setting matches the switch
                    // again.
                    ProfileManager.Instance.AddAppSetting("NotificationsEnabled", _allNotificationSwitch.IsToggled ? "1" : "0");

                    // The snackbar text comes as a parameter under the SHOW_SNACKBAR key; without
                    // it, no message is shown.
                    if (cmd.HasParameter(EvletroCommandAction.SHOW_SNACKBAR))
                    {
                        string response = (string)cmd.GetParameter(EvletroCommandAction.SHOW_SNACKBAR);

                        SetSnackbar(response, EvletroSnackbar.SnackbarDuration.Long);
                    }
                });
            }
            else if(cmd.CommandAction.Equals(EvletroCommandAction.SHOW_SNACKBAR))
             {
                // A standalone message request: the same parameter key carries the text, and a
                // command without it changes nothing.
                MainThreadHelper.InvokeOnMainThread(() =>
                 {
                     if (cmd.HasParameter(EvletroCommandAction.SHOW_SNACKBAR))
                     {
                         string response = (string)cmd.GetParameter(EvletroCommandAction.SHOW_SNACKBAR);
         
                         SetSnackbar(response, EvletroSnackbar.SnackbarDuration.Long);
                     }
                 });
             }
        }
    }
}
