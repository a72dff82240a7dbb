/*
 * Builds the header above a disruption list as a one-column Grid. Rows are stacked in a fixed
 * order, and each appears only when config or a helper provides it: a tappable notification row,
 * an extra filter view, a provider picker, a row of transport-mode toggles, and then a date/search
 * bar that is always present. Mode toggles, picker filters and provider selection all go through
 * NotifyFilterClicked, which delays FilterClicked by 750 ms. Date choices raise DateFilterChanged
 * at once, and the search icon raises SearchClicked. Subclasses reshape the header through the
 * virtual Init, CreateMOTFilterMenu and notification colour members.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Companion.Efa.Views.Disruption;
using Com.Evletro.Companion.Util;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Efa.Views.Disruption;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Template.Page;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util.Helpers;
using Evletro.Companion.Efa.Views.Disruption;
using Evletro.Companion.ViewModels.Disruption;
using Xamarin.Forms;

namespace Evletro.Companion.Views
{
    public class DisruptionPageHeaderView : Grid
    {
        /// <summary>
        /// CreateInstance builds whatever type is stored here, so assigning a subclass type swaps
        /// the header app-wide. The stored type needs a public parameterless constructor and must
        /// derive from this class, or the cast in CreateInstance throws.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(DisruptionPageHeaderView);
        public Layout MotFilterGrid { get; set; }

        /// <summary>
        /// Token sources of pending debounce timers. The list is created lazily in
        /// NotifyFilterClicked and cleared when a timer fires.
        /// </summary>
        private List<System.Threading.CancellationTokenSource> _motFilterCancellations;

        public event EventHandler FilterClicked;
        public event EventHandler DateFilterChanged;
        public event EventHandler SearchClicked;

        protected View _additionalDisruptionFilterView;
        protected DisruptionProviderFilterView _disruptionProviderFilterView;
        protected DisruptionProviderFilterViewModel _disruptionProviderFilterViewModel;

        /// <summary>
        /// Background of the notification row only. It is virtual so a subclass can give that row a
        /// different colour from the rest of the header.
        /// </summary>
        protected virtual Color BackgroundColorNotificationGrid => (Color)Application.Current.Resources["PrimaryColor"];

        public static DisruptionPageHeaderView CreateInstance()
        {
            return (DisruptionPageHeaderView)Activator.CreateInstance(TEMPLATE_TYPE);
        }

        public DisruptionPageHeaderView() : base()
        {
            Style = Application.Current.Resources["Xamarin.Forms.Grid"] as Style;
            // Init is virtual and runs inside this base constructor, so an override executes
            // before any subclass constructor body.
            Init();

            RowSpacing = 0;
        }

        protected virtual void Init()
        {
            BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];

            // Each optional section adds a RowDefinition, places its child at the current row and
            // then increments it, so rows stay contiguous whatever is skipped. For example, with
            // no notification URL and no extra filter, the provider picker lands in row 0, the
            // mode row in 1 and the date bar in 2.
            int row = 0;

            // Notification
            if (!string.IsNullOrEmpty(CompanionAppConfig.Instance.Companion_Notification_Profile_BaseUrl))
            {
                var notificationLayout = new Grid();
                notificationLayout.BackgroundColor = BackgroundColorNotificationGrid;

                notificationLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var notificationLabel = new Label();
                notificationLabel.Margin = EvletroThickness.Thickness(20, 15, 0, 15);
                notificationLabel.VerticalOptions = LayoutOptions.Center;
                notificationLabel.Style = Application.Current.Resources["LabelMediumStyle"] as Style;
                notificationLabel.TextColor = (Color)Application.Current.Resources["ToolbarElementColor"];
                notificationLabel.Text = I18n.Get("Title_PushNotificationPage");
                notificationLabel.HorizontalOptions = LayoutOptions.Start;
                ClickableLabel clickableLabel = new ClickableLabel(notificationLabel, false);
                clickableLabel.SetAutomationProperties("DisruptionPage.Label.Notification", clickableLabel.Label.Text, null);
                notificationLayout.Children.Add(clickableLabel);

                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, e) =>
                {
                    NavigationManager.Instance.PushAsync(new NotificationPage(), false, false);
                };
                notificationLayout.GestureRecognizers.Add(tap);
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Children.Add(notificationLayout, 0, row);
                row++;
            }

            // Additional disruption filter
            var disruptionHelper = new AdditionalDisruptionFilterHelper();
            // The helper may return null, and then no row is reserved for it.
            _additionalDisruptionFilterView = disruptionHelper.GetView();
            if (_additionalDisruptionFilterView != null)
            {
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Children.Add(_additionalDisruptionFilterView, 0, row);
                row++;
            }

            // Provider filter
            if (AppConfig.Instance.Disruptions_Fragment_ShowProviderChoice)
            {
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                _disruptionProviderFilterViewModel = new DisruptionProviderFilterViewModel();
                // Provider changes go through the same 750 ms debounce as mode toggles, so both
                // end up raising FilterClicked.
                _disruptionProviderFilterViewModel.SelectedElementChanged += OnDisruptionFilterSelectedElementChanged;
                _disruptionProviderFilterView = new DisruptionProviderFilterView();
                _disruptionProviderFilterView.BindingContext = _disruptionProviderFilterViewModel;
                Children.Add(_disruptionProviderFilterView, 0, row);
                row++;
            }

            // MOT Filter
            MotFilterGrid = CreateMOTFilterMenu();
            if (MotFilterGrid != null)
            {
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Children.Add(MotFilterGrid, 0, row);
                row++;
            }

            // Date filter & Search
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            var dateLayout = CreateDateFilterMenu();
            Children.Add(dateLayout, 0, row);

            // Removing the handler before adding it keeps a repeated Init on the same instance
            // from subscribing twice to the shared AddInfoManager event.
            AddInfoManager.Instance.OnNotesRefreshed -= OnNotesRefreshed;
            AddInfoManager.Instance.OnNotesRefreshed += OnNotesRefreshed;
        }

        protected virtual Layout CreateMOTFilterMenu()
        {
            // This is the same list that CreateDateFilterMenu reads. Each method handles only its
            // own filter subtypes and sets their ChangeCommand.
            var filterList = CompanionAppConfig.Instance.DisruptionFilter;
            if (filterList == null || filterList.Count == 0)
            {
                return null;
            }
            var wrapLayout = new WrapLayout();
            wrapLayout.StretchChildren = true;
            wrapLayout.Orientation = StackOrientation.Horizontal;
            wrapLayout.HorizontalOptions = LayoutOptions.FillAndExpand;

            int counter = 0;
            foreach (var filter in filterList)
            {
                if (filter is DisruptionMOTFilter)
                {
                    // The command toggles the filter's own state and then schedules the debounced
                    // FilterClicked. Because foreach gives each iteration its own variable, every
                    // command acts on its own filter.
                    filter.ChangeCommand = new Command(() =>
                    {
                        ((DisruptionMOTFilter)filter).ToggleActive();
                        NotifyFilterClicked();
                    });
                    wrapLayout.Children.Add(((DisruptionMOTFilter)filter).GetView());
                    counter++;
                }
                else if (filter is DisruptionPickerFilter)
                {
                    filter.ChangeCommand = new Command(() =>
                    {
                        NotifyFilterClicked();
                    });
                }
            }
            // When the list holds only picker or date filters, nothing was added, so null tells
            // Init to skip the row.
            if (counter == 0)
            {
                return null;
            }
            wrapLayout.BackgroundColor = wrapLayout.BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];
            return wrapLayout;
        }

        protected Grid CreateDateFilterMenu()
        {
            var wrapLayout = new Grid();
            // The columns are split 1:5:1. Date filters sit in the wide middle column, search sits
            // on the right, and the left column stays empty. On a 350-unit width that gives
            // 50/250/50.
            wrapLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            wrapLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            wrapLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var dateFilterList = CompanionAppConfig.Instance.DisruptionFilter;
            if (dateFilterList != null && dateFilterList.Count > 0)
            {
                var dateLayout = new Grid();
                var dateTimeFilters = new List<IDisruptionFilter>();
                int counter = 0;
                foreach (var date in dateFilterList)
                {
                    if (date is DisruptionDateTimeFilter)
                    {
                        // Date filters act like radio buttons. Tapping an inactive one turns off
                        // whichever other filter is active and activates the tapped one. Tapping
                        // the already active one changes nothing but still raises
                        // DateFilterChanged.
                        date.ChangeCommand = new Command(() =>
                        {
                            if (!((DisruptionDateTimeFilter)date).IsActive)
                            {
                                // dateTimeFilters is captured by the closure and filled as the
                                // loop runs, so by the time any tap happens it holds every date
                                // filter.
                                foreach (var filter in dateTimeFilters)
                                {
                                    // dateTimeFilters holds only DisruptionDateTimeFilter items,
                                    // so this cast matches the list's contents.
                                    if (((DisruptionDateTimeFilter)filter).IsActive)
                                    {
                                        ((DisruptionDateTimeFilter)filter).IsActive = false;
                                        ((DisruptionDateTimeFilter)filter).SetColors();
                                    }
                                }

                                ((DisruptionDateTimeFilter)date).IsActive = true;
                                ((DisruptionDateTimeFilter)date).SetColors();
                            }
                            DateFilterChanged?.Invoke(this, null);
                        });
                        // Each date filter goes into its own column of dateLayout, at index
                        // counter.
                        dateLayout.Children.Add(((DisruptionDateTimeFilter)date).GetView(), counter, 0);
                        dateTimeFilters.Add(date);
                        counter++;
                    }
                }
                if (counter > 0)
                {
                    dateLayout.HorizontalOptions = LayoutOptions.Center;
                    wrapLayout.Children.Add(dateLayout, 1, 0);
                }
            }
            var searchImage = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                Margin = 10,
                HeightRequest = 24,
                WidthRequest = 24,
                Source = ImageHelper.GetImageSource("toolbar_search", false)
            };

            var stackLayout = new StackLayout();
            stackLayout.Children.Add(searchImage);
            // Accessibility is exposed on the surrounding StackLayout, while the tap handler is
            // attached to the image inside it.
            stackLayout.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            stackLayout.SetAutomationProperties("DisruptionPage.Image.Search", I18n.Get("Accessibility_LineFilter"), null);
            var searchTap = new TapGestureRecognizer();
            searchTap.Tapped += (s, e) =>
            {
                SearchClicked?.Invoke(this, EventArgs.Empty);
            };
            searchImage.GestureRecognizers.Add(searchTap);
            wrapLayout.Children.Add(stackLayout, 2, 0);
            wrapLayout.BackgroundColor = wrapLayout.BackgroundColor = (Color)Application.Current.Resources["SecondaryColor"];
            return wrapLayout;
        }

        /// <summary>
        /// Debounces filter changes. Each call adds a new token source and starts a one-shot 750 ms
        /// timer. Earlier timers are cancelled only when the list already holds more than one
        /// entry. Two quick taps A and B leave both timers live, so FilterClicked fires twice. A
        /// third quick tap C cancels A and B, and only C's timer raises the event.
        /// </summary>
        protected void NotifyFilterClicked()
        {
            if (_motFilterCancellations == null)
            {
                _motFilterCancellations = new List<System.Threading.CancellationTokenSource>();
            }
            var cancellation = new System.Threading.CancellationTokenSource();
            if (_motFilterCancellations.Count > 1)
            {
                for (int c = 0; c < _motFilterCancellations.Count; c++)
                {
                    _motFilterCancellations[c].Cancel();
                }
            }
            _motFilterCancellations.Add(cancellation);

            // The callback returns false on every path, so each timer runs once. A cancelled token
            // makes the callback exit without raising the event.
            Device.StartTimer(TimeSpan.FromMilliseconds(750), () =>
            {
                if (cancellation.IsCancellationRequested)
                {
                    return false;
                }
                FilterClicked?.Invoke(this, null);
                // Clearing forgets all pending sources without cancelling them, so timers still in
                // flight may fire later.
                _motFilterCancellations.Clear();
                return false;
            });
        }

        protected void OnNotesRefreshed(object sender, EventArgs e)
        {
            // The provider view model exists only when provider choice is enabled. Otherwise the
            // null-conditional call does nothing.
            _disruptionProviderFilterViewModel?.Update();
        }

        protected void OnDisruptionFilterSelectedElementChanged(object sender, EventArgs e)
        {
            NotifyFilterClicked();
        }
    }
}
