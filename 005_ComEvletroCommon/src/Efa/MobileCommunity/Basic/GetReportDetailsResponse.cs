/*
 * Result of a report-details lookup: Report stays null unless GetReportDetailsRequest attaches a
 * parsed report, and ToString prints only whether one is present, not its contents.
 */
namespace Com.Evletro.Common.Efa.MobileCommunity.Basic
{
    public class GetReportDetailsResponse : MCResponse
    {

        public GetReportDetailsResponse() : base() { }

        public GetReportDetailsResponse(int errorCode, string errorMessage) : base(errorCode, errorMessage) { }

        public Report Report { get; set; }

        public override string ToString()
        {
            return "(ErrorCode=" + ErrorCode + ", ErrorMessage=" + ErrorMessage + ", Report available:" + (Report != null) + ")";
        }
    }
}
