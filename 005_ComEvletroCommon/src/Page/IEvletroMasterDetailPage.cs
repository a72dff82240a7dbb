/*
 * Declares a master-detail page that can reset its master page and refresh its flow direction.
 */
namespace Com.Evletro.Common.Page
{
    public interface IEvletroMasterDetailPage
    {
        void ResetMasterPage();
        void UpdateFlowDirection();
    }
}
