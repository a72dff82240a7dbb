/*
 * Result of creating one or more reports: the shared error code and message plus the ReportId from
 * the reply, which stays 0 unless the reply carries a non-null ReportId.
 */
namespace Com.Evletro.Common.Efa.MobileCommunity.Basic
{
    public class CreateReportResponse : MCResponse
    {
        public int ReportId { get; set; }

        public CreateReportResponse() : base() { }

        public CreateReportResponse(int errorCode, string errorMessage) : base(errorCode, errorMessage) { }

        public override string ToString()
        {
            return "(ReportId=" + ReportId + ", ErrorCode=" + ErrorCode + ", ErrorMessage=" + ErrorMessage + ")";
        }
    }
}
