/*
 * Shows a map with a draggable bottom sheet for one subject: a trip, a departure, a parking
 * object, a line (with or without one of its stops), or a tariff-region selection. Each
 * constructor records the kind of subject in UsageType, stores the subject in a property, builds
 * the sheet's header and content views and passes them to SetBottomView. The map itself is drawn
 * later, in OnMapIntialized. Actions from the sheet views arrive in OnContextMenuClicked and the
 * booking handlers, and MapDetailPageController reports back through OnCommandTriggered, which
 * rebuilds views, shows dialogs or navigates. UpdateToolbar rebuilds the toolbar from
 * configuration, the sheet's anchor position and the subject, and runs again whenever the sheet
 * moves or closes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using Evletro.Companion.Util;
using Evletro.Companion.Maps.Basic;
using Evletro.Companion.Booking;
using Evletro.Companion.EvletroProfile;
using Evletro.Companion.ViewModels.Lines;
using Evletro.Companion.Efa.Views.Lines;
using Com.Evletro.Common.EvletroEventArgs;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Views.Utils;
using Com.Evletro.Common.I18n;
using Com.Evletro.Companion.Controller.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.Util.Analytics;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Maps.Skia;
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Companion.ViewModels.Trips;
using static Com.Evletro.Common.Views.CustomSwipeGrid;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Analytics;
using Com.Evletro.Companion.Maps.Basic;
using Com.Evletro.Companion.Efa.Views.Point;
using Com.Evletro.Companion.Efa.Views.Trips;
using static Com.Evletro.Companion.Efa.Views.Trips.TripEventVisualizer;
using Com.Evletro.Common.Sharing.Trips;
using Com.Evletro.Common.Util.Storage;
using Com.Evletro.Common.Profile;
using static Com.Evletro.Common.Util.Keys;

namespace Com.Evletro.Companion.Template.Page
{
    /// <summary>
    /// The page implements PageControllerListener so that its MapDetailPageController can send
    /// commands to it through OnCommandTriggered. It implements IMobileCommunityListener so that
    /// MobileCommunityHelper can report location problems to it while a report is being prepared.
    /// </summary>
    public class MapDetailPage : EvletroAnchorPage, PageControllerListener, IMobileCommunityListener
    {
        /// <summary>
        /// Every CreateInstance factory builds its page through Activator with this type, so
        /// assigning a subclass type here makes all factories return that subclass. Activator picks
        /// the constructor whose parameters match the arguments, so a replacement type needs
        /// constructors with the same signatures or the factory call throws.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(MapDetailPage);

        /// <summary>
        /// Holds a one-shot sheet position that OnHeaderSizeChanged applies and then clears. The
        /// two line constructors set it, so the sheet is positioned only after its header has been
        /// measured instead of right when the sheet is created.
        /// </summary>
        protected AnchorPointPosition? _anchorPointPositionAfterHeaderSizeChanged;

        /// <summary>
        /// These three sheet parts stay in fields so they can be shown again after the map
        /// handler's own sheet closes, after back navigation, or after the booking confirmation
        /// dialog has replaced them. Trip commands also replace them with freshly built views.
        /// </summary>
        protected View _bottomHeaderView;
        protected View _bottomNonScrollableUpperContentView;
        protected View _bottomContentView;

        private EvletroSkiaMapView _mapView;

        private MapDetailPageController _mapDetailPageController;
        private EvletroMapHandler _mapHandler;

        /// <summary>
        /// Holds the line taken from the last online-booking event, or null if that event carried
        /// no line. It is read later, when the controller sends BOOKING_BUTTON_CLICKED, to open the
        /// booking page for that line.
        /// </summary>
        private Line _bookingLine;

        /// <summary>
        /// Holds the caller's list of trip view models. When the trip is refreshed or shifted, each
        /// entry whose Trip equals the current trip receives the new trip, so the list the page was
        /// opened from shows the change too. Null is allowed and skips that update.
        /// </summary>
        private List<TripViewModel> _tripViewModels;

        /// <summary>
        /// Created on the first tap of the create-report toolbar item and reused after that.
        /// OnDisappearing also uses it: while it is set, leaving the page cancels position
        /// determination and hides the wait dialog.
        /// </summary>
        private MobileCommunityHelper _mobileCommunityHelper;

        /// <summary>
        /// Rebuilt on every UpdateToolbar call. The list is cleared first so items from the
        /// previous state do not pile up.
        /// </summary>
        protected List<EvletroToolbarItem> _toolbarItems = new List<EvletroToolbarItem>();
        protected Common.Accessibility.IAccessibilityUtils accessibilityUtils;

        /// <summary>
        /// Set only by the trip constructor. It turns on the new-trip and continue-journey toolbar
        /// items and is passed on to the trip content view.
        /// </summary>
        public bool EnableTripPageFeatures { get; set; }

        /// <summary>
        /// Records which constructor built the page. The parameterless constructor leaves
        /// Undefined. UpdateToolbar uses it to drop the map/list toggle for parking, and
        /// OnNavigatedTo uses it to choose the analytics event.
        /// </summary>
        protected enum MapDetailType
        {
            Undefined,
            Trip,
            Departure,
            ShowOdvOfLineOnMap,
            ShowLineOnMap,
            RelationID,
            Parking
        }

        protected MapDetailType UsageType { get; set; }

        public Departure Departure { get; set; }

        public Odv ParkingObject { get; set; }

        public Line Line { get; set; }
        public Odv Odv { get; set; }
        public List<Odv> Stops { get; set; }

        /// <summary>
        /// Only one handler is held. A REGISTRATEFORPAGEDISAPPEARING action replaces any handler
        /// registered before, and OnDisappearing calls the current one before the controller is
        /// paused.
        /// </summary>
        public delegate void PageDisappearingHandler(object sender);
        public PageDisappearingHandler OnPageDisappearing { get; set; }

        public Trip Trip { get; set; }
        public Line ExcludedLine { get; set; }

        /// <summary>
        /// Holds the route layer drawn for the trip. SHIFT_TRIP removes it before drawing the
        /// shifted trip, and the SHOWONMAP action searches its stop sublayers before adding a new
        /// layer.
        /// </summary>
        public EvletroSkiaRouteLayer MapRouteLayer { get; private set; }

        /// <summary>
        /// Each factory passes its arguments through unchanged, so the constructor with the
        /// matching parameter list runs, on TEMPLATE_TYPE or on whatever type it has been set to.
        /// </summary>
        public static MapDetailPage CreateInstance()
        {
            return (MapDetailPage)Activator.CreateInstance(TEMPLATE_TYPE);
        }

        public static MapDetailPage CreateInstance(Departure departure)
        {
            return (MapDetailPage)Activator.CreateInstance(TEMPLATE_TYPE, departure);
        }

        public static MapDetailPage CreateInstance(Odv parkingObject)
        {
            return (MapDetailPage)Activator.CreateInstance(TEMPLATE_TYPE, parkingObject);
        }

        public static MapDetailPage CreateInstance(List<RelationKey> relKeys, RelationKey selectedRelKey)
        {
            return (MapDetailPage)Activator.CreateInstance(TEMPLATE_TYPE, relKeys, selectedRelKey);
        }

        /// <summary>
        /// Activator gets all four values, including the defaults, because it matches constructors
        /// by argument count and type, not by optional parameters.
        /// </summary>
        public static MapDetailPage CreateInstance(Trip trip, List<TripViewModel> tripViewModels, Line excludedLine = null, bool enableTripPageFeatures = true)
        {
            return (MapDetailPage)Activator.CreateInstance(TEMPLATE_TYPE, trip, tripViewModels, excludedLine, enableTripPageFeatures);
        }

        public static MapDetailPage CreateInstance(Odv odv, Line line, List<Odv> stops)
        {
            return (MapDetailPage)Activator.CreateInstance(TEMPLATE_TYPE, odv, line, stops);
        }

        public static MapDetailPage CreateInstance(Line line, List<Odv> stops)
        {
            return (MapDetailPage)Activator.CreateInstance(TEMPLATE_TYPE, line, stops);
        }

        /// <summary>
        /// This is the shared setup that every constructor except the relation one chains to. It
        /// creates the default map handler, subscribes to its close and area events and to map
        /// initialization, and creates the controller. _mapView is assigned only in
        /// CreatePageLayout, so this body depends on that layout having been built before it runs.
        /// Parking data is refreshed only when the app config asks for it.
        /// </summary>
        public MapDetailPage()
        {
            _analyticsPageName = "MapDetailPage";
            _mapHandler = EvletroMapHandler.CreateInstance(_mapView, this);
            _mapHandler.OnBottomViewClosed += mapHandler_OnBottomViewClosed;
            _mapHandler.OnOpAreaChanged += mapHandler_OnOpAreaChanged;
            _mapView.OnDidIntializeEvent += OnMapIntialized;
            Title = I18n.Get("Title_MapDetailPage");
            _mapDetailPageController = new MapDetailPageController(this);
            if (AppConfig.Instance.Map_LoadAdditionalParkingInfo)
            {
                ParkingManager.Instance.UpdateParkingObject();
            }
            accessibilityUtils = DependencyService.Get<Common.Accessibility.IAccessibilityUtils>();
        }

        /// <summary>
        /// The header is bound to the controller's departure view model after AddMainLoopListener
        /// has registered the departure. The fallback without a controller builds the header from
        /// the departure alone.
        /// </summary>
        public MapDetailPage(Departure departure) : this()
        {
            UsageType = MapDetailType.Departure;
            Departure = departure;
            Title = I18n.Get("Title_DepartureDetailPage");

            if (_mapDetailPageController != null)
            {
                _mapDetailPageController.AddMainLoopListener(departure);
                _bottomHeaderView = Efa.Views.Departures.DepartureDetailHeaderView.CreateInstance(departure, _mapDetailPageController.departureViewModel);
            }
            else
            {
                _bottomHeaderView = Efa.Views.Departures.DepartureDetailHeaderView.CreateInstance(departure);
            }
            
            // The stop-sequence strip above the scrollable content appears only when its config
            // flag is on and the sidebar menu has a LINES entry.
            if (AppConfig.Instance.DepartureDetails_EnableShowLineStopSequence && IsLinesPageEnabled())
            {
                _bottomNonScrollableUpperContentView = global::Evletro.Companion.Efa.Views.Departures.DepartureDetailNonScrollableUpperContentView.CreateInstance(departure);
            }
            _bottomContentView = Efa.Views.Departures.DepartureDetailContentView.CreateInstance(departure);

            ((Efa.Views.Departures.DepartureDetailHeaderView)_bottomHeaderView).OdvOptionViewClicked += DepartureDetails_OdvOptionViewClicked;
            ((Efa.Views.Departures.DepartureDetailContentView)_bottomContentView).ContextMenuEventTriggered += OnContextMenuClicked;
            // The stored sheet position wins over the configured default. For example, if TOP was
            // stored last time, the departure sheet opens at TOP even when the default is MIDDLE.
            AnchorPointPosition position = LastAnchorPointPositionOrDefault(AppConfig.Instance.DeparturesAndTrips_MapPositionDefault);
            SetBottomView(new BottomViewParameters
            {
                Header = _bottomHeaderView,
                NonScrollableUpperContent = _bottomNonScrollableUpperContentView,
                Content = _bottomContentView,
                AnchorMode = AnchorMode.Static,
                Position = position
            });
            accessibilityUtils = DependencyService.Get<Common.Accessibility.IAccessibilityUtils>();
        }

        /// <summary>
        /// The parking page builds no sheet of its own. OnMapIntialized centres the map on the
        /// parking object and draws it there.
        /// </summary>
        public MapDetailPage(Odv parkingObject) : this()
        {
            UsageType = MapDetailType.Parking;
            ParkingObject = parkingObject;
            Title = I18n.Get("Title_Parking");
            accessibilityUtils = DependencyService.Get<Common.Accessibility.IAccessibilityUtils>();
        }

        /// <summary>
        /// Unlike the other constructors, this one does not chain to the parameterless one. It
        /// repeats the map setup with a TariffRegionMapHandler, skips the parking refresh, and
        /// passes the keys straight to the handler. It sets no subject property, so OnMapIntialized
        /// draws nothing for it.
        /// </summary>
        public MapDetailPage(List<RelationKey> relKeys, RelationKey selectedRelKey)
        {
            UsageType = MapDetailType.RelationID;
            _analyticsPageName = "MapDetailPage";
            _mapHandler = TariffRegionMapHandler.CreateInstance(_mapView, this);
            _mapHandler.OnBottomViewClosed += mapHandler_OnBottomViewClosed;
            _mapHandler.OnOpAreaChanged += mapHandler_OnOpAreaChanged;
            _mapView.OnDidIntializeEvent += OnMapIntialized;
            ((TariffRegionMapHandler)_mapHandler).DisplayTariffRegionSelection(relKeys, selectedRelKey);
            Title = I18n.Get("Title_RelationId");
            _mapDetailPageController = new MapDetailPageController(this);
            accessibilityUtils = DependencyService.Get<Common.Accessibility.IAccessibilityUtils>();
        }

        /// <summary>
        /// Builds a trip page. The content view has to be in _bottomContentView before
        /// RegisterListener runs, because RegisterListener casts that field to
        /// TripDetailContentView.
        /// </summary>
        public MapDetailPage(Trip trip, List<TripViewModel> tripViewModels, Line excludedLine = null, bool enableTripPageFeatures = true) : this()
        {
            EnableTripPageFeatures = enableTripPageFeatures;
            UsageType = MapDetailType.Trip;
            Trip = trip;
            ExcludedLine = excludedLine;
            _tripViewModels = tripViewModels;
            Title = I18n.Get("Title_TripDetailPage");
            _bottomHeaderView = Efa.Views.Trips.TripDetailHeaderView.CreateInstance(trip);
            TripDetailContentView tripDetailView = Efa.Views.Trips.TripDetailContentView.CreateInstance(trip, new TripEventVisualizerParameters { EnableTripPageFeatures = enableTripPageFeatures });
            // The controller receives the content view before it is stored, so it can fill in
            // content that loads later.
            _mapDetailPageController.LoadDynamicContent(tripDetailView);
            _bottomContentView = tripDetailView;
            RegisterListener();
            
            AnchorPointPosition position = LastAnchorPointPositionOrDefault(AppConfig.Instance.DeparturesAndTrips_MapPositionDefault);
            // A trip without a route has nothing to show on the map, so the sheet opens at TOP
            // whatever was stored. OnMapIntialized also shows the no-route snackbar for such a
            // trip.
            if (!Trip.HasRoute())
            {
                position = AnchorPointPosition.TOP;
            }
            
            accessibilityUtils = DependencyService.Get<Common.Accessibility.IAccessibilityUtils>();

            SetBottomView(new BottomViewParameters
            {
                Header = _bottomHeaderView,
                Content = _bottomContentView,
                AnchorMode = AnchorMode.Static,
                Position = position
            });
        }

        /// <summary>
        /// Builds a line page with one of its stops highlighted. Without a map handler or a line,
        /// the constructor returns with only UsageType set, leaving no sheet and the title from the
        /// parameterless constructor.
        /// </summary>
        public MapDetailPage(Odv odv, Line line, List<Odv> stops) : this()
        {
            UsageType = MapDetailType.ShowOdvOfLineOnMap;

            if ((_mapHandler == null) || (line == null) ) { return; }

            Title = I18n.Get("Title_LineDetailPage");

            Line = line;
            Odv = odv;
            Stops = stops;

            _bottomHeaderView = global::Evletro.Companion.Efa.Views.Point.OdvMapDetailView.CreateInstance(odv);
            // The sheet is set without a position. The MIDDLE position is stored below and applied
            // once the header has been measured.
            _bottomContentView = new BottomDepartureContentView(odv);

            SetBottomView(new BottomViewParameters
            {
                Header = _bottomHeaderView,
                Content = _bottomContentView,
            });
            _anchorPointPositionAfterHeaderSizeChanged = AnchorPointPosition.MIDDLE;
            accessibilityUtils = DependencyService.Get<Common.Accessibility.IAccessibilityUtils>();
        }

        /// <summary>
        /// Builds a line page without a stop. The sheet has only a header: a LineView bound to a
        /// new LineViewModel of the line. The configured default position is applied after the
        /// header has been measured, and the stored position is not used here. A missing map
        /// handler or line leads to the same early return as the stop variant.
        /// </summary>
        public MapDetailPage(Line line, List<Odv> stops) : this()
        {
            UsageType = MapDetailType.ShowLineOnMap;

            if ((_mapHandler == null) || (line == null)) { return; }

            Title = I18n.Get("Title_LineDetailPage");

            Line = line;
            Stops = stops;

            LineViewModel lineModel = new LineViewModel(line);
            LineView lineView = LineView.CreateInstance();
            lineView.BindingContext = lineModel;

            _bottomHeaderView = lineView;

            SetBottomView(new BottomViewParameters
            {
                Header = _bottomHeaderView,
            });
            _anchorPointPositionAfterHeaderSizeChanged = AppConfig.Instance.DeparturesAndTrips_MapPositionDefault;
            accessibilityUtils = DependencyService.Get<Common.Accessibility.IAccessibilityUtils>();
        }

        /// <summary>
        /// Scans the configured sidebar entries in order and returns true on the first one whose
        /// key equals LINES. An empty list returns false.
        /// </summary>
        private bool IsLinesPageEnabled()
        {
            foreach(var entry in AppConfig.Instance.SidebarMenu_Entries)
            {
                if (entry.Key.Equals(AppConfig.SidebarMenuEntry.LINES))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs when the map handler closes its own sheet, such as the stop sheet opened by the
        /// SHOWONMAP action, and puts the page's header and content back. Pages without a header
        /// (parking and relation) reset both margins to 0 so the map uses the full height. The
        /// toolbar is rebuilt because the sheet content has changed.
        /// </summary>
        private void mapHandler_OnBottomViewClosed(object sender, EventArgs e)
        {
            SetBottomView(new BottomViewParameters
            {
                Header = _bottomHeaderView,
                Content = _bottomContentView
            });
            if ((_bottomHeaderView == null) && (_mapHandler != null))
            {
                _mapHandler.SetMapViewBottomMargin(0);
                _mapHandler.SetAdditionalElementsBottomMargin(0);
            }
            UpdateToolbar();
        }

        #region Implementation of EvletroPage

        /// <summary>
        /// The layout is a grid holding only the map view, and this is the only place _mapView is
        /// assigned. The grid and the map are kept out of the accessibility tree, and the grid gets
        /// the automation id used by UI tests.
        /// </summary>
        protected override View CreatePageLayout()
        {
            Grid layout = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            layout.SetAutomationProperties("MapDetail.Page");
            layout.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);

            _mapView = new EvletroSkiaMapView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            _mapView.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);

            layout.Children.Add(_mapView);

            return layout;
        }

        /// <summary>
        /// Only the TimeTable option is handled. It opens the timetable for the departure's line at
        /// the departure point's id, and any other option type is ignored.
        /// </summary>
        private void DepartureDetails_OdvOptionViewClicked(object sender, Efa.Views.Point.OdvOptionView.OdvOptionViewType type)
        {
            if (type == Efa.Views.Point.OdvOptionView.OdvOptionViewType.TimeTable)
            {
                ShowTimetable(Departure.Line, Departure.DeparturePoint.Id);
            }
        }

        /// <summary>
        /// A null stop is ignored. Otherwise the map centres on the stop and the sheet moves to
        /// MIDDLE so the stop is visible above it.
        /// </summary>
        private void OnPassedThroughStopClicked(object sender, Odv e)
        {
            if (e == null) { return; }
            _mapHandler.PutPointInCenter(e.CoordX, e.CoordY, true);
            SetBottomViewToFixedPosition(AnchorPointPosition.MIDDLE);
        }

        /// <summary>
        /// The line parameter is optional, so _bookingLine is reset first and stays null when the
        /// event has none. With personalisation on, a user with no personal data is sent to the
        /// login page, and a user with data has the access token checked. With personalisation off,
        /// the controller's no-personalisation path runs. The cast to EvletroEventArgs throws if
        /// another EventArgs type is raised.
        /// </summary>
        private void BookingOnDemand_OnOnlineBookingSelected(object sender, EventArgs args)
        {
            _bookingLine = null;
            if (((EvletroEventArgs)args).HasParameter(EvletroEventArgsAction.LINE))
            {
                _bookingLine = (Line)((EvletroEventArgs)args).GetParameter(EvletroEventArgsAction.LINE);
            }
            if (AppConfig.Instance.BookingOnDemandConfig.Booking_EnablePersonalisation && EvletroProfileManager.Instance.GetEvletroProfile().PersonalData == null)
            {
                NavigationManager.Instance.PushAsync(new BookingOnDemandLoginOAuthPage(), false, false);
            }
            else if (AppConfig.Instance.BookingOnDemandConfig.Booking_EnablePersonalisation) 
            {
                _mapDetailPageController.CheckAccessToken();
            } 
            else
            {
                _mapDetailPageController.BookingButtonClickedForNoPersonalization();
            }
        }

        /// <summary>
        /// The wait dialog's cancel callback aborts the availability check, but only in two-step
        /// mode, because single-step mode never starts one. The controller is set as the extra HTTP
        /// listener before the request goes out, so the response reaches it.
        /// </summary>
        private void BookingOnDemandBookingPage_BookingButtonClicked(object sender, EventArgs args)
        {
            _mapDetailPageController.ShowPleaseWait((object sender2) => {
                if (!AppConfig.Instance.BookingOnDemandConfig.BookingOnDemand_SingleStepBooking) 
                {
                    BookingManager.Instance.AbortAvailabilityCheck();
                }
            });
            BookingManager.Instance.AdditionalHttpListener = _mapDetailPageController;
            Line selectedLine = (Line)((EvletroEventArgs)args).GetParameter(EvletroEventArgsAction.LINE);
            // Single-step mode books the journey directly. Otherwise availability is checked
            // first. Both calls use the user info stored globally under CURRENT_USER_INFO.
            if (AppConfig.Instance.BookingOnDemandConfig.BookingOnDemand_SingleStepBooking)
            {
                BookingManager.Instance.BookingJourneyRequest((BookingUserInfo)GlobalDataManager.Instance.GetGlobalValue("CURRENT_USER_INFO"), Trip, selectedLine);
            }
            else 
            {
                BookingManager.Instance.CheckAvailability((BookingUserInfo)GlobalDataManager.Instance.GetGlobalValue("CURRENT_USER_INFO"), Trip, selectedLine);
            }
        }

        /// <summary>
        /// The partial-trip index comes in as a boxed int, so the direct cast throws for any other
        /// type. When a booked trip is found, the wait dialog stays open and the controller,
        /// registered as listener, receives the cancel result.
        /// </summary>
        private void BookingOnDemand_OnCancelBookingSelected(object sender, EventArgs args)
        {
            _mapDetailPageController.ShowPleaseWait(null);
            int tripKey = (int)((EvletroEventArgs)args).GetParameter("PartialTripIndex");
            string reservationCode = null;
            Trip.GetPartialTripAt(tripKey).GenericAttributes.TryGetValue("KEY_RESERVATION_CODE", out reservationCode);
            // When the partial trip has no reservation code, nothing is cancelled and the wait
            // dialog is closed.
            if (reservationCode != null)
            {
                BookedTrip bookedTrip = BookingManager.Instance.GetBookedTripFromReservationCode(reservationCode);
                if (bookedTrip != null)
                {
                    // The booking title is cleared on the found booked trip before the cancel
                    // request is sent.
                    bookedTrip.BookingTitle = "";
                    BookingManager.Instance.AdditionalHttpListener = _mapDetailPageController;
                    BookingManager.Instance.CancelReservation(bookedTrip, true);
                }
                else
                {
                    _mapDetailPageController.HidePleaseWait();
                }
            }
            else
            {
                _mapDetailPageController.HidePleaseWait();
            }
        }

        /// <summary>
        /// The confirm button's lambda passes in the line, so the reservation is made for the line
        /// the dialog was built for, together with the globally stored user info and the current
        /// trip.
        /// </summary>
        private void BookingOnDemand_ConfirmButton_Clicked(object sender, EventArgs e, Line line) 
        {
            _mapDetailPageController.ShowPleaseWait(null);
            BookingManager.instance.AdditionalHttpListener = _mapDetailPageController;
            BookingManager.instance.ReservateTrip((BookingUserInfo)GlobalDataManager.Instance.GetGlobalValue("CURRENT_USER_INFO"), Trip, line);
        }

        /// <summary>
        /// Reads the reservation code from the first partial trip that has one. The empty-string
        /// start means a trip without any code cancels nothing. Either way the stored user info is
        /// removed and the trip sheet is shown again. After UPDATE_TRIP_FOR_BOOKING_ON_DEMAND, that
        /// sheet holds the rebuilt views with the booking button hidden.
        /// </summary>
        private void BookingOnDemand_CancelButton_Clicked(object sender, EventArgs e) 
        {
            string reservationCode = "";
            foreach (var partialTrip in Trip.PartialTrips) 
            {
                if (partialTrip.GenericAttributes.ContainsKey("KEY_RESERVATION_CODE")) 
                {
                    partialTrip.GenericAttributes.TryGetValue("KEY_RESERVATION_CODE", out reservationCode);
                    break;
                }
            }
            if (!string.IsNullOrEmpty(reservationCode))
            {
                // The booked trip is built from the reservation code alone, with the other three
                // arguments left null.
                BookedTrip bookedTrip = new BookedTrip(null, null, reservationCode, null);
                BookingManager.Instance.CancelReservation(bookedTrip, false);
            }
            GlobalDataManager.Instance.RemoveGlobalValue("CURRENT_USER_INFO");
            SetBottomView(new BottomViewParameters
            {
                Header = _bottomHeaderView,
                Content = _bottomContentView
            });
        }

        /// <summary>
        /// Dispatches on the action carried by the event. Each action reads its own parameters, and
        /// an action not listed here is ignored.
        /// </summary>
        private void OnContextMenuClicked(object source, EvletroEventArgs args)
        {
            if (args.EventArgsAction.Equals(EvletroEventArgsAction.CREATEREPORT))
            {
                // The new page slides in with animation only on iOS. The same pattern is used for
                // the other pushes on this page.
                CreateReportParameter param = (CreateReportParameter)args.GetParameter(EvletroEventArgsAction.CREATEREPORT);
                Navigation.PushAsync(new MCCreateReportPage(param.CurrentPosition, param.CurrentLine), Device.RuntimePlatform == "iOS");
            }
            else if (args.EventArgsAction.Equals(EvletroEventArgsAction.SURROUNDINGMAP))
            {
                // The surrounding-map parameter is a URI string, which is opened as a web-loaded
                // PDF.
                OpenPdfFile((String)args.GetParameter(EvletroEventArgsAction.SURROUNDINGMAP), I18n.Get("SurroundingMap"), PdfPage.PdfLoadingType.Web);
            }
            else if (args.EventArgsAction.Equals(EvletroEventArgsAction.SHOWTIMETABLE))
            {
                // Needs both LINE and ODV parameters, and the stop is passed on by its id.
                Line line = (Line)args.GetParameter(EvletroEventArgsAction.LINE);
                String stopId = ((Odv)args.GetParameter(EvletroEventArgsAction.ODV)).Id;
                ShowTimetable(line, stopId);
            }
            else if (args.EventArgsAction.Equals(EvletroEventArgsAction.SHOWONMAP))
            {
                // Both flags are optional, so highlighting defaults to true and opening the sheet
                // fully defaults to false. For example, an event with only an ODV highlights the
                // stop and leaves the sheet at MIDDLE.
                Odv odv = (Odv)args.GetParameter(EvletroEventArgsAction.ODV);
                bool highlightLayer = true;
                bool openBottomView = false;
                if(args.HasParameter(EvletroEventArgsAction.HIGHLIGHTLAYER))
                {
                    highlightLayer = (bool)args.GetParameter(EvletroEventArgsAction.HIGHLIGHTLAYER);
                }
                if (args.HasParameter(EvletroEventArgsAction.OPENBOTTOMVIEW))
                {
                    openBottomView = (bool)args.GetParameter(EvletroEventArgsAction.OPENBOTTOMVIEW);
                }

                if (highlightLayer)
                {
                    // Looks first for a stop layer already drawn as part of a route, matching it
                    // with EqualsForEFA, so the existing route marker is highlighted instead of a
                    // duplicate being added.
                    IEvletroSkiaMapLayer mapLayer = _mapView.Layers()
                                                          .Where(l => l is EvletroSkiaRouteLayer)
                                                          .SelectMany(arg => ((EvletroSkiaRouteLayer)arg).Sublayers())
                                                          .Where(l => l is EvletroSkiaOdvLayer bt && bt.Odv != null && bt.Odv.EqualsForEFA(odv))
                                                          .FirstOrDefault();
                    // If no route contains the stop, a new stop layer is created and added to the
                    // map so there is something to highlight.
                    if (mapLayer == null)
                    {
                        mapLayer = EvletroSkiaOdvLayer.FromOdv(odv);
                        _mapView.AddLayer(mapLayer);
                    }
                    mapLayer.Highlighted = true;
                    // The map handler's own sheet for the stop replaces the page's sheet. When
                    // that sheet closes, mapHandler_OnBottomViewClosed puts the page's views back.
                    _mapHandler.SetBottomView(odv, mapLayer);
                    if (openBottomView)
                    {
                        SetBottomViewToFixedPosition(AnchorPointPosition.TOP);
                    }
                    else
                    {
                        SetBottomViewToFixedPosition(AnchorPointPosition.MIDDLE);
                    }
                }
                else
                {
                    if (openBottomView)
                    {
                        SetBottomViewToFixedPosition(AnchorPointPosition.TOP);
                    }
                    else
                    {
                        SetBottomViewToFixedPosition(AnchorPointPosition.MIDDLE);
                    }
                }

                // After the sheet has been placed, the map centres on the stop, switches to the
                // stop's level and the toolbar is rebuilt for the new sheet state.
                _mapHandler.PutPointInCenter(odv.CoordX, odv.CoordY, true);
                _mapHandler.MapView.Level = odv.Level;
                UpdateToolbar();
            }
            else if (args.EventArgsAction.Equals(EvletroEventArgsAction.SHIFTEARLIER))
            {
                try
                {
                    // The parameter is converted to an index into the trip's partial trips, and -1
                    // means no partial trip is selected. A bad index or a parameter that cannot be
                    // converted throws, and the exception is caught and logged here.
                    int partialTripIndex = Convert.ToInt32(args.GetParameter(EvletroEventArgsAction.SHIFTEARLIER));
                    if (partialTripIndex != -1)
                    {
                        PartialTrip pt = Trip.PartialTrips[partialTripIndex];
                        _mapDetailPageController.ShiftPartialTripEarlier(Trip, pt, ExcludedLine);
                    }
                }
                catch (Exception e)
                {
                    EvletroLogger.e("Error in ShiftEarlier handling in MapDetailPage", e);
                }
            }
            else if (args.EventArgsAction.Equals(EvletroEventArgsAction.SHIFTLATER))
            {
                try
                {
                    // Same handling as the earlier shift, but the partial trip is shifted to a
                    // later connection.
                    int partialTripIndex = Convert.ToInt32(args.GetParameter(EvletroEventArgsAction.SHIFTLATER));
                    if (partialTripIndex != -1)
                    {
                        PartialTrip pt = Trip.PartialTrips[partialTripIndex];
                        _mapDetailPageController.ShiftPartialTripLater(Trip, pt, ExcludedLine);
                    }
                }
                catch (Exception e)
                {
                    EvletroLogger.e("Error in ShiftLater handling in MappDetailPage", e);
                }
            }
            else if (args.EventArgsAction.Equals(EvletroEventArgsAction.SHOWPLEASEWAIT))
            {
                // The title travels under the action key, and the cancel handler under the literal
                // key "ProgressViewCancelledHandler".
                String title = (String)args.GetParameter(EvletroEventArgsAction.SHOWPLEASEWAIT);
                ProgressViewCancelledHandler vch =
                    (ProgressViewCancelledHandler)args.GetParameter("ProgressViewCancelledHandler");
                _mapDetailPageController.ShowPleaseWait(title, vch);
            }
            else if (args.EventArgsAction.Equals(EvletroEventArgsAction.HIDEPLEASEWAIT))
            {
                _mapDetailPageController.HidePleaseWait();
            }
            else if (args.EventArgsAction.Equals(EvletroEventArgsAction.REGISTRATEFORPAGEDISAPPEARING))
            {
                // Replaces any earlier registration. See OnPageDisappearing.
                PageDisappearingHandler param = (PageDisappearingHandler)args.GetParameter(EvletroEventArgsAction.REGISTRATEFORPAGEDISAPPEARING);
                OnPageDisappearing = param;
            }
        }

        /// <summary>
        /// Builds the booking confirmation dialog as a three-row grid and shows it in the sheet,
        /// with an empty label as header. The trip content view sits in the last row so the trip
        /// stays visible below the buttons.
        /// </summary>
        private void ShowBookingConfirmationDialog(Line line) 
        {
            Grid grid = new Grid
            {
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); //For confirmation label
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); //For confirmation buttons
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); //For bottomContentView

            var confirmationText = I18n.Get("TripDetail_Booking_Confirmation_request");
            // Fills the text template's placeholders with the data of each public-transport
            // partial trip on the given line. Once a placeholder has been replaced it is no longer
            // in the text, so a second matching partial trip normally cannot change the values. If
            // no partial trip matches, the placeholders stay in the text as they are.
            foreach (var partialTrip in Trip.PartialTrips)
            {
                if (!partialTrip.IsIndividualTransport && partialTrip.Line.EfaLineID.Equals(line.EfaLineID))
                {
                    confirmationText = confirmationText.Replace("DEPLOCATION", partialTrip.Origin.FullName).Replace("DEPTIME", DateTimeHelper.GetTimeString(partialTrip.PlannedDepartureStamp, true)).Replace("ARRLOCATION", partialTrip.Destination.FullName).Replace("ARRTIME", DateTimeHelper.GetTimeString(partialTrip.PlannedArrivalStamp, true)).Replace("OPERATOR", partialTrip.Line.Number);
                }
            }

            Label label = new Label 
            {
                Text = confirmationText,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                Margin = EvletroThickness.Thickness(10, 0, 10, 10)
            };

            Grid buttonGrid = new Grid 
            {
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = EvletroThickness.Thickness(10, 0, 10, 0)
            };
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // Cancel and Confirm split the button row into two equal-width columns.
            var cancelButton = new EvletroButton(I18n.Get("BookingOnDemand_Cancel_Button"), EvletroButton.ButtonShape.Rectangle);
            cancelButton.Clicked += BookingOnDemand_CancelButton_Clicked;
            buttonGrid.Children.Add(cancelButton, 0, 0);

            var confirmationButton = new EvletroButton(I18n.Get("Confirm"), EvletroButton.ButtonShape.Rectangle);
            confirmationButton.Clicked += (sender, e) =>
            {
                BookingOnDemand_ConfirmButton_Clicked(sender, e, line);
            };
            buttonGrid.Children.Add(confirmationButton, 1, 0);

            grid.Children.Add(label, 0, 0);
            grid.Children.Add(buttonGrid, 0, 1);
            grid.Children.Add(_bottomContentView, 0, 2);

            SetBottomView(new BottomViewParameters
            {
                Header = new Label(),
                Content = grid
            });
        }

        /// <summary>
        /// A configured override URL is opened in an external app instead of the built-in
        /// timetable, and a snackbar appears if it cannot be launched.
        /// </summary>
        private void ShowTimetable(Line line, String stopId)
        {
            if (!string.IsNullOrEmpty(AppConfig.Instance.TimetableOverrideUrl))
            {
                if (!DependencyService.Get<IOpenExternalApp>().Launch(AppConfig.Instance.TimetableOverrideUrl))
                {
                    SetSnackbar(I18n.Get("Error_Http0_Description"), EvletroSnackbar.SnackbarDuration.LONG);
                }
            }
            else
            {
                // Builds a cache file name by replacing colons and spaces in the line id with
                // underscores, then appending the stop id and ".pdf". For example, line id "a:1 b"
                // at stop "7" gives "a_1_b7.pdf". A cached file under temp/ttb is opened directly.
                // Otherwise the controller requests the timetable.
                string filename = line.EfaLineID.Replace(':', '_').Replace(' ', '_') + stopId + ".pdf";
                IFile storage = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance);
                if (storage.FileExists("temp/ttb", filename))
                {
                    OpenPdfFile("temp/ttb/" + filename, I18n.Get("Timetable"), PdfPage.PdfLoadingType.Storage);
                }
                else
                {                
                    _mapDetailPageController.FireTimeTableRequest(line, stopId);
                }
            }
        }

        /// <summary>
        /// Navigation is moved to the main thread so that callers on any thread, including
        /// controller callbacks, can open a PDF.
        /// </summary>
        private void OpenPdfFile(string uri, string title, PdfPage.PdfLoadingType loadingType)
        {
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                Navigation.PushAsync(new PdfPage(title, uri, loadingType), Device.RuntimePlatform == "iOS");
            });
        }

        /// <summary>
        /// The controller resumes only after the base page has handled appearing.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            _mapDetailPageController.Resume();
        }

        /// <summary>
        /// The disappearing handler runs first. If a report was started, position determination is
        /// cancelled and the wait dialog is hidden. The controller is paused last.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            OnPageDisappearing?.Invoke(this);
            if (_mobileCommunityHelper != null)
            {
                _mobileCommunityHelper?.CancelPositionDetermination();
                HidePleaseWait();
            }

            _mapDetailPageController.Pause();
        }

        /// <summary>
        /// Is called if the map is intialized
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">Event arguments</param>
        protected void OnMapIntialized(object sender, EventArgs e)
        {
            // On UWP the method returns without drawing anything. Otherwise exactly one subject is
            // drawn, chosen in the order Trip, Departure, ParkingObject, Line. A relation page
            // sets none of these, so nothing is drawn for it here.
            if (Device.RuntimePlatform == Device.UWP)
            {
                return;
            }
            if (Trip != null)
            {
                if (!Trip.HasRoute())
                {
                    SetSnackbar(I18n.Get("Map_NoRoute"), EvletroSnackbar.SnackbarDuration.SHORT);
                }
                // The returned layer is kept so a later shift can remove it.
                MapRouteLayer = _mapHandler.DisplayTripInOverview(Trip);
            }
            else if (Departure != null)
            {
                // The departure's route is shown in overview, then the map centres on the
                // departure point.
                _mapHandler.DisplayDepartureRouteInOverview(Departure);
                _mapHandler.PutPointInCenter(Departure.DeparturePoint.CoordX, Departure.DeparturePoint.CoordY, true);
            }
            else if (ParkingObject != null)
            {
                _mapHandler.PutPointInCenter(ParkingObject.CoordX, ParkingObject.CoordY, true);
                _mapHandler.DisplayOdv(ParkingObject, false, false, true, true);
            }
            else if (Line != null)
            {
                // Odv is null on the line page without a stop, so the map centres only when a stop
                // was given.
                _mapHandler.DisplayLineInOverview(Line, Stops, Odv);

                if(Odv != null)
                {
                    _mapHandler.PutPointInCenter(Odv.CoordX, Odv.CoordY, true);
                }
            }
        }
        #endregion

        #region Implementation of IPageControllerListener

        /// <summary>
        /// Handles commands sent by the page controller. Branches that touch views or show dialogs
        /// do so through the main thread, except those that only call page helpers directly.
        /// Commands not listed here are ignored.
        /// </summary>
        public void OnCommandTriggered(PageController source, EvletroCommand cmd)
        {
            if (cmd.CommandAction.Equals(EvletroCommandAction.SHOW_TICKETS))
            {
                // Opens the ticket list only when the command's trip has at least one ticket.
                Trip trip = (Trip)cmd.GetParameter(EvletroCommandParameter.TRIP);
                if (trip.Tickets.Any())
                {
                    Navigation.PushAsync(TripTicketListPage.CreateInstance(trip), Device.RuntimePlatform == "iOS");
                }
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.SHOW_MESSAGE))
            {
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    DisplayAlert(I18n.Get("Information"), cmd.GetParameter(EvletroCommandParameter.MESSAGE) as String, I18n.Get("Ok"));
                });
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.SHOW_PDF))
            {
                string url = (string)cmd.GetParameter(EvletroCommandParameter.URI);
                string title = (string)cmd.GetParameter(EvletroCommandParameter.VALUE);
                OpenPdfFile(url, title, PdfPage.PdfLoadingType.Storage);
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.REFRESH_TRIP))
            {
                // Matching view models are updated before this.Trip is replaced, because the match
                // compares against the old trip. Swapping the order would compare against the new
                // trip. Unlike SHIFT_TRIP, the route layer on the map is not redrawn here.
                Trip newTrip = (Trip)cmd.GetParameter(EvletroCommandParameter.TRIP);
                if (_tripViewModels != null)
                {
                    foreach (TripViewModel tvm in _tripViewModels)
                    {
                        if (tvm.Trip.Equals(this.Trip))
                        {
                            tvm.Trip = newTrip;
                            tvm.InvokeAllOnPropertyChanged();
                        }
                    }
                }
                this.Trip = newTrip;

                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    ((Efa.Views.Trips.TripDetailHeaderView)_bottomHeaderView).RefreshView(newTrip);
                    ((Efa.Views.Trips.TripDetailContentView)_bottomContentView).RefreshView(newTrip);
                    _mapDetailPageController.HidePleaseWait();
                    // An optional snackbar message travels under the SHOW_SNACKBAR action key and
                    // is shown for the long duration.
                    if (cmd.HasParameter(EvletroCommandAction.SHOW_SNACKBAR))
                    {
                        string snackbarMessage = (string)cmd.GetParameter(EvletroCommandAction.SHOW_SNACKBAR);
                        SetSnackbar(snackbarMessage, EvletroSnackbar.SnackbarDuration.LONG);
                    }
                });
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.SHIFT_TRIP))
            {
                // Works like the refresh, but the old route layer is also removed and the new
                // trip's route is drawn and stored, because a shifted trip can take a different
                // path.
                Trip newTrip = (Trip)cmd.GetParameter(EvletroCommandParameter.TRIP);
                if (_tripViewModels != null)
                {
                    foreach (TripViewModel tvm in _tripViewModels)
                    {
                        if (tvm.Trip.Equals(this.Trip))
                        {
                            tvm.Trip = newTrip;
                            tvm.InvokeAllOnPropertyChanged();
                        }
                    }
                }
                Trip = newTrip;
                _mapView.RemoveLayer(MapRouteLayer);
                MapRouteLayer = _mapHandler.DisplayTripInOverview(Trip);

                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    ((Efa.Views.Trips.TripDetailHeaderView)_bottomHeaderView).RefreshView(newTrip);
                    ((Efa.Views.Trips.TripDetailContentView)_bottomContentView).RefreshView(newTrip);
                    _mapDetailPageController.HidePleaseWait();
                });
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.UPDATE_TRIP_FOR_BOOKING_ON_DEMAND))
            {
                // Ignored when the page has no trip. The booked trip is updated with the selected
                // partial trips, and then the header and content are rebuilt with the booking
                // button hidden.
                if (Trip == null) { return; }
                Line selectedLine = (Line)cmd.GetParameter(EvletroCommandParameter.LINE);
                List<PartialTrip> selectedPoints = (List<PartialTrip>)cmd.GetParameter(EvletroCommandParameter.PARTIALTRIPS);
                BookingManager.Instance.UpdateBookedTrip(Trip, selectedPoints);
                _bottomHeaderView = Efa.Views.Trips.TripDetailHeaderView.CreateInstance(Trip);
                _bottomContentView = Efa.Views.Trips.TripDetailContentView.CreateInstance(Trip, new TripEventVisualizerParameters { ShowBookingOnDemandButton = false });
                // Listeners are attached again because the handlers were registered on the
                // previous content view, not on the one just created.
                RegisterListener();
                // The confirmation dialog embeds the new content view below its text and buttons.
                ShowBookingConfirmationDialog(selectedLine);
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.SHOW_TRIP_DETAILS))
            {
                // Rebuilds the trip sheet with default parameters. This brings back the booking
                // button hidden by the booking update, and handlers are attached to the new
                // content view.
                if (Trip == null) { return; }
                _bottomHeaderView = Efa.Views.Trips.TripDetailHeaderView.CreateInstance(Trip);
                _bottomContentView = Efa.Views.Trips.TripDetailContentView.CreateInstance(Trip, new TripEventVisualizerParameters());
                RegisterListener();
                SetBottomView(new BottomViewParameters
                {
                    Header = _bottomHeaderView,
                    Content = _bottomContentView
                });
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.SHOW_SNACKBAR))
            {
                string snackbarMessage = (string)cmd.GetParameter(EvletroCommandParameter.MESSAGE);
                // The duration defaults to SHORT when the command does not carry one.
                EvletroSnackbar.SnackbarDuration duration = EvletroSnackbar.SnackbarDuration.SHORT;
                if (cmd.HasParameter(EvletroCommandParameter.DURATION))
                {
                    duration = (EvletroSnackbar.SnackbarDuration)cmd.GetParameter(EvletroCommandParameter.DURATION);
                }

                SetSnackbar(snackbarMessage, duration);
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.HIDE_SNACKBAR))
            {
                RemoveSnackbar();
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.SHOW_ACTION_SHEET))
            {
                string title = (string)cmd.GetParameter(EvletroCommandParameter.MESSAGE);
                string[] actions = (string[])cmd.GetParameter(EvletroCommandParameter.ACTIONS);
                ActionSelectedHandler del = (ActionSelectedHandler)cmd.GetParameter(EvletroCommandParameter.DELEGATE);
                ShowActionSheet(title, I18n.Get("Ok"), actions, del);
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.SHOW_BOTTOMSHEET))
            {
                // A null view is ignored. Otherwise the view becomes the whole sheet as its header
                // only, while the page's own views stay in their fields for a later restore.
                View content = (View)cmd.GetParameter(EvletroCommandParameter.VIEW);
                if (content != null)
                {
                    SetBottomView(new BottomViewParameters
                    {
                        Header = content
                    });
                }
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.SHOW_ALERTDIALOG))
            {
                string title = (string)cmd.GetParameter(EvletroCommandParameter.TITLE);
                string message = (string)cmd.GetParameter(EvletroCommandParameter.MESSAGE);
                string[] actions = (string[])cmd.GetParameter(EvletroCommandParameter.ACTIONS);
                ActionSelectedHandler del = (ActionSelectedHandler)cmd.GetParameter(EvletroCommandParameter.DELEGATE);
                // The alert needs at least two actions and uses only the first two as its buttons.
                // With fewer actions, nothing is shown.
                if (actions.Length >= 2)
                {
                    ShowAlertDialog(title, message, actions[0], actions[1], del);
                }
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.BOOKING_BUTTON_CLICKED))
            {
                // The booking page gets the trip and the line stored by the last online-booking
                // event. The wait dialog is hidden only after the push has finished, on the main
                // thread.
                BookingOnDemandBookingPage bookingPage = BookingOnDemandBookingPage.CreateInstance(Trip, _bookingLine);
                bookingPage.OnBookingClicked += BookingOnDemandBookingPage_BookingButtonClicked;
                MainThreadHelper.InvokeOnMainThread(async () =>
                {
                    await Navigation.PushAsync(bookingPage, Device.RuntimePlatform == "iOS");
                    _mapDetailPageController.HidePleaseWait();
                });
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.SHOW_BOOKING_LOGIN_PAGE))
            {
                NavigationManager.Instance.PushAsync(new BookingOnDemandLoginOAuthPage(), false, false);
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.BOOKING_DELETE_TRIP_ERROR)) 
            {
                // After the user dismisses the alert, the page pops back if the current section is
                // the booking section. Otherwise it switches to that section.
                MainThreadHelper.InvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert(I18n.Get("Information"),
                    cmd.GetParameter(EvletroCommandParameter.MESSAGE) as String, I18n.Get("Ok"));
                    if (AppConfig.SidebarMenuEntry.AST_BOOKING.Equals(NavigationManager.Instance.CurrentSectionTag))
                    {
                        NavigationManager.Instance.PopAsync();
                    }
                    else
                    {
                        NavigationManager.Instance.SwitchToSection(AppConfig.SidebarMenuEntry.AST_BOOKING, null);
                    }
                });
            }
        }
        #endregion

        /// <summary>
        /// The map's bottom margin follows the header height so that map content is not hidden
        /// under the collapsed sheet. A pending one-shot position is applied on the first size
        /// change and then cleared, so later size changes leave the sheet where it is.
        /// </summary>
        protected override void OnHeaderSizeChanged(object sender, double e)
        {
            if (_mapHandler != null)
            {
                _mapHandler.SetMapViewBottomMargin(e);
            }

            if (_anchorPointPositionAfterHeaderSizeChanged != null)
            {
                SetBottomViewToFixedPosition((AnchorPointPosition)_anchorPointPositionAfterHeaderSizeChanged);
                _anchorPointPositionAfterHeaderSizeChanged = null;
            }
        }

        /// <summary>
        /// Map overlay elements are pushed up by the sheet's visible height so they stay above it.
        /// </summary>
        protected override void OnBottomView_VisibleHeightChanged(object sender, double height)
        {
            if(_mapHandler != null)
            {
                _mapHandler.SetAdditionalElementsBottomMargin(height);
            }
        }

        /// <summary>
        /// The map/list toggle depends on the sheet's position, so the toolbar is rebuilt every
        /// time a position is set.
        /// </summary>
        protected override void OnBottomViewPositionSet(object sender, EventArgs e)
        {
            UpdateToolbar();
        }

        /// <summary>
        /// Opens the report page with the position and line from the parameter, just as the
        /// CREATEREPORT context action does.
        /// </summary>
        public void CreateReport(CreateReportParameter createReportAction)
        {
            Navigation.PushAsync(new MCCreateReportPage(createReportAction.CurrentPosition, createReportAction.CurrentLine), Device.RuntimePlatform == "iOS");
        }

        /// <summary>
        /// The wait dialog belongs to the controller, and these two public methods only forward to
        /// it.
        /// </summary>
        public void ShowPleaseWait(ProgressViewCancelledHandler cancelledHandler)
        {
            _mapDetailPageController.ShowPleaseWait(cancelledHandler);
        }

        public void HidePleaseWait()
        {
            _mapDetailPageController.HidePleaseWait();
        }

        /// <summary>
        /// Turns a location error into user feedback on the main thread. Missing location and not
        /// nearby show an alert, low accuracy shows a long snackbar, and any other value is
        /// ignored.
        /// </summary>
        public void TriggerLocationError(MobileCommunityHelper.MobileCommunityLocationError locationError)
        {
            if (locationError.Equals(MobileCommunityHelper.MobileCommunityLocationError.NoLocation))
            {
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    Application.Current.MainPage.DisplayAlert(I18n.Get("Information"), I18n.Get("MobileCommunity_NoLocation"), I18n.Get("Confirm"));
                });
            }
            else if (locationError.Equals(MobileCommunityHelper.MobileCommunityLocationError.NotNearby))
            {
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    Application.Current.MainPage.DisplayAlert(I18n.Get("Information"), I18n.Get("MobileCommunity_NotNearbyLocation"), I18n.Get("Confirm"));

                });
            }
            else if (locationError.Equals(MobileCommunityHelper.MobileCommunityLocationError.LowAccuracy))
            {
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    SetSnackbar(I18n.Get("Error_CurrentPosition_Unprecise"),  EvletroSnackbar.SnackbarDuration.LONG);
                });
            }
        }

        /// <summary>
        /// The toolbar is rebuilt from scratch. On an interactive map (set in the page's bundle)
        /// only the search item can appear. Otherwise the map/list toggle, the trip items and the
        /// report item are added, each depending on its own conditions.
        /// </summary>
        protected override void UpdateToolbar()
        {
            _toolbarItems.Clear();
            if (Bundle != null && Bundle.HasValue("isInteractiveMap"))
            {
                if (AppConfig.Instance.Map_Interactiv_Searchable)
                {
                    // Add QSearch-Button if enabled
                    EvletroToolbarItem item = new EvletroToolbarItem(I18n.Get("Create"), ImageHelper.GetIconPath("toolbar_search"), () =>
                    {
                        return;
                    }, ToolbarItemOrder.Primary);
                    _toolbarItems.Add(item);
                }
            }
            else
            {
                // Show map icon in toolbar if bottom view has content
                if (AppConfig.Instance.DeparturesAndTrips_ShowToolbarMapIcon && BottomViewHasContent)
                {
                    Action action = null;
                    string icon = null;

                    // When the sheet has no current anchor position, the method returns here. No
                    // trip or report items are added, and ToolbarHelper.UpdateToolbar is not
                    // called.
                    if (!GetBottomViewCurrentAnchorPointPosition().HasValue) { return; }

                    // Parking pages get no toggle. On other pages, a sheet at TOP gets the map
                    // icon, which lowers the sheet to MIDDLE, and a sheet at BOTTOM or MIDDLE gets
                    // the list icon, which raises it to TOP. Each tap is also tracked in
                    // analytics.
                    if (UsageType != MapDetailType.Parking)
                    {
                        if (GetBottomViewCurrentAnchorPointPosition().Equals(AnchorPointPosition.TOP))
                        {
                            icon = "toolbar_map";
                            action = () =>
                            {
                                SetBottomViewToFixedPosition(AnchorPointPosition.MIDDLE);
                                AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.MAPDETAILPAGE_SHOW_MAP);
                            };
                        }
                        else if (GetBottomViewCurrentAnchorPointPosition().Equals(AnchorPointPosition.BOTTOM) || GetBottomViewCurrentAnchorPointPosition().Equals(AnchorPointPosition.MIDDLE))
                        {
                            icon = "toolbar_list";
                            action = () =>
                            {
                                SetBottomViewToFixedPosition(AnchorPointPosition.TOP);
                                AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.MAPDETAILPAGE_SHOW_LIST);
                            };
                        }
                    }
                    if (action != null)
                    {
                        EvletroToolbarItem item = new EvletroToolbarItem(I18n.Get("DepartureAndTripDetail_ToolbarMapIcon"), ImageHelper.GetIconPath(icon), action, ToolbarItemOrder.Primary);
                        if (icon.Equals("toolbar_map"))
                        {
                            item.SetAutomationProperties("MapDetailPage.ActionMenuItemView.Toolbar_Map", I18n.Get("Accessibility_Toolbar_Map"));
                        }
                        else
                        {
                            item.SetAutomationProperties("MapDetailPage.ActionMenuItemView.Toolbar_List", I18n.Get("Accessibility_Toolbar_List"));

                        }
                        // Only the map icon is added, and only while accessibility is off. The
                        // list variant gets its automation properties but is not added to the
                        // list.
                        if (icon.Equals("toolbar_map") && !accessibilityUtils.IsActivated())
                        {
                            _toolbarItems.Add(item);
                        }
                    }
                }

                // Trip pages get a refresh item when the config enables it. The new-trip item also
                // depends on that refresh flag and on EnableTripPageFeatures. The share and
                // calendar items appear on every trip page.
                if (Trip != null)
                {
                    // Add refresh button in toolbar menu if it's enabled
                    if (AppConfig.Instance.TripDetails_ShowRefreshButton)
                    {
                        // Add refresh button in toolbar menu
                        EvletroToolbarItem refreshButton = new EvletroToolbarItem(I18n.Get("Refresh"), ImageHelper.GetIconPath("toolbar_reload"), () =>
                        {
                            _mapDetailPageController.RefreshTrip();
                        }, ToolbarItemOrder.Primary);
                        refreshButton.SetAutomationProperties("TripResultPage.ActionMenuItemView.Refresh", I18n.Get("Refresh"));
                        _toolbarItems.Add(refreshButton);

                        // Add new-journey-button in toolbar menu
                        if (EnableTripPageFeatures)
                        {
                            refreshButton = new EvletroToolbarItem(I18n.Get("Toolbar_NewTrip"), "", () =>
                            {
                                // The controller prepares the new trip, then the page pops to the
                                // root of the navigation stack, where that trip is entered.
                                // Continue journey follows the same order.
                                _mapDetailPageController.NewTrip();
                                Navigation.PopToRootAsync();
                            }, ToolbarItemOrder.Secondary);
                            refreshButton.SetAutomationProperties("MapDetailPage.ActionMenuItemView.Toolbar_NewTrip");
                            _toolbarItems.Add(refreshButton);
                        }
                    }

                    if (EnableTripPageFeatures && AppConfig.Instance.Trips_EnableJourneyContinuation)
                    {
                        EvletroToolbarItem continueButton = new EvletroToolbarItem(I18n.Get("Toolbar_ContinueJourney"), "", () =>
                        {
                            _mapDetailPageController.ContinueJourney();
                            Navigation.PopToRootAsync();
                        }, ToolbarItemOrder.Secondary);
                        continueButton.SetAutomationProperties("MapDetailPage.ActionMenuItemView.Toolbar_ContinueJourney");
                        _toolbarItems.Add(continueButton);
                    }

                    // Add navigation button in toolbar menu if it's enabled
                    if (AppConfig.Instance.TripDetails_ShowNavigationButton && !Trip.IsCycleTrip())
                    {
                        EvletroToolbarItem navigationButton = new EvletroToolbarItem(I18n.Get("Toolbar_NavigationMode"), "", () =>
                        {
                            // The destination is the one stored globally by the stop finder, or
                            // null if none is stored. The origin always comes from the trip.
                            Odv destination = null;
                            if (GlobalDataManager.Instance.HasGlobalValue(Controller.Page.StopFinderPageController.USAGETYPE_DESTINATION))
                            {
                                destination = (Odv)GlobalDataManager.Instance.GetGlobalValue(Controller.Page.StopFinderPageController.USAGETYPE_DESTINATION);
                            }

                            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(NavigationKeys.NavigationOrigin, Trip.Origin);
                            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(NavigationKeys.NavigationDestination, destination);
                            // If the trip has via indices, the origin of the partial trip at each
                            // index becomes a via point and the trip itself is not stored.
                            // Otherwise the whole trip is stored for navigation. For example,
                            // ViaIndices {2} stores one via at the origin of the third partial
                            // trip.
                            if(Trip.ViaIndices?.Count > 0)
                            {
                                List<ViaPoint> vias = new List<ViaPoint>();
                                foreach(int index in Trip.ViaIndices)
                                {
                                    vias.Add(new ViaPoint(Trip.PartialTrips[index].Origin, -1, 0));
                                }
                                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(NavigationKeys.NavigationVias, vias);
                            }
                            else
                            {
                                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(NavigationKeys.NavigationTrip, Trip);
                            }

                            NavigationManager.Instance.SwitchToSection(AppConfig.SidebarMenuEntry.NAVIGATION, null);
                        }, ToolbarItemOrder.Secondary);
                        navigationButton.SetAutomationProperties("MapDetailPage.ActionMenuItemView.Toolbar_NavigationMode");
                        _toolbarItems.Add(navigationButton);
                    }

                    // Each share item creates a fresh provider, hands it the current trip and
                    // awaits its share call. The calendar item uses a calendar provider instead.
                    EvletroToolbarItem shareButton = new EvletroToolbarItem(I18n.Get("Toolbar_Share"), "", async () =>
                    {
                        TripSharingProvider shareProvider = new TripSharingProvider();
                        ((IShareableTripProvider)shareProvider).SetTrip(Trip);
                        await ((Common.Sharing.IShareableContentProvider)shareProvider).Share();
                    }, ToolbarItemOrder.Secondary);
                    shareButton.SetAutomationProperties("MapDetailPage.ActionMenuItemView.Toolbar_Share");
                    _toolbarItems.Add(shareButton);

                    EvletroToolbarItem calendarShareButton = new EvletroToolbarItem(I18n.Get("Toolbar_ShareCalendar"), "", async () =>
                    {
                        TripCalendarProvider calendarProvider = new TripCalendarProvider();
                        ((IShareableTripProvider)calendarProvider).SetTrip(Trip);
                        await ((Common.Sharing.IShareableContentProvider)calendarProvider).Share();
                    }, ToolbarItemOrder.Secondary);
                    calendarShareButton.SetAutomationProperties("MapDetailPage.ActionMenuItemView.Toolbar_ShareCalendar");
                    _toolbarItems.Add(calendarShareButton);
                }

                //Add Create button if report functions available
                if (AppConfig.Instance.MobileCommunity_BaseUrl != null && ProfileManager.Instance.GetMobileCommunityID() != null)
                {
                    if (Departure?.DeparturePoint != null)
                    {
                        if (Departure?.Line != null)
                        {
                            if (IsDepartureTimeValidForCreateReport() && !AppConfig.Instance.MobileCommunity_HideEditButtonInDepartures)
                            {
                                EvletroToolbarItem item = new EvletroToolbarItem(I18n.Get("Create"), ImageHelper.GetIconPath("toolbar_edit"), () =>
                                {
                                    // The helper is created on first use for this departure and
                                    // then reused for later reports.
                                    if (_mobileCommunityHelper == null)
                                    {
                                        _mobileCommunityHelper = new MobileCommunityHelper(Departure.DeparturePoint, Departure.Line, this);
                                    }
                                    _mobileCommunityHelper.StartLocationValidationForReport();
                                }, ToolbarItemOrder.Primary);
                                _toolbarItems.Add(item);
                            }
                        }
                    }
                }
            }

            ToolbarHelper.UpdateToolbar(this, _toolbarItems);
        }

        /// <summary>
        /// A report is allowed only while the current time lies inside the departure's window,
        /// widened by MAX_TIME_DIFFERENCE on both ends. The window starts at the real-time
        /// departure and ends at the planned time of the last next stop. For example, with a
        /// departure at 1000, a last stop at 3000 and a difference of 100, any now between 900 and
        /// 3100 (exclusive) is valid. A departure without next stops is never valid.
        /// </summary>
        private bool IsDepartureTimeValidForCreateReport()
        {
            if (Departure.NextStops == null || Departure.NextStops.Count == 0)
            {
                return false;
            }

            long now = DateTimeHelper.Now();
            var dif = MobileCommunityHelper.MAX_TIME_DIFFERENCE;

            if (Departure.RealtimeDepartureTime - dif < now && Departure.NextStops[Departure.NextStops.Count - 1].PlannedTime + dif > now)
            {
                return true;
            }

            return false;
        }

        #region Override Lifecycle Methods

        /// <summary>
        /// Leaving the page pauses the map handler, which the next OnNavigatedTo resumes. Both the
        /// map and the handler must exist.
        /// </summary>
        public override void OnNavigatedFrom(NavigationMode mode)
        {
            base.OnNavigatedFrom(mode);

            if(_mapView != null && _mapHandler != null)
            {
                _mapHandler.OnMapViewPause(true);
            }
        }

        /// <summary>
        /// Coming back restores the page's sheet, including the upper content, in case the map
        /// handler's sheet replaced it. The map handler is then resumed.
        /// </summary>
        public override void OnNavigatedTo(NavigationMode mode, Type previousPageType)
        {
            base.OnNavigatedTo(mode, previousPageType);

            // If the bottom view was closed before navigating, restore it.
            if (mode == NavigationMode.Back && _bottomHeaderView != null)
            {
                SetBottomView(new BottomViewParameters()
                {
                    Header = _bottomHeaderView,
                    Content = _bottomContentView,
                    NonScrollableUpperContent = _bottomNonScrollableUpperContentView
                });
            }

            if (_mapView != null && _mapHandler != null)
            {
                _mapHandler.OnMapViewResume(true);
            }

            // On an interactive map, the QR scan button is added when configured and the map
            // centres on the current position.
            if(Bundle != null && Bundle.HasValue("isInteractiveMap"))
            {
                if(AppConfig.Instance.InteractiveMap_ShowQRScanButton)
                {
                    _mapHandler.AddQRScanButton();
                }
                _mapHandler.CenterToCurrentPosition(true, 400);
            }
            // Returning from the booking login page: when both the token and its type were stored
            // globally, they are passed to the controller to load the profile.
            if (typeof(BookingOnDemandLoginOAuthPage).Equals(previousPageType))
            {
                if (GlobalDataManager.Instance.HasGlobalValue("bookingondemand_access_token") && GlobalDataManager.Instance.HasGlobalValue("bookingondemand_token_type")) 
                {
                    AccessToken accessToken = new AccessToken();
                    accessToken.Token = (string)GlobalDataManager.Instance.GetGlobalValue("bookingondemand_access_token");
                    accessToken.TokenType = (string)GlobalDataManager.Instance.GetGlobalValue("bookingondemand_token_type");
                    _mapDetailPageController.GetProfile(accessToken);
                }
            }
            // Returning from a ticket list page or any subclass of it refreshes the ticket info.
            // The cast assumes the content is a trip content view.
            if (typeof(TripTicketListPage).IsAssignableFrom(previousPageType))
            {
                ((Efa.Views.Trips.TripDetailContentView)_bottomContentView).UpdateTicketInfoWithTrip(Trip);
            }
            // Returning from the recurring booking page has the controller prepare the
            // booking-finished dialog.
            if (typeof(global::Evletro.Companion.Template.Page.BookingOnDemandRecurringBookingPage).Equals(previousPageType)) 
            {
                _mapDetailPageController.PrepareBookingFinishedDialog();
            }
            // Trip pages track their event without parameters. Departure pages add the line name
            // and the departure point name, and use null for both when the controller has no
            // departure view model.
            if (UsageType.Equals(MapDetailType.Trip) && AppConfig.Instance.UseUserTrackingAnalyticsEvents) 
            {
                AnalyticsManager.Instance.TrackUserTrackingEvent(AnalyticsUserTrackingEvents.TRIP_DETAILS, null);
            }
            else if (UsageType.Equals(MapDetailType.Departure) && AppConfig.Instance.UseUserTrackingAnalyticsEvents) 
            {
                var departureLineWithParameters =  new Dictionary<string, string>()
                {
                    { AnalyticsUserTrackingParameter.TRANSPORT_TYPE, (_mapDetailPageController.departureViewModel != null) ? _mapDetailPageController.departureViewModel.Departure.Line.Name : null },
                    { AnalyticsUserTrackingParameter.START_STATION, (_mapDetailPageController.departureViewModel != null) ? _mapDetailPageController.departureViewModel.Departure.DeparturePoint.FullName : null }
                };
                AnalyticsManager.Instance.TrackUserTrackingEvent(AnalyticsUserTrackingEvents.DEPARTURE_DETAILS, departureLineWithParameters);
            }
        }

        #endregion Override Lifecycle Methods

        #region Utilities

        /// <summary>
        /// Subscribes the page to the trip content view's context-menu and booking events. The
        /// casts require _bottomContentView to be a TripDetailContentView, so only the trip paths
        /// call this. Each call adds another subscription, so it is called once for each newly
        /// created content view.
        /// </summary>
        private void RegisterListener()
        {
            ((TripDetailContentView)_bottomContentView).ContextMenuEventTriggered += OnContextMenuClicked;
            ((TripDetailContentView)_bottomContentView).OnOnlineBookingButtonClicked += BookingOnDemand_OnOnlineBookingSelected;
            ((TripDetailContentView)_bottomContentView).OnOnlineBookingCancelButtonClicked += BookingOnDemand_OnCancelBookingSelected;
        }


        /// <returns>the last displayed position of the <code>BottomView</code>, or null if none is stored.</returns>
        /// <see cref="AnchorPointPosition"/>
        public static AnchorPointPosition? LastAnchorPointPosition()
        {
            // The setting holds the enum name as text and is compared with the names of MIDDLE,
            // TOP and BOTTOM. A missing setting or any other value returns null.
            object storedPosition = ProfileManager.Instance.GetAppSetting("MapDetailLastAnchorPointPosition", null);
            if(storedPosition == null)
            {
                return null;
            }

            if(storedPosition.Equals(AnchorPointPosition.MIDDLE.ToString()))
            {
                return AnchorPointPosition.MIDDLE;
            }
            else if(storedPosition.Equals(AnchorPointPosition.TOP.ToString()))
            {
                return AnchorPointPosition.TOP;
            }
            else if(storedPosition.Equals(AnchorPointPosition.BOTTOM.ToString()))
            {
                return AnchorPointPosition.BOTTOM;
            }
            return null;
        }

        public static AnchorPointPosition LastAnchorPointPositionOrDefault(AnchorPointPosition position)
        {
            // Returns the stored position when there is one, otherwise the given default. For
            // example, with nothing stored and MIDDLE passed in, the result is MIDDLE.
            AnchorPointPosition? result = LastAnchorPointPosition();

            if (result == null)
            {
                return position;
            }
            return (AnchorPointPosition)result;
        }
        #endregion Utilities

        #region IMobileCommunityListener Impl

        public void ReportSentSuccessfull()
        {
        }

        public void ReportSentFailed(String errorMessage)
        {
        }

        #endregion IMobileCommunityListener Impl

    }
}
