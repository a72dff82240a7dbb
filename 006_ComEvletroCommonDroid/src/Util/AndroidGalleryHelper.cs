/*
 * Starts a chooser for any image content and returns a task that EvletroActivity.OnActivityResult
 * completes with the picked stream, or null.
 */
using Android.App;
using Android.Content;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util.Helpers;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Com.Evletro.Common.Droid.Util
{
    public class AndroidGalleryHelper : Com.Evletro.Common.Util.Helpers.IGalleryHelper
    {
        public static readonly int PickImageId = 1000;

        public Task<Stream> GetImageStreamFromGalleryAsync()
        {
            // PickImageId must match the check in EvletroActivity.OnActivityResult, which completes
            // this task.
            var activity = (Forms.Context as EvletroActivity);
            Intent pickIntent = new Intent();
            pickIntent.SetType("image/*");
            pickIntent.SetAction(Intent.ActionGetContent);
            activity.StartActivityForResult(Intent.CreateChooser(pickIntent, Com.Evletro.Common.I18n.I18n.Get("IconSelectorView_OpenGallery")), PickImageId);

            // Each call replaces the previous completion source, so only the most recent request
            // can be completed.
            activity.PickImageTaskCompletionSource = new TaskCompletionSource<Stream>();
            return activity.PickImageTaskCompletionSource.Task;
        }
    }
}
