/*
 * Holds one journey planner server's settings as public mutable fields, grouped into URLs, extra
 * parameters per request type, and flags. The copy constructor gives an independent config whose
 * subnet table can be changed without touching the source; strings are immutable, so sharing them
 * is enough. GetLanguageParameter builds the language query fragment from the configured language,
 * or from the app's current language when none is set.
 */
using System.Collections.Generic;

namespace Com.Evletro.Common.Util
{
    public abstract partial class AppConfig
    {
        /// <summary>
        /// One journey planner server: its URLs, request parameters and flags. A request-specific
        /// base URL left null falls back to BaseUrl.
        /// </summary>
        public class EfaConfig
        {
            #region URLs
            public string BaseUrl;
            public string TripRequest_BaseUrl;
            public string StopFinderRequest_BaseUrl;
            public string DepartureRequest_BaseUrl;
            public string AddInfo_BaseUrl;
            public string ServingLinesRequest_BaseUrl;
            public string LineFinderRequest_BaseUrl;
            public string StopZoneRequest_BaseUrl;
            public string VelocRequest_BaseUrl;
            public string EvletroPushNotification_BaseUrl;
            public string TariffRegionGIS_BaseUrl;
            public string SurroundingMaps_BaseUrl;
            #endregion

            #region Additional parameters
            public string TripRequest_AdditionalParameters;
            public string StopFinderRequest_AdditionalParameters;
            public string DepartureRequest_AdditionalParameters;
            public string AddInfo_AdditionalParameters;
            public string ServingLinesRequest_AdditionalParameters;
            public string LineFinderRequest_AdditionalParameters;
            public string StopZoneRequest_AdditionalParameters;
            public string VelocRequest_AdditionalParameters;
            #endregion

            #region Flags
            public string Label;
            /// <summary>
            /// Defaults that differ from the type defaults: public, UTF-8 for URL and XML, realtime
            /// on. Every other field starts false, zero or null, apart from the empty subnet table.
            /// </summary>
            public bool IsPublic = true;
            public string URLEncoding = "UTF-8";
            public string XMLEncoding = "UTF-8";
            /// <summary>
            /// Value of the language parameter; null means the app's current language.
            /// </summary>
            public string Language;
            public bool UseRealtime = true;
            public bool RequiresSession;
            public bool UseId;
            public bool UseGlobalId;
            public bool UsePointGlobalId;
            public bool IsMultimodal;
            public bool TripRequest_ShowOnlyOneResultWithVia;
            public bool StopFinderRequest_IncludeMergeSupParameter;
            public bool AddInfoRequest_UseCurrentDateFilter;
            public bool StatRequest_Enabled;
            public bool DepartureRequest_DisablePOIs;
            /// <summary>
            /// Starts empty rather than null because the copy constructor builds a new dictionary
            /// from it, and that would throw on a null source.
            /// </summary>
            public Dictionary<string, int> DepartureRequest_Subnets = new Dictionary<string, int>();
            public int DepartureRequest_DefaultSubnet;
            public string DepartureRequest_StopIDConversion_NetFilter;
            #endregion

            /// <summary>
            /// Every field keeps its initialiser.
            /// </summary>
            public EfaConfig()
            {
            }

            /// <summary>
            /// Copies every value of the other config; the subnet table is copied too.
            /// </summary>
            public EfaConfig(EfaConfig other)
            {
                // other must not be null; this first read would throw.
                BaseUrl = other.BaseUrl;
                TripRequest_BaseUrl = other.TripRequest_BaseUrl;
                StopFinderRequest_BaseUrl = other.StopFinderRequest_BaseUrl;
                DepartureRequest_BaseUrl = other.DepartureRequest_BaseUrl;
                AddInfo_BaseUrl = other.AddInfo_BaseUrl;
                ServingLinesRequest_BaseUrl = other.ServingLinesRequest_BaseUrl;
                LineFinderRequest_BaseUrl = other.LineFinderRequest_BaseUrl;
                StopZoneRequest_BaseUrl = other.StopZoneRequest_BaseUrl;
                VelocRequest_BaseUrl = other.VelocRequest_BaseUrl;
                EvletroPushNotification_BaseUrl = other.EvletroPushNotification_BaseUrl;
                TariffRegionGIS_BaseUrl = other.TariffRegionGIS_BaseUrl;
                SurroundingMaps_BaseUrl = other.SurroundingMaps_BaseUrl;
                TripRequest_AdditionalParameters = other.TripRequest_AdditionalParameters;
                StopFinderRequest_AdditionalParameters = other.StopFinderRequest_AdditionalParameters;
                DepartureRequest_AdditionalParameters = other.DepartureRequest_AdditionalParameters;
                AddInfo_AdditionalParameters = other.AddInfo_AdditionalParameters;
                ServingLinesRequest_AdditionalParameters = other.ServingLinesRequest_AdditionalParameters;
                LineFinderRequest_AdditionalParameters = other.LineFinderRequest_AdditionalParameters;
                StopZoneRequest_AdditionalParameters = other.StopZoneRequest_AdditionalParameters;
                VelocRequest_AdditionalParameters = other.VelocRequest_AdditionalParameters;
                Label = other.Label;
                IsPublic = other.IsPublic;
                URLEncoding = other.URLEncoding;
                XMLEncoding = other.XMLEncoding;
                Language = other.Language;
                UseRealtime = other.UseRealtime;
                RequiresSession = other.RequiresSession;
                UseId = other.UseId;
                UseGlobalId = other.UseGlobalId;
                UsePointGlobalId = other.UsePointGlobalId;
                IsMultimodal = other.IsMultimodal;
                TripRequest_ShowOnlyOneResultWithVia = other.TripRequest_ShowOnlyOneResultWithVia;
                StopFinderRequest_IncludeMergeSupParameter = other.StopFinderRequest_IncludeMergeSupParameter;
                AddInfoRequest_UseCurrentDateFilter = other.AddInfoRequest_UseCurrentDateFilter;
                StatRequest_Enabled = other.StatRequest_Enabled;
                DepartureRequest_DisablePOIs = other.DepartureRequest_DisablePOIs;
                // A new dictionary with the same entries, so adding or changing subnets on one
                // config leaves the other unchanged.
                DepartureRequest_Subnets = new Dictionary<string, int>(other.DepartureRequest_Subnets);
                DepartureRequest_DefaultSubnet = other.DepartureRequest_DefaultSubnet;
                DepartureRequest_StopIDConversion_NetFilter = other.DepartureRequest_StopIDConversion_NetFilter;
            }

            /// <summary>
            /// "language=xx"; with separator the fragment ends in "&amp;", as the URL builders
            /// append their next parameter straight after it.
            /// </summary>
            public string GetLanguageParameter(bool withSeparator)
            {
                // The fallback is read at each call, so a config without a language follows the
                // app's language; e.g. Language "fr" with separator gives "language=fr&".
                string result = "language=" + (Language ?? I18n.I18n.LANGUAGE);
                if (withSeparator)
                {
                    result += "&";
                }
                return result;
            }
        }
    }
}
