/*
 * Looks up the park object at one point. GenerateUrl chooses how to name the point, adds the bike
 * and ride flag and the customizer's parameters, and hands the result to ParkObjectUrls.Build. The
 * answer is parsed as in MultiParkObjectRequest, into a list that is emptied at each parse start;
 * Odv exposes the first place, and the listener is told only while the request is active.
 */
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Http.Coord;
using Com.Evletro.Common.Efa.Http.ParkObject;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Common.Efa.Http.ParkingObject
{
    /// <summary>
    /// Loads the park object at a point of a trip or map (XML_PARKOBJ_REQUEST): by the point's
    /// global id, by its foreign key, or as the journey planner names the point otherwise.
    /// BikeRideSearchMode asks for bike and ride places. Odv is the first place of the answer.
    /// </summary>
    public class ParkObjectRequest : HttpGetRequest, IEFAResponseListener
    {
        private readonly Odv _point;
        private readonly List<Odv> _odvs = new List<Odv>();

        public bool UseGlobalID { get; set; }

        public bool UseForeignKey { get; set; }

        public bool BikeRideSearchMode { get; set; }

        public Odv Odv
        {
            // This is null before any answer arrives, while a new answer is parsing, and when the
            // answer holds no place.
            get { return _odvs.Count > 0 ? _odvs[0] : null; }
        }

        public ParkObjectRequest(Odv point, IHttpListener listener)
        {
            _point = point;
            HttpListener = listener;
            EFAResponseHandler = new CoordResponseHandler(_odvs);
            EFAResponseHandler.Listener = this;
        }

        protected override string GenerateUrl()
        {
            AppConfig.EfaConfig config = EfaConfig ?? ProfileManager.Instance.GetActiveEfa();
            string selection;
            // The foreign key wins over the global id, and a flag whose value is empty falls
            // through. For example, UseForeignKey with no key plus UseGlobalID with a global id
            // sends name_po=<global id>&type_po=any.
            if (UseForeignKey && !string.IsNullOrEmpty(_point.ForeignKey))
            {
                selection = "foreignKey_po=" + URLEncoder.Encode(_point.ForeignKey, config.URLEncoding);
            }
            else if (UseGlobalID && !string.IsNullOrEmpty(_point.AdditionalStopInfo?.GlobalId))
            {
                selection = "name_po=" + URLEncoder.Encode(_point.AdditionalStopInfo.GlobalId, config.URLEncoding) + "&type_po=any";
            }
            else
            {
                // When neither flag applies, the point names itself through its own parameters
                // with the po suffix.
                selection = _point.GetParameterString("po");
            }
            if (BikeRideSearchMode)
            {
                // This is appended whichever way the point was named.
                selection += "&bikeRide=1";
            }
            string custom = AppConfig.Instance.Request_Customizer.HandleCustomParkObjectParameters(AdditionalParameters);
            if (!string.IsNullOrEmpty(custom))
            {
                // TrimStart stops a leading "&" from the customizer from producing "&&".
                selection += "&" + custom.TrimStart('&');
            }
            return ParkObjectUrls.Build(config, selection, GenerateAdditionalParameterString());
        }

        public void OnNewObjectParsed(AbstractEFAResponseHandler parser, object newObject)
        {
            HttpListener?.OnContentUpdate(this, newObject);
        }

        public void OnParsingStarting()
        {
            _odvs.Clear();
        }

        protected override void HandleResponse()
        {
            // An aborted request is ignored here, so only the latest Start reports back.
            if (!IsActive) return;
            HttpListener?.OnResponseReceived(this);
        }

        public void Start()
        {
            if (IsActive)
            {
                Abort();
            }
            IsNoCache = true;
            Request();
        }
    }
}
