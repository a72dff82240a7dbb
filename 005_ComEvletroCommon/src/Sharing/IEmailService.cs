/*
 * Declares sending an email whose recipients, subject and copies default to null.
 */
namespace Com.Evletro.Common.Sharing
{
    public interface IEmailService
    {
        void SendEmail(string body, string[] to = null, string subject = null, string[] cc = null);
    }
}
