/*
 * Builds one trip row for a list: a root grid whose first column holds a main grid (date hint, a
 * time line with trip time and duration, a panel bound to MotLayout, and an optional hint line)
 * and, when the ticket view is configured on, a separator and a ticket area in two more columns.
 * Every displayed value comes from bindings against the BindingContext, so the view holds no trip
 * data itself. The constructor runs InitLayout before InitContent, and subclasses reshape the row
 * by overriding those and the other virtual builders. On iOS the hint line raises
 * SizeMightHaveChanged, which TripViewCell turns into a row re-measure.
 */
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using System;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Trips
{
    public class TripView : ContentView
    {
        /// <summary>
        /// CreateInstance builds whatever type is stored here, so assigning a subclass type swaps
        /// the row view for every TripViewCell. The type must derive from TripView, or the cast
        /// fails, and it must have a public parameterless constructor for Activator.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(TripView);

        /// <summary>
        /// Outer grid that becomes Content; InitLayout defines its columns, and AddTicketInfo and
        /// InitContent fill them.
        /// </summary>
        protected Grid _rootGrid;
        /// <summary>
        /// Assigned in InitContent; IsEnabled reads it, so an InitContent override that does not
        /// set it makes IsEnabled throw a NullReferenceException.
        /// </summary>
        protected Layout<View> _mainLayout;

        /// <summary>
        /// Raised only from the iOS hint-line handlers in GetHintLayout; TripViewCell listens and
        /// calls ForceUpdateSize.
        /// </summary>
        public event EventHandler SizeMightHaveChanged;

        public static TripView CreateInstance()
        {
            return (TripView) Activator.CreateInstance(TEMPLATE_TYPE);
        }

        /// <summary>
        /// These virtual calls run before any derived constructor body, so overrides of InitLayout
        /// and InitContent must not depend on state a derived constructor sets. InitLayout must
        /// come first because InitContent and AddTicketInfo place children into the columns it
        /// defines.
        /// </summary>
        public TripView()
        {
            _rootGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
            };
            _rootGrid.BackgroundColor = Color.Transparent;
            InitLayout();
            InitContent();

            Content = _rootGrid;
        }

        /// <summary>
        /// Toggles only the main grid; the separator and ticket area in the other root columns keep
        /// their own state.
        /// </summary>
        public bool IsEnabled
        {
            get { return _mainLayout.IsEnabled; }
            set { _mainLayout.IsEnabled = value; }
        }

        protected virtual void InitLayout()
        {
            // Replaces the Fill set in the constructor's initializer.
            _rootGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
            _rootGrid.RowSpacing = 0;
            _rootGrid.Padding = new Thickness(0, 12);
            _rootGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
            // The columns must match AddTicketInfo, which puts the separator in column 1 and the
            // ticket info in column 2; those columns exist only in this branch. The star widths
            // split the width left after the Auto column 3.9 : 1.8, so 570 units give 390 to the
            // trip and 180 to the tickets.
            if (AppConfig.Instance.TripView_ShowTicketView)
            {
                _rootGrid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(3.9, GridUnitType.Star)});
                _rootGrid.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});
                _rootGrid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1.8, GridUnitType.Star)});
            }
            else
            {
                _rootGrid.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Star});
            }
            // Dims the whole row, ticket area included, by the bound OpacityBasedOnTripImpossible
            // value.
            _rootGrid.SetBinding(OpacityProperty, "OpacityBasedOnTripImpossible");
        }

        protected virtual void InitContent()
        {
            // Main grid rows: 0 is the date hint, 1 the time line, 2 the MotLayout panel, and 3
            // the hint line when notifications are shown. The grid is always placed in root column
            // 0.
            var mainLayout = new Grid {RowSpacing = 3, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, Padding = new Thickness(12, 0, 2, 0)};
            _mainLayout = mainLayout;
            mainLayout.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
            mainLayout.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
            mainLayout.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
            mainLayout.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Star});

            // A tap anywhere in the main grid runs the bound ViewClickCommand; the ticket area has
            // its own recognizer in AddTicketInfo.
            var tapRecognizer = new TapGestureRecognizer();
            tapRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "ViewClickCommand");
            mainLayout.GestureRecognizers.Add(tapRecognizer);

            var dateLayout = new StackLayout { Margin = EvletroThickness.Thickness(0), Orientation = StackOrientation.Horizontal };
            // The whole date row, icon and red text, appears only while IsDifferentDate is true.
            dateLayout.SetBinding(IsVisibleProperty, "IsDifferentDate");
            var image = new Image
            {
                HeightRequest = 20,
                WidthRequest = 20,
                VerticalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(0, 0, 4, 0),
                IsOpaque = true
            };
            image.SetAutomationProperties("TripResultPage.View.TripView.Image.DateHint");
            image.SetBinding(Image.SourceProperty, "DifferentDateImageSource");
            dateLayout.Children.Add(image);
            var dateLabel = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalOptions = LayoutOptions.End,
                VerticalTextAlignment =  TextAlignment.End,
                TextColor = Color.Red,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style
            };
            dateLabel.SetAutomationProperties("TripResultPage.View.TripView.Label.DateHint");
            dateLabel.SetBinding(Label.TextProperty, "TripDateString");
            dateLayout.Children.Add(dateLabel);
            mainLayout.Children.Add(dateLayout, 0, 0);
            mainLayout.Children.Add(GetTimeView(), 0, 1);
            var motPanel = new ContentView {HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start};
            // On each size change the panel is measured again at its current width with a height
            // limit of 1000, and the resulting height is requested. This makes the row height
            // follow whatever layout MotLayout supplies.
            motPanel.SizeChanged += (sender, e) =>
            {
                var sr = motPanel.Measure(motPanel.Width, 1000);
                motPanel.HeightRequest = sr.Request.Height;
            };
            motPanel.SetBinding(ContentProperty, "MotLayout");
            // The panel is left out of the accessibility tree; when notifications are shown, the
            // main grid is read as one element named through AccessibilityNameTrip.
            motPanel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
            mainLayout.Children.Add(motPanel, 0, 2);
            // The fourth row is added only here, so with notifications hidden the grid keeps three
            // rows and gets no accessibility name binding.
            if (!AppConfig.Instance.TripOverview_HideNotifications)
            {
                var hintLayout = GetHintLayout();
                mainLayout.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
                mainLayout.Children.Add(hintLayout, 0, 3);
                mainLayout.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                mainLayout.SetAccessibilityNameBinding("AccessibilityNameTrip");
            }
            // Runs before mainLayout is added to the root, so the ticket children come before it
            // in the root's child list. With the ticket view off, this adds nothing.
            AddTicketInfo();
            _rootGrid.Children.Add(mainLayout, 0, 0);
            SetBindingForMainLayout(mainLayout);
        }

        /// <summary>
        /// Builds the hint row: an optional priority icon plus a word-wrapped label bound to
        /// TripImpossibleAlternativeHint, shown only while IsHintLayoutVisible is true.
        /// </summary>
        protected virtual StackLayout GetHintLayout()
        {
            var hintLayout = new StackLayout{ Margin = EvletroThickness.Thickness(0, 0 ,0, 4), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal};
            hintLayout.SetBinding(IsVisibleProperty, "IsHintLayoutVisible");
            hintLayout.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
            // With the notify icon hidden, the label is the only child and takes the full width.
            if (!AppConfig.Instance.Disruptions_HideNotifyIcon)
            {
                var image = new Image
                {
                    HeightRequest = 20,
                    WidthRequest = 20,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = EvletroThickness.Thickness(0, 0, 4, 0),
                    IsOpaque = true
                };
                image.SetAutomationProperties("TripResultPage.View.TripView.Image.Hint");
                image.SetBinding(Image.SourceProperty, "NotifyPriorityImageSource");

                hintLayout.Children.Add(image);
            }
            var hintText = new Label{VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Style = Application.Current.Resources["LabelMediumStyle"] as Style, LineBreakMode = LineBreakMode.WordWrap,};
            hintText.SetBinding(Label.TextProperty, "TripImpossibleAlternativeHint");
            hintText.SetAutomationProperties("TripResultPage.View.TripView.Label.Hint");


            // Only on iOS, the two handlers below apply the same rule, one on IsVisible changes
            // and one on size changes. When the hint row is hidden, both height requests go back
            // to -1 (no explicit request) and the cell is asked to re-measure. When the row is
            // visible, hintText is resized to the row's height only if it already has an explicit
            // height.
            if (Device.RuntimePlatform == Device.iOS)
            {
                hintLayout.PropertyChanged += delegate(object sender, System.ComponentModel.PropertyChangedEventArgs args)
                {
                    if (nameof(hintLayout.IsVisible).Equals(args.PropertyName))
                    {
                        if (!hintLayout.IsVisible)
                        {
                            hintText.HeightRequest = -1;
                            hintLayout.HeightRequest = -1;
                            SizeMightHaveChanged?.Invoke(this, new EventArgs());
                        }
                        else if (hintText.HeightRequest != -1)
                        {
                            hintText.HeightRequest = ((StackLayout) sender).Height;
                            SizeMightHaveChanged?.Invoke(this, new EventArgs());
                        }
                    }
                };
                // Repeats the rule above on each size change, so the reset also happens when the
                // row is resized while hidden.
                hintLayout.SizeChanged += delegate(object sender, EventArgs args)
                {
                    if (!hintLayout.IsVisible)
                    {
                        hintText.HeightRequest = -1;
                        hintLayout.HeightRequest = -1;
                        SizeMightHaveChanged?.Invoke(this, new EventArgs());
                    }
                    else if (hintText.HeightRequest != -1)
                    {
                        hintText.HeightRequest = ((StackLayout) sender).Height;
                        SizeMightHaveChanged?.Invoke(this, new EventArgs());
                    }
                };
            }
            hintLayout.Children.Add(hintText);

            return hintLayout;
        }

        /// <summary>
        /// Two-column grid: the time label takes the star column 0 and the duration label the Auto
        /// column 1 at the right edge. A longer duration therefore narrows the time column instead
        /// of being cut.
        /// </summary>
        protected virtual View GetTimeView()
        {
            var timeGrid = new Grid{HorizontalOptions = LayoutOptions.FillAndExpand};
            timeGrid.SetAutomationProperties("TripResultPage.View.TripView.Grid.TimeGrid");
            timeGrid.ColumnDefinitions.Add(new ColumnDefinition{Width = GridLength.Star});
            timeGrid.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});

            var leftLabel = new Label {HorizontalOptions = LayoutOptions.Start};
            leftLabel.SetAutomationProperties("TripResultPage.View.TripView.Label.TripTime");
            // Bound to FormattedText, so TripTime supplies a formatted string with its own spans
            // rather than plain text.
            leftLabel.SetBinding(Label.FormattedTextProperty, "TripTime");
            timeGrid.Children.Add(leftLabel);

            var rightLabel = new Label {HorizontalOptions = LayoutOptions.End, Style = Application.Current.Resources["LabelMediumStyle"] as Style};
            rightLabel.SetAutomationProperties("TripResultPage.View.TripView.Label.TripDuration");
            rightLabel.SetValue(Grid.ColumnProperty, 1);
            rightLabel.SetBinding(Label.TextProperty, "TripDuration");
            timeGrid.Children.Add(rightLabel);

            return timeGrid;
        }

        /// <summary>
        /// Virtual so subclasses can change how the main grid spans the root columns; here
        /// ShowTickets, passed through TripViewRowSpanConverter, sets mainLayout's ColumnSpan.
        /// </summary>
        protected virtual void SetBindingForMainLayout(Grid mainLayout)
        {
            mainLayout.SetBinding(Grid.ColumnSpanProperty, new Binding("ShowTickets", BindingMode.Default, new TripViewRowSpanConverter()));
        }

        /// <summary>
        /// Builds the separator in root column 1 and the ticket area in root column 2; both show
        /// only while ShowTickets is true.
        /// </summary>
        protected virtual void AddTicketInfo()
        {
            // Returns before touching the grid because InitLayout defines columns 1 and 2 only
            // when this flag is on.
            if (!AppConfig.Instance.TripView_ShowTicketView)
            {
                return;
            }

            var separator = GetTicketInfoSeparator();
            separator.SetBinding(IsVisibleProperty, "ShowTickets");
            _rootGrid.Children.Add(separator, 1, 0);

            var ticketInfo = new Grid { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Center };
            ticketInfo.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Star});
            ticketInfo.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});

            var ticketAnchorView = new ContentView
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            ticketAnchorView.SetBinding(IsVisibleProperty, "ShowTickets");
            ticketAnchorView.SetAutomationProperties("TripResultPage.View.TripView.View.TicketInfo");
            ticketAnchorView.Margin = EvletroThickness.Thickness(0, 0, 12, 0);
            // The ticket content is whatever view TicketInfoLayout supplies; this anchor only
            // centres it and adds a 12 unit right margin.
            ticketAnchorView.SetBinding(ContentProperty, "TicketInfoLayout");

            // The recognizer sits on the surrounding ticketInfo grid, so a tap anywhere in the
            // ticket cell runs TicketButtonClickedCommand.
            var tapRecognizer = new TapGestureRecognizer();
            tapRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "TicketButtonClickedCommand");
            ticketInfo.GestureRecognizers.Add(tapRecognizer);
            ticketInfo.Children.Add(ticketAnchorView);
            _rootGrid.Children.Add(ticketInfo, 2, 0);
        }

        protected virtual View GetTicketInfoSeparator()
        {
            return new BoxView
            {
                WidthRequest = 1,
                BackgroundColor = Color.Black,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                Margin = EvletroThickness.Thickness(0, 0, 6, 0)
            };
        }
    }
}
