/*
 * Checks for an email app and composes an outgoing message intent with recipients, subject, body
 * and file attachments. Attachments are shared as FileProvider content URIs under the authority
 * "<package>.fileprovider", which must be declared by the app. The message is launched through a
 * chooser with EMAIL_REQUEST_ID. Any failure while building or starting it is logged, and the
 * caller is not told.
 */
using Android.App;
using Android.Content;
using Android.Net;
using AndroidX.Core.Content;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Java.IO;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Com.Evletro.Common.Droid.Util
{
    public class AndroidIntentUtil : Com.Evletro.Common.Util.IIntentUtil
    {
        public static readonly int EMAIL_REQUEST_ID = 999;

        public bool CanSendEmail()
        {
            //Get a reference to the context
            Activity context = (Forms.Context as Activity);
            //Create a new sending intent type
            Intent sendIntent = new Intent(Android.Content.Intent.ActionSend);
            //Set the type of data expected
            sendIntent.SetType("message/rfc822");

            // True when at least one installed activity accepts the email MIME type.
            var resInfo = context.PackageManager.QueryIntentActivities(sendIntent, 0);
            return resInfo.Count > 0;
        }

        public void SendEmail(string[] to, string subject, string body, List<string> attachmentPaths)
        {
            try { 

                Activity context = (Forms.Context as Activity);
                Intent sendIntent = new Intent(Intent.ActionSend);
                // Two or more attachments need ActionSendMultiple. Exactly one uses plain
                // ActionSend with a single stream extra, and none sends no stream.
                if(attachmentPaths != null && attachmentPaths.Count > 1)
                {
                    sendIntent.SetAction(Intent.ActionSendMultiple);
                }
                // The intent uses text/plain rather than the rfc822 type checked in CanSendEmail,
                // so the chooser can include apps that are not email apps.
                sendIntent.SetType("text/plain");
                if (to != null && to.Length > 0)
                {
                    sendIntent.PutExtra(Intent.ExtraEmail, to);
                }
                if (subject != null)
                {
                    sendIntent.PutExtra(Intent.ExtraSubject, subject);
                }
                if (body != null)
                {
                    sendIntent.PutExtra(Intent.ExtraText, body);
                }

                if (attachmentPaths != null && attachmentPaths.Count > 1)
                {
                    var uriList = new System.Collections.Generic.List<Android.Net.Uri>();

                    // Missing or unreadable files are skipped silently. If every file is skipped,
                    // an empty list is attached.
                    foreach (var path in attachmentPaths)
                    {
                        File file = new File(path);
                        if (file.Exists() && file.CanRead())
                        {
                            // GetUriForFile throws for files outside the provider's configured
                            // paths; the catch below logs it and no chooser opens.
                            Android.Net.Uri fileUri = FileProvider.GetUriForFile(context, context.ApplicationContext.PackageName + ".fileprovider", file);
                            uriList.Add(fileUri);
                        }
                    }

                    sendIntent.PutParcelableArrayListExtra(Intent.ExtraStream, uriList.ToArray());

                } else if(attachmentPaths != null && attachmentPaths.Count == 1)
                {
                    // The single file is attached only if it exists and is readable; otherwise the
                    // message goes out without an attachment.
                    File file = new File(attachmentPaths[0]);
                    if (file.Exists() && file.CanRead())
                    {
                        Android.Net.Uri fileUri = FileProvider.GetUriForFile(context, context.ApplicationContext.PackageName + ".fileprovider", file);
                        sendIntent.PutExtra(Intent.ExtraStream, fileUri);
                    }
                }
                // The request code lets the activity recognize when the chooser returns.
                context.StartActivityForResult(Intent.CreateChooser(sendIntent, Com.Evletro.Common.I18n.I18n.Get("Intent_SendEmail")), EMAIL_REQUEST_ID);

            } catch (System.Exception e) {
                EvletroLogger.e(e);
            }
        }
    }
}
