/*
 * Turns app URIs into navigation. The URI host picks a sidebar section, and the query string
 * becomes an EvletroBundle of parsed values for that section. CanOpenUri accepts a fixed set of
 * hosts, and OpenUri checks it first before dispatching. For some hosts OpenUri splits the query
 * on '&' and passes the pieces to GetParameterBundle, which also records parsed locations as the
 * last used ones in ProfileManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Essentials;
using Xamarin.Forms;

using Com.Evletro.Common.Page;
using Com.Evletro.Common.Efa.Content;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Sharing;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Companion.Template.Page;
using Com.Evletro.Common.Util.Helpers;
using static Com.Evletro.Common.Util.AppConfig;

namespace Com.Evletro.Companion.Util
{
    public class UriPageMatcher : IOpenUriHandler
    {
        /// <summary>
        /// Bundle keys read by the target pages. Departure origins go under the same "Origin" key
        /// as trip origins.
        /// </summary>
        string OriginKey = "Origin";
        string DestinationKey = "Destination";
        string ViaKey = "Via";
        string DepartureKey = "Origin";
        string CurrentPositionKey = "CurrentPosition";

        public bool CanOpenUri(Uri uri, Dictionary<string, object> args)
        {
            if (uri == null)
            {
                return false;
            }
            // System.Uri gives the host in lower case, so the hosts are compared in lower case.
            if ("departures".Equals(uri.Host)) return true;
            if ("trips".Equals(uri.Host)) return true;
            if ("disruptions".Equals(uri.Host)) return true;
            if ("feedback".Equals(uri.Host)) return true;
            if ("lines".Equals(uri.Host)) return true;
            if ("networkplans".Equals(uri.Host)) return true;
            if ("settings".Equals(uri.Host)) return true;
            if ("info".Equals(uri.Host)) return true;
            if ("ticketing".Equals(uri.Host)) return true;
            if ("personalareamanagement".Equals(uri.Host)) return true;
            return false;
        }

        /// <summary>
        /// ex.: companion://trips?origin=X%3A000000009170200%3A<P%3E98067&destination=X%3A000000002200200%3A<P%3E02220&time=20.3.20%208:32&departureOrArrival=departure
        /// </summary>
        public bool OpenUri(Uri uri, Dictionary<string, object> args)
        {
            // Any exception during dispatch, including one from parameter parsing, is logged and
            // turns into a false return.
            if (uri == null || !CanOpenUri(uri, args)) return false;
            try
            {
                string[] paramStrings = GetParameterString(uri).Split('&');
                if ("departures".Equals(uri.Host))
                {
                    // Only the departures and trips hosts clear the navigation stack before
                    // switching.
                    NavigationManager.Instance.ClearNavigationStack();
                    if(!String.IsNullOrEmpty(paramStrings[0]))
                    {
                        NavigationManager.Instance.SwitchToSection(SidebarMenuEntry.DEPARTURES, GetParameterBundle(paramStrings, uri.Host));
                    } else {
                        NavigationManager.Instance.SwitchToSection(SidebarMenuEntry.DEPARTURES, null);
                    }
                } else if ("trips".Equals(uri.Host)) {
                    NavigationManager.Instance.ClearNavigationStack();
                    if (!String.IsNullOrEmpty(paramStrings[0]))
                    {
                        NavigationManager.Instance.SwitchToSection(SidebarMenuEntry.TRIPS, GetParameterBundle(paramStrings, uri.Host));
                    } else {
                        NavigationManager.Instance.SwitchToSection(SidebarMenuEntry.TRIPS, null);
                    }
                } else if ("disruptions".Equals(uri.Host)) {
                    NavigationManager.Instance.SwitchToSection(SidebarMenuEntry.DISRUPTIONS, null);
                } else if ("feedback".Equals(uri.Host)) {
                    // When the configured sidebar has a FEEDBACK entry, that section is opened.
                    // Otherwise FeedbackPage is pushed on top of the current page.
                    if (AppConfig.Instance.SidebarMenu_Entries != null && AppConfig.Instance.SidebarMenu_Entries.ToList().Find(x => x.Key.Equals(SidebarMenuEntry.FEEDBACK)) != null)
                    {
                        NavigationManager.Instance.SwitchToSection(SidebarMenuEntry.FEEDBACK, null);
                    }
                    else
                    {
                        NavigationManager.Instance.PushAsync(new FeedbackPage());
                    }
                } else if ("lines".Equals(uri.Host)) {
                    NavigationManager.Instance.SwitchToSection(SidebarMenuEntry.LINES, null);
                } else if ("networkplans".Equals(uri.Host)) {
                    NavigationManager.Instance.SwitchToSection(SidebarMenuEntry.NETWORKPLANS, null);
                } else if ("settings".Equals(uri.Host)) {
                    if (!String.IsNullOrEmpty(paramStrings[0]))
                    {
                        NavigationManager.Instance.SwitchToSection(SidebarMenuEntry.SETTINGS, GetParameterBundle(paramStrings, uri.Host));
                    } else {
                        NavigationManager.Instance.SwitchToSection(SidebarMenuEntry.SETTINGS, null);
                    }
                } else if ("info".Equals(uri.Host)) {
                    NavigationManager.Instance.SwitchToSection(SidebarMenuEntry.INFO, null);
                } 
                else if ("ticketing".Equals(uri.Host))
                {
                    EvletroBundle bundle = null;
                    // Only the "/login" path adds an Action of "Login"; any other path switches
                    // with a null bundle.
                    if ("/login".Equals(uri.LocalPath))
                    {
                        bundle = new EvletroBundle(null);
                        bundle.PutValue("Action", "Login");
                    }

                    NavigationManager.Instance.SwitchToSection(SidebarMenuEntry.TICKETSHOP, bundle);
                } 
                else if ("personalareamanagement".Equals(uri.Host))
                {
                    NavigationManager.Instance.SwitchToSection(SidebarMenuEntry.PERSONAL_AREA_MANAGEMENT, typeof(PersonalAreaManagementPage));
                }
                return true;
            } catch (Exception e) {
                EvletroLogger.i("Failed to open uri in OpenUri method: " + uri + " " + e);
            }
            return false;
        }

        private string GetParameterString(Uri uri)
        {
            string urlString = uri.ToString();
            string paramString = String.Empty;
            int pos = urlString.IndexOf("?");
            if (pos != -1 && urlString.Length > pos + 1)
            {
                paramString = urlString.Substring(pos);
            }
            return paramString;
        }

        private EvletroBundle GetParameterBundle(string[] parameters, string host)
        {
            EvletroBundle bundle = new EvletroBundle(null);
            if (parameters == null || parameters.Length == 0) return bundle;

            DateTimeSetting setting = new DateTimeSetting();

            for (int i = 0; i < parameters.Length; i++)
            {
                string[] firstPair = parameters[i].Split('=');
                // Removing '?' strips the prefix left by GetParameterString from the first key. A
                // piece without '=' makes firstPair[1] throw, and OpenUri catches that.
                string key = firstPair[0].Replace("?", "");
                string value = firstPair[1];

                // Origin is only read for the trips and departures hosts, while destination and
                // via are read for any host that gets here.
                if ("origin".Equals(key) && "trips".Equals(host))
                {
                    Odv origin = SharingHelper.ParseOdvFromURIValue(value);
                    bundle.PutValue(OriginKey, origin);
                    ProfileManager.Instance.UpdateLastOdv(origin);
                }
                else if ("origin".Equals(key) && "departures".Equals(host))
                {
                    Odv origin = SharingHelper.ParseOdvFromURIValue(value);
                    bundle.PutValue(DepartureKey, origin);
                    ProfileManager.Instance.UpdateLastOdv(origin);
                } else if ("currentposition".Equals(key) && "departures".Equals(host)) {
                    // Only the exact text "true" gives true; anything else, including "True",
                    // gives false.
                    bool currentPosition = "true".Equals(value) ? Convert.ToBoolean(value) : false;
                    bundle.PutValue(CurrentPositionKey, currentPosition);
                } else if ("destination".Equals(key)) {
                    Odv destination = SharingHelper.ParseOdvFromURIValue(value);
                    bundle.PutValue(DestinationKey, destination);
                    ProfileManager.Instance.UpdateLastOdv(destination);
                } else if ("via".Equals(key)) {
                    Odv via = SharingHelper.ParseOdvFromURIValue(value);
                    bundle.PutValue(ViaKey, via);
                    ProfileManager.Instance.UpdateLastOdv(via);
                } else if ("time".Equals(key)) {
                    // Time and direction go into one DateTimeSetting, which is added only for
                    // departures and trips. Without a "time" key, that host still gets the setting
                    // as new DateTimeSetting() left it.
                    setting.SetDateTime(DateTimeHelper.ParseDate(value));
                } else if ("departureOrArrival".Equals(key)) {
                    setting.IsDepart = "departure".Equals(value);
                } else if ("settingsSubPage".Equals(key)) {
                    bundle.PutValue("settingsSubPage", value);
                } else if ("subSetting".Equals(key)) {
                    bundle.PutValue("subSetting", value);
                }
            }
            if ("departures".Equals(host) || "trips".Equals(host))
            {
                bundle.PutValue("DateTimeSetting", setting);
            }
            return bundle;
        }
    }
}
