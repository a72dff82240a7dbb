/*
 * Receives mobile community callbacks: a report to create, a please-wait display with cancel
 * handler and its hiding, location errors, and report send success or failure with a message.
 */
using Com.Evletro.Common.Views;

namespace Com.Evletro.Common.Util
{
    public interface IMobileCommunityListener
    {
        void CreateReport(CreateReportParameter createReportAction);
        void ShowPleaseWait(ProgressViewCancelledHandler cancelledHandler);
        void HidePleaseWait();
        void TriggerLocationError(MobileCommunityHelper.MobileCommunityLocationError locationError);
        void ReportSentSuccessfull();
        void ReportSentFailed(string errorMessage);
    }
}
