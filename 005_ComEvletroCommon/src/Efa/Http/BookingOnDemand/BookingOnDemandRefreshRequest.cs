/*
 * Asks the booking service for fresh data on an existing reservation and writes the answer into
 * the booked trip. Start aborts any running request, clears IsRefreshSuccessful and sends a POST
 * whose body is {"updateRequest":{"reservationDetails":{"reservationCode":...}}}. HandleResponse
 * reads the reply and passes its "updateResponse" object to ParseUpdatedLeg. That method updates,
 * in place through UpdatedOdv, the origin and destination of the first bookable leg of
 * BookedTrip.OriginalTrip. The listener is notified afterwards. Times are converted by this
 * class's own SetTime, whose last pattern differs from the parser's.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;

namespace Com.Evletro.Common.Efa.Http.BookingOnDemand
{
    public class BookingOnDemandRefreshRequest : HttpPostRequest
    {
        /// <summary>
        /// Third pattern that SetTime tries. The quoted T is a literal separator.
        /// </summary>
        private string _timeFormat = "yyyy-MM-dd'T'HH:mm:ss";
        public BookedTrip BookedTrip
        {
            get;
            private set;
        }
        /// <summary>
        /// Set only by HandleResponse. Start resets it to false, so a listener reading it sees the
        /// outcome of the latest reply.
        /// </summary>
        public bool IsRefreshSuccessful
        {
            get;
            private set;
        }
        public BookingOnDemandRefreshRequest(BookedTrip bookedTrip, IHttpListener listener)
        {
            BookedTrip = bookedTrip;
            HttpListener = listener;
        }

        /// <summary>
        /// Appends a slash to the configured base URL if it lacks one, then adds the session query:
        /// a base ending in /booking becomes /booking/?&lt;session value&gt;. The reservation
        /// request builds the same URL, so refreshes and reservations differ only by the body's
        /// top-level key.
        /// </summary>
        protected override string GenerateUrl()
        {
            string url = AppConfig.Instance.BookingOnDemandConfig.BookingBaseUrl;
            if (!url.EndsWith("/"))
            {
                url += '/';
            }

            url = url + "?" + GlobalDataManager.Instance.SessionAppIdAndCounter;
            return url;
        }

        public void Start()
        {
            if (IsActive)
                Abort();
            IsRefreshSuccessful = false;
            IsNoCache = true;
            Request();
        }

        protected override HttpContent GeneratePostData()
        {
            JObject request = new JObject();
            JObject body = new JObject();
            body.Add("reservationDetails", GenerateRefreshDetails(BookedTrip));
            request.Add("updateRequest", body);
            return new StringContent(request.ToString(), Encoding.UTF8, "application/json");
        }

        private JToken GenerateRefreshDetails(BookedTrip bookedTrip)
        {
            JObject obj = new JObject();
            obj.Add("reservationCode", bookedTrip.ReservationCode);
            return obj;
        }        

        protected override void HandleResponse()
        {
            var reader = new StreamReader(InputStream);
            string replyStr = reader.ReadToEnd();
            reader.Dispose();

            // Parsing happens outside the try, so malformed reply text throws without the console
            // output below.
            JObject resObject = JObject.Parse(replyStr);
            try
            {
                JObject updateResponseObject = (JObject)resObject["updateResponse"];
                IsRefreshSuccessful = ParseUpdatedLeg(updateResponseObject);

                // The listener is called only while the request is still active, and it is called
                // whether or not the refresh succeeded, so it should check IsRefreshSuccessful.
                if (IsActive)
                {
                    if (HttpListener != null)
                        HttpListener.OnResponseReceived(this);
                }
            }
            catch (Exception e)
            {
                // Errors are printed and then rethrown, so the caller of HandleResponse still
                // receives them.
                Console.WriteLine(e);
                throw;
            }
        }

        /// <summary>
        /// Returns true when updateResponse contains "legs", which is read here as a single object,
        /// not an array. The result stays true even if no bookable leg was found to update. Returns
        /// false when updateResponse or legs is missing.
        /// </summary>
        private bool ParseUpdatedLeg(JObject updateResponseObject)
        {
            if (updateResponseObject != null)
            {
                JObject legObj = (JObject)updateResponseObject["legs"];
                if (legObj != null)
                {
                    PartialTrip bookedPartialTrip = GetBookedPartialTrip();
                    if (bookedPartialTrip != null)
                    {
                        JObject originObj = (JObject)legObj["origin"];
                        UpdatedOdv(bookedPartialTrip.Origin, originObj);
                        JObject destinationObj = (JObject)legObj["destination"];
                        UpdatedOdv(bookedPartialTrip.Destination, destinationObj);
                    }
                    return true;
                }
            }            
            return false;
        }

        /// <summary>
        /// Returns the first leg of the original trip whose line the configured bookable-line
        /// function accepts, or null when none does.
        /// </summary>
        private PartialTrip GetBookedPartialTrip()
        {
            foreach (PartialTrip partialTrip in BookedTrip.OriginalTrip.PartialTrips)
            {
                if (AppConfig.Instance.BookingOnDemandConfig.BookingOnDemand_IsLineBookable_Function(partialTrip.Line))
                {
                    return partialTrip;
                }
            }
            return null;
        }

        /// <summary>
        /// Overwrites fields of an existing Odv with the same rules as the parser's ParseOdv, but
        /// each time is taken with a plain string cast of the token. A missing key casts to null
        /// and SetTime returns -1, so that side's delay keeps its earlier value. Fields whose keys
        /// are absent keep their values, except Id, which both branches rewrite.
        /// </summary>
        private void UpdatedOdv(Odv odv, JObject odvObject)
        {
            var origObj = (JObject)odvObject["parent"];            

            if (odvObject["departureTimePlanned"] != null && odvObject["arrivalTimePlanned"] != null)
            {
                odv.AdditionalStopInfo.DeparturePlannedTime = SetTime((string)odvObject["departureTimePlanned"]);
                long departureEstimated = SetTime((string)odvObject["departureTimeEstimated"]);
                if (departureEstimated != -1)
                    odv.AdditionalStopInfo.DepartureDelay = departureEstimated - odv.AdditionalStopInfo.DeparturePlannedTime;
                odv.AdditionalStopInfo.ArrivalPlannedTime = SetTime((string)odvObject["arrivalTimePlanned"]);
                long arrivalEstimated = SetTime((string)odvObject["arrivalTimeEstimated"]);
                if (arrivalEstimated != -1)
                    odv.AdditionalStopInfo.ArrivalDelay = arrivalEstimated - odv.AdditionalStopInfo.ArrivalPlannedTime;
                odv.PlannedTime = odv.AdditionalStopInfo.ArrivalPlannedTime;
                odv.RealTime = odv.AdditionalStopInfo.ArrivalRealTime;
            }
            else if (odvObject["departureTimePlanned"] != null)
            {
                odv.PlannedTime = SetTime((string)odvObject["departureTimePlanned"]);
                odv.RealTime = SetTime((string)odvObject["departureTimeEstimated"]);
            }
            else if (odvObject["arrivalTimePlanned"] != null)
            {
                odv.PlannedTime = SetTime((string)odvObject["arrivalTimePlanned"]);
                odv.RealTime = SetTime((string)odvObject["arrivalTimeEstimated"]);
            }


            if (odvObject["isGlobalId"] != null && "true".Equals((string)odvObject["isGlobalId"], StringComparison.OrdinalIgnoreCase) && origObj != null)
            {
                odv.AdditionalStopInfo.GlobalId = (string)odvObject["id"];
                odv.Id = (string)origObj["id"];
                odv.Type = (string)origObj["type"];
            }
            else
            {
                odv.Id = (string)odvObject["id"];
            }

            if (odvObject["coord"] != null)
            {
                odv.CoordX = Convert.ToDouble((string)odvObject["coord"][0], CultureInfo.InvariantCulture);
                odv.CoordY = Convert.ToDouble((string)odvObject["coord"][1], CultureInfo.InvariantCulture);
            }

            if (odvObject["disassembledName"] != null)
            {
                odv.PlatformString = (string)odvObject["disassembledName"];
            }
        }

        /// <summary>
        /// Uses the same cascade as the parser's SetTime, but ends with an exact pattern with a
        /// literal Z instead of the general parser. That Z is matched as text only, so the value is
        /// not converted from UTC and keeps the clock time as written. Returns -1 when no pattern
        /// fits.
        /// </summary>
        private long SetTime(string s)
        {
            long t = -1;
            try
            {
                DateTime dateTime = DateTime.ParseExact(s, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                t = dateTime.Ticks / 10000;
            }
            catch (Exception)
            {
                try
                {
                    DateTime dateTime = DateTime.ParseExact(s, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                    t = dateTime.Ticks / 10000;
                }
                catch (Exception)
                {
                    try
                    {
                        DateTime dateTime = DateTime.ParseExact(s, _timeFormat, CultureInfo.InvariantCulture);
                        t = dateTime.Ticks / 10000;
                    }
                    catch (Exception)
                    {
                        try
                        {                          

                            string format = "yyyy-MM-dd'T'HH:mm:ss'Z'";
                            DateTime dateTime = DateTime.ParseExact(s, format, CultureInfo.InvariantCulture);
                            t = dateTime.Ticks / 10000;
                        }
                        catch (Exception) { }
                    }
                }
            }
            return t;
        }
    }
}
