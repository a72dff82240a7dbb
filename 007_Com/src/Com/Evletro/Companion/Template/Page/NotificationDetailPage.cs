/*
 * Lets the user set up a push notification subscription for one transit line, choosing the line,
 * the weekdays and a daily time window. The line is chosen on a separate LinesPage, which returns
 * it under the "NotificationLine" key of GlobalDataManager. OnNavigatedTo reads that key and fills
 * the selected-line view, and OnNavigatedFrom removes it. Save stays disabled until a line is set.
 * On save, the times and days are encoded as integers and a NotificationLineSubscription is built.
 * A background permission check then either subscribes the line or reports failure, and the
 * success or failure callbacks update the UI on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Com.Evletro.Common.Analytics;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Analytics;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.Views.Effects;
using Evletro.Companion.Controller.Page;
using Evletro.Companion.CloudMessaging;
using Evletro.Companion.CloudMessaging.Http;
using Evletro.Companion.CloudMessaging.Model;
using Xamarin.Forms;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Extensions;

namespace Com.Evletro.Companion.Template.Page
{
    /// <summary>
    /// Builds its content in the CreatePageLayout override and syncs the selected line through the
    /// navigation hooks.
    /// </summary>
    public class NotificationDetailPage : EvletroAnchorPage
    {
        /// <summary>
        /// Index i-1 holds the switch for day key i (1 to 7), in creation order rather than
        /// on-screen order, and GetBitmaskForDays relies on exactly that indexing.
        /// </summary>
        private List<Switch> _daySwitchList;
        private Label _selectedLineLabel;
        private Image _selectedLineImage;
        /// <summary>
        /// Stays null until OnNavigatedTo finds a line in the global store, and while it is null
        /// the save handler does nothing.
        /// </summary>
        private Line _line;

        public Line Line
        {
            // Null assignments are ignored, so a chosen line can be replaced but never cleared,
            // and the save button is then never disabled again. The setter dereferences
            // _saveButton, so it needs InitSaveButton to have run through CreatePageLayout first,
            // or it throws.
            set
            {
                if (value != null)
                {
                    _line = value;
                    _saveButton.IsEnabled = true;
                }
            }
            get { return _line; }
        }

        private EvletroButton _saveButton;
        private TimePicker _fromTimePicker;
        private TimePicker _toTimePicker;

        /// <summary>
        /// Base spacing unit for all section paddings and margins, and also the source of
        /// GetGeneralPadding's values.
        /// </summary>
        private int _defaultPadding = 20;

        private NotificationDetailPageController _pageController;

        public NotificationDetailPage()
        {
            Init();
        }

        /// <summary>
        /// The controller is only used by the save flow to show and hide the please-wait indicator.
        /// </summary>
        private void Init()
        {
            Title = I18n.Get("Title_PushNotificationDetailPage");
            _analyticsPageName = "NotificationDetailPage";

            BackgroundColor = Color.White;
            _pageController = new NotificationDetailPageController();
        }

        /// <summary>
        /// Sections stack top to bottom as line, days, time, then save. InitSaveButton must run
        /// before _saveButton is added, because the field is null until then.
        /// </summary>
        protected override View CreatePageLayout()
        {
            ScrollView content = new ScrollView();
            StackLayout stack = new StackLayout();
            stack.Children.Add(GetLineSelectionView());
            stack.Children.Add(GetDaySelectionView());
            stack.Children.Add(GetTimeSelectionView());
            InitSaveButton();
            stack.Children.Add(_saveButton);
            content.Content = stack;
            return content;
        }

        /// <summary>
        /// The tap recognizer sits on the whole grid, so tapping the prompt or the selected-line
        /// area both open LinesPage in notification mode, which hands the chosen line back through
        /// the global store.
        /// </summary>
        private View GetLineSelectionView()
        {
            StackLayout stack = new StackLayout();
            Grid grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = GridLength.Auto
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Star
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Auto
            });
            var innerLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                Text = I18n.Get("NotificationDetailPage_SelectLine"),
                Margin = GetGeneralPadding(),
                HorizontalOptions = LayoutOptions.Start
            };
           ClickableLabel label = new ClickableLabel(innerLabel, false);
           label.SetAutomationProperties("NotificationDetailPage.Label.LineSelection");
            grid.Children.Add(label, 0, 0);
            grid.Children.Add(GetSelectedLineView(), 1, 0);
            TapGestureRecognizer viewTapRecognizer = new TapGestureRecognizer();
            viewTapRecognizer.Tapped += (s, e) =>
            {
                NavigationManager.Instance.PushAsync(new LinesPage(LinesPage.LinePageMode.Notification));
            };
            grid.GestureRecognizers.Add(viewTapRecognizer);

            stack.Children.Add(GetHeaderView("Line"));
            stack.Children.Add(grid);
            return stack;
        }

        /// <summary>
        /// The image and label are kept in fields and start empty. OnNavigatedTo later fills them
        /// with the line number and its image.
        /// </summary>
        private View GetSelectedLineView()
        {
            Grid grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition()
            {
                Height = GridLength.Auto
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = GridLength.Auto
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = GridLength.Auto
            });
            // The height is fixed at 20 with AspectFit, so line images of any width scale to the
            // row height.
            _selectedLineImage = new Image()
            {
                HeightRequest = 20,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
                _selectedLineImage.SetAutomationProperties("NotificationDetailPage.View.SelectedLine.Image.Mot");


            _selectedLineLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                Margin = EvletroThickness.Thickness(8,_defaultPadding,_defaultPadding, _defaultPadding)
            };
            _selectedLineLabel.SetAutomationProperties("NotificationDetailPage.Label.SelectedLine");
            grid.Children.Add(_selectedLineImage, 0, 0);
            grid.Children.Add(_selectedLineLabel, 1, 0);

            return grid;
        }

        /// <summary>
        /// The list is allocated before the switches are created, because GetSingleDaySwitch only
        /// records a switch when the list is non-null.
        /// </summary>
        private View GetDaySelectionView()
        {
            StackLayout stack = new StackLayout();
            stack.Padding = new Thickness(0,0,0,_defaultPadding);
            stack.Children.Add(GetHeaderView("Days"));
            _daySwitchList = new List<Switch>();

            List<View> daysList = new List<View>();
                for (int i = 1; i < 8; i++)
                {
                    daysList.Add(GetSingleDaySwitch(i));
                }
            
            //cheat the order
            for (int i = 1; i < 7; i++)
                stack.Children.Add(daysList[i]);
            // Views are appended as day keys 2 to 6, then 7, and finally key 1 (daysList[0]) last.
            // Only the visual order changes, while _daySwitchList and the bitmask keep keys 1 to 7
            // in index order.
            stack.Children.Add(daysList[0]);

            return stack;
        }

        /// <summary>
        /// The day number is used both in the translation key and in the automation ids, and each
        /// switch starts toggled on, so by default all seven days are selected.
        /// </summary>
        private View GetSingleDaySwitch(int day)
        {
            Grid grid = new Grid();
            grid.Padding = new Thickness(_defaultPadding, _defaultPadding, _defaultPadding, 0);
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = GridLength.Auto
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Star
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Auto
            });

            Label label = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                Text = I18n.Get("NotificationDetailPage_Day" + day.ToString())
            };
            label.SetAutomationProperties($"NotificationDetailPage.View.Days.Label.day{day.ToString()}");
            Switch switchThis = new Switch { IsToggled = true };
            switchThis.SetAutomationProperties($"NotificationDetailPage.View.Days.Switch.day{day.ToString()}");
            if (_daySwitchList != null)
            {
                _daySwitchList.Add(switchThis);
            }
            grid.Children.Add(label, 0, 0);
            grid.Children.Add(switchThis, 1, 0);

            return grid;
        }

        private View GetTimeSelectionView()
        {
            StackLayout stack = new StackLayout();
            stack.Padding = new Thickness(0,0,0,_defaultPadding);
            stack.Children.Add(GetHeaderView("Time"));
            stack.Children.Add(GetFromTimeView());
            stack.Children.Add(GetToTimeView());

            return stack;
        }

        private View GetFromTimeView()
        {
            Grid grid = new Grid();
            grid.Padding = new Thickness(_defaultPadding, 10, _defaultPadding, 0);
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = GridLength.Auto
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(60, GridUnitType.Absolute)
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Auto
            });

            Label label = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                Text = I18n.Get("NotificationDetailPage_From")
            };
            label.SetAutomationProperties("NotificationDetailPage.View.Time.Label.FromDescription");
            _fromTimePicker = new TimePicker();
            // With the default window from 00:00 to 23:59 (the to-picker's default), an untouched
            // page covers the whole day and encodes as 0 and 2359.
            _fromTimePicker.Time = new TimeSpan(0, 0, 0);
            _fromTimePicker.Effects.Add(new DatePickerActualEffect());
            grid.Children.Add(label, 0, 0);
            grid.Children.Add(_fromTimePicker, 1, 0);
            return grid;
        }

        private View GetToTimeView()
        {
            Grid grid = new Grid();
            grid.Padding = new Thickness(_defaultPadding, 10, _defaultPadding, 0);
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = GridLength.Auto
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(60, GridUnitType.Absolute)
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Auto
            });

            Label label = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                Text = I18n.Get("NotificationDetailPage_To")
            };
            label.SetAutomationProperties("NotificationDetailPage.View.Time.Label.ToDescription");
            _toTimePicker = new TimePicker();
            _toTimePicker.Time = new TimeSpan(23, 59, 0);
            _toTimePicker.Effects.Add(new DatePickerActualEffect());
            grid.Children.Add(label, 0, 0);
            grid.Children.Add(_toTimePicker, 1, 0);
            return grid;
        }

        /// <summary>
        /// The title forms both the translation key, "NotificationDetailPage_Header_" + title, and
        /// the automation id suffix, so callers pass untranslated keys like "Line" or "Days".
        /// </summary>
        private View GetHeaderView(String title)
        {
            Grid grid = new Grid();
            grid.BackgroundColor = Color.LightGray;
            grid.Padding = GetGeneralPadding();
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Auto
            });
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = GridLength.Auto
            });

            Label label = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                Text = I18n.Get("NotificationDetailPage_Header_" + title)
            };
            label.SetAutomationProperties("NotificationDetailPage.View.Header.Label." + title);
            grid.Children.Add(label);

            return grid;
        }

        /// <summary>
        /// The button is created disabled, and only the Line setter enables it.
        /// </summary>
        private void InitSaveButton()
        {
            _saveButton = new EvletroButton(
                 I18n.Get("Save"),
                 EvletroButton.ButtonShape.FlatDimmed);
            _saveButton.IsEnabled = false;
            _saveButton.Clicked += (s, e) =>
            {
                if (Line != null)
                {
                    // dayTo receives the from-time encoding and dayFrom the to-time encoding, and
                    // they go to the subscription constructor in that order (from, then to).
                    int dayTo = GetFromTime();
                    int dayFrom = GetToTime();
                    int days = GetBitmaskForDays();
                    NotificationLineSubscription lineSubscription = new NotificationLineSubscription(Line, dayTo, dayFrom, days);
                    // The wait indicator goes up before any async work, and every outcome, whether
                    // success, service failure or permission denial, ends in a callback that hides
                    // it again.
                    _pageController.ShowPleaseWait(s2 => { });

                    Action successAction = () =>
                    {
                        _pageController.HidePleaseWait();

                        // The callbacks are invoked from the background task started below, so
                        // analytics and the PopAsync back to the previous page are marshalled to
                        // the main thread.
                        MainThreadHelper.InvokeOnMainThread(() =>
                        {
                            AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.PUSHNOTIFICATION_NEW_RULE_CREATED);
                            AnalyticsManager.Instance.TrackUserTrackingEvent(
                            AnalyticsUserTrackingEvents.PUSH_SERVICE_ADDED, null);
                            NavigationManager.Instance.PopAsync();
                        });
                    };
                    // Duplicate filters and a missing device token get specific snackbar texts,
                    // and any other error, including permission denial, falls through to the
                    // generic subscribe-failed message.
                    Action<ServiceErrors> failureAction = error =>
                    {
                        _pageController.HidePleaseWait();
                        if (error.Equals(ServiceErrors.NotificationFilterDuplicate))
                        {
                            MainThreadHelper.InvokeOnMainThread(() =>
                            {
                                SetSnackbar(I18n.Get("Notification_Failed_To_Subscribe_Duplicate"), EvletroSnackbar.SnackbarDuration.DURATION_LONG, null, null);
                            });
                        }
                        else if (error.Equals(ServiceErrors.NoDeviceToken))
                        {
                            MainThreadHelper.InvokeOnMainThread(() =>
                            {
                                SetSnackbar(I18n.Get("Notification_No_Device_Token"), EvletroSnackbar.SnackbarDuration.DURATION_LONG, null, null);
                            });
                        }
                        else
                        {
                            MainThreadHelper.InvokeOnMainThread(() =>
                            {
                                SetSnackbar(I18n.Get("Notification_Failed_To_Subscribe"), EvletroSnackbar.SnackbarDuration.DURATION_LONG, null, null);
                            });
                        }
                    };
                    // Runs off the UI thread. The notification permission is checked, possibly
                    // prompting the user, before any subscription call, and a refusal reports
                    // SubscriptionCannotBeAdded without contacting the service.
                    Task.Factory.StartNew(async () => {
                        if (await DependencyService.Get<IPermissionManager>(DependencyFetchTarget.NewInstance).CheckAndAskForPermission(new EvletroPermission("Notification", "Notification", "null", "")))
                        {
                            CompanionNotificationManager.Instance.SubscribeToLine(lineSubscription, successAction, failureAction);
                        }
                        else
                        {
                            failureAction(ServiceErrors.SubscriptionCannotBeAdded);
                        }
                    });
                }
            };
        }

        /// <summary>
        /// Encodes the picker time as hour*100+minute, so 7:30 becomes 730.
        /// </summary>
        private int GetFromTime()
        {
            return GetConvertedDuration(_fromTimePicker.Time.Hours, _fromTimePicker.Time.Minutes);
        }

        private int GetToTime()
        {
            return GetConvertedDuration(_toTimePicker.Time.Hours, _toTimePicker.Time.Minutes);
        }

        /// <summary>
        /// The right inset is 10 less than the others, so with the default of 20 it gives (20, 20,
        /// 10, 20).
        /// </summary>
        private Thickness GetGeneralPadding()
        {
            return new Thickness(_defaultPadding, _defaultPadding, _defaultPadding - 10, _defaultPadding);
        }

        /// <summary>
        /// The global value is cast straight to Line, so any other type stored under
        /// "NotificationLine" would throw here. Setting Line also enables the save button.
        /// </summary>
        public override void OnNavigatedTo(NavigationMode mode, Type previousPageType)
        {
            base.OnNavigatedTo(mode, previousPageType);
            if (GlobalDataManager.Instance.HasGlobalValue("NotificationLine"))
            {
                Line = (Line)GlobalDataManager.Instance.GetGlobalValue("NotificationLine");
                _selectedLineLabel.Text = Line.Number;
                _selectedLineImage.Source = ImageHelper.GetLineImageSource(Line.Number, null, Line.MotTypeOrCode, null);
            }
        }

        /// <summary>
        /// Clearing the key whenever the page is left keeps a stale selection from being picked up
        /// on a later visit.
        /// </summary>
        public override void OnNavigatedFrom(NavigationMode mode)
        {
            base.OnNavigatedFrom(mode);
            GlobalDataManager.Instance.RemoveGlobalValue("NotificationLine");
        }

        /// <summary>
        /// Bit i-1 is set when day key i is toggled. For example, keys 1 and 3 on give 1 + 4 = 5,
        /// and all seven give 127.
        /// </summary>
        private int GetBitmaskForDays()
        {
            int result = 0;

            // If the switches were never built, or their count is not seven, 0 is returned, which
            // means no days.
            if (_daySwitchList == null || _daySwitchList.Count != 7)
            {
                return result;
            }

            for (int i = 1; i < 8; i++)
            {
                if (_daySwitchList[i - 1].IsToggled)
                {
                    result += (int)Math.Pow(2, i - 1);
                }
            }

            return result;
        }

        /// <summary>
        /// A -1 in either part is passed through as -1 instead of being encoded. Otherwise, 23:59
        /// gives 2359, and the values range from 0 to 2359 with the last two digits always below
        /// 60.
        /// </summary>
        private int GetConvertedDuration(int hour, int minute)
        {
            if (hour == -1 || minute == -1)
            {
                return -1;
            }
            return ((hour * 100) + minute);
        }
    }
}
