/*
 * Declares sharing text with a trip as context, or sending content by email to one address.
 */
using Com.Evletro.Common.Efa.Basic;

namespace Com.Evletro.Common.Sharing
{
    public interface ISharingService
    {
        void ShareText(string title, string text, Trip tripContext);
        void ShareViaEmail(string adress, string subject, string content);
    }
}
