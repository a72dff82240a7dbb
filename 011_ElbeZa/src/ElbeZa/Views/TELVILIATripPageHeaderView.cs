/*
 * Builds the header above trip pages. The trip page gets a framed layout, and the trip result page
 * gets stacked origin and destination inputs with a favourites view, a tappable departure or
 * arrival date-time row, and a changed-settings row. SetOrigin acts on an origin picked from the
 * current position: it searches at once when a destination is already set, or else stores the
 * origin globally and opens DepartureResultPage. UpdateTime and ReInit refresh the date text and
 * settings row, and the date text is read from the global "DateTimeSetting" value.
 */
using System;
using Com.Evletro.Companion.Views;
using Xamarin.Forms;
using System.Globalization;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Efa.Content;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Companion.Controller.Page;
using Com.Evletro.Companion.Template.Page;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Accessibility;

namespace ElbeZa.Views {
	public class TELVILIATripPageHeaderView : TELVILIATripCircle {
		private Label _departures;

		public TripPageController TripPageController { get; private set; }
	
		public TELVILIATripPageHeaderView(TripPageHeaderView.TripPageType tripPageType) : base(tripPageType)
		{

			// Removes the container itself from the accessibility tree; the child views set their
			// own automation properties.
			SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
			RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

		}

		protected override void Init()
		{

			// Any other page type adds no content.
			if (_tripType.Equals(TripPageHeaderView.TripPageType.TripPage))
			{
				//init UI stuff for departure page
				InitViewForTripPage();
			}
			else if (_tripType.Equals(TripPageHeaderView.TripPageType.TripResultPage))
			{
				//init UI stuff for trip results page
				InitViewForTripResultPage();
			}
		}

		private void InitViewForTripPage()
		{
					
			Children.Add(FrameLayout());

		}

		public override void SetOrigin(Odv odv) 
		{
			_lastOrigin = odv;
			if (OriginPointInput != null) {
				OriginPointInput.Odv = odv;
			}
			if (_origin != null) {
				_origin.Text = odv.FullName;
			}
			//if user picked up origin via current position and destination was already picked up, perform the search directly
			if (OriginPointInput.Odv != null && DestinationPointInput.Odv != null && OriginCurrentPosition) {
				OriginCurrentPosition = false;
				//perform search
				InvokeSearchClicked ();
			}
			//if user picked up origin via current position but destination is empty, go back to DepartureResultPage
			else if (OriginPointInput.Odv != null && DestinationPointInput.Odv == null && OriginCurrentPosition) {
				// Stores the origin under the departure-point usage type before pushing
				// DepartureResultPage.
				OriginCurrentPosition = false;
				//user skip the selection -> save origin in global manager and go back to DepurturePage
				GlobalDataManager.Instance.SaveAndOverwriteGlobalValue (
					StopFinderPageController.USAGETYPE_DEPARTUREPOINT, 
					OriginPointInput.Odv
				); 
				//DepartureResultPage picked up these both values and they are already set as inputs origin and destination
				NavigationManager.Instance.PushAsync (new DepartureResultPage(), true);

			}
			// Runs after either branch: a controller instance is created, its wait indicator is
			// hidden, and the accessibility text is refreshed.
			TripPageController = TripPageController.CreateInstance ();
            ((Com.Evletro.Common.Page.PageController)TripPageController).HidePleaseWait();
			UpdateAccesibilityText ();
		}

		private void InitViewForTripResultPage()
		{
			StackLayout innerStackLayout = new StackLayout ();
			OriginPointInput = new OdvInputView (OdvInputView.OdvInputType.Origin);
			DestinationPointInput = new OdvInputView (OdvInputView.OdvInputType.Destination);
			TELVILIATripResultFavouriteConnectionView origDestFavView = new TELVILIATripResultFavouriteConnectionView (OriginPointInput, DestinationPointInput);
			View dv = GetDateTimeView();
			innerStackLayout.Children.Add (GetHorizontalSeparatorPrimary ());
			innerStackLayout.Children.Add (origDestFavView);
			innerStackLayout.Children.Add (GetHorizontalSeparatorPrimary ());
			innerStackLayout.Children.Add (dv);
			innerStackLayout.Children.Add (GetHorizontalSeparatorSecondary ());
			innerStackLayout.Children.Add (GetChangedSettingsView ());
			Children.Add (innerStackLayout);


		}

		private View GetDateTimeView()
		{
			Grid dt = new Grid ();
			dt.Padding = new Thickness (16, 6, 16, 6);
			dt.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (60) });
			dt.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });
			// _departures must exist before GetDateTimeText runs below, because that method
			// rewrites its text from the setting.
			_departures = new Label {
				Style = Application.Current.Resources ["LabelSmallStyle"] as Style,
				Text = I18n.Get("Departs").ToUpper()
			};
			_departures.SetAutomationProperties ("VRRTRipPageHeaderView.Label.Departures");
			_dateTime = new Label {
				Style = Application.Current.Resources ["LabelSmallStyle"] as Style,
				Text = GetDateTimeText ()
			};
			_dateTime.SetAutomationProperties ("VRRTRipPageHeaderView.Label.DateTime");
			dt.Children.Add (_departures, 0, 0);
			dt.Children.Add (_dateTime, 1, 0);

			// Built once from both texts; UpdateTime later changes _dateTime.Text but not this
			// label.
			dt.SetAutomationProperties (accessibilityLabel: _departures.Text + " " + _dateTime.Text);

			TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer ();
			tapGestureRecognizer.Tapped += (s, e) => {
				Navigation.PushAsync (new DateTimePickerPage (DateTimePickerPage.Purpose.Trips) { IsDepArrChoiceEnabled = true });
			};
			dt.GestureRecognizers.Add (tapGestureRecognizer);
			return dt;
		}

		private string GetDateTimeText()
	  {
			DateTimeSetting setting = (DateTimeSetting)GlobalDataManager.Instance.GetGlobalValue ("DateTimeSetting");
			string result = "";
			CultureInfo current = I18n.CULTURE;
			DateTime date;
			// Uses the saved date and time, with seconds set to zero, only when both are present;
			// otherwise it uses the current time. Both are formatted as the culture's short date,
			// a comma and its short time.
			if (setting != null && setting.Date != null && setting.Time != null) {
				//there are values
				date = new DateTime (setting.Date.Value.Year, setting.Date.Value.Month, setting.Date.Value.Day, setting.Time.Value.Hours, setting.Time.Value.Minutes, 0);
				result = date.ToString ("d", current) + ", " + date.ToString ("t", current);
			} else {
				//no values
				date = DateTime.Now;
				result = date.ToString ("d", current) + ", " + date.ToString ("t", current);
			}
			// With no setting the label keeps its initial "Departs" text.
			if (setting != null) {
				_departures.Text = setting.IsDepart ? I18n.Get ("Departs").ToUpper () : I18n.Get ("Arrivals").ToUpper () ;
			}
			return result;

		}

		private View GetChangedSettingsView()
		{
			Grid grid = new Grid();
			// Uses the full LayoutPaddingSecondary resource on the sides and half of it on top and
			// bottom.
			grid.Padding = new Thickness(
				(double)Xamarin.Forms.Application.Current.Resources["LayoutPaddingSecondary"],
				(double)Xamarin.Forms.Application.Current.Resources["LayoutPaddingSecondary"] / 2,
				(double)Xamarin.Forms.Application.Current.Resources["LayoutPaddingSecondary"],
				(double)Xamarin.Forms.Application.Current.Resources["LayoutPaddingSecondary"] / 2
			);
            grid.BackgroundColor = Color.White;
			grid.ColumnDefinitions.Add(new ColumnDefinition {  Width = new GridLength(60) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			Image image = new Image
			{
				WidthRequest = 25,
				HeightRequest = 25,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				Source = ImageHelper.GetImageSource("telvilia_circle_settings", true),
			}; image.SetAutomationProperties ("VRRTRipPageHeaderView.Image.ChangedSettings");

			_changedSettingsView = new TELVILIAChangedSettingsView
			{
				IgnoreEfaSettings = false,
				TextColor = Color.Black,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
                ShowClickableIndicator = true
                
			}; ChangedSettingsView.SetAutomationProperties ("VRRTRipPageHeaderView.View.ChangedSettingsView");

			Xamarin.Forms.Label defaultSetLabel = new Xamarin.Forms.Label{
				Style = Application.Current.Resources ["LabelSmallStyle"] as Style,
				Text = I18n.Get ("TripPageHeaderView_Default_Settings"),
				VerticalOptions = LayoutOptions.Center ,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
		
			ClickableLabel defaultSetting = new ClickableLabel (defaultSetLabel, false) {
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			defaultSetLabel.SetValue (AutomationProperties.IsInAccessibleTreeProperty, true);
			defaultSetLabel.SetAutomationProperties ("VRRTRipPageHeaderView.Label.DefaultSettings");
			defaultSetting.BindingContext = ChangedSettingsView;
			// Both views share cell (1,0); the inverse-boolean binding shows the default-settings
			// label only while the changed-settings view is hidden.
			defaultSetting.SetBinding(IsVisibleProperty, new Binding("IsVisible", converter: new InverseBooleanConverter(), source:ChangedSettingsView));

			grid.Children.Add(image, 0, 0);
			grid.Children.Add(ChangedSettingsView, 1, 0);
			grid.Children.Add(defaultSetting, 1, 0);

			// Taps on the whole row and the view's own OnClick both lead to
			// ChangedSettingsView_OnClick.
			TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.Tapped += (s, e) => {                 
				ChangedSettingsView_OnClick(s,e);
			};
			grid.GestureRecognizers.Add(tapGestureRecognizer);
			ChangedSettingsView.OnClick += ChangedSettingsView_OnClick;
			return grid;
		}

		private BoxView GetHorizontalSeparatorPrimary()
		{
			return new BoxView
			{
				HeightRequest = 1,
				BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["SecondaryColor"]
			};
		}

		private BoxView GetHorizontalSeparatorSecondary()
		{
			return new BoxView
			{
				HeightRequest = 1,
				BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["TELVILIAGrey"]
			};
		}


		public override void Pause()
		{
			base.Pause();
		}

		public override void UpdateTime()
		{
			// Both are null-checked because _dateTime exists only once the result-page row is
			// built, and _dateTimeButton is not created in this class.
			if (_dateTime != null)
				_dateTime.Text = GetDateTimeText();

			if (_dateTimeButton != null)
				_dateTimeButton.RefreshButtonContent();
		}

		public override void ReInit(bool resetLayoutMode = false){
			// resetLayoutMode is ignored; only the changed-settings display is refreshed.
			UpdateChangedSettings ();
		}

		public override void HandleOnAppearing() {
			
		}

		private void OnChangedSettingsClicked (object s, EventArgs e) {
			ChangedSettingsView_OnClick (s, e);
		}

	}
}
