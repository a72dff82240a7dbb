/*
 * Renders one stop of a line's stop sequence as a grid row: a drawn trip segment, the tappable
 * stop name, and icons for other modes of transport available at the stop, with an optional
 * leading column for a vehicle icon. Init must run before GetGridView, which reads _odv and _line;
 * Init also fills the action-sheet entries. Tapping the name shows those entries, and
 * HandleContextMenuResponse maps the chosen localized label back to an action that stores the stop
 * as a global value and switches section, or opens the map.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.UserEngagement;
using Com.Evletro.Companion.Efa.Views.Trips;
using Com.Evletro.Companion.Template.Page;
using Com.Evletro.Companion.Util;
using Com.Evletro.Companion.Controller.Page;
using Com.Evletro.Common.Accessibility;

namespace Evletro.Companion.Efa.Views.Lines
{
    public class LinesStopSequenceView : Grid 
    {
		/// <summary>
		/// Replaceable type used by CreateInstance; it must derive from LinesStopSequenceView and
		/// have a public parameterless constructor.
		/// </summary>
		public static Type TEMPLATE_TYPE = typeof(LinesStopSequenceView);

		public static LinesStopSequenceView CreateInstance ()
		{
			return (LinesStopSequenceView)Activator.CreateInstance (TEMPLATE_TYPE);
		}

		protected Odv _odv;
		protected List<Veloc> _vehicles;
		protected Veloc _vehicle;
		protected Line _line;
		protected List<Odv> _stops;
		/// <summary>
		/// Localized labels shown in the action sheet. HandleContextMenuResponse compares the
		/// chosen label against the same I18n keys, so the labels double as action identifiers.
		/// Entries are only appended, never cleared, so each Init call adds another set.
		/// </summary>
		protected List<string> _availableActions = new List<string>();
		/// <summary>
		/// Read from application resources when the instance is created, so the key must exist by
		/// then, and the unboxing cast requires a double value.
		/// </summary>
		protected double _passThroughStopVehicleCircleCenterY = (double)Xamarin.Forms.Application.Current.Resources["PassThroughStopVehicleCircleCenterY"];

		protected IAccessibilityUtils accessibilityUtils;

		public LinesStopSequenceView()
		{
			accessibilityUtils = DependencyService.Get<IAccessibilityUtils>();
		}

		public void Init (Odv odv, List<Veloc> vehicles, Line line, List<Odv> stops, Veloc vehicle)
		{
			// A null stop leaves every field unset and adds no actions; GetGridView reads _odv, so
			// it needs a prior Init with a stop.
			if (odv == null) return;
			_odv = odv;
			_vehicles = vehicles;
			_vehicle = vehicle;
			_line = line;
			_stops = stops;

			AddAvailableContextMenuActions();
		}

		/// <summary>
		/// The order here is the order in the action sheet. From Here and To Here, plus Via when at
		/// least one via point is allowed, appear only when the sidebar has a trips entry. As
		/// Departure always appears, and Show On Map appears only when accessibility mode is off.
		/// The break stops at the first trips entry, so a repeated entry adds nothing twice.
		/// </summary>
		public virtual void AddAvailableContextMenuActions() 
		{
			// "From Here"
			foreach (AppConfig.SidebarMenuEntry e in AppConfig.Instance.SidebarMenu_Entries)
			{
				if (e.Key.Equals(AppConfig.SidebarMenuEntry.TRIPS))
				{
					_availableActions.Add(I18n.Get("ActionSheetEntry_FromHere"));
					_availableActions.Add(I18n.Get("ActionSheetEntry_ToHere"));

					if (AppConfig.Instance.TripCalculation_NumberOfAllowedViaPoints > 0)
					{
						_availableActions.Add(I18n.Get("ActionSheetEntry_Via"));
					}
					break;
				}
			}
			_availableActions.Add(I18n.Get("ActionSheetEntry_AsDeparture"));

			if(!accessibilityUtils.IsActivated())
			{
				_availableActions.Add(I18n.Get("ActionSheetEntry_ShownOnMap"));
			}
		}

		/// <summary>
		/// Column layout depends on vehicle support. Without vehicles the columns are drawing (0),
		/// name (1) and mot icons (2). With vehicles, a 50-unit column is inserted first and every
		/// index shifts by one; for example, the drawing moves from column 0 to 1. Only one 50-unit
		/// row is defined, so every child sits in row 0.
		/// </summary>
		public virtual Grid GetGridView() {
			int vehiclesOffset = -1;
			int odvIndex = 0;
			int headerIndex = 1;
			int transitionIndex = 2;

			this.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(50, GridUnitType.Absolute)
			});

			this.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength((double)Xamarin.Forms.Application.Current.Resources["DrawingWidth"], GridUnitType.Absolute)
			});
			this.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1, GridUnitType.Star),
			});
			this.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = GridLength.Auto
			});
			if (AppConfig.Instance.LinesStopSequencePage_VelocSupport && _vehicles != null && _vehicles.Count > 0)
			{
				this.ColumnDefinitions.Insert(0, new ColumnDefinition
				{
					Width = new GridLength(50, GridUnitType.Absolute)
				});
				vehiclesOffset++;
				odvIndex++;
				headerIndex++;
				transitionIndex++;

				if (_vehicle != null) {
					// Added without a position, so the current vehicle's mot icon lands in column
					// 0, row 0, which is the inserted vehicle column.
					Children.Add(GetTransitionView(new List<int>() { _vehicle.Mot }));
				}
			}

			// The drawing needs the rendered height, so it is added on SizeChanged. Each size
			// change replaces the drawing added before.
			View drawing = null;
			this.SizeChanged += (object o, EventArgs e) => {
				// The local called width holds this.Height truncated to int and is passed to
				// GetDrawing as the height. odvIndex is captured, so the drawing goes to column 1
				// when the vehicle column exists.
				int width = (int)this.Height;
				if (drawing != null) {
					Children.Remove(drawing);
				}
				drawing = GetDrawing(_odv, width);
				Children.Add(drawing, odvIndex, 0);
			};

			ContentView stopNameAndDescriptionIconContainer = new ContentView {
				Margin = EvletroThickness.Thickness(15, 0, 0, 5)
			};
			Label stopNameWithDescriptionIcon = new Label
			{
				Style = Xamarin.Forms.Application.Current.Resources["LabelMediumStyle"] as Style,
				Text = _odv.Name,
				VerticalOptions =  LayoutOptions.Start,
				HorizontalTextAlignment = TextAlignment.Start,
				HorizontalOptions = LayoutOptions.Start
			};

			stopNameWithDescriptionIcon.SetAutomationProperties("LinesStopSequencePage.PassedStops.Label.PointName");

			stopNameAndDescriptionIconContainer.Content = stopNameWithDescriptionIcon;
			// The recognizer sits on the container rather than the label, so taps on its margin
			// area open the context menu as well.
			stopNameAndDescriptionIconContainer.GestureRecognizers.Add(GetDescriptionGestureRecognizer(_odv));
			Children.Add(stopNameAndDescriptionIconContainer, headerIndex, 0);

			// alternative mots icons
			List<int> motInfos = GetTransistionMots(_odv);
			// When the stop offers no other modes, nothing is added and the Auto-width column
			// stays at zero width.
			if (motInfos.Count > 0) {
				View transitionView
					= GetTransitionView(motInfos);
				Children.Add(transitionView, transitionIndex, 0);
			}

			return this;
		}

		/// <summary>
		/// Collects combined mot codes for the other modes at this stop from up to three sources,
		/// each enabled by a token in LineStopSequence_Transitions_Mots. _alreadyAddedMots
		/// de-duplicates raw codes, and tmpTransitionIconNames de-duplicates combined codes,
		/// because two raw mots can map to one combined icon. Needs _line set by Init.
		/// </summary>
		protected List<int> GetTransistionMots(Odv odv) 
		{
			if (odv == null)
			{
				return new List<int>();
			}
			List<int> tmpTransitionIconNames = new List<int>();
			List<int> motType = AppConfig.Instance.LineStopSequence_AlternativeMOT_Filter;
			List<int> lineMotsToShowTransitionMots = CompanionAppConfig.Instance.LineStopSequencePage_LineMots_To_Show_Available_Mots;
			List<int> _alreadyAddedMots = new List<int>();
			// An empty LineMots list lets every line show transitions; otherwise only lines whose
			// mot is listed do, and all other lines get an empty list.
			if (lineMotsToShowTransitionMots.Count == 0 || (lineMotsToShowTransitionMots.Count > 0 && lineMotsToShowTransitionMots.Contains(_line.MotTypeOrCode)))
			{

				if (AppConfig.Instance.LineStopSequence_Transitions_Mots.Contains("STOP_MEANS")) // Halt
				{
					if (odv.AvailableMots != null)
					{
						foreach (int mot in odv.AvailableMots)
						{
							// The line's own mot is never taken from stop mots or assigned-stop
							// mots; for example, a bus line gets no bus icon from these two
							// sources.
							if (!_alreadyAddedMots.Contains(mot) && _line.MotTypeOrCode != mot)
							{
								_alreadyAddedMots.Add(mot);

								int motTmp = AppConfig.Instance.GetCombinedMot(mot);
								if (!tmpTransitionIconNames.Contains(motTmp))
								{
									tmpTransitionIconNames.Add(motTmp);
								}
							}
						}
					}
				}

				if (AppConfig.Instance.LineStopSequence_Transitions_Mots.Contains("ASSIGNED_STOP_MEANS")) // ZugHalt
				{
					if (odv.AvailableMotsOfAssignedStops != null)
					{
						foreach (int mot in odv.AvailableMotsOfAssignedStops)
						{
							// Only assigned-stop mots are narrowed by the alternative MOT filter,
							// and an empty filter lets all of them through. Stop mots and serving
							// lines are not checked against it.
							if (motType.Count > 0)
							{
								if (!motType.Contains(mot))
								{
									continue;
								}
							}


							if (!_alreadyAddedMots.Contains(mot) && _line.MotTypeOrCode != mot)
							{
								_alreadyAddedMots.Add(mot);

								int motTmp = AppConfig.Instance.GetCombinedMot(mot);
								if (!tmpTransitionIconNames.Contains(motTmp))
								{
									tmpTransitionIconNames.Add(motTmp);
								}
							}
						}
					}
				}


				if (AppConfig.Instance.LineStopSequence_Transitions_Mots.Contains("SERVING_LINES"))
				{
					var servingLines = odv.ServingLines;
					if (servingLines != null)
					{
						foreach (Line line in odv.ServingLines)
						{
							// Unlike the two sources above, a serving line with the same mot as
							// this line is kept unless it is this very line, meaning the same mot
							// and an id equal ignoring case.
							if (!_alreadyAddedMots.Contains(line.MotTypeOrCode))
							{
								// acutal line is not necessary to show in transition%
								if (_line.MotTypeOrCode == line.MotTypeOrCode
									&& _line.Id.Equals(line.Id, StringComparison.OrdinalIgnoreCase))
								{
									continue;
								}

								// filters lines (only lines of the same branch and net)
								if (!_line.Branch.Equals(line.Branch, StringComparison.OrdinalIgnoreCase)
									|| !_line.Net.Equals(line.Net, StringComparison.OrdinalIgnoreCase))
								{
									continue;
								}
								// The raw mot is recorded only after both filters pass, so a later
								// line with the same mot but from the matching branch and net can
								// still add it.
								_alreadyAddedMots.Add(line.MotTypeOrCode);

								int motTmp = AppConfig.Instance.GetCombinedMot(line.MotTypeOrCode);
								if (!tmpTransitionIconNames.Contains(motTmp))
								{
									tmpTransitionIconNames.Add(motTmp);
								}
							}
						}
					}
				}
			}


			// Ordering by -item descending sorts ascending by code; for example, {7, 1, 4} gives
			// keys -7, -1, -4, which descend to -1, -4, -7, so the result is {1, 4, 7}.
			return new List<int>(from item in tmpTransitionIconNames
				orderby -item descending select item);
		}

		/// <summary>
		/// Only the first tag decides whether a stop is first or last; later tags are ignored, and
		/// an empty tag list means neither.
		/// </summary>
		protected bool IsFirstOrLast(Odv odv) 
		{
			if (odv.Tags.Count > 0 && odv.Tags[0].Equals("First")) {
				return true;
			} else if (odv.Tags.Count > 0 && odv.Tags[0].Equals("Last")) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Lays out one 24x24 icon per mot in successive columns with 4-unit spacing, and a null
		/// list yields an empty grid. Image names are built as mot_ followed by the code, for
		/// example mot_5.
		/// </summary>
		protected View GetTransitionView(List<int> transitionMots) 
		{
			Grid mainContainer = new Grid {
				ColumnSpacing = 4,
				VerticalOptions = LayoutOptions.Start 
			};

			if(transitionMots == null) {
				return mainContainer;
			}

			int i = 0;
			foreach(int mot in transitionMots) {
				Image img = new Image {
					Source = ImageHelper.GetImageSource("mot_" + mot, true),
					HeightRequest = 24,
					WidthRequest = 24
				};

				img.SetAutomationProperties("LinesStopSequencePage.PassedStops.Image.Mot" + mot);

				Grid imagecontainer = new Grid {
					VerticalOptions = LayoutOptions.Start,
				};
				imagecontainer.RowDefinitions.Add (new RowDefinition {
					Height = new GridLength(24, GridUnitType.Absolute)
				});
				imagecontainer.ColumnDefinitions.Add(new ColumnDefinition {
					Width = new GridLength(24, GridUnitType.Absolute)
				});
				imagecontainer.Children.Add(img);
				mainContainer.Children.Add(imagecontainer, i, 0);

				i++;
			}
			return mainContainer;
		}


		protected TapGestureRecognizer GetDescriptionGestureRecognizer(Odv odv) 
		{
			TapGestureRecognizer gesture = new TapGestureRecognizer();

			// _availableActions is read at tap time, so entries added after the gesture was
			// created still appear. A response that matches no action label, such as the cancel
			// label or null, changes nothing.
			gesture.Tapped += async (object sender, EventArgs e) => 
			{
				string response = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet(odv.FullName, I18n.Get("Cancel"), null, _availableActions.ToArray());
				HandleContextMenuResponse(response, odv);
			};
			return gesture;
		}

		/// <summary>
		/// Matching is by localized label text, so it relies on I18n.Get returning the same strings
		/// as when _availableActions was built. Each trip or departure action overwrites one global
		/// value, clears the navigation stack and switches section. The map action pushes a page
		/// instead and leaves the stack as it is.
		/// </summary>
		private void HandleContextMenuResponse(string action, Odv odv) 
		{
			if (string.IsNullOrEmpty(action)) 
			{
				return;
			}

			// as Departure
			if (action.Equals(I18n.Get("ActionSheetEntry_AsDeparture"))) 
			{
				UserEngagementManager.Instance.HitTag(UserEngagementTags.LINESSSTOPSEQUENCEPAGE_AS_DEPARTURE_SELECTED);
				GlobalDataManager.Instance.SaveAndOverwriteGlobalValue (StopFinderPageController.USAGETYPE_DEPARTUREPOINT, odv);
				NavigationManager.Instance.ClearNavigationStack ();
				NavigationManager.Instance.SwitchToSection (AppConfig.SidebarMenuEntry.DEPARTURES);
			} 

			// as Start
			else if (action.Equals(I18n.Get("ActionSheetEntry_FromHere"))) 
			{
				GlobalDataManager.Instance.SaveAndOverwriteGlobalValue (StopFinderPageController.USAGETYPE_ORIGIN, odv);
				NavigationManager.Instance.ClearNavigationStack ();
				NavigationManager.Instance.SwitchToSection (AppConfig.SidebarMenuEntry.TRIPS);
			}

			// as Destionation
			else if (action.Equals(I18n.Get("ActionSheetEntry_ToHere"))) 
			{
				GlobalDataManager.Instance.SaveAndOverwriteGlobalValue (StopFinderPageController.USAGETYPE_DESTINATION, odv);
				NavigationManager.Instance.ClearNavigationStack ();
				NavigationManager.Instance.SwitchToSection (AppConfig.SidebarMenuEntry.TRIPS);
			}

			// as Via
			else if (action.Equals(I18n.Get("ActionSheetEntry_Via"))) 
			{
				// Stores a list holding only this stop, which overwrites any via points saved
				// before.
				List<ViaPoint> _viaPoints = new List<ViaPoint> ();
				_viaPoints.Add (new ViaPoint () {
					Point = odv
				});
				GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(StopFinderPageController.USAGETYPE_VIA, _viaPoints);
				NavigationManager.Instance.ClearNavigationStack ();
				NavigationManager.Instance.SwitchToSection (AppConfig.SidebarMenuEntry.TRIPS);
			} 

			// In Karte anzeigen
			else if(action.Equals(I18n.Get("ActionSheetEntry_ShownOnMap")))
			{
				UserEngagementManager.Instance.HitTag(UserEngagementTags.LINESSSTOPSEQUENCEPAGE_SHOW_ON_MAP_SELECTED);
				NavigationManager.Instance.PushAsync(MapDetailPage.CreateInstance(odv, _line, _stops));
			}
		}

		protected View GetDrawing(Odv odv, int height)
		{
			TripEventDrawingHelper.TripEventDrawingType drawingType;

			// The First and Last tags select the enter and exit drawings; every other stop,
			// including one with no tags, is drawn as a pass-through.
			if (odv.Tags.Count > 0 && odv.Tags[0].Equals ("First")) {
				drawingType = TripEventDrawingHelper.TripEventDrawingType.EnterVehicle;
			} else if (odv.Tags.Count > 0 && odv.Tags[0].Equals ("Last")) {
				drawingType = TripEventDrawingHelper.TripEventDrawingType.ExitVehicleAndReachedDestination;
			} else {
				drawingType = TripEventDrawingHelper.TripEventDrawingType.PassThrough;
			}
			
			TripEventDrawingHelper helper = new TripEventDrawingHelper ();
			EvletroColor lineMotColor;
			// The line's mot colour replaces the helper's primary colour only when custom colours
			// are enabled and a colour is configured for this mot; otherwise ColorMotPrimary is
			// not set here.
			if(AppConfig.Instance.Drawing_CustomizeColors && AppConfig.Instance.MotColors.TryGetValue(_line.MotTypeOrCode, out lineMotColor))
			{
				Xamarin.Forms.Color lineColorInteriorCircle
					= Xamarin.Forms.Color.FromRgb(lineMotColor.Red, lineMotColor.Green, lineMotColor.Blue);
				helper.ColorMotPrimary = lineColorInteriorCircle;
			}
			return helper.GetTripVisualizationView ((double) Xamarin.Forms.Application.Current.Resources["DrawingWidth"], height, drawingType);
		}
    }
}
