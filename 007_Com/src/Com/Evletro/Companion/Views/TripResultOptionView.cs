/*
 * Builds the options strip above the trip results: "earlier" and "later" buttons, a pull handle
 * that opens or closes a row of trip overview mode labels, and, when the multimodal view mode is
 * on, a row of tab headers. The constructor fixes the order of work. Colors are resolved first,
 * then grid rows and columns are defined, then the children are created, and the mode labels are
 * filled in last. The open or closed state of the mode row and the chosen mode are read from, and
 * written back to, ProfileManager app settings, so they carry over between instances. Callers
 * react through the public events and push tab contents in through UpdateTabHeader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Accessibility;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.ViewModels.Trips;
using Evletro.Companion.Views;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Views
{
    /// <summary>
    ///     The component which displays the earlier/later buttons and the trip overview mode selection for TripResult
    /// </summary>
    public class TripResultOptionView : Grid
    {
        /// <summary>
        /// CreateInstance builds whatever type this public, writable field holds, so it can be
        /// pointed at a derived type beforehand. That type needs a public parameterless constructor
        /// and must derive from this class, or the cast fails.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(TripResultOptionView);
        public static readonly int RESULT = 0;
        public static readonly int GRAPHIC = 1;

        /// <summary>
        /// Defaults to false. Besides hiding the buttons, separators and pull handle through
        /// bindings, a change also sets the whole view's IsVisible through the OnPropertyChanged
        /// override.
        /// </summary>
        public static readonly BindableProperty AreButtonsVisibleProperty =
            BindableProperty.Create(
                "AreButtonsVisible",
                typeof(bool),
                typeof(TripResultOptionView),
                false, BindingMode.OneWay);

        /// <summary>
        /// All five color properties default to OneWayToSource, so a binding set on them pushes the
        /// value resolved by SetColors out to the binding source rather than reading it in.
        /// </summary>
        public static readonly BindableProperty ClosedBackgroundColorProperty =
            BindableProperty.Create(
                "ClosedBackgroundColor",
                typeof(Color),
                typeof(TripResultOptionView),
                Color.Black, BindingMode.OneWayToSource);

        public static readonly BindableProperty ClosedForegroundColorProperty =
            BindableProperty.Create(
                "ClosedForegroundColor",
                typeof(Color),
                typeof(TripResultOptionView),
                Color.Black, BindingMode.OneWayToSource);

        public static readonly BindableProperty OpenedBackgroundColorProperty =
            BindableProperty.Create(
                "OpenedBackgroundColor",
                typeof(Color),
                typeof(TripResultOptionView),
                Color.Black, BindingMode.OneWayToSource);

        public static readonly BindableProperty OpenedForegroundColorProperty =
            BindableProperty.Create(
                "OpenedForegroundColor",
                typeof(Color),
                typeof(TripResultOptionView),
                Color.Black, BindingMode.OneWayToSource);

        public static readonly BindableProperty SelectedForegroundColorProperty =
            BindableProperty.Create(
                "SelectedForegroundColor",
                typeof(Color),
                typeof(TripResultOptionView),
                Color.Black, BindingMode.OneWayToSource);

        protected PullHandlerView _pullHandlerView;
        /// <summary>
        /// Holds the expanded state as the string "1" or "0", the same form that is stored under
        /// the IsTripResultPanelExpanded setting. SetSelectionView treats only "1" as expanded.
        /// </summary>
        protected string _isPullHandlerViewExpanded;

        /// <summary>
        /// Row of mode labels that the pull handle shows and hides. It exists only after
        /// SetSelectionView, which is why SetColors checks it for null.
        /// </summary>
        protected Grid _selectionGrid;

        private TripPageHeaderView.TripHeaderViewType _headerViewType;
        /// <summary>
        /// Mirrors _selectionGrid.IsVisible. SetSelectionView sets it and ToggleState flips both
        /// together, so the two must never be changed separately.
        /// </summary>
        private bool _currentStateOpened;

        /// <summary>
        /// One label per trip overview mode, in column order. GetMultiModalTabLayout also assigns
        /// an empty list here, and SetTripOverViewSelectionView replaces it afterwards when there
        /// is more than one mode.
        /// </summary>
        protected List<Label> _labels;

        /// <summary>
        /// Stays null unless the multimodal tab row is built. UpdateTabHeader relies on that null
        /// to do nothing.
        /// </summary>
        private List<MultiModalTabHeaderView> _multiModalTabs;

        public bool AreButtonsVisible
        {
            get => (bool)GetValue(AreButtonsVisibleProperty);
            set
            {
                // The explicit OnPropertyChanged call after SetValue makes sure the override below
                // runs, which copies the value to IsVisible.
                SetValue(AreButtonsVisibleProperty, value);
                OnPropertyChanged(nameof(AreButtonsVisible));
            }
        }

        public Color ClosedBackgroundColor
        {
            get => (Color)GetValue(ClosedBackgroundColorProperty);
            set
            {
                SetValue(ClosedBackgroundColorProperty, value);
                OnPropertyChanged(nameof(ClosedBackgroundColor));
            }
        }

        public Color ClosedForegroundColor
        {
            get => (Color)GetValue(ClosedForegroundColorProperty);
            set
            {
                SetValue(ClosedForegroundColorProperty, value);
                OnPropertyChanged(nameof(ClosedForegroundColor));
            }
        }

        public Color OpenedBackgroundColor
        {
            get => (Color)GetValue(OpenedBackgroundColorProperty);
            set
            {
                SetValue(OpenedBackgroundColorProperty, value);
                OnPropertyChanged(nameof(OpenedBackgroundColor));
            }
        }

        public Color OpenedForegroundColor
        {
            get => (Color)GetValue(OpenedForegroundColorProperty);
            set
            {
                SetValue(OpenedForegroundColorProperty, value);
                OnPropertyChanged(nameof(OpenedForegroundColor));
            }
        }

        public Color SelectedForegroundColor
        {
            get => (Color)GetValue(SelectedForegroundColorProperty);
            set
            {
                SetValue(SelectedForegroundColorProperty, value);
                OnPropertyChanged(nameof(SelectedForegroundColor));
            }
        }

        public TripPageHeaderView.TripHeaderViewType HeaderViewType
        {
            get => _headerViewType;
            // Each assignment re-resolves every color, because the Summary header type switches to
            // summary-specific resource keys wherever those keys exist.
            set
            {
                _headerViewType = value;
                SetColors();
            }
        }

        public event EventHandler OnEarlierButtonClicked;
        public event EventHandler OnLaterButtonClicked;

        public event EventHandler OnFirstButtonClicked;
        public event EventHandler OnLastButtonClicked;

        public event EventHandler<string> OnTripModeSelected;

        public event EventHandler<string> OnMultiModalTabChanged;

        public static TripResultOptionView CreateInstance()
        {
            // Activator.CreateInstance calls the parameterless constructor of TEMPLATE_TYPE. This
            // is how a derived view can take the place of this class.
            return
                (TripResultOptionView)
                    Activator.CreateInstance(TEMPLATE_TYPE);
        }

        /// <summary>
        /// The order matters. SetColors must run before the children are built, because
        /// SetSelectionView and SetPullHandlerView read the color properties. InitLayout must
        /// define rows and columns before InitContent places children. SetTripOverViewSelectionView
        /// needs both _selectionGrid and _pullHandlerView. These virtual calls run overrides before
        /// a derived constructor body executes.
        /// </summary>
        public TripResultOptionView()
        {
            SetColors();
            InitLayout();
            InitContent();
            SetTripOverViewSelectionView();
        }

        protected void FireOnTripModeSelected(string mode)
        {
            if (null != OnTripModeSelected)
                OnTripModeSelected(this, mode);
        }

        /// <summary>
        /// Used only when more than one mode is configured. It adds one star-width column per mode,
        /// so n modes split the row evenly. With one mode or none, the pull handle is hidden
        /// instead and the row can never be opened.
        /// </summary>
        protected virtual void SetTripOverViewSelectionView()
        {
            var accUtils = DependencyService.Get<IAccessibilityUtils>();
            // TripOverview_ViewModes is dereferenced directly here, so the configuration must
            // supply an array.
            if (AppConfig.Instance.TripOverview_ViewModes.Length > 1)
            {
                _labels = new List<Label>();
                foreach (var mode in AppConfig.Instance.TripOverview_ViewModes)
                {
                    _selectionGrid.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    });

                    var label = new Label
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                        Text = I18n.Get("SelectionPullHandler_TripMode_" + mode)
                    }.SetAutomationProperties("TripResultOptionView.View.PullHandlerView.Label." + mode);

                    // Count - 1 is the column just added. With two modes, the first label goes to
                    // column 0 and the second to column 1.
                    label.SetValue(Grid.ColumnProperty, _selectionGrid.ColumnDefinitions.Count - 1);
                    label.SetBinding(Label.TextColorProperty, new Binding("OpenedForegroundColor"));

                    var gestureRecognizer = new TapGestureRecognizer();
                    // A tap highlights the label, raises OnTripModeSelected with the mode key
                    // rather than the translated text, and stores the mode so the next instance
                    // preselects it.
                    gestureRecognizer.Tapped += (sender, e) =>
                    {
                        var labelSender = (Label)sender;
                        SelectLabel(labelSender);

                        FireOnTripModeSelected(mode);

                        ProfileManager.Instance.AddAppSetting("TripOverViewMode", mode);
                    };
                    label.GestureRecognizers.Add(gestureRecognizer);
                    _selectionGrid.Children.Add(label);
                    _labels.Add(label);
                }

                // The initial mode is chosen in this order: "LIST" whenever accessibility is
                // active, otherwise the stored TripOverViewMode setting, otherwise the first
                // label. OnTripModeSelected is not raised for this initial choice.
                string accMode = null;
                if (accUtils.IsActivated())
                {
                    accMode = "LIST";
                }
                else if (ProfileManager.Instance.HasAppSetting("TripOverViewMode"))
                {
                    var tpmode = ProfileManager.Instance.GetAppSetting("TripOverViewMode");
                    accMode = (string)tpmode;
                }

                if (_labels != null && accMode != null)
                {
                    foreach (var label in _labels)
                    {
                        // Matching compares the translated text of each label with the translated
                        // text of the wanted mode, not the mode keys. If two modes translate to
                        // the same text, the first such label wins. A stored mode that is no
                        // longer configured matches nothing and falls through to the first label.
                        if (label.Text.Equals(I18n.Get("SelectionPullHandler_TripMode_" + accMode)))
                        {
                            SelectLabel(label);
                            return;
                        }
                    }
                }

                // Reached when no mode is requested or none matches. The list is known to be
                // non-empty here because this branch needs more than one mode.
                SelectLabel(_labels[0]);
            }
            else
            {
                _pullHandlerView.IsVisible = false;
            }
        }

        /// <summary>
        /// Closed colors try three keys in turn: the summary key (only for the Summary header
        /// type), then the generic pull handler key, then a theme resource. Opened colors try only
        /// the summary key and then the generic key, and the selected color has a single key. The
        /// keys read without a ContainsKey check must exist in the application resources.
        /// </summary>
        protected virtual void SetColors()
        {
            if (HeaderViewType == TripPageHeaderView.TripHeaderViewType.Summary
                && Application.Current.Resources.ContainsKey("TripResultOptionViewSummaryClosedBackgroundColor"))
            {
                ClosedBackgroundColor =
                    (Color)Application.Current.Resources["TripResultOptionViewSummaryClosedBackgroundColor"];
            }
            else
            if (Application.Current.Resources.ContainsKey("OdvSelectionPullHandlerViewClosedBackgroundColor"))
            {
                ClosedBackgroundColor =
                    (Color)Application.Current.Resources["OdvSelectionPullHandlerViewClosedBackgroundColor"];
            }
            else
            {
                ClosedBackgroundColor = (Color)Application.Current.Resources["SecondaryColor"];
            }

            if (HeaderViewType == TripPageHeaderView.TripHeaderViewType.Summary
                && Application.Current.Resources.ContainsKey("TripResultOptionViewSummaryClosedForegroundColor"))
            {
                ClosedForegroundColor =
                    (Color)Application.Current.Resources["TripResultOptionViewSummaryClosedForegroundColor"];
            }
            else
            if (Application.Current.Resources.ContainsKey("OdvSelectionPullHandlerViewClosedForegroundColor"))
            {
                ClosedForegroundColor =
                    (Color)Application.Current.Resources["OdvSelectionPullHandlerViewClosedForegroundColor"];
            }
            else
            {
                ClosedForegroundColor = (Color)Application.Current.Resources["ToolbarElementColor"];
            }

            if (HeaderViewType == TripPageHeaderView.TripHeaderViewType.Summary
                && Application.Current.Resources.ContainsKey("TripResultOptionViewSummaryOpenedBackgroundColor"))
            {
                OpenedBackgroundColor =
                    (Color)Application.Current.Resources["TripResultOptionViewSummaryOpenedBackgroundColor"];
            }
            else
            {
                OpenedBackgroundColor =
                    (Color)Application.Current.Resources["OdvSelectionPullHandlerViewOpenedBackgroundColor"];
            }

            if (HeaderViewType == TripPageHeaderView.TripHeaderViewType.Summary
               && Application.Current.Resources.ContainsKey("TripResultOptionViewSummaryOpenedForegroundColor"))
            {
                OpenedForegroundColor =
                    (Color)Application.Current.Resources["TripResultOptionViewSummaryOpenedForegroundColor"];
            }
            else
            {
                OpenedForegroundColor =
                    (Color)Application.Current.Resources["OdvSelectionPullHandlerViewOpenedForegroundColor"];
            }

            SelectedForegroundColor =
                (Color)Application.Current.Resources["OdvSelectionPullHandlerViewSelectedForegroundColor"];

            // The constructor calls this before any child exists, so this block only runs on later
            // calls from the HeaderViewType setter. It recolors the pull handle for its current
            // state. The selection row always uses the opened background.
            if (_selectionGrid != null && _pullHandlerView != null)
            {
                if (_selectionGrid.IsVisible)
                {
                    _pullHandlerView.ForegroundColor = OpenedForegroundColor;
                    _pullHandlerView.FillColor = OpenedBackgroundColor;
                }
                else
                {
                    _pullHandlerView.ForegroundColor = ClosedForegroundColor;
                    _pullHandlerView.FillColor = ClosedBackgroundColor;
                }

                _selectionGrid.BackgroundColor = OpenedBackgroundColor;
            }
        }

        protected virtual void InitLayout()
        {
            // Zero spacing lets the 1-unit separator row and column sit flush against the buttons.
            RowSpacing = 0;
            ColumnSpacing = 0;

            // Row 0 holds the mode selection row, row 1 holds the earlier/later buttons with the
            // pull handle over them, and row 2 is the 1-unit horizontal separator. InitContent may
            // add row 3 for the multimodal tabs.
            RowDefinitions.Add(new RowDefinition
            {
                Height = GridLength.Auto
            });

            RowDefinitions.Add(new RowDefinition
            {
                Height = GridLength.Auto
            });

            RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Absolute)
            });

            // Two equal star columns for the earlier and later buttons, with the 1-unit vertical
            // separator between them.
            ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Star
            });
            ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Absolute)
            });
            ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Star
            });
        }

        protected virtual void InitContent()
        {
            // restore the last state of the pull handler
            if (ProfileManager.Instance.GetAppSetting("IsTripResultPanelExpanded") != null)
            {
                // The stored value is cast to string, so the setting is expected to hold "1" or
                // "0" as written by PullHandlerView_OnClick.
                _isPullHandlerViewExpanded = (string)ProfileManager.Instance.GetAppSetting("IsTripResultPanelExpanded");
            }
            else
            {
                _isPullHandlerViewExpanded = AppConfig.Instance.IsTripResultPanelExpanded;
            }

            // SetSelectionView must run first, because SetPullHandlerView reads
            // _selectionGrid.IsVisible to choose its colors and accessible name.
            SetSelectionView();
            SetPullHandlerView();

            Children.Add(GetEarlierView(), 0, 1);
            Children.Add(GetSeparatorView(), 1, 1);
            Children.Add(GetLaterView(), 2, 1);

            // Spans columns 0 to 2 in the 1-unit row 2, forming the horizontal line under the
            // buttons. The same BoxView type in column 1 of row 1 forms the vertical line.
            Children.Add(GetSeparatorView(), 0, 3, 2, 3);

            Children.Add(_selectionGrid, 0, 3, 0, 1);
            // The pull handle shares row 1 with the buttons and spans all three columns. It is
            // added after them, so it draws on top, and its Start and Center options pin it to the
            // top middle of that row.
            Children.Add(_pullHandlerView, 0, 3, 1, 2);

            // display content grid for multimodal view
            if (AppConfig.Instance.Trips_MultimodalViewMode
                .Equals(AppConfig.MultimodalViewMode.enabled))
            {
                // The extra row is appended here rather than in InitLayout, so row 3 exists only
                // when the multimodal mode is enabled.
                RowDefinitions.Add(new RowDefinition
                {
                    Height = GridLength.Auto
                });

                Children.Add(GetMultiModalTabLayout(), 0, 3, 3, 4);
            }
        }

        /// <summary>
        /// Returns a tappable panel, 50 units high, that raises OnEarlierButtonClicked. Binding
        /// both visibility and accessibility-tree membership to AreButtonsVisible keeps screen
        /// readers from reaching a hidden button.
        /// </summary>
        protected virtual View GetEarlierView()
        {
            var layout = new ContentView();
            layout.SetAutomationProperties("TripResultOptionView.View.Earlier");
            layout.HeightRequest = 50;
            layout.BackgroundColor = Color.FromHex("#ffeeeeee");
            layout.HorizontalOptions = LayoutOptions.FillAndExpand;
            // Points the bindings below at this view, so they track AreButtonsVisible here and not
            // whatever BindingContext the view inherits.
            layout.BindingContext = this;
            layout.SetBinding(AutomationProperties.IsInAccessibleTreeProperty, "AreButtonsVisible");
            layout.SetBinding(VisualElement.IsVisibleProperty, "AreButtonsVisible");

            var stack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            var image = new Image
            {
                Source =
                    ImageHelper.GetImageSource(AppConfig.Instance.Layout_RTL ? "arrow_right" : "arrow_left"),
                HeightRequest = 18,
                WidthRequest = 18,
                VerticalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(0, 0, 8, 0)
            }.SetAutomationProperties("TripResultOptionView.Image.Earlier");

            var label = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                Text = I18n.Get("Earlier"),
                VerticalOptions = LayoutOptions.Center
            };
            // The accessible name is set on the tappable container and joins the translated word
            // with the translated button role, so a screen reader announces it as a button.
            layout.SetAutomationProperties("TripResultOptionView.Label.Earlier",
                    I18n.Get("Earlier") + " " + I18n.Get("Accessibility_Role_Button"));
            stack.Children.Add(image);
            stack.Children.Add(label);

            var gestureRecognizer = new TapGestureRecognizer();
            gestureRecognizer.Tapped += Earlier_Tapped;
            layout.GestureRecognizers.Add(gestureRecognizer);

            layout.Content = stack;

            return layout;
        }

        /// <summary>
        /// Mirrors GetEarlierView, but the label comes before the arrow so the arrow sits on the
        /// trailing side. A tap raises OnLaterButtonClicked.
        /// </summary>
        protected virtual View GetLaterView()
        {
            var layout = new ContentView();
            layout.SetAutomationProperties("TripResultOptionView.View.Later");
            layout.HeightRequest = 50;
            layout.BackgroundColor = Color.FromHex("#ffeeeeee");
            layout.HorizontalOptions = LayoutOptions.FillAndExpand;
            layout.BindingContext = this;
            layout.SetBinding(AutomationProperties.IsInAccessibleTreeProperty, "AreButtonsVisible");
            layout.SetBinding(VisualElement.IsVisibleProperty, "AreButtonsVisible");

            var stack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            var image = new Image
            {
                Source =
                    ImageHelper.GetImageSource(AppConfig.Instance.Layout_RTL ? "arrow_left" : "arrow_right"),
                HeightRequest = 18,
                WidthRequest = 18,
                VerticalOptions = LayoutOptions.Center
            }.SetAutomationProperties("TripResultOptionView.Image.Later");

            var label = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(0, 0, 8, 0),
                Text = I18n.Get("Later")
            };
            layout.SetAutomationProperties("TripEarlierLaterView.Label.Later",
                    I18n.Get("Later") + " " + I18n.Get("Accessibility_Role_Button"));

            stack.Children.Add(label);
            stack.Children.Add(image);

            var gestureRecognizer = new TapGestureRecognizer();
            gestureRecognizer.Tapped += Later_Tapped;
            layout.GestureRecognizers.Add(gestureRecognizer);

            layout.Content = stack;

            return layout;
        }

        /// <summary>
        /// Builds the 40-unit mode row. It starts open only when the restored state is "1" and more
        /// than one mode is configured. The null-conditional makes a missing mode list count as
        /// "not more than one".
        /// </summary>
        protected void SetSelectionView()
        {
            _selectionGrid = new Grid
            {
                BackgroundColor = OpenedBackgroundColor,
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            if ((_isPullHandlerViewExpanded == "1") && AppConfig.Instance.TripOverview_ViewModes?.Length > 1)
            {
                _selectionGrid.IsVisible = true;
                _currentStateOpened = true;
            }
            else
            {
                _selectionGrid.IsVisible = false;
            }
        }

        /// <summary>
        /// Builds the 75×25 pull handle. Its colors and its accessible name ("close" when open,
        /// "open" when closed) follow the current visibility of the selection row. It is kept out
        /// of the accessibility tree and hidden along with the buttons through AreButtonsVisible.
        /// </summary>
        protected void SetPullHandlerView()
        {
            _pullHandlerView = new PullHandlerView
            {
                HeightRequest = 25,
                WidthRequest = 75,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                FillColor = ClosedBackgroundColor,
                ForegroundColor = ClosedForegroundColor,
            };
            _pullHandlerView.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);

            if (_selectionGrid.IsVisible)
            {
                _pullHandlerView.SetAutomationProperties("TripResultOptionView.View.PullHandlerView", I18n.Get("Accessibility_Pullhandler_PointInput_Close"));
                _pullHandlerView.ForegroundColor = OpenedForegroundColor;
                _pullHandlerView.FillColor = OpenedBackgroundColor;
            }
            else
            {
                _pullHandlerView.SetAutomationProperties("TripResultOptionView.View.PullHandlerView", I18n.Get("Accessibility_Pullhandler_PointInput_Open"));
                _pullHandlerView.ForegroundColor = ClosedForegroundColor;
                _pullHandlerView.FillColor = ClosedBackgroundColor;
            }

            _pullHandlerView.BindingContext = this;
            _pullHandlerView.SetBinding(VisualElement.IsVisibleProperty, "AreButtonsVisible");

            _pullHandlerView.OnClick += PullHandlerView_OnClick;
        }

        /// <summary>
        /// Each call returns a new line. Its thickness comes from the 1-unit row or column it is
        /// placed in, and it hides together with the buttons.
        /// </summary>
        protected View GetSeparatorView()
        {
            var line = new BoxView
            {
                BackgroundColor = Color.FromHex("#ffcccccc"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            line.BindingContext = this;
            line.SetBinding(VisualElement.IsVisibleProperty, "AreButtonsVisible");

            return line;
        }

        /// <summary>
        /// ToggleState runs first, so the visibility checked afterwards is the new state. That
        /// state is stored as "1" or "0", and the accessible name is changed to describe the next
        /// action.
        /// </summary>
        private void PullHandlerView_OnClick(object sender, EventArgs e)
        {
            ToggleState();

            if (_selectionGrid.IsVisible)
            {
                ProfileManager.Instance.AddAppSetting("IsTripResultPanelExpanded", "1");
                _pullHandlerView.SetAutomationProperties(null, I18n.Get("Accessibility_Pullhandler_PointInput_Close"));
            }
            else
            {
                ProfileManager.Instance.AddAppSetting("IsTripResultPanelExpanded", "0");
                _pullHandlerView.SetAutomationProperties(null, I18n.Get("Accessibility_Pullhandler_PointInput_Open"));
            }
        }

        /// <summary>
        /// Raises OnEarlierButtonClicked with this view as sender, and only when a handler is
        /// subscribed.
        /// </summary>
        protected void Earlier_Tapped(object sender, EventArgs e)
        {
            if (OnEarlierButtonClicked != null)
            {
                OnEarlierButtonClicked(this, new EventArgs());
            }
        }

        protected void Later_Tapped(object sender, EventArgs e)
        {
            if (OnLaterButtonClicked != null)
            {
                OnLaterButtonClicked(this, new EventArgs());
            }
        }

        /// <summary>
        /// Raises OnFirstButtonClicked with this view as sender, and only when a handler is
        /// subscribed.
        /// </summary>
        protected void First_Tapped(object sender, EventArgs e)
        {
            if (OnFirstButtonClicked != null)
            {
                OnFirstButtonClicked(this, new EventArgs());
            }
        }

        /// <summary>
        /// Raises OnLastButtonClicked with this view as sender, and only when a handler is
        /// subscribed.
        /// </summary>
        protected void Last_Tapped(object sender, EventArgs e)
        {
            if (OnLastButtonClicked != null)
            {
                OnLastButtonClicked(this, new EventArgs());
            }
        }

        /// <summary>
        /// Resets every label to the opened foreground color and then highlights the given one, so
        /// at most one label appears selected. This requires _labels to be filled.
        /// </summary>
        private void SelectLabel(Label label)
        {
            foreach (var l in _labels)
            {
                l.TextColor = OpenedForegroundColor;
            }

            label.TextColor = SelectedForegroundColor;
        }

        /// <summary>
        /// Flips the row's visibility and the handle's fill and foreground between the opened and
        /// closed color sets, then inverts _currentStateOpened to match.
        /// </summary>
        private void ToggleState()
        {
            if (_currentStateOpened)
            {
                _selectionGrid.IsVisible = false;
                _pullHandlerView.FillColor = ClosedBackgroundColor;
                _pullHandlerView.ForegroundColor = ClosedForegroundColor;
            }
            else
            {
                _selectionGrid.IsVisible = true;
                _pullHandlerView.FillColor = OpenedBackgroundColor;
                _pullHandlerView.ForegroundColor = OpenedForegroundColor;
            }

            _currentStateOpened = !_currentStateOpened;
        }

        /// <summary>
        /// Whenever AreButtonsVisible changes, the whole view's IsVisible is made to follow it, so
        /// setting the property to false hides the entire strip. This includes the mode row and the
        /// tabs, not just the bound children.
        /// </summary>
        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (nameof(AreButtonsVisible).Equals(propertyName))
            {
                IsVisible = AreButtonsVisible;
            }
        }

        /// <summary>
        /// Creates one MultiModalTabHeaderView per trip category controller, keyed by the
        /// controller key, and places them in equal star columns in list order.
        /// </summary>
        private Grid GetMultiModalTabLayout()
        {
            var grid = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            grid.RowDefinitions.Add(new RowDefinition()
            {
                Height = GridLength.Auto
            });

            _multiModalTabs = new List<MultiModalTabHeaderView>();
            _labels = new List<Label>();

            foreach (var controller in AppConfig.Instance.TripCategoryControllerFactory.GetTripCategoryControllerList())
            {
                var tab = new MultiModalTabHeaderView(controller.Key);
                // Each tab header is collected here and then placed in the tab grid below.
                _multiModalTabs.Add(tab);
            }

            // tempCounter is the column index. With three controllers the tabs land in columns 0,
            // 1 and 2.
            var tempCounter = 0;
            foreach (var tab in _multiModalTabs)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = GridLength.Star
                });

                grid.Children.Add(tab, tempCounter, 0);
                tempCounter += 1;
            }

            return grid;
        }

        /// <summary>
        /// Updates every tab whose key equals controllerKey. If the view has no multimodal tabs it
        /// returns at once. The tab shows the trip with the earliest RealtimeArrivalStamp, and it
        /// is enabled only when there is such a trip. With a null or empty list it is disabled and
        /// its tap handling removed.
        /// </summary>
        public void UpdateTabHeader(string controllerKey, List<TripViewModel> trips, bool isActive)
        {
            if (_multiModalTabs == null) return;

            foreach (var tabHeader in _multiModalTabs)
            {
                if (tabHeader.Key.Equals(controllerKey))
                {
                    // OrderBy is a stable sort, so trips with equal arrival stamps keep their list
                    // order and the earliest one listed is taken.
                    var firstTrip = (trips != null && trips.Count > 0)
                        ? trips.OrderBy(x => x.Trip.RealtimeArrivalStamp).First()
                        : null;

                    if (firstTrip != null)
                    {
                        // Enabling the tab and swapping its gesture recognizers are dispatched to
                        // the main thread. Clearing before adding means repeated updates leave
                        // exactly one tap handler.
                        MainThreadHelper.CheckedInvokeOnMainThread(() =>
                        {
                            tabHeader.IsEnabled = true;
                            tabHeader.GestureRecognizers.Clear();
                            TapGestureRecognizer gestureRecognizer = new TapGestureRecognizer();
                            gestureRecognizer.Tapped += (sender, obj) =>
                            {
                                // A tap does nothing unless OnMultiModalTabChanged has a
                                // subscriber. When one exists, the tap deactivates every tab,
                                // activates this one and reports its controller key.
                                if (OnMultiModalTabChanged != null)
                                {
                                    foreach (var t in _multiModalTabs)
                                    {
                                        t.SetActive(false);
                                    }

                                    tabHeader.SetActive(true);
                                    OnMultiModalTabChanged(this, controllerKey);
                                }
                            };
                            tabHeader.GestureRecognizers.Add(gestureRecognizer);
                        });
                    }
                    else
                    {
                        MainThreadHelper.CheckedInvokeOnMainThread(() =>
                        {
                            tabHeader.IsEnabled = false;
                            tabHeader.GestureRecognizers.Clear();
                        });
                    }

                    // These two calls run on the calling thread directly, outside the dispatched
                    // action above. SetActive applies the caller's isActive flag whether or not
                    // the tab is enabled.
                    tabHeader.UpdateContent(firstTrip);
                    tabHeader.SetActive(isActive);
                }
            }
        }
    }
}
