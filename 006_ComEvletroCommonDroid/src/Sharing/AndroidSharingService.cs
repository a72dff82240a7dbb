/*
 * Hands text to other apps through Android send intents shown in a chooser with a translated
 * title: either plain text to any app, or a message addressed to an email recipient.
 */
using Android.Content;
using Android.OS;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Sharing;
using Com.Evletro.Common.Util;
using Xamarin.Forms;

namespace Com.Evletro.Common.Droid.Sharing
{
    public class AndroidSharingService : ISharingService
    {
        public void ShareText(string title, string text, Trip tripContext)
        {
            Intent intent = new Intent();
            intent.SetAction(Intent.ActionSend);
            intent.PutExtra(Intent.ExtraText, text);
            // The text/plain type offers every app that accepts shared text.
            intent.SetType("text/plain");
            Context context = Forms.Context as Android.App.Activity;
            context.StartActivity(Intent.CreateChooser(intent, Com.Evletro.Common.I18n.I18n.Get("Share")));
        }


        public void ShareViaEmail(string adress, string subject, string message)
        {

            Intent emailIntent = new Intent(Intent.ActionSend);
            // The single address is wrapped in an array because the email extra expects a list of
            // recipients.
            emailIntent.PutExtra(Intent.ExtraEmail, new string[] { adress });
            emailIntent.PutExtra(Intent.ExtraSubject, subject);
            emailIntent.PutExtra(Intent.ExtraText, message);
            // The message/rfc822 type narrows the chooser mainly to email apps.
            emailIntent.SetType("message/rfc822");
            Context context = Forms.Context as Android.App.Activity;
            context.StartActivity(Intent.CreateChooser(emailIntent, Com.Evletro.Common.I18n.I18n.Get("ShareViaEmail")));
        }

    }
}
