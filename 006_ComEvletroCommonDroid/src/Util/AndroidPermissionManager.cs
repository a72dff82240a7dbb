using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Com.Evletro.Common.Droid.Util
{
    /// <summary>
    /// Checks and requests Android runtime permissions for an EvletroPermission and turns the
    /// activity's permission callback into an awaitable result. An empty permission name counts as
    /// granted. The name "Notification" is special: Android 13 and later request
    /// POST_NOTIFICATIONS, while earlier versions only check whether notifications are enabled and
    /// show an information dialog if not. A request attaches a one-shot handler to
    /// EvletroActivity.OnPermissionResult, calls RequestPermissions on the main thread and awaits
    /// the handler. The current Forms context must be an EvletroActivity whose permission callback
    /// raises that event.
    /// </summary>
    public class AndroidPermissionManager : Com.Evletro.Common.Util.IPermissionManager
    {
        public event EventHandler<KeyValuePair<string, bool>> OnPermissionResult;

        public const int REQUEST_ID_MULTIPLE_PERMISSIONS = 4;
        public const int REQUEST_ID_SINGLE_PERMISSION = 5;

        private EvletroActivity _activity;

        public async Task<bool> CheckAndAskForPermission(EvletroPermission permission)
        {
            if (string.IsNullOrEmpty(permission.AndroidPermission))
            {
                return true;
            }

            if ("Notification".Equals(permission.AndroidPermission))
            {
                // This is the Android release number, so 13 is the first release that has the
                // notification runtime permission.
                if (DeviceInfo.Version.Major >= 13)
                {
                    // Recursion with the real permission name sends it through the normal request
                    // path below.
                    return await CheckAndAskForPermission(new EvletroPermission("android.permission.POST_NOTIFICATIONS", null, null, permission.RationaleTextId));
                }
                else
                {
                    return CheckForNotificationPermission();
                }                
            }

            // The cast throws if the current context is not an EvletroActivity.
            _activity = (EvletroActivity)Forms.Context;

            if (ContextCompat.CheckSelfPermission(_activity, permission.AndroidPermission) == Permission.Granted)
            {
                return true;
            }
            else
            {
                // Completes only when the activity raises OnPermissionResult. If that event never
                // fires, the await never finishes.
                var tcs = new TaskCompletionSource<bool>();

                MainThreadHelper.InvokeOnMainThread(() => {
                    EventHandler<KeyValuePair<string, bool>> handler = null;
                    // The handler removes itself on its first call, so each request consumes one
                    // result. It does not compare pair.Key, so whichever result arrives first
                    // completes this request.
                    handler = (sender, pair) =>
                    {
                        _activity.OnPermissionResult -= handler;
                        OnPermissionResult?.Invoke(sender, pair);
                        tcs.SetResult(pair.Value);
                    };

                    _activity.OnPermissionResult += handler;
                    _activity.RequestPermissions(new string[] { permission.AndroidPermission }, REQUEST_ID_SINGLE_PERMISSION);
                });               

                // The result is true only when the activity reported the permission as granted.
                return await tcs.Task;
            }
        }

        /// <summary>
        /// Only checks the current state without asking the user. It also caches the activity for
        /// later use by OpenPermissionSettings.
        /// </summary>
        public async Task<bool> HasPermission(EvletroPermission permission)
        {
            if (string.IsNullOrEmpty(permission.AndroidPermission))
            {
                return true;
            }

            var activity = Forms.Context as EvletroActivity;
            if (activity != null)
            {
                _activity = activity;
            }

            // Unlike CheckAndAskForPermission, the "Notification" name gets no special handling
            // here.
            if (ContextCompat.CheckSelfPermission(Forms.Context, permission.AndroidPermission) == Permission.Granted)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool CheckForNotificationPermission()
        {
            try
            {
                var hasPermission = NotificationManagerCompat.From(Android.App.Application.Context).AreNotificationsEnabled();

                // The dialog is only informational; its OK button just closes it.
                if (!hasPermission)
                {
                    MainThreadHelper.InvokeOnMainThread(() => {
                        AlertDialog.Builder builder = new AlertDialog.Builder(Xamarin.Forms.Forms.Context);
                        builder.SetTitle(Com.Evletro.Common.I18n.I18n.Get("Information"));
                        builder.SetMessage(Com.Evletro.Common.I18n.I18n.Get("PermissionDenied_Description_Notification"));

                        builder.SetPositiveButton(Com.Evletro.Common.I18n.I18n.Get("Ok"), delegate (object c, DialogClickEventArgs ev)
                        {
                            return;
                        });

                        builder.Show();
                    });
                }
                // Returns at once; the dialog is posted to the main thread and shown afterwards.
                return hasPermission;
            }
            catch (Exception)
            {
                // Any exception while checking counts as granted, so a failed check never blocks
                // the caller.
                return true;
            }            
        }

        /// <summary>
        /// Opens this app's details screen in system settings. NewTask is required because the
        /// activity is started from the application context rather than an activity.
        /// </summary>
        public void OpenPermissionSettings()
        {
            _activity = (EvletroActivity)Xamarin.Forms.Forms.Context;
            Intent intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
            intent.AddFlags(ActivityFlags.NewTask);
            Android.Net.Uri uri = Android.Net.Uri.FromParts("package", _activity.PackageName, null);
            intent.SetData(uri);
            Android.App.Application.Context.StartActivity(intent);
        }
    }
}
