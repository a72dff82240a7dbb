/*
 * Builds a Xamarin.Forms page where the user reports how full a departure or trip event is by
 * choosing one of three levels with icons or a slider, then sends the report. Either constructor
 * stores its input, creates an MCReportOccupancyPageController for it and binds the page to that
 * controller's ReportOccupancyViewModel. It then fills the root grid from CreatePageLayout with a
 * column holding a header, icons, slider, info text and send button. The slider is the shared
 * state: icon taps write to it, and its ValueChanged handler snaps every value so it settles on
 * 15, 50 or 85, which reaches the view model through the SliderValue binding.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Evletro.Companion.Controller.Page;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Application = Xamarin.Forms.Application;
using Slider = Xamarin.Forms.Slider;
using Com.Evletro.Common.Util;

namespace Evletro.Companion.Template.Page
{
    public class MCReportOccupancyPage : EvletroAnchorPage
    {
        /// <summary>
        /// Both CreateInstance overloads construct this type. It can hold a subclass, which must
        /// derive from this page and have a public constructor taking a Departure or a TripEvent,
        /// or Activator or the cast fails.
        /// </summary>
        public static System.Type TEMPLATE_TYPE = typeof(MCReportOccupancyPage);
        protected Grid _rootLayout;
        /// <summary>
        /// Assigned only in GetSliderView. OnSliderValueChanged and the icon tap handlers read it,
        /// so an override of GetSliderView must still assign it.
        /// </summary>
        protected Slider _slider;

        [SuppressMessage("Microsoft.Reliability", "CA2000:Objekte verwerfen, bevor Bereich verloren geht", Justification = "This object is never lost")]
        public static MCReportOccupancyPage CreateInstance(Departure departure)
        {
            // Activator picks the constructor whose parameter matches the runtime type of the
            // argument, here the Departure overload.
            return (MCReportOccupancyPage)System.Activator.CreateInstance(TEMPLATE_TYPE, departure);
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Objekte verwerfen, bevor Bereich verloren geht", Justification = "This object is never lost")]
        public static MCReportOccupancyPage CreateInstance(TripEvent tripEvent)
        {
            return (MCReportOccupancyPage)System.Activator.CreateInstance(TEMPLATE_TYPE, tripEvent);
        }

        public MCReportOccupancyPageController PageController { get; set; }

        /// <summary>
        /// Only one of Departure and TripEvent is set, depending on the constructor used; the other
        /// stays null.
        /// </summary>
        public Departure Departure { get; set; }

        public TripEvent TripEvent { get; set; }

        public MCReportOccupancyPage(Departure departure) : base()
        {
            Departure = departure;
            PageController = new MCReportOccupancyPageController(departure);
            // Views built afterwards inherit this context from the page, so their bindings to
            // InfoText, ReportCommand and SliderValue resolve against the controller's view model.
            BindingContext = PageController.ReportOccupancyViewModel;

            // InitContent adds into _rootLayout, so CreatePageLayout must have run before this
            // point; otherwise _rootLayout is still null here.
            InitContent();
        }

        public MCReportOccupancyPage(TripEvent tripEvent) : base()
        {
            TripEvent = tripEvent;
            PageController = new MCReportOccupancyPageController(tripEvent);
            BindingContext = PageController.ReportOccupancyViewModel;

            InitContent();
        }

        protected override View CreatePageLayout()
        {
            // The title is set here as part of building the layout, not in the constructors.
            Title = I18n.Get("Title_MCReportOccupancy");

            _rootLayout = new Grid()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            // One star column and one star row give a single cell, so the occupancy view fills the
            // whole page.
            _rootLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            _rootLayout.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });

            return _rootLayout;
        }

        private void InitContent()
        {
            _rootLayout.Children.Add(GetReportOccupancyView(), 0, 0);
        }

        private View GetReportOccupancyView()
        {
            var grid = new Grid()
            {
                Margin = new Thickness(10.0d),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            // Five auto rows, one for each section added below, in order: header, icons, slider,
            // info, button.
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            grid.Children.Add(GetHeaderView(), 0, 0);
            grid.Children.Add(GetIconView(), 0, 1);
            grid.Children.Add(GetSliderView(), 0, 2);
            grid.Children.Add(GetInfoView(), 0, 3);
            grid.Children.Add(GetButtonView(), 0, 4);

            return grid;
        }

        private View GetInfoView()
        {
            var infoLabel = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                Margin = EvletroThickness.Thickness(10.0),
                HorizontalTextAlignment = TextAlignment.Center,
            };
            infoLabel.SetBinding(Label.TextProperty, "InfoText");

            // The label joins the accessibility tree. Its accessible name is bound to the same
            // InfoText, so the spoken text follows the shown text.
            infoLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            infoLabel.SetAccessibilityNameBinding("InfoText");

            return infoLabel;
        }

        /// <summary>
        /// Virtual so a subclass can replace the send button. A replacement needs its own binding
        /// to ReportCommand to send anything.
        /// </summary>
        protected virtual View GetButtonView()
        {
            var horizontalContainerLayout = new StackLayout()
            {
                Margin = new Thickness(10.0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };

            var sendReportButton = new EvletroButton(I18n.Get("MobileCommunity_Occupancy_Send_Report"), EvletroButton.ButtonShape.Rectangle);
            sendReportButton.TextColor = Color.White;
            sendReportButton.FillColor = (Color)Application.Current.Resources["PrimaryColor"];
            // A click runs the view model's ReportCommand; the page itself holds no sending logic.
            sendReportButton.SetBinding(EvletroButton.ClickCommandProperty, "ReportCommand");
            horizontalContainerLayout.Children.Add(sendReportButton);

            horizontalContainerLayout.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            // The container gets the same localized text as the button as its accessible name.
            horizontalContainerLayout.SetAutomationProperties(null, I18n.Get("MobileCommunity_Occupancy_Send_Report"), null);
            return horizontalContainerLayout;
        }

        private View GetHeaderView()
        {
            var headerLabel = new Label()
            {
                Text = I18n.Get("MobileCommunity_Occupancy"),
                Style = Application.Current.Resources["LabelLargeStyle"] as Style,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
            };
            headerLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            headerLabel.SetAutomationProperties(null, I18n.Get("MobileCommunity_Occupancy"), null);
            return headerLabel;
        }

        protected virtual View GetSliderView()
        {
            var sliderLayout = new StackLayout()
            {
                Margin = new Thickness(32, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // Maximum is set in the initializer, before Value is assigned below. A Xamarin.Forms
            // Slider keeps Value within Minimum and Maximum, and Maximum defaults to 1, so the
            // order matters. Minimum stays at its default of 0.
            _slider = new Slider()
            {
                Maximum = 100.0d,
                MinimumTrackColor = (Color)Application.Current.Resources["PrimaryColor"],
                MaximumTrackColor = (Color)Application.Current.Resources["PrimaryColor"],
                ThumbColor = Color.DarkGray,
            };

            // On iOS a tap on the track moves the thumb to that point. The handler then snaps the
            // tapped value like a drag.
            _slider.On<iOS>().SetUpdateOnTap(true);
            _slider.SetBinding(Slider.ValueProperty, "SliderValue");
            _slider.ValueChanged += OnSliderValueChanged;
            // The handler is attached before this assignment, so 10 is snapped at once to 15 and
            // the slider starts on the low level.
            _slider.Value = 10d;
            _slider.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

            sliderLayout.Children.Add(_slider);

            return sliderLayout;
        }

        /// <summary>
        /// Snaps any slider value to one of three levels. Example: a drag to 40 is above 33 and
        /// below 66, so it becomes 50. A value of 33 becomes 15, and 66 becomes 85. Each assignment
        /// inside raises ValueChanged again.
        /// </summary>
        protected void OnSliderValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Exact matches on the three snap targets end the nested call caused by the
            // assignments below. Any other value, including 10 and 90 from the icon taps, goes
            // through snapping.
            if (_slider.Value == 15.0d || _slider.Value == 50.0d || _slider.Value == 85.0d)
            {
                return;
            }

            // The ranges split 0 to 100 into low, up to and including 33, high, from 66 up, and
            // medium in between, so 33.5 becomes 50.
            if (_slider.Value <= 33)
            {
                _slider.Value = 15.0d;
            }
            else if (_slider.Value >= 66)
            {
                _slider.Value = 85.0d;
            }
            else
            {
                _slider.Value = 50.0d;
            }
        }

        private View GetIconView()
        {
            var grid = new Grid()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 10),
            };
            // Three equal columns for low, medium and high; row 0 holds the images and row 1 their
            // labels.
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            var lowImageView = new Image()
            {
                Margin = new Thickness(10.0d, 0),
                Source = ImageHelper.GetImageSource("mc_occupancy_low", true),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 80.0d,
                WidthRequest = 80.0d,
            };

            // Tapping an icon moves the slider, so icons and slider always report the same level.
            var lowImageViewTap = new TapGestureRecognizer();
            lowImageViewTap.Tapped += (s, e) =>
            {
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    // 10 is not a snap target, so OnSliderValueChanged turns it into 15.
                    _slider.Value = 10.0d;
                });
            };
            lowImageView.GestureRecognizers.Add(lowImageViewTap);

            var lowLabel = new Label()
            {
                Text = I18n.Get("MobileCommunity_Occupancy_Low"),
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                HorizontalOptions = LayoutOptions.Center,
            };

            var mediumImageView = new Image()
            {
                Margin = new Thickness(10.0d, 0),
                Source = ImageHelper.GetImageSource("mc_occupancy_medium", true),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 80.0d,
                WidthRequest = 80.0d,
            };

            var mediumImageViewTap = new TapGestureRecognizer();
            mediumImageViewTap.Tapped += (s, e) =>
            {
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    // 50 is already a snap target, so the handler returns without changing it.
                    _slider.Value = 50.0d;
                });
            };
            mediumImageView.GestureRecognizers.Add(mediumImageViewTap);

            var mediumLabel = new Label()
            {
                Text = I18n.Get("MobileCommunity_Occupancy_Medium"),
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                HorizontalOptions = LayoutOptions.Center,
            };

            var highImageView = new Image()
            {
                Margin = new Thickness(10.0d, 0),
                Source = ImageHelper.GetImageSource("mc_occupancy_high", true),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 80.0d,
                WidthRequest = 80.0d,
            };

            var highImageViewTap = new TapGestureRecognizer();
            highImageViewTap.Tapped += (s, e) =>
            {
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    // 90 is at least 66, so the handler snaps it to 85.
                    _slider.Value = 90.0d;
                });
            };
            highImageView.GestureRecognizers.Add(highImageViewTap);

            var highLabel = new Label()
            {
                Text = I18n.Get("MobileCommunity_Occupancy_High"),
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                HorizontalOptions = LayoutOptions.Center,
            };

            // The grid position is given as column, row, so each icon stands in its own column
            // above its label.
            grid.Children.Add(lowImageView, 0, 0);
            grid.Children.Add(lowLabel, 0, 1);

            grid.Children.Add(mediumImageView, 1, 0);
            grid.Children.Add(mediumLabel, 1, 1);

            grid.Children.Add(highImageView, 2, 0);
            grid.Children.Add(highLabel, 2, 1);

            return grid;
        }
    }
}
