/*
 * Builds a trip-search header drawn as a large circle holding the origin and destination inputs,
 * with a smaller search circle overlapping its lower right edge. FrameLayout is the entry point:
 * it creates the two inputs and the date-time button, sizes everything from one circle diameter,
 * and assembles the helper views into a RelativeLayout. The order in which children are added to
 * that layout decides which circle is drawn on top. The helper builders read the inputs and button
 * that FrameLayout has just assigned. Taps raise the inherited search, clear and return-trip
 * handling, open settings, or, through OnSearch, open departures or start a current-position
 * lookup.
 */
using System;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Companion.Template.Page;
using Com.Evletro.Common.Util.Helpers;
using Xamarin.Forms;
using Com.Evletro.Companion.Controller.Page;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Analytics;
using Com.Evletro.Common.Analytics;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.Util.Location;
using Com.Evletro.Common.Util.Location.Providers;
using Com.Evletro.Common.EventArguments;
using Com.Evletro.Companion.Views;
using static Com.Evletro.Companion.Views.TripPageHeaderView;

namespace ElbeZa.Views
{
    public class TELVILIATripCircle : TripPageHeaderView
    {
        #region Members

        /// <summary>
        /// Created on the first search tap that finds no origin, then reused for later taps.
        /// </summary>
        private EvletroLocationManager _locationManager;
        /// <summary>
        /// OnSearch sets this to true only when the location service check returns Ok; nothing in
        /// this class sets it back to false.
        /// </summary>
        public bool OriginCurrentPosition { get; set; }

        #endregion

        #region Constructor
        public TELVILIATripCircle(TripPageType tripPageType) : base(tripPageType)
        {
            // Hides the header container from accessibility. FrameLayout turns the two inputs back
            // on one by one, so screen readers reach them rather than the wrapper.
            SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
           
            // A single auto-height row, so the row takes the height of whatever is placed in it.
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        }

        #endregion

        #region Page Build
        /// <summary>
        /// Assigns OriginPointInput, DestinationPointInput and _dateTimeButton, which the builders
        /// below read. Each call creates new inputs and subscribes new click handlers.
        /// </summary>
        public RelativeLayout FrameLayout()
        {
            OriginPointInput = new TELVILIAOdvInputView(OdvInputView.OdvInputType.Origin);
            OriginPointInput.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            OriginPointInput.SetAutomationProperties("View.OriginInput");
            OriginPointInput.OnClick += OriginInput_OnClick;

            DestinationPointInput = new TELVILIAOdvInputView(OdvInputView.OdvInputType.Destination);
            DestinationPointInput.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            DestinationPointInput.SetAutomationProperties("View.DestinationPointInput");

            // Created before GetDateTimeButton runs further down, which adds this instance to the
            // circle.
            _dateTimeButton = new TELVILIADateTimeButton();
            DestinationPointInput.OnClick += DestinationInput_OnClick;

            // The diameter is capped at 300, and every other size below scales from it. For a
            // diameter of 300, imageSize is 30, the inputs get side margins of 40 and each input
            // is 100 high.
            float circleSize = ((TELVILIAOdvInputView)OriginPointInput).GetCircleSize(70);
            if(circleSize > 300)
            {
                circleSize = 300;
            }
            // imageSize is a tenth of the diameter and sets the side margins of the inputs and the
            // divider area.
            double imageSize = circleSize * 10 / 100;

            // This negative bottom margin, and the negative top margin on the destination input,
            // pull both inputs 10 units toward the divider row between them.
            OriginPointInput.Margin = EvletroThickness.Thickness(imageSize + 10, 0, imageSize + 10, -10);
            DestinationPointInput.Margin = EvletroThickness.Thickness(imageSize + 10, -10, imageSize + 10, 0);

            OriginPointInput.HeightRequest = circleSize / 3;
            DestinationPointInput.HeightRequest = circleSize / 3;

            // A white circle 10 units wider than the border frame, sitting behind it at the same
            // position. It is added after the second circle, so where the two circles meet it
            // paints a white gap about 4 units wide outside the accent ring.
            var fakeborderFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = (circleSize + 10) / 2,
                HeightRequest = circleSize + 10,
                WidthRequest = circleSize + 10,
                HasShadow = false,
                Margin = 0,
                Padding = 1,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.White
            };
            // An accent-coloured disc 2 units wider than mainFrame. Its Padding of 1 plus
            // mainFrame's Margin of 1 leave the accent showing as a thin ring around the white
            // inner circle.
            var borderFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = (circleSize + 2) / 2,
                HeightRequest = circleSize + 2,
                WidthRequest = circleSize + 2,
                HasShadow = false,
                Margin = 0,
                Padding = 1,
                BorderColor = (Color)Application.Current.Resources["AccentColor"],
                BackgroundColor = (Color)Application.Current.Resources["AccentColor"]
            };

            var mainFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = circleSize / 2,
                HeightRequest = circleSize,
                WidthRequest = circleSize,
                HasShadow = false,
                Margin = 1,
                Padding = 1,
                BorderColor = (Color)Application.Current.Resources["AccentColor"],
                BackgroundColor = Color.White
            };

            // From left to right this row holds the date-time button, the input stack and the
            // settings icon.
            var layout = new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };
            layout.Children.Add(GetDateTimeButton());
            layout.Children.Add(GetCenterCircleView(imageSize));
            layout.Children.Add(GetSettingImage());
            mainFrame.Content = layout;
            borderFrame.Content = mainFrame;

            // Offsets the whole layout by 8% of the diameter on the left and 4% at the bottom,
            // which is 24 and 12 for a diameter of 300.
            RelativeLayout rl = new RelativeLayout{Margin = EvletroThickness.Thickness(circleSize * 8 / 100, 0, 0, circleSize * 4 / 100)};

            // These helpers measure views at the parent's current size, so the constraints below
            // follow the circles' requested sizes instead of fixed numbers.
            Func<RelativeLayout, double> firstCirclehWidth = (parent) =>
            {
                return borderFrame.Measure(parent.Width, parent.Height).Request.Width;
            };
            Func<RelativeLayout, double> firstCircleHeight = (parent) =>
            {
                return borderFrame.Measure(parent.Width, parent.Height).Request.Height;
            };
            Func<RelativeLayout, double> secondCircleWidth = (parent) =>
            {
                // Measures a newly built second circle, not the one added to the layout. Both are
                // built from the same circleSize, so their size requests are equal.
                return GetSecondCircleView(circleSize).Measure(parent.Width, parent.Height).Request.Width;
            };
            Func<RelativeLayout, double> fakeborderFrameWidth = (parent) =>
            {
                return fakeborderFrame.Measure(parent.Width, parent.Height).Request.Width;
            };

            // Second Circle
            rl.Children.Add(GetSecondCircleView(circleSize),
                Constraint.RelativeToParent((parent) =>
                {
                    // Starts centred, then shifts right by a share of the first circle's width:
                    // one third, or 1/2.7 when the diameter is 224 or less. For a 302-wide border
                    // frame, the shift is about 101. The 224 threshold must stay equal to the one
                    // used for the tap overlay and inside GetSecondCircleView.
                    return parent.Width / 2 - secondCircleWidth(parent) / 2 + firstCirclehWidth(parent) / (circleSize <= 224 ? 2.7 : 3);
                }),
                Constraint.RelativeToView(borderFrame, (parent, view) =>
                {
                    // Places the top of the second circle 60 units above the bottom of the first
                    // circle. This overlap is fixed and does not scale with circleSize.
                    return view.Y + firstCircleHeight(parent) - 60;
                }));

            rl.Children.Add(fakeborderFrame,
                Constraint.RelativeToParent((parent) =>
                {
                    // Uses the same offset of 12 left of centre as the border frame, so the white
                    // ring stays concentric with it.
                    return parent.Width / 2 - fakeborderFrameWidth(parent) / 2 - 12;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return 0;
                }));

            // First Circle, so the First Circle is later over the second
            rl.Children.Add(borderFrame,
                Constraint.RelativeToParent((parent) =>
                {
                    // Added after the second circle and the white ring, so it is drawn over both.
                    // The offset of 12 moves the big circle left of centre, away from the second
                    // circle.
                    return parent.Width / 2 - firstCirclehWidth(parent) / 2 - 12;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return 0;
                }));

            // A transparent frame with the second circle's size, added last so it lies above the
            // first circle. Taps anywhere on the visible search circle reach it and go to
            // OnSearch.
            rl.Children.Add(GetDummyCircleTapped(circleSize),
                Constraint.RelativeToParent((parent) =>
                {
                    // Must keep the same x and y formulas as the second circle so the tap area
                    // lines up with the drawn circle.
                    return parent.Width / 2 - secondCircleWidth(parent) / 2 + firstCirclehWidth(parent) / (circleSize <= 224 ? 2.7 : 3);
                }),
                Constraint.RelativeToView(borderFrame, (parent, view) =>
                {
                    return view.Y + firstCircleHeight(parent) - 60;
                })
            );

            return rl;
        }

        /// <summary>
        /// Builds the small accent-ringed circle with the search icon. Its diameter is circleSize /
        /// 3.8, about 79 for a diameter of 300.
        /// </summary>
        private View GetSecondCircleView(float circleSize)
        {
            // Left and top margin that nudges the 28-unit icon inside the circle. It drops to 10
            // at the same 224 threshold that FrameLayout uses for positioning.
            var imagePadding = 12;

            if(circleSize <= 224)
            {
                imagePadding = 10;
            }

            var layoutImage = new StackLayout { Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.CenterAndExpand };

            var symbol = new Image
            {
                WidthRequest = 28,
                HeightRequest = 28,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = EvletroThickness.Thickness(imagePadding, imagePadding, 0, 0),
                Source = ImageHelper.GetImageSource("telvilia_circle_search", true)
            };

            layoutImage.Children.Add(symbol);

            // The inner frame's Margin of 1 inside the accent-filled outer frame's Padding of 1
            // leaves a thin accent outline.
            var secondInnerFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.Center,
                CornerRadius = circleSize / 3.8f / 2,
                HeightRequest = circleSize / 3.8f,
                WidthRequest = circleSize / 3.8f,
                HasShadow = false,
                Margin = 1,
                Padding = 0,
                BorderColor = (Color)Application.Current.Resources["AccentColor"]
            };

            var secondOuterFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.Center,
                CornerRadius = circleSize / 3.8f / 2,
                HeightRequest = circleSize / 3.8f,
                WidthRequest = circleSize / 3.8f,
                HasShadow = false,
                Margin = 0,
                Padding = 1,
                BorderColor = (Color)Application.Current.Resources["AccentColor"],
                BackgroundColor = (Color)Application.Current.Resources["AccentColor"]
            };

            secondInnerFrame.Content = layoutImage;
            secondOuterFrame.Content = secondInnerFrame;

            return secondOuterFrame;
        }

        /// <summary>
        /// Holds no image; only its size and tap recognizer matter. Both colours are transparent,
        /// so the search circle underneath stays visible.
        /// </summary>
        private View GetDummyCircleTapped(float circleSize)
        {
            var layoutImage = new StackLayout { Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.CenterAndExpand };

            var DummyImageFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.Center,
                CornerRadius = circleSize / 3.8f / 2,
                HeightRequest = circleSize / 3.8f,
                WidthRequest = circleSize / 3.8f,
                HasShadow = false,
                Margin = 0,
                Padding = 1,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.Transparent
            };

            var tapGestureRecogniser = new TapGestureRecognizer();
            tapGestureRecogniser.Tapped += OnSearch;
            DummyImageFrame.GestureRecognizers.Add(tapGestureRecogniser);

            DummyImageFrame.Content = layoutImage;

            return DummyImageFrame;
        }

        /// <summary>
        /// Stacks the origin input, a divider row with swap and clear icons, and the destination
        /// input vertically.
        /// </summary>
        private View GetCenterCircleView(double imageSize)
        {
            var layout = new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand };
            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(10, 0, 10, 0),
                BackgroundColor = (Color)Application.Current.Resources["TripAndDepartureSearchBackgroundColor"],
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.15, GridUnitType.Auto) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.7, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.15, GridUnitType.Auto) });

            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var divider = new BoxView()
            {
                HeightRequest = 3,
                BackgroundColor = (Color)Application.Current.Resources["SecondaryColor"],
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(10, 0, 10, 0)
            };

            // Column 0 holds the swap icon, column 1 the divider that stretches across the star
            // column, and column 2 the clear icon.
            grid.Children.Add(GetSwapImage(), 0, 0);
            grid.Children.Add(divider, 1, 0);
            grid.Children.Add(GetCloseImage(), 2, 0);

            // The casts require both inputs to be TELVILIAOdvInputView instances, which
            // FrameLayout guarantees when it creates them.
            layout.Children.Add((TELVILIAOdvInputView)OriginPointInput);
            layout.Children.Add(grid);
            layout.Children.Add((TELVILIAOdvInputView)DestinationPointInput);

            return layout;
        }

        /// <summary>
        /// Wraps the date-time button in a top-aligned stack, the first item of the circle's
        /// horizontal row.
        /// </summary>
        private View GetDateTimeButton()
        {
            var layout = new StackLayout { Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.CenterAndExpand };
            layout.Children.Add(_dateTimeButton);
            return layout;
        }

        /// <summary>
        /// The settings icon sits bottom-aligned as the last item of the row.
        /// </summary>
        private View GetSettingImage()
        {
            var layout = new StackLayout { Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.End, HorizontalOptions = LayoutOptions.CenterAndExpand };

            var symbol = new Image
            {
                WidthRequest = 25,
                HeightRequest = 25,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                Source = ImageHelper.GetImageSource("telvilia_circle_settings", true)
            };
            symbol.SetAutomationProperties("TripCircle.Image.Settings", I18n.Get("Toolbar_Settings"));
            var tapGestureRecogniser = new TapGestureRecognizer();
            tapGestureRecogniser.Tapped += (sender, e) =>
            {
                // The analytics event is recorded before SettingsPage is pushed on this view's own
                // navigation stack.
                AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.TRIPPAGE_SETTINGS);
                Navigation.PushAsync(new SettingsPage());
            };
            symbol.GestureRecognizers.Add(tapGestureRecogniser);

            layout.Children.Add(symbol);
            return layout;
        }

        /// <summary>
        /// A tap on the reset icon clears both inputs and removes the stored date-time setting. It
        /// then refreshes the button and raises the clear event last, so listeners see both inputs
        /// already null.
        /// </summary>
        private Image GetCloseImage()
        {
            var symbol = new Image
            {
                WidthRequest = 22,
                HeightRequest = 22,
                Source = ImageHelper.GetImageSource("telvilia_circle_close", true)
            };

            symbol.SetAutomationProperties("TripCircle.Image.Clear", I18n.Get("Reset"));
            var tapGestureRecogniser = new TapGestureRecognizer();
            tapGestureRecogniser.Tapped += (sender, e) =>
            {
                DestinationPointInput.Odv = null;
                OriginPointInput.Odv = null;
                GlobalDataManager.Instance.RemoveGlobalValue("DateTimeSetting");

                // Guards the case where the date-time button has not been created yet.
                if (_dateTimeButton != null)
                {
                    _dateTimeButton.RefreshButtonContent();
                }

                InvokeClearClicked();
            };
            symbol.GestureRecognizers.Add(tapGestureRecogniser);
            return symbol;
        }

        /// <summary>
        /// The return-trip tap is handled by the inherited ReturnTrip_Tapped.
        /// </summary>
        private Image GetSwapImage()
        {
            var symbol = new Image
            {
                WidthRequest = 24,
                HeightRequest = 24,
                Source = ImageHelper.GetImageSource("telvilia_circle_swap", true)
            };
            symbol.SetAutomationProperties("TripCircle.Image.ReturnTrip", I18n.Get("Accessibility_ReturnTrip"));
            var tapGestureRecogniser = new TapGestureRecognizer();
            tapGestureRecogniser.Tapped += ReturnTrip_Tapped;
            symbol.GestureRecognizers.Add(tapGestureRecogniser);
            return symbol;
        }
        /// <summary>
        /// Handles taps on the search circle, choosing one of three cases by which inputs hold a
        /// value.
        /// </summary>
        protected void OnSearch(object sender, EventArgs e)
        {
            // When both inputs are set, the inherited search event is raised.
            if (OriginPointInput.Odv != null && DestinationPointInput.Odv != null)
            {
                InvokeSearchClicked();
            }
            else if (OriginPointInput.Odv != null && DestinationPointInput.Odv == null)
            {
                // When only the origin is set, it is saved under the stop finder's departure-point
                // key before the departures page is pushed, so the value is already stored when
                // the page opens.
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(StopFinderPageController.USAGETYPE_DEPARTUREPOINT, OriginPointInput.Odv);
                NavigationManager.Instance.PushAsync(new DepartureResultPage(), true);
            }
            else if (OriginPointInput.Odv == null)
            {

                // Reached whenever the origin is empty, whether or not a destination is set.
                if(_locationManager == null)
                {
                    _locationManager = new EvletroLocationManager(new OfficialAndLEBeaconLocationProvider());
                }

                // The status check only decides the flag; the current-position handler below runs
                // even when the check does not return Ok.
                var errorType = _locationManager.CheckLocationServiceStatus();
                if (errorType == LocationErrorType.Ok)
                {
                    OriginCurrentPosition = true;
                }

                // The handler is called directly rather than from a view event, so it gets a new
                // placeholder sender and empty arguments.
                OriginInput_OnCurrentPositionClick(new object(), new EventArgs());
            }
        }

        #endregion
    }
}
