using System;
using System.Collections.Generic;
using Com.Evletro.Common.Booking;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.MobileCommunity.Basic;
using Com.Evletro.Common.Maps;
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Maps.Filter;
using Com.Evletro.Common.Maps.Skia;
using Com.Evletro.Common.ModeSharing;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Companion.Maps.Filter;
using Com.Evletro.Companion.Template.Sidebar;
using Com.Evletro.Companion.Util;
using ElbeZa.ModeSharing;
using Evletro.Companion.Maps.Filter;
using ElbeZa.Views;
using Evletro.Companion.Efa.EvletroTicketing;
using Mdv.CoordTrafo;

namespace Com.Evletro.ElbeZa
{
    /// <summary>
    /// The ElbeZa brand's configuration. Its servers lie under one base address, read from the
    /// setting EVLETRO_SERVER (e.g. http://127.0.0.1:8080), each service under its own path.
    /// </summary>
    public class ElbeZaAppConfig : CompanionAppConfig
    {
        public const string SERVER_SETTING = "EVLETRO_SERVER";

        public ElbeZaAppConfig()
        {
            string server = (Environment.GetEnvironmentVariable(SERVER_SETTING) ?? "").TrimEnd('/');

            EfaConfigs["Efa1"] = new EfaConfig { BaseUrl = server + "/efa/" };
            RemoteConfig = server + "/config/remote.xml";
            NetOperator_LineUrl = server + "/config/lineoperators.xml";
            NetOperator_TariffUrl = server + "/config/tariffoperators.xml";
            Map_Evletro_Networkplan_Points_ConfigFile = server + "/config/netplanpoints.json";
            MobileCommunity_BaseUrl = server + "/community/";
            Companion_Notification_Profile_BaseUrl = server + "/push/";
            Companion_Notification_Profile_Channel = "elbeza";
            ModeSharingRequest_BaseUrl = server + "/efa/";
            BookingOnDemandConfig.BookingBaseUrl = server + "/bod/";
            BookingOnDemandConfig.BookingOnDemand_SaveBookedTrip_Url = server + "/bod/save";
            ModeSharingBookingConfig = new ModeSharingBookingConfig
            {
                OperatorID = "elbrad",
                BookingBaseUrl = server + "/sharing/",
                LoginConfig = new BookingLoginConfig
                {
                    LoginBaseUrl = server + "/login/authorize?",
                    LoginRequestTokenBaseUrl = server + "/login/token",
                    LoginUserInfoBaseUrl = server + "/login/userinfo",
                    LoginSuccessfullBaseUrl = server + "/login/success",
                    LoginRegisterUrl = server + "/login/register",
                    LoginRedirectCallback = server + "/login/success",
                    LoginClientID = "elbeza",
                }
            };
            ModeSharingQRCodeVehicleIDExtractor.TEMPLATE_TYPE = typeof(TELVILIAModeSharingQRCodeVehicleIDExtractor);

            // The map and the journey planner's coordinates share one metric system, as the map's
            // layers, hit tests and vehicle positions take them.
            Map_Name = "MRCV";
            Odv.DEFAULT_MAP_TYPE = Map_Name;
            Route.DEFAULT_MAP_TYPE = Map_Name;
            CoordTrafo.Instance.Transform(new[] { 13.738, 51.05 }, Map_Name, out double[] center);

            CommonMapHandler.DefaultMapConfigs = new List<EvletroMapConfig>
            {
                new EvletroMapConfig("base", Map_Name, new Point(center[0], center[1]), 15, 16, 14, 16, 14, 14, server + "/maps/settings.json", new EvletroSkiaMapTileBackend(), null)
            };

            // The map's options: parking places, sharing vehicles of every operator (the mode
            // sharing manager selects all known operators once they are loaded) and live vehicles,
            // all shown from the start.
            foreach (var providers in new[] { "BikeSharingProvider", "CarSharingProvider" })
            {
                ModeSharer_DefaultSelected[providers] = new List<string> { ModeSharingManager.DefaultValue.ALL.ToString() };
            }
            InteractiveMap_ShowQRScanButton = true;
            Map_FilterList = new List<MapFilterGroup>
            {
                new MapFilterGroup("MapFilter_Parking", new List<IMapFilter> { new MapFilterSwitch("ShowParking") }),
                new MapFilterGroup("MapFilter_ModeSharing", new List<IMapFilter>
                {
                    new MapFilterSwitchPlus("ShowBikeSharing", new List<IMapFilter> { new MapFilterModeProviderLabel(MapFilterModeProviderLabel.ProviderMode.BIKE) }),
                    new MapFilterSwitchPlus("ShowCarSharing", new List<IMapFilter> { new MapFilterModeProviderLabel(MapFilterModeProviderLabel.ProviderMode.CAR) }),
                }),
                new MapFilterGroup("MapFilter_PublicTransport", new List<IMapFilter> { new VelocMapFilter() }),
            };

            BookingOnDemandConfig.Booking_EnablePersonalisation = true;
            // Recurring bookings: a booking goes in one step and is saved straight to the personal
            // trips, as the recurring booking page repeats it for each chosen day.
            BookingOnDemandConfig.BookingOnDemand_SingleStepBooking = true;
            BookingOnDemandConfig.BookingOnDemand_DirectPersonalization = true;
            Enable_RecurringBooking = true;
            BookingOnDemandConfig.Booking_Profile_BaseUrl = server + "/profile/";
            BookingOnDemandConfig.LoginConfig = new BookingLoginConfig
            {
                LoginBaseUrl = server + "/login/authorize?",
                LoginRequestTokenBaseUrl = server + "/login/token",
                LoginUserInfoBaseUrl = server + "/login/userinfo",
                LoginSuccessfullBaseUrl = server + "/login/success",
                LoginRegisterUrl = server + "/login/register",
                LoginRedirectCallback = server + "/login/success",
                LoginClientID = "elbeza",
                LoginResponseType = "code"
            };

            Ticketing_Backends = new[] { "EvletroTicketing" };
            EvletroTicketingConfig = new EvletroTicketingConfiguration
            {
                EvletroTicketing_BaseUrl = server + "/ticketing",
                EvletroTicketing_VU_System = "elbeza",
                EvletroTicketing_AGBUrl = server + "/ticketing/agb"
            };
            Ticketing_Customizer = new TELVILIATicketingCustomizer();
            TicketingManager = new EvletroTicketingManagerHelper();
            Lines_Section_Enabled = true;
            // Departures from a position list the nearby stops; community reports of disruptions
            // (the report types, each shown as MobileCommunity_<value>) and of occupancy; the
            // timetable PDF of a departure's or a trip's line.
            DepartureRequest_StartWithCoordRequest = true;
            MobileCommunity_AllowedContentValues[ReportType.DISRUPTION] = new[] { "Delay;Failure;Other" };
            MobileCommunity_ShowOccupancyInDepartures = true;
            MobileCommunity_ShowOccupancyInTripDetails = true;
            TimetableRequest_EnableDownload = true;
            // The departures can be filtered on lines (the filter icon of the departures header);
            // the filter lists the lines serving the stop, whatever the filter lets through.
            Departures_EnableLineFilter = true;
            Departures_LineFilter_UseServingLinesRequest = true;
            // Guidance along a trip, started from its details and kept running in a service.
            TripDetails_ShowNavigationButton = true;
            EnableNavigationAsAService = true;
            // The opening page is asked for at the first start, so it gets no default value.
            Settings_DefaultValues_Blacklist = new List<string> { "OpeningPage" };
            // The network's means of transport, each with a switch in the settings: train, tram, bus, on-demand bus.
            MotSettings = new List<MotSetting> { new MotSetting("0"), new MotSetting("4"), new MotSetting("5"), new MotSetting("10") };
            // The result page binds its earlier/later buttons and pull only outside the separated
            // mode; the first and last trip of the day are in its toolbar.
            Trips_MultimodalViewMode = MultimodalViewMode.AlternativesInList;
            Trips_EnableFirstLastTripInToolbar = true;

            SidebarMenu_Entries = new SidebarMenuEntry[]
            {
                new DeparturesSidebarEntry(),
                new TripsSidebarEntry(),
                new NavigationSidebarEntry(),
                new InteractiveMapSidebarEntry(),
                new ParkingSidebarEntry(),
                new ModeSharingOverviewSidebarEntry(),
                new BookingOnDemandSidebarEntry(),
                new DisruptionsSidebarEntry(),
                new EvletroTicketingSidebarEntry(),
                new LinesSidebarEntry(),
                new global::Evletro.Companion.Template.Sidebar.DragAndDropSidebarEntry(),
                new NetworkplansSidebarEntry(),
                new SettingsSidebarEntry(),
                new FeedbackSidebarEntry(),
                new ServerSelectionSidebarEntry(),
                new InfoSidebarEntry()
            };
        }
    }
}
