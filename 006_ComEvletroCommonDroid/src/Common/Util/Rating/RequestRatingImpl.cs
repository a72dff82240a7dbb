/*
 * Sends the user to this app's store page so they can rate it. RequestRating calls
 * OpenStoreReviewPage, which builds view intents with GetRateIntent from the app's own package
 * name and starts them through the Forms context.
 */
using System;
using Android.Content;
using Android.OS;
using Com.Evletro.Common.Util.Rating;
using Xamarin.Forms.Internals;
using Forms = Xamarin.Forms.Forms;

namespace Com.Evletro.Common.Droid.Common.Util.Rating
{
    public class RequestRatingImpl : IRequestRating
    {
        public void RequestRating()
        {
            OpenStoreReviewPage();
        }

        Intent GetRateIntent(string url)
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
            intent.AddFlags(ActivityFlags.NoHistory);
            intent.AddFlags(ActivityFlags.MultipleTask);
            // From Lollipop on the intent gets NewDocument; on older versions it gets
            // ClearWhenTaskReset instead.
            if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.Lollipop)
            {
                 intent.AddFlags(ActivityFlags.NewDocument);
            }
            else
            {
                intent.AddFlags(ActivityFlags.ClearWhenTaskReset);
            }
            intent.SetFlags(ActivityFlags.ClearTop);
            intent.SetFlags(ActivityFlags.NewTask);
            return intent;
        }

        public void OpenStoreReviewPage()
        {
            string packageName = Android.App.Application.Context.PackageName;
            // Firstly try to open native app with market
            string url = "market://details?id=" + packageName;
            // When no app handles market: URIs, StartActivity throws, and that exception triggers
            // the https attempt. A failure of the second attempt is ignored, so the caller
            // receives no signal either way.
            try
            {
                Intent intent = GetRateIntent(url);
                Forms.Context.StartActivity(intent);
            }
            catch (Exception e)
            {
                // Secondly open it in the browser
                url = "https://play.google.com/store/apps/details?id=" + packageName;
                try
                {
                    Intent intent = GetRateIntent(url);
                    Forms.Context.StartActivity(intent);
                }
                catch (Exception ex)
                {
                }
            }
        }
    }
}
