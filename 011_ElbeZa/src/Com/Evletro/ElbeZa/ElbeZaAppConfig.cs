using System;
using System.Collections.Generic;
using Com.Evletro.Common.Booking;
using Com.Evletro.Common.Maps;
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Maps.Skia;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Companion.Template.Sidebar;
using Com.Evletro.Companion.Util;
using ElbeZa.Views;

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

            CommonMapHandler.DefaultMapConfigs = new List<EvletroMapConfig>
            {
                new EvletroMapConfig("base", Map_Name, new Point(13.74, 51.07), 13, 16, 14, 16, server + "/maps/settings.json", new EvletroSkiaMapTileBackend(), null)
            };

            BookingOnDemandConfig.Booking_EnablePersonalisation = true;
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
                EvletroTicketing_VU_System = "elbeza"
            };
            Ticketing_Customizer = new TELVILIATicketingCustomizer();
            Lines_Section_Enabled = true;

            SidebarMenu_Entries = new SidebarMenuEntry[]
            {
                new DeparturesSidebarEntry(),
                new TripsSidebarEntry(),
                new InteractiveMapSidebarEntry(),
                new DisruptionsSidebarEntry(),
                new EvletroTicketingSidebarEntry(),
                new BookingOnDemandSidebarEntry(),
                new LinesSidebarEntry(),
                new NetworkplansSidebarEntry(),
                new SettingsSidebarEntry(),
                new InfoSidebarEntry()
            };
        }
    }
}
