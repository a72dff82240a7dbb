/*
 * Runs a point search screen. The user types into a point entry and the page asks the controller
 * for suggestions; the user can also pick from a history list, use the current position, or switch
 * to a map. The controller answers through OnCommandTriggered, which toggles which rows show,
 * shows messages, and navigates away once a point is chosen. PointType, kept in the controller and
 * set by every constructor before Init, decides which rows, placeholders, toolbar items and Done
 * steps apply. Draggable point types add an icon gallery whose cropped image is held in memory and
 * written on Done. Init reads the controls that CreatePageLayout stores in fields, so the layout
 * must exist before Init runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using Com.Evletro.Companion.Controller;
using Com.Evletro.Companion.Controller.Page;
using Com.Evletro.Companion.Maps.Basic;
using Com.Evletro.Companion.ViewModels.Point;
using Evletro.Companion.Template.Page;
using Evletro.Companion.Util;
using Evletro.Companion.Views;
using Com.Evletro.Common.Accessibility;
using Com.Evletro.Common.Analytics;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Http.Coord;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Maps.Skia;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.SelectViews;
using Com.Evletro.Common.UserEngagement;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Analytics;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.Views.Utils;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Com.Evletro.Companion.Template.Page
{
    public partial class StopFinderPage : EvletroAnchorPage, PageControllerListener
    {
        /// <summary>
        /// Five-row root grid. Row 4 holds the history list, the suggestion list and the hint label
        /// on top of each other, plus the map view while map mode is on; visibility decides which
        /// of them shows.
        /// </summary>
        private Grid _rootLayout;
        /// <summary>
        /// Null in list mode and non-null in map mode. The text handler, the suggestion result, the
        /// toolbar icon and navigation all test this to know whether the map is showing.
        /// </summary>
        private MapStopSearchView _mapView;
        /// <summary>
        /// Hidden until Init finds a personal area or draggable type. For draggable types its text
        /// label can be swapped for an icon.
        /// </summary>
        private ContentView _labelInputDescription;
        private EvletroEntry _labelInput;
        private ContentView _pointInputDescription;
        private EvletroEntry _pointInput;
        private Grid _dwellTimeLayout;
        private Label _dwellTimeLabel;
        private Picker _dwellTimePicker;
        private ActivityIndicator _progressIndicator;
        private Grid _currentPositionGrid;
        /// <summary>
        /// Shares row 4 with the history list. SwitchToSearchState shows it and
        /// SwitchToHistoryState hides it; its items source is assigned in Init.
        /// </summary>
        private ListView _odvSuggestResultList;
        private ListView _historyList;
        private Label _hintLabel;
        /// <summary>
        /// Set only by the (pointType, disableHistory) constructor. It keeps the history list
        /// hidden and is handed to the controller as DoNotUpdateHistory.
        /// </summary>
        private bool _disableHistory;
        private Image _galleryImage;
        private ContentView _galleryWrapper;
        /// <summary>
        /// One-shot flag. It is set just before code writes _pointInput.Text, and the next
        /// PointInput_TextChanged clears it and returns, so that write starts no suggestion search.
        /// </summary>
        private bool _supressTextChanged;
        /// <summary>
        /// Bitmap returned by ImageCroppingPage. It stays in memory only and is saved under the
        /// favourite's icon name on Done. While it is set, CheckAndRemoveCroppedImage marks nothing
        /// for deletion.
        /// </summary>
        private SKBitmap _croppedBitmap;
        /// <summary>
        /// Set right before Done pops the page, so a second Done tap while the pop runs does not
        /// repeat the update.
        /// </summary>
        private bool _doneButtonLocked;
        /// <summary>
        /// Name of a stored cropped image that Done deletes when the favourite's final icon name
        /// differs from it.
        /// </summary>
        private string _croppedImageToDelete;

        public StopFinderPageController StopFinderPageController => _stopfinderPageController;
        /// <summary>
        /// Kept in the controller's UsageType rather than on the page, so the page and the
        /// controller always agree on the usage type.
        /// </summary>
        public string PointType
        {
            get => StopFinderPageController.UsageType;
            set => StopFinderPageController.UsageType = value;
        }

        public bool DisableMap { get; set; }

        /// <summary>
        /// The field initializer runs before any base constructor. Until a constructor assigns
        /// PointType, the controller exists with the departure-point usage type.
        /// </summary>
        readonly StopFinderPageController _stopfinderPageController = new StopFinderPageController(true) { UsageType = StopFinderPageController.USAGETYPE_DEPARTUREPOINT };
        /// <summary>
        /// Resolved in CreatePageLayout. UpdateToolbar adds the map toggle only when this is
        /// non-null and IsActivated returns false.
        /// </summary>
        private Evletro.Common.Accessibility.IAccessibilityUtils accessibilityUtils;

        /// <summary>
        /// Every constructor assigns PointType before Init, because Init reads it for analytics,
        /// the title, row visibility and placeholders.
        /// </summary>
        public StopFinderPage(string pointType)
        {
            PointType = pointType;
            
            Init();
        }
        
        /// <summary>
        /// When the base does not build the layout, it is built here after PointType is set, so
        /// GetNameAndPointView already sees the real usage type.
        /// </summary>
        public StopFinderPage(bool initPageLayoutFromBase, string pointType) : base(initPageLayoutFromBase)
        {
            PointType = pointType;

            // This needs to be done here, since it should not be reinitialized for non-frame pages (i.e. new tabs)
            if (!initPageLayoutFromBase)
            {
                InitPageLayout();
            }

            Init();
        }

        /// <summary>
        /// The flag must be set before Init, which hands it to the controller and then shows or
        /// hides the history through SwitchToHistoryState.
        /// </summary>
        public StopFinderPage(string pointType, bool disableHistory)
        {
            PointType = pointType;
            _disableHistory = disableHistory;
            
            Init();
        }

        /// <summary>
        /// Edit entry point. SelectedOdvOld and SelectedOdv both start as the same favourite, and
        /// Init copies its label and full name into the entries.
        /// </summary>
        public StopFinderPage(string pointType, FavouriteOdv selectedOdv)
        {
            PointType = pointType;
            _stopfinderPageController.SelectedOdvOld = selectedOdv;
            _stopfinderPageController.SelectedOdv = selectedOdv;
            
            Init();
        }

        /// <summary>
        /// Same as the edit constructor, plus the list position of the point, which the controller
        /// keeps as DraggablePointIndex.
        /// </summary>
        public StopFinderPage(string pointType, FavouriteOdv selectedOdv, int index)
        {
            PointType = pointType;
            _stopfinderPageController.SelectedOdvOld = selectedOdv;
            _stopfinderPageController.SelectedOdv = selectedOdv;
            _stopfinderPageController.DraggablePointIndex = index;
            
            Init();
        }

        /// <summary>
        /// Combines the layout choice of the second constructor with the favourite and index of the
        /// edit constructors. The layout is built before the favourite is set, and Init runs last.
        /// </summary>
        public StopFinderPage(bool initPageLayoutFromBase, string pointType, FavouriteOdv selectedOdv, int index) : base(initPageLayoutFromBase)
        {
            PointType = pointType;

            // This needs to be done here, since it should not be reinitialized for non-frame pages (i.e. new tabs)
            if (!initPageLayoutFromBase)
            {
                InitPageLayout();
            }

            _stopfinderPageController.SelectedOdvOld = selectedOdv;
            _stopfinderPageController.SelectedOdv = selectedOdv;
            _stopfinderPageController.DraggablePointIndex = index;

            Init();
        }

        /// <summary>
        /// Besides building the grid, this resolves the accessibility helper used later by
        /// UpdateToolbar. The three views added to row 4 are stacked, and SwitchToHistoryState,
        /// SwitchToSearchState and the error-assistant command pick which one is visible.
        /// </summary>
        protected override View CreatePageLayout()
        {
            accessibilityUtils =  DependencyService.Get<IAccessibilityUtils>();
            _rootLayout = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            _rootLayout.SetAutomationProperties("StopFinder.Page");
            // Only the last row is star-sized, so the lists in row 4 take all the height left
            // after the auto-sized rows above.
            _rootLayout.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto}); // Name and point
            _rootLayout.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto}); // Dwelltime
            _rootLayout.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto}); // Progress indicator
            _rootLayout.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto}); // Current position
            _rootLayout.RowDefinitions.Add(new RowDefinition {Height = GridLength.Star}); // List view
            _rootLayout.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Star});
            
            _rootLayout.Children.Add(GetNameAndPointView(), 0, 0);
            _rootLayout.Children.Add(GetDwellTimeView(), 0, 1);
            _rootLayout.Children.Add(GetProgressIndicator(), 0, 2);
            _rootLayout.Children.Add(GetCurrentLocationView(), 0, 3);
            _rootLayout.Children.Add(GetHistoryView(), 0, 4);
            _rootLayout.Children.Add(GetOdvSuggestView(), 0, 4);
            _rootLayout.Children.Add(GetHintLabel(), 0, 4);
            return _rootLayout;
        }

        /// <summary>
        /// Two rows: label entry on top, point entry below, each with a description view in column
        /// 0. Only draggable types get a third column holding the gallery icon beside the label
        /// entry.
        /// </summary>
        private View GetNameAndPointView()
        {
            var nameAndPointGrid = new Grid {
                Padding = new Thickness(20, 12, 20, 12),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = (Color) Application.Current.Resources["PrimaryColor"]
            };
            nameAndPointGrid.SetAutomationProperties("StopFinderPage.View.NameAndPoint");
            
            nameAndPointGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            nameAndPointGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            nameAndPointGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            nameAndPointGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            
            nameAndPointGrid.Children.Add(GetLabelInputDescriptionView(), 0, 0);
            if(IsUsageTypeDraggablePoint())
            {
                nameAndPointGrid.Children.Add(GetLabelInputView(), 1, 0);
                nameAndPointGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                nameAndPointGrid.Children.Add(GetGalleryView(), 2, 0);
            }
            else
            {
                // Without a gallery, the label entry spans up to column 3, the same right edge the
                // point entry uses, so both entries line up.
                nameAndPointGrid.Children.Add(GetLabelInputView(), 1, 3, 0, 1);
            }
            
            nameAndPointGrid.Children.Add(GetPointInputDescriptionView(), 0, 1);
            nameAndPointGrid.Children.Add(GetPointInputView(), 1, 3, 1, 2);
            return nameAndPointGrid;
        }

        /// <summary>
        /// Hidden until Init shows it for draggable types. A tap anywhere on the padded wrapper
        /// opens the icon menu, not only a tap on the 30×30 image.
        /// </summary>
        private View GetGalleryView()
        {
            // Gallery image view
            _galleryWrapper = new ContentView
            {
                Padding = new Thickness(25, 4, 4, 4),
                Margin = EvletroThickness.Thickness(0, 0, 0, 10),
                IsVisible = false
            };
            
            _galleryImage = new Image
            {
                WidthRequest = 30,
                HeightRequest = 30,
                Source = ImageHelper.GetImageSource("toolbar_gallery")
            };
            _galleryImage.SetAutomationProperties("StopFinderPage.Image.Gallery");
            
            var tapGalleryGestureRecognizer = new TapGestureRecognizer();
            tapGalleryGestureRecognizer.Tapped += (s, e) => { OpenGalleryMenu(); };
            _galleryWrapper.GestureRecognizers.Add(tapGalleryGestureRecognizer);
            
            _galleryWrapper.Content = _galleryImage;
            
            return _galleryWrapper;
        }

        /// <summary>
        /// Wrapper starts hidden so only personal area and draggable types show it. Init may
        /// replace its content with an icon.
        /// </summary>
        private View GetLabelInputDescriptionView()
        {

            _labelInputDescription = new ContentView
            {
                IsVisible = false
            };
            
            var label = new Label
            {
                Margin = EvletroThickness.Thickness(0, 0, 5, 6),
                VerticalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                TextColor = (Color) Application.Current.Resources["ToolbarElementColor"],
                Text = I18n.Get("Stopfinder_LabelInput")
            };
            label.SetAutomationProperties("StopFinderPage.Label.NameAndPointLabelInput");

            // Android drops the right margin, leaving 0 instead of 5.
            if (Device.RuntimePlatform == Device.Android)
            {
                label.Margin = EvletroThickness.Thickness(0, 0, 0, 6);
            }

            _labelInputDescription.Content = label;
            
            return _labelInputDescription;
        }

        /// <summary>
        /// The label entry starts hidden. Every text change is copied into the controller's
        /// SelectedOdvLabel, which the Done path then works with.
        /// </summary>
        private View GetLabelInputView()
        {
            _labelInput =
                new EvletroEntry
                {
                    Margin = EvletroThickness.Thickness(0, 0, 0, 10),
                    IsVisible = false,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Placeholder = I18n.Get("Stopfinder_LabelInput_HintText")
                };
            _labelInput.SetAutomationProperties("StopFinderPage.Entry.NameAndPointLabelInput");
            
            // SetEntryStyles applies optional theme resources and runs on Android only; iOS
            // instead gets a fixed height of 36.
            if (Device.RuntimePlatform == Device.Android)
            {
                SetEntryStyles(_labelInput);
            }

            if (Device.RuntimePlatform == Device.iOS)
            {
                _labelInput.HeightRequest = 36;
            }

            _labelInput.TextChanged += LabelInput_TextChanged;
            
            return _labelInput;
        }

        private View GetPointInputDescriptionView()
        {
            _pointInputDescription = new ContentView
            {
                IsVisible = false
            };
            
            var label = new Label
            {
                Margin = EvletroThickness.Thickness(0, 4, 5, 0),
                VerticalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                TextColor = (Color) Application.Current.Resources["ToolbarElementColor"],
                Text = I18n.Get("Search")
            };
            label.SetAutomationProperties("StopFinderPage.Label.NameAndPointLabelPointInput");

            if (Device.RuntimePlatform == Device.Android)
            {
                label.Margin = EvletroThickness.Thickness(0, 4, 0, 0);
            }

            _pointInputDescription.Content = label;
            
            return _pointInputDescription;
        }

        /// <summary>
        /// The point entry is always visible. Its placeholder here is only a first value that Init
        /// replaces per usage type.
        /// </summary>
        private View GetPointInputView()
        {
            _pointInput =
                new EvletroEntry
                {
                    Margin = EvletroThickness.Thickness(0, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Placeholder = I18n.Get("PointInput_Origin_HintText")
                };
            _pointInput.SetAutomationProperties("StopFinderPage.Entry.PointInput");
            
            if (Device.RuntimePlatform == Device.Android)
            {
                SetEntryStyles(_pointInput);
            }

            if (Device.RuntimePlatform == Device.iOS)
            {
                _pointInput.HeightRequest = 36;
            }

            // On Android, focusing the point entry for a draggable type closes any bottom view,
            // such as the open icon selector.
            if (Device.RuntimePlatform == Device.Android)
            {
                 _pointInput.Focused += async (sender, e) => {
                      if (IsUsageTypeDraggablePoint()) {
                          SetBottomView(null);
                      }
                 };
            }
            
            return _pointInput;
        }

        /// <summary>
        /// Hidden unless Init finds the via type. Row 1 is a fixed two-unit row that holds the
        /// divider line spanning both columns.
        /// </summary>
        private View GetDwellTimeView()
        {
            _dwellTimeLayout = new Grid
            {
                IsVisible = false
            };
            _dwellTimeLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            _dwellTimeLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Absolute) });
            _dwellTimeLayout.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});
            _dwellTimeLayout.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Star});
            
            _dwellTimeLabel = new Label
            { 
                Margin = EvletroThickness.Thickness(20, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                Text = I18n.Get("Dwelltime_Label")
            };
            _dwellTimeLabel.SetAutomationProperties("StopFinderPage.Label.DwellTime");
            _dwellTimeLayout.Children.Add(_dwellTimeLabel);

            _dwellTimePicker = new Picker
            {
                Margin = EvletroThickness.Thickness(8, 8, 20, 8),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The picker is taken out of the accessibility tree and the whole layout is put in. A
            // screen reader then reads the layout's name, which the selection handler rewrites.
            _dwellTimePicker.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
            _dwellTimePicker.SetAutomationProperties("StopFinderPage.Picker.DwellTime");
            _dwellTimePicker.SelectedIndexChanged += DwellTimePicker_SelectedIndexChanged;
            _dwellTimePicker.SetValue(Grid.ColumnProperty, 1);
            _dwellTimeLayout.Children.Add(_dwellTimePicker);
            
            // Add dwelltime dividing line
            var serviceQualityBottomDividingLine = new Grid
            {
                BackgroundColor = Xamarin.Forms.Color.FromHex("#ffeeeeee"),
                HeightRequest = 2,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = EvletroThickness.Thickness(0)
            };
            serviceQualityBottomDividingLine.SetValue(Grid.RowProperty, 1);
            serviceQualityBottomDividingLine.SetValue(Grid.ColumnSpanProperty, 2);
            _dwellTimeLayout.Children.Add(serviceQualityBottomDividingLine);
            
            _dwellTimeLayout.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            return _dwellTimeLayout;
        }

        /// <summary>
        /// A negative index, as after the items are cleared, is ignored. Otherwise the index
        /// selects from the same config array that InitDwellTime used to fill the picker, so
        /// positions match. If the array held 0, 5 and 10, index 2 would store 10 and give the
        /// accessible text "&lt;label&gt; 10 &lt;Minutes&gt;". Only a value of 1 or less uses the
        /// singular word.
        /// </summary>
        private void DwellTimePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_dwellTimePicker.SelectedIndex < 0)
            {
                return;
            }

            _stopfinderPageController.DwellTime = AppConfig.Instance.TripCalculation_ViaDwellTimes[_dwellTimePicker.SelectedIndex];
            string minute = _stopfinderPageController.DwellTime > 1 ? I18n.Get("Minutes") : I18n.Get("Minute");
            _dwellTimeLayout.SetAutomationProperties(null, $"{_dwellTimeLabel.Text} {_stopfinderPageController.DwellTime.ToString()} {minute}");
        }

        /// <summary>
        /// The spinner is created already running, so other code shows or hides waiting by toggling
        /// visibility only.
        /// </summary>
        private View GetProgressIndicator()
        {
            _progressIndicator = new ActivityIndicator
            {
                IsRunning = true,
                IsVisible = false,
                Margin = EvletroThickness.Thickness(5)
            };
            _progressIndicator.SetAutomationProperties("StopFinderPage.ActivityIndicator");
            
            return _progressIndicator;
        }

        /// <summary>
        /// A four-by-four grid. Fixed 12-unit rows and columns pad the icon and text, and row 3
        /// holds a divider spanning all four columns. A tap asks the controller to resolve the
        /// current position.
        /// </summary>
        private View GetCurrentLocationView()
        {
            _currentPositionGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false
            };
            // The grid itself is in the accessibility tree with a spoken name, so the whole row
            // reads and activates as one element.
            _currentPositionGrid.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            _currentPositionGrid.SetAutomationProperties("StopFinderPage.View.CurrentPosition", I18n.Get("CurrentPositionAccessibility"));

            _currentPositionGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(12, GridUnitType.Absolute) });
            _currentPositionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            _currentPositionGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(12, GridUnitType.Absolute) });
            _currentPositionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            _currentPositionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12, GridUnitType.Absolute) });
            _currentPositionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _currentPositionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            _currentPositionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12, GridUnitType.Absolute) });

            var currentPositionTap = new TapGestureRecognizer();
            currentPositionTap.Tapped += CurrentPositionGrid_Tapped;
            _currentPositionGrid.GestureRecognizers.Add(currentPositionTap);

            var img = new Image {  Margin = EvletroThickness.Thickness(0, 0, 10, 0), WidthRequest = 24, HeightRequest = 24, Source = ImageHelper.GetImageSource("current_position") };
            img.SetAutomationProperties("StopFinderPage.Image.CurrentPosition");
            img.SetValue(Grid.RowProperty, 1);
            img.SetValue(Grid.ColumnProperty, 1);

            _currentPositionGrid.Children.Add(img);

            var label = new Label { VerticalOptions = LayoutOptions.Center, Style = Application.Current.Resources["LabelMediumStyle"] as Style, Text = I18n.Get("CurrentPosition") };
            label.SetAutomationProperties("StopFinderPage.Label.CurrentPosition");
            label.SetValue(Grid.RowProperty, 1);
            label.SetValue(Grid.ColumnProperty, 2);

            _currentPositionGrid.Children.Add(label);

            // Add dividing line
            var currentPosBottomDividingLine = new Grid
            {
                BackgroundColor = Xamarin.Forms.Color.FromHex("#ffeeeeee"),
                HeightRequest = 2,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = EvletroThickness.Thickness(0)
            };
            currentPosBottomDividingLine.SetValue(Grid.RowProperty, 3);
            currentPosBottomDividingLine.SetValue(Grid.ColumnSpanProperty, 4);
            _currentPositionGrid.Children.Add(currentPosBottomDividingLine);

            return _currentPositionGrid;
        }

        /// <summary>
        /// The items source is assigned in Init, not here. The accessible name also differs per
        /// usage type and is set there.
        /// </summary>
        private View GetOdvSuggestView()
        {
            _odvSuggestResultList = new EvletroListView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsPullToRefreshEnabled = false,
                IsGroupingEnabled = false,
                HasUnevenRows = true,
                IsVisible = false
            };
            _odvSuggestResultList.ItemTemplate = DataTemplateManager.Instance.OdvViewDataTemplate;
            _odvSuggestResultList.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);

            return _odvSuggestResultList;
        }

        /// <summary>
        /// Bound to the controller's OdvHistory collection. The DELETE command reassigns the same
        /// source to refresh it.
        /// </summary>
        private View GetHistoryView()
        {
            _historyList = new EvletroListView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsPullToRefreshEnabled = false,
                IsGroupingEnabled = false,
                HasUnevenRows = true,
                IsVisible = false
            };
            _historyList.ItemTemplate = DataTemplateManager.Instance.FavouriteOdvViewDataTemplate;
            _historyList.ItemsSource = _stopfinderPageController.OdvHistory;
            _historyList.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
            _historyList.SetAutomationProperties("StopFinderPage.ListView.History", I18n.Get("Accessibility_History_Odv"));

            return _historyList;
        }

        /// <summary>
        /// Empty until the SHOW_ERROR_ASSISTANT command gives it text and hides both lists.
        /// </summary>
        private View GetHintLabel()
        {
            _hintLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                Margin = EvletroThickness.Thickness(20)
            };
            _hintLabel.SetAutomationProperties("StopFinderPage.Label.Hint");

            return _hintLabel;
        }

        /// <summary>
        /// Order matters. The controller listener must be set before any controller call that
        /// reports back. The entries are filled before the text handler is attached, and
        /// SwitchToHistoryState runs after the visibility choices.
        /// </summary>
        private void Init()
        {
            _analyticsPageName = "StopFinderPage";
            // The tracked event name is the fixed prefix joined with the usage type, so each type
            // is counted separately.
            AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.STOPFINDERPAGE_TYPE + PointType);
            
            InitializeComponent();

            BindingContext = this;

            // From here on, controller commands arrive in OnCommandTriggered.
            _stopfinderPageController.ControllerListener = this;
            _stopfinderPageController.DoNotUpdateHistory = _disableHistory;

            _odvSuggestResultList.ItemsSource = _stopfinderPageController.OdvSuggestResults;

            // PointType must not be null here, since Equals is called on it.
            if(PointType.Equals(StopFinderPageController.USAGETYPE_PERSONALAREA))
            {
                _odvSuggestResultList.SetAutomationProperties("StopFinderPage.ListView.Results", I18n.Get("Accessibility_PersonalArea_ResultList"));
                _pointInput.SetAutomationProperties("StopFinderPage.Entry.PointInput", I18n.Get("Accessibility_PersonalArea_PointInput"));
                _labelInput.SetAutomationProperties("StopFinderPage.Entry.PointInput", I18n.Get("Accessibility_PersonalArea_LabelInput"));
            }
            else
            {
                _odvSuggestResultList.SetAutomationProperties("StopFinderPage.ListView.Results", I18n.Get("Accessibility_ResultList"));
            }


            // The page title is the translation found under the usage type key itself.
            var title = I18n.Get(PointType);

            Title = title;

            // Prefill order: a favourite being edited comes first, then a stored via list for the
            // via type, then any stored Odv under the same key.
            if (_stopfinderPageController.SelectedOdv != null)
            {
                _labelInput.Text = _stopfinderPageController.SelectedOdv.Label;
                // An edited entry keeps its point, shown as a selection shows it (empty for a
                // placeholder), so Done takes a changed name alone.
                _pointInput.Text = _stopfinderPageController.SelectedOdv.FullName;
            }
            else if (GlobalDataManager.Instance.HasGlobalValue(PointType) && StopFinderPageController.USAGETYPE_VIA.Equals(PointType))
            {
                // Takes the first via of the stored list, so that list must not be empty here. The
                // text joins name and place with a space only when the name is non-empty: "Main"
                // and "Town" give "Main Town", while an empty name gives "Town".
                var tmpPoint = ((List<ViaPoint>) GlobalDataManager.Instance.GetGlobalValue(PointType)).First();
                string text = "";
                text += tmpPoint.Point.Name;
                if (!string.Empty.Equals(text))
                {
                    text += " ";
                }
                text += tmpPoint.Point.PlaceName;
                _pointInput.Text = text;
            }
            else if (GlobalDataManager.Instance.HasGlobalValue(PointType))
            {
                // A stored null leaves the point entry empty.
                var tmpPoint = (Odv) GlobalDataManager.Instance.GetGlobalValue(PointType);

                if (tmpPoint != null)
                {
                    string text = "";
                    text += tmpPoint.Name;
                    if (!string.Empty.Equals(text))
                    {
                        text += " ";
                    }
                    text += tmpPoint.PlaceName;
                    _pointInput.Text = text;
                }
            }

            // Special cases for label view - visibility and insets
            if (StopFinderPageController.USAGETYPE_PERSONALAREA.Equals(PointType) || IsUsageTypeDraggablePoint())
            {
                if(IsUsageTypeDraggablePoint())
                {
                    // Draggable types show history rows with the plain Odv template instead of the
                    // favourite template.
                    _historyList.ItemTemplate = DataTemplateManager.Instance.OdvViewDataTemplate;
                }
                
                _labelInput.IsVisible = true;
                _labelInputDescription.IsVisible = true;
                _pointInputDescription.IsVisible = true;
                _labelInput.Focus();
            }
            if(IsUsageTypeDraggablePoint())
            {
                // A config switch replaces both description texts with icons.
                if (AppConfig.Instance.DragAndDrop_AddAndAddPage_UseIconsAsDescription)
                {
                    var labelImage = new Image
                    {
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        WidthRequest = 24,
                        HeightRequest = 24,
                        Margin = EvletroThickness.Thickness(0, 0, 8, 0),
                        Source = ImageHelper.GetImageSource("toolbar_text")
                    };
                    _labelInputDescription.Content = labelImage;
                    
                    var pointImage = new Image
                    {
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        WidthRequest = 24,
                        HeightRequest = 24,
                        Margin = EvletroThickness.Thickness(0, 0, 8, 0),
                        Source = ImageHelper.GetImageSource("toolbar_current_position")
                    };
                    _pointInputDescription.Content = pointImage;
                }
                
                // Gallery image
                _galleryWrapper.IsVisible = true;
                // Picks the gallery image from the favourite's current icon, or from a name the
                // controller already holds.
                UpdateGalleryIcon();
            }
            else if (StopFinderPageController.USAGETYPE_VIA.Equals(PointType))
            {
                // The picker items must be filled before the row is shown; this also selects an
                // initial dwell time.
                InitDwellTime();
                _dwellTimeLayout.IsVisible = true;
                _dwellTimeLayout.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            }

            // The page opens in history state, which also refreshes the controller's history and
            // decides whether the current position row shows.
            SwitchToHistoryState();

            // Attached only after the prefill above, so filling the entry at startup does not
            // start a suggestion search.
            _pointInput.TextChanged += PointInput_TextChanged;

            // Origin, destination and their ticketing variants share two placeholder texts. Every
            // other type uses a key built from the type, "PointInput_" + type + "_HintText".
            if (StopFinderPageController.USAGETYPE_ORIGIN.Equals(PointType) || StopFinderPageController.USAGETYPE_DESTINATION.Equals(PointType) ||
                StopFinderPageController.USAGETYPE_ORIGIN_MENTZTICKETING.Equals(PointType) || StopFinderPageController.USAGETYPE_DESTINATION_MENTZTICKETING.Equals(PointType))
            {
                _pointInput.Placeholder = PointType.Equals(StopFinderPageController.USAGETYPE_DESTINATION) || PointType == StopFinderPageController.USAGETYPE_DESTINATION_MENTZTICKETING
                    ? I18n.Get("PointInput_Destination_HintText")
                    : I18n.Get("PointInput_Origin_HintText");
            }
            else
            {
                _pointInput.Placeholder = I18n.Get("PointInput_" + PointType + "_HintText");
            }
        }

        /// <summary>
        /// For the widget type the row is swapped for the spinner while the position resolves;
        /// HIDE_PLEASEWAIT later hides the spinner and restores the row. Analytics are tracked only
        /// for origin, destination and departure point.
        /// </summary>
        void CurrentPositionGrid_Tapped(object sender, EventArgs e)
        {
            if (StopFinderPageController.USAGETYPE_POINT_WIDGET.Equals(PointType))
            {
                _currentPositionGrid.IsVisible = false;
                _progressIndicator.IsVisible = true;
            }

            _stopfinderPageController.ResolveCurrentEvletroPosition();

            if (StopFinderPageController.USAGETYPE_ORIGIN.Equals(PointType))
            {
                AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.STOPFINDERPAGE_ORIGIN_CURRENTLOCATION);
            }
            else if (StopFinderPageController.USAGETYPE_DESTINATION.Equals(PointType))
            {
                AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.STOPFINDERPAGE_DESTINATION_CURRENTLOCATION);
            }
            else if (StopFinderPageController.USAGETYPE_DEPARTUREPOINT.Equals(PointType))
            {
                AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.STOPFINDERPAGE_DEPARTURE_CURRENTLOCATION);
            }
        }

        /// <summary>
        /// Each appearance focuses the entry the user types into first: the label for draggable
        /// types, the point search otherwise.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if(IsUsageTypeDraggablePoint())
            {
                _labelInput.Focus();
            }
            else
            {
                _pointInput.Focus();
            }
        }

        void LabelInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            _stopfinderPageController.SelectedOdvLabel = e.NewTextValue;
        }

        /// <summary>
        /// Resumes the controller and, in map mode, the map. The cropped bitmap is taken from
        /// global storage only when returning from ImageCroppingPage, and is removed there so it is
        /// used once. A new image name is given to both the favourite and the controller, but the
        /// bitmap is written only on Done.
        /// </summary>
        public override void OnNavigatedTo(NavigationMode mode, Type previousPageType)
        {
            base.OnNavigatedTo(mode, previousPageType);

            _stopfinderPageController.Resume();
            _mapView?.MapHandler.OnMapViewResume();
            if (typeof(ImageCroppingPage).Equals(previousPageType) &&
                GlobalDataManager.Instance.HasGlobalValue(ImageCroppingPage.CROPPED_IMAGE))
            {
                _croppedBitmap = (SKBitmap) GlobalDataManager.Instance.GetGlobalValue(ImageCroppingPage.CROPPED_IMAGE);
                GlobalDataManager.Instance.RemoveGlobalValue(ImageCroppingPage.CROPPED_IMAGE);

                var iconName = ImageHelper.GenerateProfileImageName();
                SetBottomView(null);

                if (_stopfinderPageController?.SelectedOdv != null)
                {
                    _stopfinderPageController.SelectedOdv.IconName = iconName;
                }
                _stopfinderPageController.SelectedOdvIconName = iconName;
                UpdateGalleryIcon();
            }

            // On back navigation, the point entry is refilled from the selected Odv in "name
            // place" form, and the refill is flagged so it starts no search.
            if (mode.Equals(NavigationMode.Back))
            {
                if (_stopfinderPageController.SelectedOdv != null)
                {
                    _supressTextChanged = true;
                    string text = "";
                    text += _stopfinderPageController.SelectedOdv.Name;
                    if (!string.Empty.Equals(text))
                    {
                        text += " ";
                    }
                    text += _stopfinderPageController.SelectedOdv.PlaceName;
                    _pointInput.Text = text;
                }
            }

            EvletroLogger.v("StopFinderPage OnNavigatedTo" + mode);
        }

        /// <summary>
        /// For the via type, navigating forward to a new page first commits the via point. Then the
        /// controller and any map are paused, matching the resume in OnNavigatedTo.
        /// </summary>
        public override void OnNavigatedFrom(NavigationMode mode)
        {
            base.OnNavigatedFrom(mode);

            if (mode == NavigationMode.New && StopFinderPageController.USAGETYPE_VIA.Equals(PointType))
            {
                _stopfinderPageController.UpdateViaPoint();
            }

            _stopfinderPageController.Pause();
            _mapView?.MapHandler.OnMapViewPause();
            EvletroLogger.v("StopFinderPage OnNavigatedFrom" + mode);
        }

        /// <summary>
        /// Each configured minute value becomes a display string by converting minutes to
        /// milliseconds; 5 minutes passes 300000 to the helper. ItemsSource is set before
        /// SelectedIndex, because setting the index fires the handler that reads the config by that
        /// index.
        /// </summary>
        private void InitDwellTime()
        {
            _dwellTimePicker.Items.Clear();

            var items = new List<string>();
            foreach (var intValue in AppConfig.Instance.TripCalculation_ViaDwellTimes)
            {
                items.Add(DateTimeHelper.GetDurationStringFromDuration(Convert.ToInt64(TimeSpan.FromMinutes(intValue).TotalMilliseconds)));
            }
            _dwellTimePicker.ItemsSource = items;

            // When editing a via, the entry whose minutes equal the via's InterchangeDuration is
            // selected. If none matches, or nothing is being edited, index 0 is used, so the
            // controller always receives a dwell time.
            if (GlobalDataManager.Instance.HasGlobalValue(StopFinderPageController.USAGETYPE_VIA))
            {
                var viaToEdit = ((List<ViaPoint>) GlobalDataManager.Instance.GetGlobalValue(StopFinderPageController.USAGETYPE_VIA)).First();
            
                for (int i = 0; i < AppConfig.Instance.TripCalculation_ViaDwellTimes.Length; i++)
                {
                    if (AppConfig.Instance.TripCalculation_ViaDwellTimes[i] == viaToEdit.InterchangeDuration)
                    {
                        _dwellTimePicker.SelectedIndex = i;
                        return;
                    }
                }
                
                // fallback
                _dwellTimePicker.SelectedIndex = 0;
            }
            else
            {
                _dwellTimePicker.SelectedIndex = 0;
            }

        }

        /// <summary>
        /// A flagged programmatic write is skipped once. Emptying the text clears the results,
        /// returns to history, cancels the running suggest request and clears map markers. Any
        /// other text shows the spinner, switches to the result list and requests suggestions for
        /// the whole current text.
        /// </summary>
        private void PointInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_supressTextChanged == true)
            {
                _supressTextChanged = false;
                return;
            }

            if (e.NewTextValue.Length == 0)
            {
                _stopfinderPageController.OdvSuggestResults.Clear();

                SwitchToHistoryState();

                _stopfinderPageController.AbortOdvSuggestHelper();

                // if in map mode -> remove the shown stops from the map
                if (_mapView != null)
                {
                    _mapView.ShowOdvs(null);
                }
            }
            else
            {
                _progressIndicator.IsVisible = true;

                SwitchToSearchState();

                _stopfinderPageController.RequestOdvSuggest(e.NewTextValue);
            }
        }

        /// <summary>
        /// Every switch back to history asks the controller to refresh its history, and the history
        /// list stays hidden when history is disabled.
        /// </summary>
        private void SwitchToHistoryState()
        {
            _progressIndicator.IsVisible = false;
            _hintLabel.IsVisible = false;

            _stopfinderPageController.UpdateHistory();

            ShowCurrentPositionButton();

            _odvSuggestResultList.IsVisible = false;

            _historyList.IsVisible = !_disableHistory;
        }

        /// <summary>
        /// The current position row is hidden for personal area, both ticketing origin and
        /// destination, EOS ticketing, and both check-in and check-out point types.
        /// </summary>
        private void ShowCurrentPositionButton()
        {
            // switch off for some point types
            _currentPositionGrid.IsVisible = !(StopFinderPageController.USAGETYPE_PERSONALAREA.Equals(PointType)
                || StopFinderPageController.USAGETYPE_ORIGIN_MENTZTICKETING.Equals(PointType)
                || StopFinderPageController.USAGETYPE_DESTINATION_MENTZTICKETING.Equals(PointType)
                || StopFinderPageController.USAGETYPE_POINT_EOSTICKETING.Equals(PointType)
                || StopFinderPageController.USAGETYPE_CIBO_CHECKIN_POINT.Equals(PointType)
                || StopFinderPageController.USAGETYPE_CIBO_CHECKOUT_POINT.Equals(PointType));
        }

        /// <summary>
        /// The spinner is left alone here; PointInput_TextChanged shows it before calling this, and
        /// HIDE_PLEASEWAIT hides it.
        /// </summary>
        private void SwitchToSearchState()
        {
            _hintLabel.IsVisible = false;
            _currentPositionGrid.IsVisible = false;
            _odvSuggestResultList.IsVisible = true;
            _historyList.IsVisible = false;
        }

        /// <summary>
        /// Dispatches controller commands by action. The UI branches other than ITEM_SELECTED and
        /// RENAME are marshalled to the main thread. The method is async void, so exceptions after
        /// an await are not returned to the controller.
        /// </summary>
        public async void OnCommandTriggered(PageController source, EvletroCommand cmd)
        {
            if (cmd.CommandAction.Equals(EvletroCommandAction.UPDATEHISTORY))
            {
                // only update
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.ITEM_SELECTED))
            {

                // Choosing a point drops any stored departure line and platform filters together
                // with their select-all flags, so filters from a previous stop do not carry over.
                if (GlobalDataManager.Instance.HasGlobalValue(Keys.DepartureFilterWhiteListLines))
                {
                    GlobalDataManager.Instance.RemoveGlobalValue(Keys.DepartureFilterWhiteListLines);
                    GlobalDataManager.Instance.RemoveGlobalValue(Keys.Departures_LineFilterSelectAll);
                }

                if (GlobalDataManager.Instance.HasGlobalValue(Keys.DepartureFilterWhiteListPlatforms))
                {
                    GlobalDataManager.Instance.RemoveGlobalValue(Keys.DepartureFilterWhiteListPlatforms);
                    GlobalDataManager.Instance.RemoveGlobalValue(Keys.Departures_PlatformFilterSelectAll);
                }

                _stopfinderPageController.HidePleaseWait();

                // For personal area and draggable types, a selection only fills the point entry,
                // flagged so it starts no search, and returns. Those types commit on Done.
                if (StopFinderPageController.USAGETYPE_PERSONALAREA.Equals(PointType) || IsUsageTypeDraggablePoint())
                {
                    var odv = (Odv) cmd.GetParameter(EvletroCommandParameter.ODV);
                    _supressTextChanged = true;
                    _pointInput.Text = odv.FullName;
                    return;
                }
                else if (StopFinderPageController.USAGETYPE_NOTIFICATION.Equals(PointType) ||
                         StopFinderPageController.USAGETYPE_NOTIFICATION_DESTINATION.Equals(PointType) ||
                         StopFinderPageController.USAGETYPE_NOTIFICATION_ORIGIN.Equals(PointType))
                {
                    // Notification types hand the chosen Odv back by storing it globally under
                    // their usage type key.
                    Odv odv = (Odv) cmd.GetParameter(EvletroCommandParameter.ODV);
                    GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(PointType, odv);
                }

                if (IsUsageTypeDraggablePoint())
                {
                    if (_stopfinderPageController?.SelectedOdv != null)
                    {
                        if (!string.IsNullOrEmpty(_stopfinderPageController?.SelectedOdvIconName))
                        {
                            _stopfinderPageController.SelectedOdv.IconName = _stopfinderPageController.SelectedOdvIconName;
                        }
                    }
                }
                
                // The navigation type first closes its modal; the general pop below also runs for
                // it. Failures from navigating twice are caught and only logged.
                if(StopFinderPageController.USAGETYPE_NAVIGATION.Equals(PointType))
                {
                    try
                    {
                        await Navigation.PopModalAsync();
                    }
                    catch (Exception)
                    {
                        EvletroLogger.v("Caught StopfinderPage double back navigation.");
                    }
                }
                
                // EOS ticketing and widget types stay on this page after a selection; all other
                // types pop it, animated only on iOS.
                if (!StopFinderPageController.USAGETYPE_POINT_EOSTICKETING.Equals(PointType) && !StopFinderPageController.USAGETYPE_POINT_WIDGET.Equals(PointType))
                {
                    try
                    {
                        await Navigation.PopAsync(Device.RuntimePlatform == Device.iOS);
                    }
                    catch (Exception ex)
                    {
                        EvletroLogger.e(ex);
                        EvletroLogger.v("Caught StopfinderPage double back navigation.");
                    }

                }

                // "OdvSelected" is sent after the navigation attempt, followed by the user
                // engagement hook with the same Odv.
                MessagingCenter.Send((Xamarin.Forms.Page) this, "OdvSelected");
                UserEngagementPolicy.CreateInstance().HandleOdvSelectedFromStopfinderPage((Odv) cmd.GetParameter(EvletroCommandParameter.ODV));
               
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.HIDE_PLEASEWAIT))
            {
                // Ends the waiting state: the spinner is hidden and the current position row is
                // shown again where the usage type allows it.
                MainThreadHelper.InvokeOnMainThread(() => {
                    _progressIndicator.IsVisible = false;
                    ShowCurrentPositionButton();
                });
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.SHOW_MESSAGE))
            {
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    DisplayAlert(I18n.Get("Information"), cmd.GetParameter(EvletroCommandParameter.MESSAGE) as string, I18n.Get("Ok"));
                });
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.SHOW_ERROR_ASSISTANT))
            {
                // The hint replaces both lists, so only the message is visible in row 4.
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    _hintLabel.Text = (string) cmd.GetParameter(EvletroCommandParameter.MESSAGE);
                    _hintLabel.IsVisible = true;
                    _odvSuggestResultList.IsVisible = false;
                    _historyList.IsVisible = false;
                });
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.HIDE_ERROR_ASSISTANT))
            {
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    _hintLabel.Text = "";
                    _hintLabel.IsVisible = false;
                });
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.ODV_SUGGEST_FOUND))
            {
                // In map mode, markers are rebuilt from the new suggestions, keeping only those
                // with both coordinates above zero.
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    _hintLabel.Text = "";
                    _hintLabel.IsVisible = false;

                    // if map view is showing then update stops
                    if (_mapView != null)
                    {
                        _mapView.ShowOdvs(_stopfinderPageController.OdvSuggestResults.Select(arg => arg.Odv).Where(arg => arg.CoordX > 0 && arg.CoordY > 0));
                    }
                });
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.RENAME))
            {
                // Opens a modal rename page. Its callback saves the edited label to the profile
                // and refreshes the history.
                var odv = (FavouriteOdv) cmd.GetParameter(EvletroCommandParameter.ODV);

                Action callback = () =>
                {
                    ProfileManager.Instance.UpdateFavouriteOdv(odv, odv.Label);
                    _stopfinderPageController.UpdateHistory();
                };

                await Navigation.PushModalAsync(new RenamePage(odv, callback));
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.DELETE))
            {
                // The history source is reassigned so the list shows the controller's current
                // collection after a deletion.
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    _historyList.ItemsSource = _stopfinderPageController.OdvHistory;
                });
            }

            else if (cmd.CommandAction.Equals(EvletroCommandAction.SHOW_SNACKBAR))
            {
                // No message means no snackbar. A missing duration falls back to Short.
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    if (cmd.HasParameter(EvletroCommandParameter.MESSAGE))
                    {
                        var text = (string) cmd.GetParameter(EvletroCommandParameter.MESSAGE);
                        SetSnackbar(text,
                            cmd.HasParameter(EvletroCommandParameter.DURATION)
                                ? (EvletroSnackbar.SnackbarDuration) cmd.GetParameter(EvletroCommandParameter.DURATION)
                                : EvletroSnackbar.SnackbarDuration.Short);
                    }
                });
            }
        }

        /// <summary>
        /// Saves the changed favourite label and refreshes history, the same two steps as the
        /// rename callback.
        /// </summary>
        private void RenameView_OnFavouriteOdvLabelChanged(object sender, FavouriteOdv e)
        {
            ProfileManager.Instance.UpdateFavouriteOdv(e, e.Label);
            _stopfinderPageController.UpdateHistory();
        }

        /// <summary>
        /// Rebuilds the toolbar. The map toggle is offered only when the map is not disabled, the
        /// type is not ticketing origin or destination or personal area, and the accessibility
        /// helper is present but not activated. Its icon shows the mode a tap switches to. Done
        /// appears only for personal area, draggable and via types.
        /// </summary>
        protected override void UpdateToolbar()
        {
            var toolbarItems = new List<EvletroToolbarItem>();

            // Map and List toggle item
            if (!DisableMap && !StopFinderPageController.USAGETYPE_ORIGIN_MENTZTICKETING.Equals(PointType)
                            && !StopFinderPageController.USAGETYPE_DESTINATION_MENTZTICKETING.Equals(PointType)
                            && !StopFinderPageController.USAGETYPE_PERSONALAREA.Equals(PointType))
            {
                var mapToggleButton = new EvletroToolbarItem(I18n.Get("Map"), ImageHelper.GetIconPath(_mapView == null ? "toolbar_map" : "toolbar_list"),
                    ToggleMapPressed);
                mapToggleButton.SetAutomationProperties("StopFinderPage.ActionMenuItemView.Toolbar_Map", I18n.Get("Accessibility_Toolbar_Map"));
                if (accessibilityUtils != null && !accessibilityUtils.IsActivated())
                {
                    toolbarItems.Add(mapToggleButton);
                }
            }

            // Done item
            if (StopFinderPageController.USAGETYPE_PERSONALAREA.Equals(PointType) || IsUsageTypeDraggablePoint() || StopFinderPageController.USAGETYPE_VIA.Equals(PointType))
            {
                var doneButton = new EvletroToolbarItem(I18n.Get("Done"), ImageHelper.GetIconPath("toolbar_done"),
                    async () => await Done_TappedAsync(null, null));
                doneButton.SetAutomationProperties("StopFinderPage.Toolbar.Done", I18n.Get("Done"));
                toolbarItems.Add(doneButton);
            }

            ToolbarHelper.UpdateToolbar(this, toolbarItems);
        }

        /// <summary>
        /// Ignored once locked. Personal area and draggable types need both a selected Odv and
        /// non-empty point text, or a snackbar shows and the page stays open unlocked. The lock is
        /// set only after a successful path, just before the pop.
        /// </summary>
        private async Task Done_TappedAsync(object sender, EventArgs e)
        {
            if (!_doneButtonLocked)
            {
                _pointInput?.Unfocus();
                _labelInput?.Unfocus();

                if (StopFinderPageController.USAGETYPE_PERSONALAREA.Equals(PointType))
                {
                    if (_stopfinderPageController.SelectedOdv == null ||
                        string.IsNullOrEmpty(_pointInput.Text))
                    {
                        SetSnackbar(I18n.Get("Stopfinder_NoOdvSelected"), EvletroSnackbar.SnackbarDuration.Short);
                        return;
                    }

                    AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.PERSONALAREA_ADD_POINT_CONFIRMED);
                    AnalyticsManager.Instance.TrackUserTrackingEvent(AnalyticsUserTrackingEvents.PERSONAL_AREA_ADDED);
                    
                    _stopfinderPageController.UpdatePersonalAreaOdv();
                }
                else if (IsUsageTypeDraggablePoint())
                {
                    if (_stopfinderPageController.SelectedOdv == null ||
                        string.IsNullOrEmpty(_pointInput.Text))
                    {
                        SetSnackbar(I18n.Get("Stopfinder_NoOdvSelected"), EvletroSnackbar.SnackbarDuration.Short);
                        return;
                    }

                    // After the favourite is updated, a marked old cropped file is deleted only if
                    // the favourite no longer uses that name. A cropped icon name then has the
                    // held bitmap written under it.
                    _stopfinderPageController.UpdateDraggableFavouriteOdv();
                    if (_croppedImageToDelete != null && !_croppedImageToDelete.Equals(_stopfinderPageController.SelectedOdv.IconName))
                    {
                        ImageHelper.DeleteCroppedProfileImage(_croppedImageToDelete);
                        _croppedImageToDelete = null;
                    }
                    if (_stopfinderPageController.SelectedOdv.IconName != null && _stopfinderPageController.SelectedOdv.IconName.StartsWith(ImageHelper.CROPPED_IMAGE_PREFIX))
                    {
                        ImageHelper.SaveCroppedProfileImage(_stopfinderPageController.SelectedOdv.IconName, _croppedBitmap);
                    }
                }
                else if (StopFinderPageController.USAGETYPE_VIA.Equals(PointType))
                {
                    _stopfinderPageController.UpdateViaPoint();
                }

                _doneButtonLocked = true;
                await Navigation.PopAsync(Device.RuntimePlatform == Device.iOS);
            }
        }

        /// <summary>
        /// The swap runs after a 50 ms delay on a background task and then on the main thread. Map
        /// mode puts the map in row 4, removes the current position row and both lists, and plots
        /// current suggestions. List mode pauses the map, re-adds those three views in their
        /// original rows, and closes any bottom view. The hint label stays in both modes, and the
        /// toolbar is rebuilt so the toggle icon flips.
        /// </summary>
        private void ToggleMapPressed()
        {
            Task.Factory.StartNew(async () =>
            {
                await Task.Delay(50);
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    if (_mapView == null)
                    {
                        _mapView = new MapStopSearchView(this)
                        {
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            IsVisible = false
                        };

                        _rootLayout.Children.Add(_mapView, 0, 4);
                        _rootLayout.Children.Remove(_currentPositionGrid);
                        _rootLayout.Children.Remove(_odvSuggestResultList);
                        _rootLayout.Children.Remove(_historyList);

                        _mapView.IsVisible = true;

                        _pointInput.Unfocus();

                        _mapView.ShowOdvs(_stopfinderPageController.OdvSuggestResults.Select(arg => arg.Odv));
                    }
                    else
                    {
                        _rootLayout.Children.Remove(_mapView);
                        _mapView.MapHandler.OnMapViewPause();
                        _rootLayout.Children.Add(_currentPositionGrid, 0, 3);
                        _rootLayout.Children.Add(_odvSuggestResultList, 0, 4);
                        _rootLayout.Children.Add(_historyList, 0, 4);

                        _mapView = null;
                        SetBottomView(null);
                    }

                    UpdateToolbar();
                });
            });
        }

        /// <summary>
        /// Icon choice: the favourite's icon when it is in the configured icon list or is a cropped
        /// name, else the controller's pending icon name, else the default. A "toolbar_" variant is
        /// used when that asset exists, so "home" becomes "toolbar_home". A cropped name shows the
        /// held bitmap if there is one, otherwise the image bytes stored under that name.
        /// </summary>
        private void UpdateGalleryIcon()
        {
            var iconName = "toolbar_gallery";
            if (_stopfinderPageController.SelectedOdv != null &&
                (AppConfig.Instance.DragAndDropIconList.Contains(_stopfinderPageController.SelectedOdv.IconName) ||
                 (_stopfinderPageController.SelectedOdv.IconName != null && _stopfinderPageController.SelectedOdv.IconName.StartsWith(ImageHelper.CROPPED_IMAGE_PREFIX))))
            {
                iconName = _stopfinderPageController.SelectedOdv.IconName;
            }
            else if (!string.IsNullOrEmpty(_stopfinderPageController?.SelectedOdvIconName))
            {
                iconName = _stopfinderPageController.SelectedOdvIconName;
            }

            if (ImageHelper.IconExists("toolbar_" + iconName))
            {
                iconName = "toolbar_" + iconName;
            }

            if (iconName.StartsWith(ImageHelper.CROPPED_IMAGE_PREFIX))
            {
                if (_croppedBitmap != null)
                {
                    _galleryImage.Source = (SKBitmapImageSource) _croppedBitmap;
                }
                else
                {
                    _galleryImage.Source = ImageSource.FromStream(() =>
                    {
                        return new MemoryStream(ImageHelper.GetCroppedProfileImage(iconName));
                    });
                }
            }
            else
            {
                _galleryImage.Source = ImageHelper.GetImageSource(iconName);
            }   
        }

        /// <summary>
        /// Hides the keyboard and, when icons are configured, opens the icon selector in a bottom
        /// view with a close header. Each selector event closes the bottom view first.
        /// </summary>
        private void OpenGalleryMenu()
        {
            DependencyService.Get<IKeyboardHelper>(DependencyFetchTarget.NewInstance).HideKeyboard();
            
            var iconList = AppConfig.Instance.DragAndDropIconList;
            if (iconList == null)
            {
                return;
            }
            
            var iconSelector = new IconSelectorView(iconList);
            // Picking an icon marks any stored cropped image for deletion, then sets the name on
            // both the favourite and the controller so the Done path and UpdateGalleryIcon see it.
            iconSelector.IconSelected += (s, iconName) =>
            {
                SetBottomView(null);

                CheckAndRemoveCroppedImage(iconName);
                if (_stopfinderPageController?.SelectedOdv != null)
                {
                    _stopfinderPageController.SelectedOdv.IconName = iconName;
                }
                _stopfinderPageController.SelectedOdvIconName = iconName;
                UpdateGalleryIcon();
            };
            // Reset clears the icon on both the favourite and the controller, so the gallery falls
            // back to the default image.
            iconSelector.IconReseted += (s, iconName) =>
            {
                SetBottomView(null);

                CheckAndRemoveCroppedImage(null);
                if (_stopfinderPageController?.SelectedOdv != null)
                {
                    _stopfinderPageController.SelectedOdv.IconName = null;
                }
                _stopfinderPageController.SelectedOdvIconName = null;
                UpdateGalleryIcon();
            };
            // Only the bottom view closes here; a cropped result comes back later through
            // OnNavigatedTo.
            iconSelector.GalleryOpened += (s, iconName) =>
            {
                SetBottomView(null);
            };
            
            var closeHeader = new EvletroCloseView(new CloseViewParameters
            {
                Title = I18n.Get("SelectIcon"),
                CloseCommand = new Command(() => { SetBottomView(null); }),
                ContentView = iconSelector,
                HeaderBackgroundColor = (Color) Application.Current.Resources["PrimaryColor"],
                HeaderTextColor = (Color) Application.Current.Resources["PrimaryTextColor"],
                CloseIconName = "toolbar_close"
            });
            
            var bottomViewParameters = new BottomViewParameters
            {
                Header = closeHeader
            };
            SetBottomView(bottomViewParameters);
        }

        private void CheckAndRemoveCroppedImage(string iconName)
        {
            // While a bitmap cropped on this visit is held, the favourite's cropped name is the
            // newly generated one, which is written only on Done, so nothing is marked.
            if (_croppedBitmap != null)
            {
                return;
            }
            
            // Choosing another icon marks the old cropped file of the favourite for deletion on
            // Done, so unused cropped images do not pile up in storage.
            if (_stopfinderPageController.SelectedOdv != null && _stopfinderPageController.SelectedOdv.IconName != null && _stopfinderPageController.SelectedOdv.IconName.StartsWith(ImageHelper.CROPPED_IMAGE_PREFIX))
            {
                _croppedImageToDelete = _stopfinderPageController.SelectedOdv.IconName;
            }
        }

        /// <summary>
        /// True for the draggable point type and its edit variant; these two decide the gallery,
        /// label layout and Done steps.
        /// </summary>
        private bool IsUsageTypeDraggablePoint()
        {
            if (StopFinderPageController.USAGETYPE_DRAGGABLEPOINT.Equals(PointType) || StopFinderPageController.USAGETYPE_DRAGGABLEPOINT_EDIT.Equals(PointType))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each theme resource is optional and applied only when present. Text color falls back to
        /// ToolbarElementColor, which must then exist.
        /// </summary>
        private static void SetEntryStyles(EvletroEntry entry)
        {
            if (Application.Current.Resources.TryGetValue("StopFinderEntryBackgroundColor", out var backgroundColor))
            {
                entry.BackgroundColor = (Color) backgroundColor;
            }

            if (Application.Current.Resources.TryGetValue("StopFinderEntryPlaceholderColor", out var placeholderColor))
            {
                entry.PlaceholderColor = (Color) placeholderColor;
            }

            if (Application.Current.Resources.TryGetValue("StopFinderEntryClearIconName", out var clearIconName))
            {
                entry.ClearTextIcon = (string) clearIconName;
            }

            if (Application.Current.Resources.TryGetValue("StopFinderEntryTextColor", out var textColor))
            {
                entry.TextColor = (Color) textColor;
            }
            else
            {
                entry.TextColor = (Color) Application.Current.Resources["ToolbarElementColor"];
            }
        }

        /// <summary>
        /// Map mode content. It wraps a Skia map and keeps the marker layers it added, so the next
        /// ShowOdvs can remove exactly those.
        /// </summary>
        private class MapStopSearchView : ContentView, IHttpListener
        {
            public readonly EvletroSkiaMapView MapView;
            public readonly EvletroMapHandler MapHandler;
            private readonly StopFinderPage _page;

            private readonly List<EvletroSkiaOdvLayer> _layers = new List<EvletroSkiaOdvLayer>();

            public MapStopSearchView(StopFinderPage page)
            {
                _page = page;

                MapView = new EvletroSkiaMapView();
                // The handler is resumed right after creation; ToggleMapPressed and
                // OnNavigatedFrom pause it.
                MapHandler = EvletroMapHandler.CreateInstance(MapView, page, false);
                // Resumed while it is on the page, as the other pages' maps are, and paused when
                // it goes (list mode, page left), so the app's sleep finds it running or unregistered.
                MapHandler.OnMapViewResume();

                Content = MapView;
            }

            /// <summary>
            /// Old markers are always removed first, so a null or empty input leaves the map
            /// cleared. Layers whose center is zero or minus one are dropped. Centering uses the
            /// bounding box of the kept centers, at once if the map is initialized, or else once,
            /// one second after initialization, since the timer callback returns false.
            /// </summary>
            internal void ShowOdvs(IEnumerable<Odv> enumerable, bool centerOnResults = true)
            {
                if (_layers.Any())
                {
                    MapView.RemoveLayers(_layers);
                    _layers.Clear();
                }

                if (enumerable == null || !enumerable.Any())
                    return;

                _layers.AddRange(enumerable.Select(EvletroSkiaOdvLayer.FromOdv).Where(arg => !arg.Center.IsZero && !arg.Center.IsMinus1));
                MapView.AddLayers(_layers);

                if (!centerOnResults)
                    return;

                // The box is computed from the filtered layers, so points without coordinates do
                // not pull it toward the origin.
                var bb = Com.Evletro.Common.Util.Basic.Point.GetBoundingBox(_layers.Select(arg => arg.Center));

                if (MapView.Initialized)
                {
                    MapHandler.CenterOnBoundingBox(bb);
                }
                else
                {
                    MapView.OnDidIntializeEvent += (sender, eventargs) =>
                    {
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            MapHandler.CenterOnBoundingBox(bb);
                            return false;
                        });
                    };
                }
            }

            /// <summary>
            /// Starts a coordinate request for the visible viewport in the map's CRS, with this
            /// view as listener; OnResponseReceived then plots the matches.
            /// </summary>
            private void OnSearchClicked(object sender, EventArgs e)
            {
                var text = _page._pointInput.Text;

                var request = new CoordRequest(MapView.Viewport, MapView.MapSettings.Crs.Code, this);

                request.Start();
            }

            #region IHttpListener

            /// <summary>
            /// Aborts and partial updates change nothing on the map.
            /// </summary>
            public void OnAborted(HttpRequest request)
            {
            }

            public void OnContentUpdate(HttpRequest request, object newParsedObject)
            {
            }

            /// <summary>
            /// Found matches are drawn without re-centering, so the user's current viewport is
            /// kept.
            /// </summary>
            public void OnResponseReceived(HttpRequest request)
            {
                var matches = (request as CoordRequest).FoundMatches;
                ShowOdvs(matches, false);
            }

            #endregion
        }
    }
}
