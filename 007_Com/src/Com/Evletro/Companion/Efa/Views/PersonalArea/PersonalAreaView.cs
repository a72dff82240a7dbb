/*
 * Builds the collapsible "personal area" panel as a three-row grid: a header with title and
 * optional edit/reload icons, a detail stack, and a pull handle that toggles the detail stack. The
 * detail stack holds favourite-location tiles, a disruption summary, a booking-on-demand view and
 * a ticket view, each included only when AppConfig enables it. The tiles depend on a one-shot
 * location lookup: GetLocationOnce starts it, LocationManager_OnPositionAquired resolves the
 * position to an address, and ResolveCurrentPostion_OnPositionResolved stores the result and asks
 * each real tile for trips. Refresh is the external entry point that rebuilds tiles, restarts the
 * lookup, refreshes disruptions at most once per day and refreshes the ticket view.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Analytics;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.EventArguments;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Analytics;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Util.Location;
using Com.Evletro.Common.Util.Location.Providers;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Controller.Page;
using Com.Evletro.Companion.Template.Page;
using Com.Evletro.Companion.Views;
using Com.Evletro.Companion.ViewModels.Disruption;
using Evletro.Companion.Efa.Views.PersonalArea;
using Evletro.Companion.Template.Page;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.PersonalArea
{
	public class PersonalAreaView : Grid
	{
		/// <summary>
		/// Type used by CreateInstance; because the field is public and writable, it can be set to
		/// a subclass type so that the factory builds that subclass. The type must be
		/// PersonalAreaView or a subclass of it, otherwise the cast in CreateInstance throws.
		/// </summary>
		public static Type TEMPLATE_TYPE = typeof(PersonalAreaView);

		protected EvletroLocationManager _lm;
		/// <summary>
		/// Reset to false at the start of each GetLocationOnce and set to true only once an address
		/// is resolved, so taps on real favourites do nothing while a lookup is pending or after it
		/// fails.
		/// </summary>
		protected bool _isLocationDetermined;

		private Odv _currentPosition;

		protected Grid _wrapperGridOdv;

		private Grid _wrapperGridDisruption;
		/// <summary>
		/// Day on which disruptions were last rebuilt; UpdateDisruptionView compares it with today
		/// to limit rebuilds to one per calendar day.
		/// </summary>
		public DateTime DateTimeStamp { get; set; }

		protected PullHandlerView _pullHandlerView;

		private StackLayout _wrapperGridBookingOnDemand;

		protected StackLayout _personalAreaDetailLayout;

		protected AbstractPersonalAreaTicketView _ticketView;

		private PersonalAreaDisruption _personalAreaDisruption;

		/// <summary>
		/// Calls the parameterless constructor of TEMPLATE_TYPE through reflection, so overrides of
		/// the virtual Init/Get methods in a substituted subclass take effect.
		/// </summary>
		public static PersonalAreaView CreateInstance()
		{
			return (PersonalAreaView)Activator.CreateInstance(TEMPLATE_TYPE);
		}

		/// <summary>
		/// Mirrors the tiles currently in _wrapperGridOdv; the accessibility and location handlers
		/// walk this list, so it is cleared and refilled together with the grid.
		/// </summary>
		private List<PersonalAreaOdv> _personalAreaOdvList = new List<PersonalAreaOdv>();

		public PersonalAreaView()
		{
			// Starting the stamp at today means the first UpdateDisruptionView on the same day
			// does nothing; GetDisruptionView already shows a please-wait state and the event
			// handlers fill it in.
			DateTimeStamp = DateTime.Today;
			// InitLayout and InitContent are virtual and run from this constructor, so subclass
			// overrides execute before the subclass's own constructor body and cannot rely on
			// fields it sets.
			InitLayout();
			InitContent();
		}

		protected virtual void InitLayout()
		{
			RowSpacing = 0;
			Padding = new Thickness(0, 0, 0, 5);

			// Row 0 holds the header, row 1 the detail stack and row 2 the pull handle; all three
			// size to their content.
			RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
		}

		protected virtual void InitContent()
		{
			// Must run first: GetPullhandlerView reads _personalAreaDetailLayout.IsVisible to pick
			// its fill colour and accessibility label.
			SetDetailLayout();

			var headerView = GetPersonalAreaHeader();
            var pullHandlerView = GetPullhandlerView();

            Children.Add(headerView, 0, 0);
            Children.Add(_personalAreaDetailLayout, 0, 1);
			Children.Add(pullHandlerView, 0, 2);
		}

		protected virtual void SetDetailLayout()
		{
			_personalAreaDetailLayout = new StackLayout
			{
				BackgroundColor = (Color)Application.Current.Resources["PersonalAreaBackgroundColor"],
				Padding = new Thickness(0,0,0,10)
			};

			// A maximum of zero disables favourites entirely; the same check hides the edit and
			// reload icons in the header and skips tile and location work in Refresh.
			if (AppConfig.Instance.PersonalArea_MaxNumberOfOdvs != 0)
			{
				_personalAreaDetailLayout.Children.Add(GetOdvView());
			}

			if (AppConfig.Instance.PersonalArea_ShowDisruption == true)
			{
				_personalAreaDetailLayout.Children.Add(GetDisruptionView());
			}

			if (AppConfig.Instance.PersonalArea_ShowBookingOnDemand == true)
			{
				_personalAreaDetailLayout.Children.Add(GetBookingOnDemandView());
			}

			if (AppConfig.Instance.EvletroTicketingConfig != null)
			{
				_ticketView = AbstractPersonalAreaTicketView.CreateInstance();
				_personalAreaDetailLayout.Children.Add(_ticketView);
			}

            // Applied after all children are added, so the whole stack is shown or hidden as one
            // unit.
            SetVisibility();
		}

        protected void SetVisibility()
        {
            // A stored value of "1" means expanded and any other stored value means collapsed;
            // only when nothing has been stored yet does the AppConfig default decide.
            if(ProfileManager.Instance.HasAppSetting("IsPersonalAreaPanelExpanded"))
            {
                if(ProfileManager.Instance.GetAppSetting("IsPersonalAreaPanelExpanded").Equals("1"))
                {
                    _personalAreaDetailLayout.IsVisible = true;
                }
                else
                {
                    _personalAreaDetailLayout.IsVisible = false;
                }
            }
            else
            {
                _personalAreaDetailLayout.IsVisible = AppConfig.Instance.IsPersonalAreaExpanded;
            }
        }

		protected virtual PullHandlerView GetPullhandlerView()
		{
			_pullHandlerView = new PullHandlerView
			{
				ForegroundColor = (Color)Application.Current.Resources["PersonalAreaPullHandlerViewForegroundColor"],
                FillColor = _personalAreaDetailLayout.IsVisible ? (Color)Application.Current.Resources["PersonalAreaBackgroundColor"] : (Color)Application.Current.Resources["PersonalAreaHeaderBackgroundColor"],
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Center,
				Margin = EvletroThickness.Thickness(0d, -1d, 0d, 0d),
				HeightRequest = 25,
				WidthRequest = 75
			};
			_pullHandlerView.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
			_pullHandlerView.SetAutomationProperties("MasterPage.PersonalArea.Button.Toggle", _personalAreaDetailLayout.IsVisible ?
				I18n.Get("Accessibility_PersonalArea_Close") : I18n.Get("Accessibility_PersonalArea_Open"));

			// The handler is attached with +=, so this method should run once per instance or the
			// toggle would fire several times per click.
			_pullHandlerView.OnClick += new EventHandler(OnPullHandlerClicked);
			return _pullHandlerView;
		}

		/// <summary>
		/// Each branch does four things together: switches the handle colour, flips visibility,
		/// updates the accessibility tree and label, and stores "0" or "1" under the key
		/// SetVisibility reads, so the state survives to the next construction.
		/// </summary>
		protected virtual void OnPullHandlerClicked(object sender, EventArgs e)
		{
			if (_personalAreaDetailLayout.IsVisible)
			{
				AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.SIDEBARMENU_PERSONAL_AREA_HIDE);
                _pullHandlerView.FillColor = (Color)Application.Current.Resources["PersonalAreaHeaderBackgroundColor"];
				_personalAreaDetailLayout.IsVisible = false;
                RemoveSubviewsFromAccessibilityTree();
				_pullHandlerView.SetAutomationProperties("MasterPage.PersonalArea.Button.Toggle", I18n.Get("Accessibility_PersonalArea_Open"));
				ProfileManager.Instance.AddAppSetting("IsPersonalAreaPanelExpanded", "0");
			}
			else
			{
				AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.SIDEBARMENU_PERSONAL_AREA_SHOW);
                _pullHandlerView.FillColor = (Color)Application.Current.Resources["PersonalAreaBackgroundColor"];
				_personalAreaDetailLayout.IsVisible = true;
                AddSubviewsToAccessibilityTree();
				_pullHandlerView.SetAutomationProperties("MasterPage.PersonalArea.Button.Toggle", I18n.Get("Accessibility_PersonalArea_Close"));
				ProfileManager.Instance.AddAppSetting("IsPersonalAreaPanelExpanded", "1");
			}
		}

        /// <summary>
        /// Only tiles and the disruption summary are taken out of the accessibility tree; the
        /// booking-on-demand and ticket views are not touched here.
        /// </summary>
        private void RemoveSubviewsFromAccessibilityTree()
        {
            foreach (PersonalAreaOdv view in _personalAreaOdvList)
            {
                view.RemoveFromAccessibilityTree();
            }

            if (_personalAreaDisruption != null)
            {
                _personalAreaDisruption.RemoveFromAccessibilityTree();
            }
            
        }

        private void AddSubviewsToAccessibilityTree()
        {
            foreach (PersonalAreaOdv view in _personalAreaOdvList)
            {
                view.AddToAccessibilityTree();
            }

            if (_personalAreaDisruption != null)
            {
                _personalAreaDisruption.AddToAccessibilityTree();
            }
        }

		protected virtual View GetPersonalAreaHeader()
		{
            var headerLayout = new Grid
            {
                Padding = new Thickness(10, 10, 10, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = (Color)Application.Current.Resources["PersonalAreaHeaderBackgroundColor"]
            };

            headerLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The title column takes the remaining width (Star); the two Auto columns hold the
            // edit and reload icons on the right.
            headerLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var titleLabel = new Label { Text = I18n.Get("Sidebar_PersonalArea"), Style = Application.Current.Resources["LabelMediumStyle"] as Style, TextColor = GetHeaderTitleColor() };
            titleLabel.VerticalOptions = LayoutOptions.Center;
            titleLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
			titleLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            titleLabel.SetAutomationProperties("MasterPage.PersonalArea.Label.Title", I18n.Get("Sidebar_PersonalArea"));

            headerLayout.Children.Add(titleLabel, 0, 0);

            if (AppConfig.Instance.PersonalArea_MaxNumberOfOdvs != 0)
            {
                
                // Each icon is wrapped in a StackLayout that carries the tap recognizer and
                // accessibility label, so the wrapper, not the bare image, is the accessible
                // element.
                var editImageLayout = new StackLayout();

				var editImage = new Image
				{
					WidthRequest = 20,
					HeightRequest = 20,
					VerticalOptions = LayoutOptions.Center,
					Margin = EvletroThickness.Thickness(left: 0, right: 10, bottom: 0, top: 0),
					Source = ImageHelper.GetImageSource("personal_area_edit")
				};

                editImageLayout.Children.Add(editImage);
				editImageLayout.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
				editImageLayout.SetAutomationProperties("MasterPage.PersonalArea.Image.Edit", I18n.Get("Accessibility_PersonalArea_Edit"));
                var editImageTapGestureRecognizer = new TapGestureRecognizer();
                editImageTapGestureRecognizer.Tapped += (s, e) =>
                {
                    AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.SIDEBARMENU_PERSONAL_AREA_EDIT);
                    // Opens the favourites management page and closes the side menu by setting
                    // IsPresented to false.
                    NavigationManager.Instance.SwitchToSection(AppConfig.SidebarMenuEntry.PERSONAL_AREA_MANAGEMENT, typeof(PersonalAreaManagementPage));
                    NavigationManager.Instance.MasterDetailPage.IsPresented = false;
                };
                editImageLayout.GestureRecognizers.Add(editImageTapGestureRecognizer);

                headerLayout.Children.Add(editImageLayout, 1, 0);

                var refreshImageLayout = new StackLayout();

                var refreshImage = new Image
                {
                    WidthRequest = 20,
                    HeightRequest = 20,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = (Thickness)0,
                    Source = ImageHelper.GetImageSource("personal_area_reload")
                };

                refreshImageLayout.Children.Add(refreshImage);
				refreshImageLayout.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
				refreshImageLayout.SetAutomationProperties("MasterPage.PersonalArea.Image.Reload", I18n.Get("Accessibility_PersonalArea_Refresh"));
                var refreshImageTapGestureRecognizer = new TapGestureRecognizer();
                refreshImageTapGestureRecognizer.Tapped += (s, e) =>
                {
                    AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.SIDEBARMENU_PERSONAL_AREA_REFRESH);
                    // Tiles are rebuilt before the location lookup starts, so the resolved
                    // position is applied to the new tiles rather than discarded ones.
                    UpdateOdvView();
                    GetLocationOnce();
                };
                refreshImageLayout.GestureRecognizers.Add(refreshImageTapGestureRecognizer);

                headerLayout.Children.Add(refreshImageLayout, 2, 0);
            }

            return headerLayout;
		}

        /// <summary>
        /// Looks up the header text colour first, then the primary text colour, and falls back to
        /// black when neither resource exists, so a theme may define either key.
        /// </summary>
        private Color GetHeaderTitleColor()
        {
            ResourceDictionary resources = Application.Current.Resources;

			if (resources.TryGetValue("PersonalAreaHeaderTextColor", out object value))
			{
                return (Color)value;
            }

            if(resources.TryGetValue("PersonalAreaPrimaryTextColor", out value))
            {
                return (Color)value;
            }

            return Color.Black;
        }

		/// <summary>
		/// InitOdvLayout has to run before SetOdvContent because SetOdvContent returns immediately
		/// while _wrapperGridOdv is null.
		/// </summary>
		protected Grid GetOdvView()
		{
			InitOdvLayout();
			SetOdvContent();
			return _wrapperGridOdv;
		}

		public void UpdateOdvView()
		{
			SetOdvContent();
		}

		/// <summary>
		/// One equal-width (Star) column per allowed tile on a line; the column count is fixed here
		/// and is not recreated when content is rebuilt.
		/// </summary>
		protected virtual void InitOdvLayout()
		{
			_wrapperGridOdv = new Grid();

			_wrapperGridOdv.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			for (int i = 0; i < AppConfig.Instance.PersonalArea_MaxNumberOfOdvsPerLine; i++)
			{
				_wrapperGridOdv.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			}
		}

		private void SetOdvContent()
		{
			if (_personalAreaOdvList == null || _wrapperGridOdv == null)
			{
				return;
			}
			// Tiles, grid children and rows are all reset so that repeated calls rebuild from
			// scratch; a single Auto row is restored for the first line.
			_personalAreaOdvList.Clear();
			_wrapperGridOdv.Children.Clear();
			_wrapperGridOdv.RowDefinitions.Clear();
			_wrapperGridOdv.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			var odvs = ProfileManager.Instance.GetFavouriteOdvsPersonalArea();
			int column = 0;
			int row = 0;
			if (odvs == null) { return; }
			// With no stored favourites, two placeholder entries are written to the profile and
			// read back, so from then on the profile itself contains the placeholders. They are
			// built from extreme coordinate values, and the handlers below recognise placeholders
			// by FavouriteOdv.CoordX being double.MinValue or double.MaxValue.
			if (odvs.Count == 0)
			{
				var dummy1 = new FavouriteOdv(new Odv(double.MinValue, double.MinValue));
				dummy1.Label = I18n.Get("PersonalArea_OdvDummy1");
				dummy1.IsDummy = true;
				var dummy2 = new FavouriteOdv(new Odv(double.MaxValue, double.MaxValue));
				dummy2.Label = I18n.Get("PersonalArea_OdvDummy2");
				dummy2.IsDummy = true;

				var tempOdvs = new List<FavouriteOdv>();
				tempOdvs.Add(dummy1);
				tempOdvs.Add(dummy2);
				ProfileManager.Instance.UpdateFavouriteOdvsPersonalArea(tempOdvs);
				odvs = ProfileManager.Instance.GetFavouriteOdvsPersonalArea();
			}

			for (int i = 0; i < odvs.Count; i++)
			{
				var element = odvs[i];
				var personalAreaOdv = PersonalAreaOdv.CreateInstance(element, i);
				_personalAreaOdvList.Add(personalAreaOdv);
				var odvView = personalAreaOdv.GetView();

                // Tiles join the accessibility tree only while the panel is visible, matching what
                // OnPullHandlerClicked does when it opens the panel.
                if(_personalAreaDetailLayout.IsVisible)
                {
                    personalAreaOdv.AddToAccessibilityTree();
                }				
				var tapGestureRecognizer = new TapGestureRecognizer();
				tapGestureRecognizer.Tapped += (s, e) =>
				{
					// A placeholder tile opens favourites management instead of planning a trip.
					if (personalAreaOdv.FavouriteOdv.CoordX == double.MinValue || personalAreaOdv.FavouriteOdv.CoordX == double.MaxValue)
					{
						NavigationManager.Instance.SwitchToSection(AppConfig.SidebarMenuEntry.PERSONAL_AREA_MANAGEMENT, typeof(PersonalAreaManagementPage));
						NavigationManager.Instance.MasterDetailPage.IsPresented = false;
					}
					else
					{
						if (_isLocationDetermined == true)
						{
							// Origin is the resolved current position, tagged so it is not stored
							// in the profile, and destination is the tapped favourite; both are
							// placed in global data under the stop finder's origin and destination
							// keys before switching to the trips section.
							_currentPosition.Tags.Add("DONT_SAVE_IN_PROFILE");
							GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(StopFinderPageController.USAGETYPE_ORIGIN, _currentPosition);
							GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(StopFinderPageController.USAGETYPE_DESTINATION, element);
							NavigationManager.Instance.SwitchToSection(AppConfig.SidebarMenuEntry.TRIPS);
							NavigationManager.Instance.MasterDetailPage.IsPresented = false;
						}
					}
				};

				odvView.GestureRecognizers.Add(tapGestureRecognizer);

				_wrapperGridOdv.Children.Add(odvView, column, row);

				// Fills the grid row by row. Example with 2 tiles per line and 3 favourites: tile
				// 0 goes to (0,0) and tile 1 to (1,0); column then reaches 2, so it resets to 0,
				// row becomes 1 and a new Auto row is added; tile 2 goes to (0,1).
				column++;
				if (column == AppConfig.Instance.PersonalArea_MaxNumberOfOdvsPerLine)
				{
					column = 0;
					row++;
					_wrapperGridOdv.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				}
			}
		}

		protected View GetDisruptionView()
		{
			InitDisruptionLayout();
			SetDisruptionContent(PersonalAreaDisruption.EvletroDisruptionShowType.ShowPleaseWait);
			return _wrapperGridDisruption;
		}

		/// <summary>
		/// Example: built on Monday, so the stamp is Monday; a Refresh on Monday does nothing,
		/// while a Refresh on Tuesday rebuilds the disruptions and moves the stamp to Tuesday.
		/// </summary>
		public void UpdateDisruptionView()
		{
			if (DateTimeStamp < DateTime.Today)
			{
				SetDisruptionContent(PersonalAreaDisruption.EvletroDisruptionShowType.ShowDisruptions);
				DateTimeStamp = DateTime.Today;
			}
		}

		private void InitDisruptionLayout()
		{
			_wrapperGridDisruption = new Grid();

			var disruptionTapGestureRecognizer = new TapGestureRecognizer();
			disruptionTapGestureRecognizer.Tapped += (sender, e) =>
			{
				NavigationManager.Instance.SwitchToSection(AppConfig.SidebarMenuEntry.DISRUPTIONS);
				NavigationManager.Instance.MasterDetailPage.IsPresented = false;
			};
			_wrapperGridDisruption.GestureRecognizers.Add(disruptionTapGestureRecognizer);

			// Rebuilds the summary whenever a disruption line favourite changes; this handler runs
			// on whatever thread sends the message, unlike the ones below.
			MessagingCenter.Subscribe<DisruptionLineViewModel>(this, "FavouriteUpdated", (DisruptionLineViewModel sender) =>
			{
				SetDisruptionContent(PersonalAreaDisruption.EvletroDisruptionShowType.ShowDisruptions);
			});

			// The line-matching message is subscribed to only when a translation table exists and
			// the stored flag says matching has not completed yet.
			if (AppConfig.Instance.MotTranslationTable != null && !ProfileManager.Instance.GetBoolAppSettings(Keys.MatchedDisruptionLines, false))
			{
				MessagingCenter.Subscribe<object>(this, Keys.MatchedDisruptionLines, (obj) =>
				{
					MainThreadHelper.InvokeOnMainThread(() =>
					{
						SetDisruptionContent(PersonalAreaDisruption.EvletroDisruptionShowType.ShowDisruptions);
					});
				});
			}

			// The note refresh events are marshalled to the main thread because
			// SetDisruptionContent replaces views; success shows the disruptions and failure shows
			// the error state.
			AddInfoManager.Instance.OnNotesRefreshed += (sender, e) =>
			{
				MainThreadHelper.InvokeOnMainThread(() =>
				{
					SetDisruptionContent(PersonalAreaDisruption.EvletroDisruptionShowType.ShowDisruptions);
				});
			};

			AddInfoManager.Instance.OnNotesRefreshError += (sender, e) =>
			{
				MainThreadHelper.InvokeOnMainThread(() =>
				{
					SetDisruptionContent(PersonalAreaDisruption.EvletroDisruptionShowType.ShowError);
				});
			};
		}

		/// <summary>
		/// Does nothing when the disruption view was never created (disruptions disabled).
		/// Otherwise each call creates a new PersonalAreaDisruption and replaces the previous view,
		/// so _personalAreaDisruption always refers to the one being displayed.
		/// </summary>
		private void SetDisruptionContent(PersonalAreaDisruption.EvletroDisruptionShowType showType)
		{
			if (_wrapperGridDisruption != null)
			{
				_wrapperGridDisruption.Children.Clear();
				_personalAreaDisruption = PersonalAreaDisruption.CreateInstance();
				_wrapperGridDisruption.Children.Add(_personalAreaDisruption.GetView(showType));

                if(_personalAreaDetailLayout.IsVisible == true)
                {
                    _personalAreaDisruption.AddToAccessibilityTree();
                }
			}
		}

		protected virtual View GetBookingOnDemandView()
		{
			InitBookingOnDemandLayout();
			SetBookingOnDemandContent();
			return _wrapperGridBookingOnDemand;
		}

		private void InitBookingOnDemandLayout()
		{
			_wrapperGridBookingOnDemand = new StackLayout();
		}

		/// <summary>
		/// Creates a fresh booking-on-demand view each time it runs; as written it is only called
		/// from GetBookingOnDemandView.
		/// </summary>
		private void SetBookingOnDemandContent()
		{
			if (_wrapperGridBookingOnDemand != null)
			{
				_wrapperGridBookingOnDemand.Children.Clear();
				var personalareaBookingOnDemand = PersonalAreaBookingOnDemand.CreateInstance();
				_wrapperGridBookingOnDemand.Children.Add(personalareaBookingOnDemand.GetView());
			}
		}

		/// <summary>
		/// Handlers are removed before being added so that repeated calls, for example from both
		/// the reload icon and Refresh, leave exactly one subscription of each. A lookup that is
		/// already running is not restarted but will still report to these handlers. The request
		/// asks for fine accuracy with an 11-second timeout.
		/// </summary>
		public void GetLocationOnce()
		{
			_isLocationDetermined = false;
			if (_lm == null) { _lm = new EvletroLocationManager(new OfficialAndLEBeaconLocationProvider()); }
			_lm.OnPositionAquired -= LocationManager_OnPositionAquired;
			_lm.OnPositionError -= LocationManager_OnPositionError;
			_lm.OnPositionAquired += LocationManager_OnPositionAquired;
			_lm.OnPositionError += LocationManager_OnPositionError;
			if (!_lm.IsRunning)
			{
                _lm.GetLocationOnce(Common.Util.Location.EvletroDesiredAccuracy.FINE, TimeSpan.FromSeconds(11));
			}
		}

		/// <summary>
		/// Final step of the lookup: detaches itself and the error handler, stores the address, and
		/// asks every non-placeholder tile to request trips from it.
		/// </summary>
		void ResolveCurrentPostion_OnPositionResolved(object sender, Odv odv)
		{
			if (_lm != null)
			{
				_lm.OnPositionResolved -= ResolveCurrentPostion_OnPositionResolved;
				_lm.OnPositionError -= LocationManager_OnPositionError;
			}
			_currentPosition = odv;
			_isLocationDetermined = true;
			foreach (PersonalAreaOdv personalAreaOdv in _personalAreaOdvList)
			{
				if (personalAreaOdv.FavouriteOdv.CoordX != double.MinValue && personalAreaOdv.FavouriteOdv.CoordX != double.MaxValue)
				{
					personalAreaOdv.RequestTrips(_currentPosition);
				}
			}
		}

		/// <summary>
		/// Detaches all three location handlers, for example when the owner no longer needs
		/// updates; the location manager itself is kept for reuse.
		/// </summary>
		public void RemoveLocationListeners()
		{
			if (_lm != null)
			{
				_lm.OnPositionAquired -= LocationManager_OnPositionAquired;
				_lm.OnPositionResolved -= ResolveCurrentPostion_OnPositionResolved;
				_lm.OnPositionError -= LocationManager_OnPositionError;
			}
		}

		/// <summary>
		/// Location turned off in the system or in the app shows a GPS-disabled state; any other
		/// error shows a no-GPS state. Placeholder tiles are left unchanged.
		/// </summary>
		private void LocationManager_OnPositionError(object sender, LocationManagerArgs args)
		{
            PersonalAreaOdv.EvletroOdvShowType showType;

            if (args.LocationErrorType == LocationErrorType.LocationDisabledInSystem || args.LocationErrorType == LocationErrorType.LocationDisabledInApp)
            {
                showType = PersonalAreaOdv.EvletroOdvShowType.ShowGpsDisabled;
            }
            else
            {
                showType = PersonalAreaOdv.EvletroOdvShowType.ShowNoGps;
            }

            foreach (PersonalAreaOdv odv in _personalAreaOdvList)
			{
				if (odv.FavouriteOdv.CoordX != double.MinValue && odv.FavouriteOdv.CoordX != double.MaxValue)
				{
					odv.SetContent(showType);
				}
			}
        }

        /// <summary>
        /// Second step: stops listening for raw positions, subscribes to the resolved-address event
        /// (remove-then-add avoids duplicates) and keeps the error handler, then asks the manager
        /// to resolve the position to an address.
        /// </summary>
        private void LocationManager_OnPositionAquired(object sender, EvletroPosition pos)
		{
			if (_lm != null)
			{
				_lm.OnPositionAquired -= LocationManager_OnPositionAquired;
				_lm.OnPositionError -= LocationManager_OnPositionError;
				_lm.OnPositionResolved -= ResolveCurrentPostion_OnPositionResolved;
				_lm.OnPositionResolved += ResolveCurrentPostion_OnPositionResolved;
				_lm.OnPositionError += LocationManager_OnPositionError;
				_lm.ResolvePositionToAddress(pos);
			}
		}

		/// <summary>
		/// Each part refreshes only if it is enabled; the ticket view is checked for null because
		/// it exists only when ticketing is configured.
		/// </summary>
		public void Refresh()
		{
			if (AppConfig.Instance.PersonalArea_MaxNumberOfOdvs != 0)
			{
				UpdateOdvView();
				GetLocationOnce();
			}
			if (AppConfig.Instance.PersonalArea_ShowDisruption)
			{
				UpdateDisruptionView();
			}
			if (_ticketView != null)
			{
				_ticketView.Refresh();
			}
		}
	}
}
