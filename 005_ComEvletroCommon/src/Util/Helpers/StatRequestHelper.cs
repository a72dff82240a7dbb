using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Http;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Profile;

namespace Com.Evletro.Common.Util.Helpers
{
    /// <summary>
    /// Tells the journey planner which trip the user looked at, for its usage statistics
    /// (XML_STAT_REQUEST): one request per public-transport leg with the line, the trip code and
    /// the stops. Only when the profile's EFA has StatRequest_Enabled; answers are not read.
    /// </summary>
    public class StatRequestHelper
    {
        private readonly Trip _trip;

        public StatRequestHelper(Trip trip)
        {
            _trip = trip;
        }

        public void StartStatRequests()
        {
            if (_trip == null || !ProfileManager.Instance.GetActiveEfa().StatRequest_Enabled)
            {
                return;
            }
            foreach (PartialTrip leg in _trip.PartialTrips)
            {
                if (leg.IsIndividualTransport || leg.Line == null)
                {
                    continue;
                }
                new StatRequest(leg).Start();
            }
        }

        private class StatRequest : EfaGetRequest
        {
            private readonly PartialTrip _leg;

            public StatRequest(PartialTrip leg)
            {
                _leg = leg;
            }

            protected override string GenerateUrl()
            {
                string url = StartUrl(null, "XML_STAT_REQUEST");
                url += "statType=trip";
                url += "&line=" + URLEncoder.Encode(_leg.Line.EfaLineID ?? "", ActiveEfa.URLEncoding);
                url += "&tripCode=" + _leg.TripCode;
                url += "&" + _leg.Origin.GetParameterString("origin");
                url += "&" + _leg.Destination.GetParameterString("destination");
                return EndUrl(url, null, null);
            }
        }
    }
}
