/*
 * Starts another Android app by package name, or opens its store listing through a market: URI
 * when the package has no launch intent. It also opens arbitrary URIs through Xamarin.Forms. The
 * package-based Launch stores its outcome in ErrorOpenApp, which Error returns afterwards. The URI
 * overload returns its outcome directly and leaves that flag untouched.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Net;
using Com.Evletro.Common.Util;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;
using App = Xamarin.Forms.Application;
using Forms = Xamarin.Forms.Forms;

namespace Com.Evletro.Common.Droid.Common.Util
{
    public class AndroidOpenExternalApp : Activity, IOpenExternalApp
    {
        bool ErrorOpenApp { get; set; }
        
        public bool Error()
        {
            return ErrorOpenApp;
        }

        public Task<bool> CheckExternalAppIsInstalled(string intentAction, string packageName)
        {
            // intentAction is not used. A package counts as installed when the package manager
            // returns a launch intent for it, and the task is already complete when returned.
            return Task.FromResult(Application.Context.PackageManager.GetLaunchIntentForPackage(packageName) != null);
        }

        public Task<bool> Launch(string intentAction, string packageName, Dictionary<string, string> addParameter, string className)
        {
            try
            {
                var intent = Application.Context.PackageManager.GetLaunchIntentForPackage(packageName);
                if (intent != null)
                {
                    var startIntent = new Intent();
                    // A given action replaces the launch intent with a new intent carrying only
                    // that action. In that case the launch intent only serves to confirm that the
                    // package exists.
                    if (intentAction != null)
                    {
                        startIntent = new Intent(intentAction);
                    }
                    else
                    {
                        startIntent = intent;
                    }


                    // A class name targets that exact component; without one, SetPackage limits
                    // intent resolution to the given package.
                    if (className != null)
                    {
                        startIntent.SetClassName(packageName, className);
                    }

                    else{
                        startIntent.SetPackage(packageName);
                    }

                    startIntent.AddFlags(ActivityFlags.NewTask);

                    if (addParameter != null && addParameter.Count > 0)
                    {
                        foreach (KeyValuePair<string, string> item in addParameter)
                        {
                            startIntent.PutExtra(item.Key, item.Value);
                        }
                    }

                    Forms.Context.StartActivity(startIntent);
                }
                else
                {
                    intent = new Intent(Intent.ActionView);
                    intent.AddFlags(ActivityFlags.NewTask);
                    intent.SetData(Android.Net.Uri.Parse("market://details?id=" + packageName));
                    Forms.Context.StartActivity(intent);
                }

                ErrorOpenApp = false;
                
                return Task.FromResult(true);
            }
            catch (Exception)
            {
                // Any failure, such as no activity matching the intent or no store app able to
                // handle the market: URI, is caught and reported as false.
                ErrorOpenApp = true;
                return Task.FromResult(false);
            }
        }

        /// <summary>
        /// Returns false when the string is not an absolute URI, because the System.Uri constructor
        /// throws, or when OpenUri fails.
        /// </summary>
        public bool Launch(string uri)
        {
            var isWorking = true;

            try
            {
                Xamarin.Forms.Device.OpenUri(new System.Uri(uri));
            }
            catch (Exception)
            {
                isWorking = false;
            }

            return isWorking;
        }
    }
}
