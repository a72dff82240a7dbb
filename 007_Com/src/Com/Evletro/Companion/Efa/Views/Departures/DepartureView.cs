/*
 * Builds the visual row for one departure in a list, or a single "more" row, entirely in code, and
 * binds it by property name to whatever binding context it receives. The bindable ViewType, fed
 * from the context's ViewTypeString, picks the variant. Each time it changes to a different
 * non-null value, InitLayout clears the root grid and redefines its rows and columns, then
 * InitContent fills those cells with views built by the Get...View factory methods. Most factories
 * are virtual and return newly built, bound controls, so a subclass can replace single parts, and
 * CreateInstance builds whatever type TEMPLATE_TYPE names. App configuration flags decide which
 * optional columns, labels and hints exist, and they are read only while the layout is being
 * rebuilt.
 */
using System;

using Xamarin.Forms;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Companion.ViewModels.Departures;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Config = Com.Evletro.Common.Util.Config;


namespace Com.Evletro.Companion.Efa.Views.Departures
{
    public class DepartureView : ContentView
    {
        /// <summary>
        /// Mutable static type used by CreateInstance. Assigning a subclass of DepartureView here
        /// makes every later CreateInstance call produce that subclass; a type that doesn't derive
        /// from DepartureView fails the cast there.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(DepartureView);

        /// <summary>
        /// Bindable string naming the view variant. Its changed callback rebuilds the grid, so
        /// setting it is what first fills an otherwise empty view; the constructor binds it one-way
        /// to ViewTypeString on the binding context.
        /// </summary>
        public static readonly BindableProperty ViewTypeProperty =
          BindableProperty.Create(nameof(ViewType), typeof(string),
                                  typeof(DepartureView), null, BindingMode.OneWay,
                                  null, ViewTypePropertyChanged);

        public string ViewType
        {
            get => (string)GetValue(ViewTypeProperty);
            set => SetValue(ViewTypeProperty, value);
        }



        /// <summary>
        /// Creates the view by reflection through its parameterless constructor, so any type stored
        /// in TEMPLATE_TYPE needs one.
        /// </summary>
        public static DepartureView CreateInstance()
        {
            return (DepartureView)Activator.CreateInstance(TEMPLATE_TYPE);
        }

        /// <summary>
        /// Rebuilds only when the new value is non-null and differs from the old one. Setting the
        /// same string again, or clearing it to null, leaves the current children in place.
        /// </summary>
        private static void ViewTypePropertyChanged(BindableObject sender, object oldValue, object newValue)
        {
            DepartureView templateView = (DepartureView)sender;
            if (newValue != null && !newValue.Equals(oldValue))
            {
                // InitLayout must run first because it empties the grid and creates the columns
                // and rows that InitContent then addresses by index.
                templateView.InitLayout();
                templateView.InitContent();
            }
        }

        private Departure _departure;
        /// <summary>
        /// Set only from the one-shot global flag during construction; protected so subclasses can
        /// read it.
        /// </summary>
        protected bool _isOnMap;
        /// <summary>
        /// Root container, assigned as Content once in the constructor and reused; every rebuild
        /// empties and refills it instead of replacing it.
        /// </summary>
        protected Grid _rootGrid;

        public DepartureView()
        {
            // Because ViewType is bound here, the whole layout is produced as soon as a binding
            // context with ViewTypeString arrives.
            this.SetBinding(ViewTypeProperty, "ViewTypeString");
            SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            // The accessibility name of the whole row comes from AccessibilityName on the binding
            // context.
            AccessibilityExtension.SetAccessibilityNameBinding(this, "AccessibilityName");

            _rootGrid = new Grid();
            // The IsOnMap flag is a one-shot global value: the first view constructed after it is
            // set takes it and removes it, so later views see it unset unless it is set again.
            if (GlobalDataManager.Instance.HasGlobalValue(Keys.DepartureView_IsOnMap))
            {
                _isOnMap = true;
                GlobalDataManager.Instance.RemoveGlobalValue(Keys.DepartureView_IsOnMap);
            }

            // Add tap gestures
            var tapGestureRecognizerContent = new TapGestureRecognizer();
            // The tap gesture sits on the root grid itself, which InitLayout never clears of
            // recognizers, so it survives every rebuild and sends taps anywhere in the row to
            // ViewClickCommand.
            tapGestureRecognizerContent.SetBinding(TapGestureRecognizer.CommandProperty, "ViewClickCommand");
            _rootGrid.GestureRecognizers.Add(tapGestureRecognizerContent);
            Content = _rootGrid;
        }

        /// <summary>
        /// Resets the grid and defines its cells for the current ViewType. A ViewType that matches
        /// neither variant leaves the grid with no rows, columns or children.
        /// </summary>
        protected virtual void InitLayout()
        {
            // Clear layout parts
            _rootGrid.Children.Clear();
            _rootGrid.RowDefinitions.Clear();
            _rootGrid.ColumnDefinitions.Clear();

            // A value of -1 returns both heights to automatic sizing. This undoes the fixed 40
            // that a previous MoreView layout may have set when the same view is reused with a
            // different type.
            this.HeightRequest = -1;
            _rootGrid.HeightRequest = -1;
            _rootGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
            _rootGrid.VerticalOptions = LayoutOptions.FillAndExpand;
            _rootGrid.RowSpacing = 0;
            _rootGrid.Margin = EvletroThickness.Thickness(0, 5, 0, 5);

            // Departure variant: a 70-wide time column, a star column for line and hints, an auto
            // column for the platform, and optionally a fourth 120-wide occupancy column. The two
            // auto rows hold the date warning and the main content.
            if (this.ViewType.Equals(DepartureViewType.DepartureView.ToString()))
            {
                _rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70, GridUnitType.Absolute) });
                _rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                _rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                if (AppConfig.Instance.MobileCommunity_ShowOccupancyInDepartures)
                {
                    _rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120, GridUnitType.Absolute) });
                }
                _rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                _rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            else if (this.ViewType.Equals(DepartureViewType.MoreView.ToString()))
            {
                // MoreView is a single fixed 40-high cell spanning the full width.
                this.HeightRequest = 40;
                _rootGrid.HeightRequest = 40;
                _rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) });
                _rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            }
        }


        /// <summary>
        /// Fills the cells that InitLayout just defined. It assumes the same ViewType and config
        /// values as that call, since the column indices used here depend on how many columns were
        /// created.
        /// </summary>
        protected virtual void InitContent()
        {
            //Content-Layouts
            if (this.ViewType.Equals(DepartureViewType.DepartureView.ToString()))
            {
                //1. add time layout
                _rootGrid.Children.Add(GetDateWarningView(), 0, 2, 0, 1);
                // The date warning added above occupies row 0 across columns 0 and 1 (left 0,
                // right 2, top 0, bottom 1); the time view sits below it in column 0, row 1.
                _rootGrid.Children.Add(GetTimeView(), 0, 1);

                var verticalStack = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };

                //2. add line layout
                verticalStack.Children.Add(GetLineView());

                //3. add additional info content
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // Inner grid with three auto rows, in fixed order: realtime hint, additional hint
                // text, mobile community info.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var realtimeHint = GetRealtimeHint();
                // GetRealtimeHint returns null when every realtime hint is switched off in config;
                // row 0 then has no child and its auto height shrinks to nothing.
                if (realtimeHint != null)
                {
                    grid.Children.Add(realtimeHint, 0, 0);
                }
                grid.Children.Add(GetAddInfo(), 0, 1);
                grid.Children.Add(GetMCInfo(), 0, 2);
                verticalStack.Children.Add(grid);
                // Line, destination and hints share column 1 of the content row.
                _rootGrid.Children.Add(verticalStack, 1, 1);

                //4. add platform view
                var rightStackLayout = new StackLayout();
                rightStackLayout.Children.Add(GetPlatformView());
                //5. add efa occupancy view
                if (AppConfig.Instance.Departures_ShowEfaOccuopancyView)
                {
                    rightStackLayout.Children.Add(GetEFAOccupancyView());
                }
                // The right stack starts at column 2, row 1, and holds the platform label with the
                // EFA occupancy icon under it when that is enabled.
                _rootGrid.Children.Add(rightStackLayout, 2, 3, 1, 3);

                if (AppConfig.Instance.MobileCommunity_ShowOccupancyInDepartures)
                {
                    // Occupancy goes into the last column and spans every row counted at this
                    // point. With the flag on there are four columns and two rows, so the call is
                    // Add(view, 3, 4, 0, 2): column 3, rows 0 and 1. This relies on InitLayout
                    // having seen the same flag value and added that column.
                    _rootGrid.Children.Add(GetMCOccupancyView(),
                        _rootGrid.ColumnDefinitions.Count - 1,
                        _rootGrid.ColumnDefinitions.Count, 0, _rootGrid.RowDefinitions.Count);

                }
            }
            else if (this.ViewType.Equals(DepartureViewType.MoreView.ToString()))
            {
                var horizontalStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // Automation id for UI tests that locate the more row.
                horizontalStack.SetAutomationProperties("DepartureResultPage.View.DepartureView.StackLayout.MoreView");

                //1. add left image
                var moreImage = new Image
                {
                    HeightRequest = 20,
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = EvletroThickness.Thickness(10, 0, 10, 0),
                    IsOpaque = true
                };
                // The arrow image comes from the binding context, so the same layout can show
                // different arrow states.
                moreImage.SetBinding(Image.SourceProperty, "MoreViewArrowImageSource");
                horizontalStack.Children.Add(moreImage);

                //2. add right text layout
                var moreLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Start,
                    Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                    Margin = EvletroThickness.Thickness(0, 4, 0, 0),
                    LineBreakMode = LineBreakMode.WordWrap
                };
                moreLabel.SetBinding(Label.TextProperty, "MoreViewLabel");
                horizontalStack.Children.Add(moreLabel);

                //add to root grid
                horizontalStack.SetValue(Grid.RowProperty, 0);
                // Placement uses the attached Grid properties instead of an Add overload: row 0,
                // column 0, with a column span of three.
                horizontalStack.SetValue(Grid.ColumnProperty, 0);
                horizontalStack.SetValue(Grid.ColumnSpanProperty, 3);
                _rootGrid.Children.Add(horizontalStack);
            }
        }

        /// <summary>
        /// Builds a 30-square icon whose image and visibility both come from the binding context,
        /// so it can be present in the layout yet hidden for a single departure.
        /// </summary>
        private View GetEFAOccupancyView()
        {
            var efaOccupancyImage = new Image
            {
                Margin = EvletroThickness.Thickness(5, 5, 10, 5),
                HeightRequest = 30,
                WidthRequest = 30,
                HorizontalOptions = LayoutOptions.End
            };
            efaOccupancyImage.SetBinding(Image.SourceProperty, "EFAOccupancyIcon");
            efaOccupancyImage.SetBinding(Image.IsVisibleProperty, "EFAOccupancyIconVisibility");

            return efaOccupancyImage;
        }

        /// <summary>
        /// Builds the occupancy cell: a 1-wide separator line, an icon and two stacked labels in
        /// three columns (auto, auto, star). They sit in one grid that opens the occupancy page
        /// when tapped and is exposed to accessibility as one element.
        /// </summary>
        protected virtual View GetMCOccupancyView() 
        {
            // Unlike the style lookups below, the separator color is optional: a missing resource
            // falls back to light gray. The cast further down requires any stored value to be a
            // Color.
            if (!Application.Current.Resources.TryGetValue("SeperatorColor", out var color))
            {
                color = Color.LightGray;
            }
            var stack = new Grid();
            stack.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            stack.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            stack.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            stack.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            //1. seperator
            stack.Children.Add(new BoxView
            {
                WidthRequest = 1,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = (Color)color
            }, 0, 0);
            //2. Icon
            var image = new Image
            {
                Margin = new Thickness(4),
                WidthRequest = 20,
                Source = ImageHelper.GetImageSource("mobile_community", true),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // The fixed mobile_community source is set first; the binding on Source then takes
            // over that property from the binding context.
            image.SetBinding(Image.SourceProperty, "MCOccupancyIcon");
            //3. Labels
            var labels = new Grid
            {
                VerticalOptions = LayoutOptions.Center
            };
            labels.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            labels.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            labels.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var occupancyLabel = new Label
            {
                Margin = new Thickness(0, 0, 4, 0),
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // The occupancy text and the update text each have their own visibility binding, so
            // either one can show alone; only the update text also binds its color.
            occupancyLabel.SetBinding(Label.TextProperty, "MCOccupancyText");
            occupancyLabel.SetBinding(Label.IsVisibleProperty, "MCOccupancyTextVisibility");
            var occupancyUpdateLabel = new Label
            {
                Margin = new Thickness(0, 0, 4, 0),
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Style = Application.Current.Resources["LabelSmallStyle"] as Style
            };
            occupancyUpdateLabel.SetBinding(Label.TextProperty, "MCOccupancyUpdateText");
            occupancyUpdateLabel.SetBinding(Label.IsVisibleProperty, "MCOccupancyUpdateTextVisibility");
            occupancyUpdateLabel.SetBinding(Label.TextColorProperty, "MCOccupancyUpdateTextColor");
            // Occupancy text in row 0, update text in row 1, both in the single star column.
            labels.Children.Add(occupancyLabel, 0, 0);
            labels.Children.Add(occupancyUpdateLabel, 0, 1);
            stack.Children.Add(image, 1, 0);
            stack.Children.Add(labels, 2, 0);

            // This recognizer belongs to the occupancy grid, separate from the row-wide one on the
            // root grid, and targets OpenMCOccupancyPageCommand.
            var tapRecognizer = new TapGestureRecognizer();
            tapRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "OpenMCOccupancyPageCommand");
            stack.GestureRecognizers.Add(tapRecognizer);

            // Marking the grid as accessible with its own bound name lets screen readers announce
            // the occupancy cell as one item.
            stack.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            stack.SetAccessibilityNameBinding("AccessibilityNameOccupancy");
            return stack;
        }

        /// <summary>
        /// Builds the right-aligned, small, wrapping platform label.
        /// </summary>
        protected virtual View GetPlatformView()
        {
            var platform = new Label
            {
                Margin = EvletroThickness.Thickness(5, 5, 10, 5),
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                LineBreakMode = LineBreakMode.WordWrap
            };

            // Whenever the label's size changes, it is measured against a 120 by 100 constraint
            // and its width request is capped at 110. A measured width of 150 becomes 110; 80
            // stays 80. The measured height is kept so that wrapped platform text gets its full
            // height.
            platform.SizeChanged += (object sender, EventArgs e) =>
              {
                  var sizeRequest = platform.Measure(120, 100);
                  platform.WidthRequest = Math.Min(sizeRequest.Request.Width, 110);
                  platform.HeightRequest = sizeRequest.Request.Height;
              };

            platform.SetAutomationProperties("DepartureResultPage.View.DepartureView.Label.Platform");
            // Both the text and its color are bound, so the binding context can color the platform
            // per departure.
            platform.SetBinding(Label.TextProperty, "PlatformText");
            platform.SetBinding(Label.TextColorProperty, "PlatformLabelTextColor");

            return platform;
        }

        /// <summary>
        /// Stacks the line badge over the destination text. The badge isn't built here: the
        /// ContentView's Content is bound to LineLayout, so the binding context supplies a ready
        /// View.
        /// </summary>
        protected virtual View GetLineView()
        {
            var lineLayout = new StackLayout
            {
                Margin = EvletroThickness.Thickness(5, 5, 5, 5),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical
            };

            // Line
            var lineView = new ContentView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill
            };
            lineView.SetBinding(ContentView.ContentProperty, "LineLayout");
            lineLayout.Children.Add(lineView);

            // Destination
            var destinationLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                LineBreakMode = LineBreakMode.WordWrap
            };
            destinationLabel.SetAutomationProperties("DepartureResultPage.View.DepartureView.Label.Direction");
            // The destination text wraps instead of truncating, so long directions make the row
            // taller.
            destinationLabel.SetBinding(Label.TextProperty, "DirectionText");
            lineLayout.Children.Add(destinationLabel);

            return lineLayout;
        }

        /// <summary>
        /// Builds a warning row with an icon and the date in red, shown only while IsDifferentDate
        /// is true; InitContent places it above the time and line columns.
        /// </summary>
        protected virtual View GetDateWarningView()
        {
            var layout = new StackLayout
            {
                Margin = EvletroThickness.Thickness(5, 5, 5, 5),
                Orientation = StackOrientation.Horizontal

            };
            layout.SetAutomationProperties("DepartureResultPage.View.DepartureView.StackLayout.DateWarningLayout");
            // Visibility is bound on the whole layout, so icon and text appear and disappear
            // together.
            layout.SetBinding(VisualElement.IsVisibleProperty, "IsDifferentDate");

            // Image
            var hintImage = new Image
            {
                HeightRequest = 20,
                WidthRequest = 20,
                VerticalOptions = LayoutOptions.End,
                Margin = EvletroThickness.Thickness(0, 0, 4, 0),
                IsOpaque = true
            };
            hintImage.SetAutomationProperties("DepartureResultPage.View.DepartureView.Image.HintIcon");
            // The warning icon comes from DifferentDateImageSource on the binding context.
            hintImage.SetBinding(Image.SourceProperty, "DifferentDateImageSource");
            layout.Children.Add(hintImage);

            // Hint
            var hintLabel = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.End,
                TextColor = Color.Red,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
            };
            hintLabel.SetAutomationProperties("DepartureResultPage.View.DepartureView.Label.Hint");
            // NoWrap keeps the date on one line.
            hintLabel.SetBinding(Label.TextProperty, "DepartureDateString");
            layout.Children.Add(hintLabel);

            return layout;
        }

        /// <summary>
        /// Stacks the time, then an optional delay, then an optional relative time; each optional
        /// part is enabled by a flag in the realtime display config.
        /// </summary>
        protected virtual View GetTimeView()
        {
            // Time and Delay Layout
            var timeLayout = new StackLayout
            {
                Margin = EvletroThickness.Thickness(10, 5, 5, 5),
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Time
            var timeLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.NoWrap,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style
            };
            timeLabel.SetAutomationProperties("DepartureResultPage.View.DepartureView.Label.DepTime");
            timeLabel.SetBinding(Label.TextColorProperty, "DepTimeTextColor");

            // The time text follows TimeDisplayType: Realtime binds RealtimeDepartureTime and
            // PlannedTime binds PlannedDepartureTime. For any other value no text binding is set,
            // and the label keeps only its color binding.
            if (AppConfig.Instance.Departures_RealtimeDisplayConfig.TimeDisplayType.Equals(Config.TimeDisplayType.Realtime))
            {
                timeLabel.SetBinding(Label.TextProperty, "RealtimeDepartureTime");
            }
            else if (AppConfig.Instance.Departures_RealtimeDisplayConfig.TimeDisplayType.Equals(Config.TimeDisplayType.PlannedTime))
            {
                timeLabel.SetBinding(Label.TextProperty, "PlannedDepartureTime");
            }
            timeLayout.Children.Add(timeLabel);

            // Delay
            if (AppConfig.Instance.Departures_RealtimeDisplayConfig.ShowDelayBelowTime)
            {
                // A fixed height of 20 and no wrapping keep the delay on one line under the time;
                // IsDelayLabelVisible decides per departure whether it shows.
                var delayLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    HorizontalTextAlignment = TextAlignment.Start,
                    HeightRequest = 20,
                    Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                    LineBreakMode = LineBreakMode.NoWrap
                };
                delayLabel.SetAutomationProperties("DepartureResultPage.View.DepartureView.Label.Delay");
                delayLabel.SetBinding(VisualElement.IsVisibleProperty, "IsDelayLabelVisible");
                delayLabel.SetBinding(Label.TextProperty, "DelayLabelText");
                delayLabel.SetBinding(Label.TextColorProperty, "DelayLabelTextColor");
                timeLayout.Children.Add(delayLabel);
            }

            //Relative departure
            if (AppConfig.Instance.Departures_RealtimeDisplayConfig.ShowRelativeDepTime)
            {
                // The relative time may wrap, unlike the time and delay labels.
                var relDepLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                    LineBreakMode = LineBreakMode.WordWrap,

                };
                relDepLabel.SetAutomationProperties("DepartureResultPage.View.DepartureView.Label.RelativeDepTime");
                relDepLabel.SetBinding(Label.TextProperty, "RelativeDepartureTime");
                timeLayout.Children.Add(relDepLabel);
            }

            return timeLayout;
        }

        /// <summary>
        /// Builds the disruption hint block, shown only when IsHintLayoutVisible is true.
        /// </summary>
        protected virtual View GetAddInfo()
        {
            var hintLayout = new Grid
            {
                Margin = EvletroThickness.Thickness(5, 0, 0, 4),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            hintLayout.SetAutomationProperties("DepartureResultPage.View.DepartureView.Grid.HintLayout");
            hintLayout.SetBinding(VisualElement.IsVisibleProperty, "IsHintLayoutVisible");

            // With the notify icon enabled, column 0 is a 24-wide icon slot and the text takes the
            // remaining star width; otherwise only one auto column is defined.
            if (!AppConfig.Instance.Disruptions_HideNotifyIcon)
            {
                hintLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24, GridUnitType.Absolute) });
                hintLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                hintLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                //Image 
                var hintImage = new Image
                {
                    HeightRequest = 20,
                    WidthRequest = 20,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = EvletroThickness.Thickness(0, 0, 4, 0),
                    IsOpaque = true
                };
                hintImage.SetAutomationProperties("DepartureResultPage.View.DepartureView.Grid.HintLayout.Image.HintIcon");
                // The icon is bound to NotifyPriorityImageSource, so its image can vary per
                // departure.
                hintImage.SetBinding(Image.SourceProperty, "NotifyPriorityImageSource");
                hintLayout.Children.Add(hintImage, 0, 0);
            }
            else
            {
                hintLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                hintLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            //Hint
            var hintLabel = new Label
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 3
            };
            // Long hints stop after three lines with a trailing ellipsis instead of growing the
            // row further.
            hintLabel.SetAutomationProperties("DepartureResultPage.View.DepartureView.Grid.HintLayout.Label.Hint");
            hintLabel.SetBinding(Label.TextProperty, "HintText");

            hintLayout.Children.Add(hintLabel, 1, 0);


            return hintLayout;
        }
        /// <summary>
        /// Get view of Mobile Community Info
        /// <para/> Shows the text to turn on your location 
        /// and text to present mc occupancy information
        /// </summary>
        /// <returns></returns>
        protected View GetMCInfo()
        {
            // Not virtual, so subclasses cannot override it; the icon and its column layout match
            // the other hint blocks (24-wide icon column, star text column).
            var mcInfo = new Grid
            {
                Margin = EvletroThickness.Thickness(5, 0, 0, 4),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            mcInfo.SetAutomationProperties("DepartureResultPage.View.DepartureView.Grid.MCInfoLayout");
            mcInfo.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24, GridUnitType.Absolute) });
            mcInfo.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            mcInfo.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // The whole block, icon included, is shown or hidden through IsMCLayoutVisible.
            mcInfo.SetBinding(VisualElement.IsVisibleProperty, "IsMCLayoutVisible");

            //Image 
            var mcInfoImage = new Image
            {
                HeightRequest = 20,
                WidthRequest = 20,
                VerticalOptions = LayoutOptions.Start,
                Margin = EvletroThickness.Thickness(0, 0, 4, 0),
                IsOpaque = true
            };
            mcInfoImage.SetAutomationProperties("DepartureResultPage.View.DepartureView.Grid.MCInfoLayout.Image.MCInfoIcon");
            // The icon is fixed rather than bound; only the text and the grid's visibility come
            // from the binding context.
            mcInfoImage.Source = ImageHelper.GetImageSource("mobile_community", false);
            mcInfo.Children.Add(mcInfoImage, 0, 0);
            //Text
            var mcInfoLabel = new Label
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                LineBreakMode = LineBreakMode.WordWrap
            };
            mcInfoLabel.SetAutomationProperties("DepartureResultPage.View.DepartureView.Grid.MCInfoLayout.Label.MCInfoText");
            // The text wraps fully, with no line limit, unlike the disruption hint.
            mcInfoLabel.SetBinding(Label.TextProperty, "MCText");

            mcInfo.Children.Add(mcInfoLabel, 1, 0);
            return mcInfo;
        }
        /// <summary>
        /// Builds the realtime hint block: an icon and up to two lines of colored text.
        /// </summary>
        protected virtual View GetRealtimeHint()
        {

            // Returns null when all four realtime hint kinds are disabled, so no hint grid is
            // created at all; InitContent checks for this null before adding it.
            if (!AppConfig.Instance.Departures_RealtimeDisplayConfig.ShowOnTimeHint
                && !AppConfig.Instance.Departures_RealtimeDisplayConfig.ShowPlannedTimeHint
                && !AppConfig.Instance.Departures_RealtimeDisplayConfig.ShowRealtimeMonitoredHint
                && !AppConfig.Instance.Departures_RealtimeDisplayConfig.ShowCancellationHint)
            {
                return null;
            }

            var hintLayout = new Grid
            {
                Margin = EvletroThickness.Thickness(5, 0, 0, 4),
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            hintLayout.SetAutomationProperties("DepartureResultPage.View.DepartureView.Grid.RealTimeLayout");
            // Even when hints are enabled in config, the block shows only while
            // IsRealtimeHintLayoutVisible is true for this departure.
            hintLayout.SetBinding(VisualElement.IsVisibleProperty, "IsRealtimeHintLayoutVisible");
            // Width = 24 uses the implicit conversion from a number to an absolute GridLength,
            // giving the same 24-wide icon column as the other hint blocks.
            hintLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = 24 });
            hintLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            hintLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            //Image 
            var hintImage = new Image
            {
                HeightRequest = 20,
                WidthRequest = 20,
                VerticalOptions = LayoutOptions.Start,
                Margin = EvletroThickness.Thickness(0, 0, 4, 0)
            };
            hintImage.SetAutomationProperties("DepartureResultPage.View.DepartureView.Grid.RealTimeLayout.Image.HintIcon");
            hintImage.SetBinding(Image.SourceProperty, "RealtimeHintImageSource");
            // The icon has its own visibility binding apart from the layout's, so a hint can show
            // as text only while keeping its indent.
            hintImage.SetBinding(VisualElement.IsVisibleProperty, "RealtimeHintImageSourceVisibility");

            //Hint
            var hintLabel = new Label
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                MaxLines = 2
            };
            hintLabel.SetAutomationProperties("DepartureResultPage.View.DepartureView.Grid.RealTimeLayout.Label.Hint");
            hintLabel.SetBinding(Label.TextProperty, "RealtimeHintText");
            // Text color is bound, so the binding context can color each hint kind differently.
            hintLabel.SetBinding(Label.TextColorProperty, "RealtimeHintTextColor");
            hintLayout.Children.Add(hintImage, 0, 0);
            hintLayout.Children.Add(hintLabel, 1, 0);


            return hintLayout;
        }
    }

}
