/*
 * Base activity that turns Android callbacks into events and tasks for shared code. Subclasses
 * call InvokeOnPermissionResult to raise OnPermissionResult with a granted flag, and
 * InvokeOnActivityResult to forward results to OnActivityResultEvent. Gallery results with
 * PickImageId complete PickImageTaskCompletionSource with an opened stream, or with null.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Com.Evletro.Common.Droid.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Com.Evletro.Common.Droid
{
    public class EvletroActivity : FormsAppCompatActivity
    {
        public const int REQUESTCODE_TICKETINGFINISHED = 176;
        public const int REQUESTCODE_TICKETINGFINISHED2 = 177;
        public TaskCompletionSource<Stream> PickImageTaskCompletionSource { get; set; }
        public event EventHandler<KeyValuePair<string, bool>> OnPermissionResult;
        /// <summary>
        /// Handlers return whether they handled the result.
        /// </summary>
        public delegate bool OnActivityResultHandler(int requestCode, Result resultCode, Intent data);
        public event OnActivityResultHandler OnActivityResultEvent;
        
        protected void InvokeOnPermissionResult(string permission, Permission grantResult)
        {
            var pair = new KeyValuePair<string, bool>(permission, grantResult == Permission.Granted);
            OnPermissionResult?.Invoke(this, pair);
        }

        protected bool InvokeOnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // With several subscribers, the multicast call returns only the last handler's value.
            // It returns false when there are none.
            if (OnActivityResultEvent != null) return OnActivityResultEvent(requestCode, resultCode, data);
            return false;
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent intent)
        {
            base.OnActivityResult(requestCode, resultCode, intent);
            if (requestCode == AndroidGalleryHelper.PickImageId)
            {
                // Precondition: AndroidGalleryHelper has already created
                // PickImageTaskCompletionSource. The caller owns and must close the returned
                // stream.
                if ((int)resultCode == (int)Result.Ok && intent != null)
                {
                    Android.Net.Uri uri = intent.Data;
                    Stream stream = ContentResolver.OpenInputStream(uri);
                    PickImageTaskCompletionSource.SetResult(stream);
                }
                else
                {
                    // Cancellation or a missing intent completes the task with null rather than an
                    // exception.
                    PickImageTaskCompletionSource.SetResult(null);
                }
            }
        }
    }
}
