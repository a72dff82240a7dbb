/*
 * Posts a booked trip to a separate save endpoint. GenerateUrl returns null when no save URL is
 * configured. GeneratePostData builds one JSON object with the booking code, the bearer token, the
 * booked leg's index, and user, customer, time-band and trip data from
 * BookingOnDemandJsonGenerator. HandleResponse notifies the listener only when the whole reply
 * body is exactly the text true.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Net.Http;
using System.Text;

namespace Com.Evletro.Common.Efa.Http.BookingOnDemand
{
    public class BookingOnDemandSaveBookedTripRequest : HttpPostRequest
    {        
        public BookedTrip BookedTrip
        {
            get;
            private set;
        }

        public string Token { get; private set; }

        public BookingOnDemandSaveBookedTripRequest(BookedTrip bookedtrip, string token, IHttpListener listener)
        {           
            BookedTrip = bookedtrip;
            Token = token;
            HttpListener = listener;
        }

        /// <summary>
        /// Applies the same slash and session-query rules as the booking URL, but to the dedicated
        /// save URL.
        /// </summary>
        protected override string GenerateUrl()
        {
            if (AppConfig.Instance.BookingOnDemandConfig.BookingOnDemand_SaveBookedTrip_Url != null)
            {
                string url = AppConfig.Instance.BookingOnDemandConfig.BookingOnDemand_SaveBookedTrip_Url;
                if (!url.EndsWith("/"))
                {
                    url += '/';
                }

                url = url + "?" + GlobalDataManager.Instance.SessionAppIdAndCounter;
                return url;
            }
            return null;
            
        }

        public void Start()
        {
            if (IsActive)
                Abort();
            IsNoCache = true;
            Request();
        }

        protected override HttpContent GeneratePostData()
        {
            JObject request = new JObject();

            request.Add("zope_command", "rjson_to_xml");
            request.Add("booking_code", BookedTrip.ReservationCode);
            // The token travels inside the JSON body with the Bearer prefix, not as an HTTP
            // header.
            request.Add("token", "Bearer " + Token);
            request.Add("leg_idx", GetBookingLegIndex());
            request.Add("userInfo", BookingOnDemandJsonGenerator.GenerateUserInfo(BookedTrip.BookingUserInfo));
            request.Add("customerDetail", BookingOnDemandJsonGenerator.GenerateCustomerDetail(BookedTrip.BookingUserInfo));
            request.Add("minMaxTimeBandGroup", BookingOnDemandJsonGenerator.GenerateMinMaxBandGroup(BookedTrip.OriginalTrip));
            request.Add("trip", BookingOnDemandJsonGenerator.GenerateJsonFromTrip(BookedTrip, BookedTrip.BookedPartialTripLineId));

            return new StringContent(request.ToString(), Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// Returns the position of the first leg that is not individual transport and whose line id
        /// matches BookedPartialTripLineId. With no match the result is 1, not -1. Examples: walk,
        /// bus, walk with the bus booked gives 1; bus, tram with the tram booked also gives 1.
        /// </summary>
        private int GetBookingLegIndex()
        {
            for (int i = 0; i < BookedTrip.OriginalTrip.PartialTripCount; i++)
            {
                PartialTrip partialTrip = BookedTrip.OriginalTrip.PartialTrips[i];
                // The individual-transport test comes first, so Line.EfaLineID is never read for
                // those legs.
                if (!partialTrip.IsIndividualTransport && partialTrip.Line.EfaLineID.Equals(BookedTrip.BookedPartialTripLineId))
                {
                    return i;
                }
            }
            return 1;
        }

        protected override void HandleResponse()
        {
            var reader = new StreamReader(InputStream);
            string replyStr = reader.ReadToEnd();
            reader.Dispose();
            
            // The comparison is exact and case-sensitive, so a reply of True, or true followed by
            // a newline, gets no callback. Any other reply is not reported at all.
            if ("true".Equals(replyStr))
            {
                if (IsActive)
                {
                    if (HttpListener != null)
                        HttpListener.OnResponseReceived(this);
                }
            }                       
        }
    }
}
