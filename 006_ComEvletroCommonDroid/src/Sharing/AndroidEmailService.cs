/*
 * Builds an HTML email intent and lets the user choose a mail app through a chooser.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Text;
using Com.Evletro.Common.Sharing;
using Xamarin.Forms;

namespace Com.Evletro.Common.Droid.Sharing
{
    public class AndroidEmailService : IEmailService
    {
        public void SendEmail(string body, string[] to = null, string subject = null, string[] cc = null)
        {
            var email = new Intent(Android.Content.Intent.ActionSend);

            email.SetType("text/html");

            // The to and cc addresses are merged into one recipient list, so copy recipients are
            // sent as direct recipients. The address extra is omitted when both lists are empty.
            List<string> recipients = new List<string>();
            if (to != null)
            {
                recipients.AddRange(to);
            }
            if (cc != null)
            {
                recipients.AddRange(cc);
            }
            if (recipients.Count > 0)
            {
                email.PutExtra(Android.Content.Intent.ExtraEmail, recipients.ToArray());
            }

            if (subject != null)
            {
                email.PutExtra(Intent.ExtraSubject, subject);
            }
            // The body is converted from HTML into styled text, so tags are rendered rather than
            // sent literally.
            email.PutExtra(Intent.ExtraText, Html.FromHtml(body));

            // The chooser appears even when a default mail app is set.
            Intent chooserIntent = Intent.CreateChooser(email, "Send mail...");
            Context context = Forms.Context as Android.App.Activity;
            context.StartActivity(chooserIntent);
        }
    }
}
