/*
 * Sends a header-only HEAD request to the listproducts URL with no extra headers. It finishes on
 * both paths and never calls RequestFailed. The error path also calls ReadDateHeader after the
 * base error handling, which the success path does not do itself.
 */
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Requests
{
    public class EvletroTicketingHeadRequest : AbstractEvletroTicketingRequest
    {
        protected override string LogTag => "EvletroTicketingHeadRequest";

        public EvletroTicketingHeadRequest() : base()
        {
        }

        protected override string GenerateUrl()
        {
            return AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_BaseUrl +
                   "/rest/" + AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_VU_System +
                   "/" + AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_API_Version +
                   "/evletro/listproducts";
        }

        public override void StartRequest()
        {
            RequestHead(null);
        }

        protected override void HandleError()
        {
            base.HandleError();

            // Called after base.HandleError and before RequestFinished; only the error path calls
            // it here.
            ReadDateHeader();

            RequestFinished();
        }

        protected override void HandleResponse()
        {
            base.HandleResponse();

            RequestFinished();
        }
    }
}
