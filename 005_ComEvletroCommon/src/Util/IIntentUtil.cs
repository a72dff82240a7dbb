/*
 * Declares sending an email with attachments given by file path, and checking whether email can be
 * sent.
 */
using System.Collections.Generic;

namespace Com.Evletro.Common.Util
{
    public interface IIntentUtil
    {
        void SendEmail(string[] mails, string subject, string body, List<string> attachmentPaths);
        bool CanSendEmail();
    }
}
