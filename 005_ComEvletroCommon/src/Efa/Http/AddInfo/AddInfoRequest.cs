/*
 * Builds the GET URL for an EFA additional-information request from the active profile's
 * configuration, and passes what the response handler parses on to the HTTP listener. The
 * constructor gives the handler the same list that Notes returns and registers this request as the
 * handler's listener. Each parsed object therefore reaches HttpListener.OnContentUpdate through
 * OnNewObjectParsed, and HandleResponse later reports completion with OnResponseReceived.
 * GenerateUrl appends, in this order, the language parameter, optional date filters, the
 * publication-status filter, three optional parameter sources and a timestamp. Start aborts any
 * running call before it issues a new uncached one.
 */
using System;
using System.Collections.Generic;

using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Efa.Basic;


namespace Com.Evletro.Common.Efa.Http.AddInfo
{
    public class AddInfoRequest : HttpGetRequest, IEFAResponseListener
    {

        public string AdditionalParametersAsString
        {
            get;
            set;
        }
        public bool IsJustARefresh
        {
            get;
            set;
        }

        public List<Note> Notes
        {
            get { return this._notes; }
        }

        private String _coordOutputFormat = AppConfig.Instance.Map_Name;
        private List<Note> _notes = new List<Note>();

        public AddInfoRequest(IHttpListener listener)
        {
            HttpListener = listener;
            // The handler keeps a reference to _notes, so any entries it adds show up through
            // Notes without being copied.
            this.EFAResponseHandler = new AddInfoResponseHandler(_notes);
            this.EFAResponseHandler.Listener = this;
        }

        protected override String GenerateUrl()
        {
            string requestUrl;

            String profileKey = ProfileManager.Instance.GetActiveEfaKey();
            String addInfoBaseUrl = AppConfig.Instance.EfaConfigs[profileKey].AddInfo_BaseUrl;
            // A profile without its own add-info base URL falls back to the general EFA base URL.
            if (addInfoBaseUrl == null)
            {
                addInfoBaseUrl = AppConfig.Instance.EfaConfigs[profileKey].BaseUrl;
            }

            requestUrl = addInfoBaseUrl;
            if (!requestUrl.EndsWith("/"))
            {
                requestUrl += "/";
            }
            requestUrl += "XML_ADDINFO_REQUEST?";
            requestUrl += AppConfig.Instance.EfaConfigs[profileKey].GetLanguageParameter(true);


            DateTime todayDateTime = DateTime.Now;
            // The locals are filled crosswise: day holds the year, month holds the month and year
            // holds the day of the month. The strings built from them below follow the same
            // mapping.
            Int32 day = todayDateTime.Year;
            Int32 month = todayDateTime.Month;
            Int32 year = todayDateTime.Day;

            // Pads the year to four digits, so year 987 becomes "0987".
            String stringYear = day.ToString()!;
            while (stringYear.Length<4)
            {
                stringYear = "0" + stringYear;
            }

            String stringDay = month.ToString()!;
            if (stringDay.Length < 2)
            {
                stringDay = "0" + stringDay;
            }

            String stringMonth = year.ToString()!;
            if (stringMonth.Length < 2)
            {
                stringMonth = "0" + stringMonth;
            }

        
            if (AppConfig.Instance.EfaConfigs[profileKey].AddInfoRequest_UseCurrentDateFilter)
            {
                // The value reads day-month-year, because stringMonth carries the day of the month
                // and stringDay carries the month. Day 5 of month 3 gives "05-03-" followed by the
                // four-digit year.
                requestUrl += "filterDatePublication=" + stringMonth + "-" + stringDay + "-" + stringYear + "&";
            }

            if (AppConfig.Instance.AddInfoRequest_UseSeparateValidIntervalFilter)
            {
                requestUrl += "filterValidIntervalStart=" + stringMonth + "-" + stringDay + "-" + stringYear + "&";

                // The interval end is the same day and month one year later, padded the same way.
                Int32 nextYear = day + 1;
                String stringYearTo = nextYear.ToString()!;
                while (stringYearTo.Length < 4)
                {
                    stringYearTo = "0" + stringYearTo;
                }

                requestUrl += "filterValidIntervalEnd=" + stringMonth + "-" + stringDay + "-" + stringYearTo + "&";
            }
                        
            // This parameter has no trailing "&"; each block below adds one before it appends
            // more.
            requestUrl += "filterPublicationStatus=current";

            //OPTIONAL: Add from here our own queries
            String additionalParameters = GenerateAdditionalParameterString();
            // Null and empty results are skipped; otherwise the string is joined to the URL with a
            // single "&".
            if (additionalParameters != null && additionalParameters.Length > 0)
            {
                if (!requestUrl.EndsWith("&"))
                {
                    requestUrl += "&";
                }
                requestUrl += additionalParameters;
            }

            if (this.AdditionalParametersAsString != null)
            {
                if (!requestUrl.EndsWith("&"))
                {
                    requestUrl += "&";
                }
                requestUrl += this.AdditionalParametersAsString;
            }

            String addInfoAdditionalParameters = AppConfig.Instance.EfaConfigs[profileKey].AddInfo_AdditionalParameters;
            if (addInfoAdditionalParameters != null)
            {               
                // Only the configured string itself is checked for a leading "&", not the end of
                // the URL.
                if (!addInfoAdditionalParameters.StartsWith("&"))
                {
                    requestUrl += "&";
                }

                requestUrl += addInfoAdditionalParameters;
            }

            if (!requestUrl.EndsWith("&"))
            {
                requestUrl += "&";
            }
            // Ticks change between calls, so successive URLs differ even when every other
            // parameter is the same.
            requestUrl += "itdLPxx_timestamp=" + DateTime.Now.Ticks.ToString();

            return requestUrl;
        }

        /// <summary>
        /// Called by the response handler for each parsed object and forwarded as a content update,
        /// so the listener may receive several updates before OnResponseReceived.
        /// </summary>
        public void OnNewObjectParsed(AbstractEFAResponseHandler parser, Object newObject) {
            if (this.HttpListener != null) {
                this.HttpListener.OnContentUpdate(this, newObject);
            }
        }
        public void OnParsingStarting() { }

        protected override void HandleResponse()
        {
            // A request that is no longer active does not notify the listener.
            if (!IsActive)
            {
                return;
            }

            if (HttpListener != null)
            {
                HttpListener.OnResponseReceived(this);
            }
        }

        public void Start()
        {
            // Aborting first keeps only one call of this instance in flight, and IsNoCache is set
            // on every start.
            if (IsActive)
            {
                Abort();
            }
            IsNoCache = true;

            Request();
        }
    }
}
