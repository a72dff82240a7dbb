/*
 * Builds a page that lets the user filter departures by line or by platform, using a
 * DepartureFilterPageController to fetch the data and supply the filter views. The constructor
 * stores the line list and calls Init, which builds the layout first, then starts both controller
 * requests and shows the line filter view. When both filters are enabled in AppConfig, a two-tab
 * header swaps the content grid between the line view and the platform view and moves an underline
 * to mark the active tab. The Confirm button and back navigation both apply the line and platform
 * filters through the controller, and Reset replaces the controller with a fresh one.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Evletro.Companion.Controller.Page;
using Evletro.Companion.ViewModels.Departures;
using System.Collections.Generic;
using Xamarin.Forms;
using static Com.Evletro.Common.Efa.Views.EvletroButton;

namespace Evletro.Companion.Template.Page
{
    /// <summary>
    /// A departure filter page.
    /// </summary>
    public class DepartureFilterPage : EvletroContentPage
	{
        // ##########################
        // VARIABLES
        // ##########################
		private DepartureFilterPageController _DepartureFilterPageController;
        /// <summary>
        /// Line list given to the constructor; Init hands it to the controller, and Reset passes it
        /// again to the new controller's StartServingLinesRequest.
        /// </summary>
        public List<Line> _linesList;

        /// <summary>
        /// Set to true by Init and by the platform tab handler, and to false by the lines tab
        /// handler; Reset leaves it as it is.
        /// </summary>
        bool CurrentAction { get; set; }

        /// <summary>
        /// Grid that holds whichever filter view is active; both tab handlers and Reset clear its
        /// children before adding a new view.
        /// </summary>
        private Grid _contentLayout;
        private Grid _rootLayout;
        protected Label _platformLabel = new Label();
        protected Label _lineLabel = new Label();
        protected BoxView _underlineBoxViewLine = new BoxView();
        protected BoxView _underlineBoxViewPlatform = new BoxView();
        IList<PlatformFilterItemsViewModel> _selectedItemsPlatforms = new List<PlatformFilterItemsViewModel>();
        DeparturePlatformFilterViewModel _departurePlatformFilterViewModel = new DeparturePlatformFilterViewModel();
        IList<ServingLinesLineFilterViewModel> _selectedItemsLines = new List<ServingLinesLineFilterViewModel>();
        DepartureLineFilterViewModel _departureLineFilterViewModel = new DepartureLineFilterViewModel();
        private const string OriginKey = "Origin";

        // ##########################
        // CONSTRUCTORS
        // ##########################
        /// <summary>
        /// Initializes a new instance of the <see cref="Evletro.Companion.Template.Page.DepartureFilterPage"/> class.
        /// </summary>
        /// <param name="linesList">Lines list.</param>
        public DepartureFilterPage(List<Line> linesList)
        {
            // Must be stored before Init runs, because Init passes this list to the controller.
            _linesList = linesList;
            Init();
        }

        // ##########################
        // METHODS
        // ##########################
        /// <summary>
        /// Init component
        /// </summary>
        private void Init()
        {
			Title = I18n.Get("Title_DepartureFilterPage"); 
			// The controller has to exist before InitLayout runs, since the tab and button
			// handlers wired up there all call into it.
			_DepartureFilterPageController = new DepartureFilterPageController();
            // Runs before anything is added to _contentLayout, because InitLayout is what creates
            // that grid.
            InitLayout();
            _DepartureFilterPageController.LinesList = _linesList;
            // Both requests start here, so data for both tabs is requested when the page opens,
            // not only when a tab is first tapped.
            _DepartureFilterPageController.StartServingLinesRequest();
            _DepartureFilterPageController.StartCoordRequest();
            _contentLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            // Added with no row or column given, so the view goes into the grid's default cell at
            // row 0, column 0.
            _contentLayout.Children.Add(_DepartureFilterPageController.DepartureLineFilterContentView);
            CurrentAction = true;
        }
        /// <summary>
        /// Init layout
        /// </summary>
        public virtual void InitLayout()
        {
           
            /* Root Layout Init */
            _rootLayout = new Grid()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };

            // The 50-unit header row is only added when both filters are enabled; otherwise there
            // is no tab header and the row indexes used below shift up by one.
            if (AppConfig.Instance.Departures_EnableLineFilter && AppConfig.Instance.Departures_EnablePlatformFilter)
            {
                _rootLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
            }
            _rootLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // With both filters on, the rows are 0 = 50 header, 1 = star content, 2 = 45 actions;
            // with either filter off they are 0 = star content, 1 = 45 actions.
            _rootLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            _rootLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45, GridUnitType.Absolute) });
            /* Root Layout Init */

            /* _selectePlatformsSelectionView Init */
            var _selectePlatformsSelectionView = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical,
            };

            // The tab built in _selectePlatformsSelectionView shows the lines label, and its tap
            // handler opens the line filter.
            _lineLabel.Text = I18n.Get("Lines");
            _lineLabel.Style = Application.Current.Resources["LabelMediumStyle"] as Style;
            _lineLabel.HorizontalOptions = LayoutOptions.Center;
            _lineLabel.VerticalOptions = LayoutOptions.Center;
            _lineLabel.HorizontalTextAlignment = TextAlignment.Center;
            _lineLabel.FontAttributes = FontAttributes.Bold;
            _lineLabel.TextColor = (Color)Application.Current.Resources["PrimaryTextColor"];

            var filterLabel_Lines = I18n.Get("Lines");
            if (AppConfig.Instance.Departures_EnableLineFilter && AppConfig.Instance.Departures_EnablePlatformFilter)
            {
                // For screen readers the label becomes "Lines" followed by the tab position text,
                // with -current- set to 1 and -max- set to 2 (first of two tabs).
                filterLabel_Lines += " " + I18n.Get("Accessibility_TabCount", new Dictionary<string, string> { { "-current-", "1" }, { "-max-", "2" } });
            }
            _lineLabel.SetAutomationProperties("DepartureFilterPage.LabelLineLabel",
                                     filterLabel_Lines, null);

            _selectePlatformsSelectionView.Children.Add(_lineLabel);

            // On Android the underline is given the measured text width so it matches the label;
            // on other platforms no width is requested and the BoxView relies on its layout
            // options inside the centred stack.
            if (Device.RuntimePlatform == Device.Android)
            {
                // ITextUtil is resolved through DependencyService, so every platform that runs
                // this branch must register an implementation; FontSize is a double and is
                // narrowed to float for the call.
                var labelWidth = DependencyService.Get<ITextUtil>().CalculateTextWidth(_lineLabel.Text, System.Convert.ToSingle(_lineLabel.FontSize));
                _underlineBoxViewLine.WidthRequest = labelWidth;
            }
            // A 1.5-unit line anchored to the bottom of the stack acts as the tab's selection
            // underline.
            _underlineBoxViewLine.HeightRequest = 1.5;
            _underlineBoxViewLine.BackgroundColor = (Color)Application.Current.Resources["PrimaryTextColor"];
            _underlineBoxViewLine.IsVisible = true;
            _underlineBoxViewLine.VerticalOptions = LayoutOptions.End;
            _underlineBoxViewLine.HorizontalOptions = LayoutOptions.FillAndExpand;
            _underlineBoxViewLine.SetAutomationProperties("DepartureFilterPage.BoxView.UnderlineBoxViewLine",
                                     null, null);

            _selectePlatformsSelectionView.Children.Add(_underlineBoxViewLine);

            var platformsFilterGesture = new TapGestureRecognizer();
            // Tapping anywhere in this stack, label or underline, switches the content to the line
            // filter.
            platformsFilterGesture.Tapped += DeparturesFilterSelectionView_OnLinesSelected;
            _selectePlatformsSelectionView.GestureRecognizers.Add(platformsFilterGesture);
            /* _selectePlatformsSelectionView Init */

            /* _selectedLinesSelectionView Init */
            var _selectedLinesSelectionView = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical,
            };

            // The tab built in _selectedLinesSelectionView shows the platforms label, and its tap
            // handler opens the platform filter.
            _platformLabel.Text = I18n.Get("Platforms");
            _platformLabel.Style = Application.Current.Resources["LabelMediumStyle"] as Style;
            _platformLabel.HorizontalTextAlignment = TextAlignment.Center;
            _platformLabel.FontAttributes = FontAttributes.Bold;
            _platformLabel.TextColor = (Color)Application.Current.Resources["PrimaryTextColor"];

            var filterlabel_Platforms = I18n.Get("Platforms");
            if (AppConfig.Instance.Departures_EnableLineFilter && AppConfig.Instance.Departures_EnablePlatformFilter)
            {
                // Same accessibility text as the lines tab, but with -current- set to 2, marking
                // this as the second of two tabs.
                filterlabel_Platforms += " " + I18n.Get("Accessibility_TabCount", new Dictionary<string, string> { { "-current-", "2" }, { "-max-", "2" } });
            }
            _platformLabel.SetAutomationProperties("DepartureFilterPage.Label.PlatformLabel",
                                     filterlabel_Platforms, null);

            _selectedLinesSelectionView.Children.Add(_platformLabel);

            if (Device.RuntimePlatform == Device.Android)
            {
                var labelWidth = DependencyService.Get<ITextUtil>().CalculateTextWidth(_platformLabel.Text, System.Convert.ToSingle(_platformLabel.FontSize));
                _underlineBoxViewPlatform.WidthRequest = labelWidth;
            }
            _underlineBoxViewPlatform.HeightRequest = 1.5;
            _underlineBoxViewPlatform.BackgroundColor = (Color)Application.Current.Resources["PrimaryTextColor"];
            // Whatever this sets, the underline visibility of both tabs is fixed again at the end
            // of InitLayout.
            _underlineBoxViewLine.IsVisible = false;
            _underlineBoxViewPlatform.VerticalOptions = LayoutOptions.End;
            _underlineBoxViewPlatform.HorizontalOptions = LayoutOptions.FillAndExpand;
            _underlineBoxViewPlatform.SetAutomationProperties("DepartureFilterPage.BoxView.UnderlineBoxViewPlatform",
                                    null, null);

            _selectedLinesSelectionView.Children.Add(_underlineBoxViewPlatform);

            var linesFilterGesture = new TapGestureRecognizer();
            // Tapping this stack switches the content to the platform filter.
            linesFilterGesture.Tapped += DeparturesFilterSelectionView_OnPlatformsSelected;
            _selectedLinesSelectionView.GestureRecognizers.Add(linesFilterGesture);
            /* _selectedLinesSelectionView Init */

            /* LayoutFilterSelection Init */
            var _layoutFilterSelection = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = (Color)Application.Current.Resources["SecondaryColor"]
            };

            // One 50-unit row with two equal star columns puts the lines tab in column 0 and the
            // platforms tab in column 1.
            _layoutFilterSelection.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
            _layoutFilterSelection.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            _layoutFilterSelection.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            /* LayoutFilterSelection Init */

            /* _contentLayout Init */
            _contentLayout = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0.0,
                ColumnSpacing = 0.0, 
                Margin = EvletroThickness.Thickness(0, 10, 0, 0)
            };

            // The single star row lets the filter view fill the space between the header and the
            // action bar.
            _contentLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            /* _contentLayout Init */

            if (AppConfig.Instance.Departures_EnableLineFilter && AppConfig.Instance.Departures_EnablePlatformFilter)
            {
                // The tab header is only placed when both filters are enabled; without it the user
                // stays on the line view that Init shows.
                _layoutFilterSelection.Children.Add(_selectePlatformsSelectionView, 0, 0);
                _layoutFilterSelection.Children.Add(_selectedLinesSelectionView, 1, 0);
                _rootLayout.Children.Add(_layoutFilterSelection, 0, 0);
                _rootLayout.Children.Add(_contentLayout, 0, 1);
                _rootLayout.Children.Add(GetActionView(), 0, 2);
            }
            else {
                _rootLayout.Children.Add(_contentLayout, 0, 0);
                _rootLayout.Children.Add(GetActionView(), 0, 1);
            }

            // Starts with the lines tab underlined, matching the line filter view that Init adds
            // after InitLayout returns.
            _underlineBoxViewLine.IsVisible = true;
            _underlineBoxViewPlatform.IsVisible = false;
            // Setting Content last shows the page only after every row and child is in place.
            Content = _rootLayout;
        }

        /// <summary>
        /// Gets the action view.
        /// </summary>
        /// <returns>The action view.</returns>
        Xamarin.Forms.View GetActionView()
        {
            // Action bar with a 45-unit row and two equal columns: Confirm in column 0 and Reset
            // in column 1.
            Grid actionLayout = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0.0,
                ColumnSpacing = 0.0,
                BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"]
            };

            actionLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45, GridUnitType.Absolute) });
            actionLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            actionLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            EvletroButton btn_done = new EvletroButton(I18n.Get("Confirm"), ButtonShape.Slight);
            btn_done.SetAutomationProperties("DepartureFilterPage.Button.Done",
                                             I18n.Get("Confirm") + " " + I18n.Get("Accessibility_Role_Button"), null);
            btn_done.Margin = EvletroThickness.Thickness(5);
            // Confirm applies both filters and pops the page.
            btn_done.Clicked += DoneButton_Clicked;

            EvletroButton btn_reset = new EvletroButton(I18n.Get("Reset"), ButtonShape.Slight);
            btn_reset.SetAutomationProperties("DepartureFilterPage.Button.Reset",
                                              I18n.Get("Reset") + " " + I18n.Get("Accessibility_Role_Button"), null);
            btn_reset.Margin = EvletroThickness.Thickness(5);
            // Reset rebuilds the controller and shows the line filter view again.
            btn_reset.Clicked += RestButton_Clicked;

            actionLayout.Children.Add(btn_done, 0, 0);
            actionLayout.Children.Add(btn_reset, 1, 0);
            return actionLayout;
        }

        void DeparturesFilterSelectionView_OnPlatformsSelected(object sender, System.EventArgs e)
        {
            // Clearing first keeps only one filter view in the content grid at a time.
            _contentLayout.Children.Clear();
            _underlineBoxViewLine.IsVisible = false;
            _underlineBoxViewPlatform.IsVisible = true;
            CurrentAction = true;
            // Starts the coordinate request again on every tap, so the platform data is requested
            // each time this tab opens.
            _DepartureFilterPageController.StartCoordRequest();
            // A new view instance is created on each tap and stored on the controller, so the
            // controller always refers to the view currently on screen.
            _DepartureFilterPageController.DeparturePlatformFilterContentView = Views.DeparturePlatformFilterContentView.CreateInstance();
            _contentLayout.Children.Add(_DepartureFilterPageController.DeparturePlatformFilterContentView);
        }

        void DeparturesFilterSelectionView_OnLinesSelected(object sender, System.EventArgs e)
        {
            // Same steps as the platform handler, but for lines: clear, move the underline to the
            // lines tab, request serving lines, then add a new line view.
            _contentLayout.Children.Clear();
            _underlineBoxViewLine.IsVisible = true;
            _underlineBoxViewPlatform.IsVisible = false;
            CurrentAction = false;
            _DepartureFilterPageController.StartServingLinesRequest();
            _DepartureFilterPageController.DepartureLineFilterContentView = Views.DepartureLineFilterContentView.CreateInstance();
            _contentLayout.Children.Add(_DepartureFilterPageController.DepartureLineFilterContentView);
        }

        void RestButton_Clicked(object sender, System.EventArgs e)
        {
            // Reset is called on the old controller before it is replaced, so it can clear its own
            // state first.
            _DepartureFilterPageController.Reset();
            _contentLayout.Children.Clear();
			// The new controller gets no LinesList assignment and no coordinate request here; the
			// line list is passed directly to the StartServingLinesRequest overload instead.
			// Underline visibility and CurrentAction are left as they were.
			_DepartureFilterPageController =  new DepartureFilterPageController();
            _DepartureFilterPageController.StartServingLinesRequest(_linesList);
            // This reads DepartureLineFilterContentView from the new controller without creating
            // an instance here, unlike the tab handlers.
            _contentLayout.Children.Add(_DepartureFilterPageController.DepartureLineFilterContentView);
        }

        void DoneButton_Clicked(object sender, System.EventArgs e)
        {
            // Both filters are applied before the page is popped, so the filters are already
            // stored when the previous page shows again.
            _DepartureFilterPageController.AddLineFilter();
            _DepartureFilterPageController.AddPlatformFilter();
            // PopAsync is not awaited, so this handler returns before the navigation finishes.
            NavigationManager.Instance.PopAsync();
        }

        /// <summary>
        /// This function is called when the page is navigating from. 
        /// </summary>
        /// <param name="mode">Current Navigation mode</param>
        public override void OnNavigatedFrom(NavigationMode mode)
        {
            // The base call runs first, then the navigation mode is logged.
            base.OnNavigatedFrom(mode);
            Com.Evletro.Common.Util.EvletroLogger.v("DepartureFilterPage OnNavigatedFrom" + mode);
            // Leaving with the Back mode applies both filters, the same as Confirm, so backing out
            // of the page still keeps the current selection.
            if(mode == NavigationMode.Back)
            {
                _DepartureFilterPageController.AddLineFilter();
                _DepartureFilterPageController.AddPlatformFilter();
            }
        }
    }
}
