/*
 * Reports Android device and app facts behind the shared IDeviceAndAppInfo contract by reading
 * build properties, the display metrics of the current Forms activity and the package info of the
 * running app. Each property queries the platform again on every read, so values follow whatever
 * activity is current. Nothing is cached except the static URI scheme, which startup code must
 * assign before UriScheme is read.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Com.Evletro.Common.Util;
using System;
using Xamarin.Forms;

namespace Com.Evletro.Common.Droid.Util
{
    public class AndroidDeviceAndAppInfo : IDeviceAndAppInfo
    {
        /// <summary>
        /// Static and unassigned here, so UriScheme yields null until it is set; all instances
        /// share the value.
        /// </summary>
        public static string AppUriScheme;

        public string OSVersion => Build.VERSION.Release;
        public string OSVersionCode => Build.VERSION.Sdk;

        /// <summary>
        /// Density is the factor from density-independent units to physical pixels, e.g. 3.0 where
        /// one unit spans three pixels; it falls back to 1 when Forms.Context is not an Activity,
        /// leaving pixel values unscaled.
        /// </summary>
        public float PixelDensity
        {
            get
            {
                var activity = Forms.Context as Activity;

                if (activity == null) return 1f;

                var metrics = activity.Resources.DisplayMetrics;

                return metrics.Density;
            }
        }

        public float ScreenHeight_Native
        {
            get
            {
                var activity = Forms.Context as Activity;

                var metrics = activity.Resources.DisplayMetrics;

                return metrics.HeightPixels;
            }
        }

        public float ScreenWidth_Native
        {
            get
            {
                var activity = Forms.Context as Activity;

                var metrics = activity.Resources.DisplayMetrics;

                return metrics.WidthPixels;
            }
        }

        /// <summary>
        /// Height in Xamarin.Forms units: physical pixels divided by PixelDensity, e.g. 1920 px at
        /// density 3.0 gives 640.
        /// </summary>
        public float ScreenHeight_XF
        {
            get
            {
                var activity = Forms.Context as Activity;

                var metrics = activity.Resources.DisplayMetrics;

                return metrics.HeightPixels / PixelDensity;
            }
        }

        public float ScreenWidth_XF
        {
            get
            {
                var activity = Forms.Context as Activity;

                var metrics = activity.Resources.DisplayMetrics;

                return metrics.WidthPixels / PixelDensity;
            }
        }

        /// <summary>
        /// Reads the integer version code of this app's own package from the package manager and
        /// returns it as decimal text.
        /// </summary>
        public string VersionCode
        {
            get
            {
                var context = Forms.Context.ApplicationContext;

                return Convert.ToString(context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionCode);
            }
        }

        public string VersionName
        {
            get
            {
                var context = Forms.Context.ApplicationContext;

                return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
            }
        }

        public string UriScheme => AppUriScheme;

        public float Xdpi
        {
            get
            {
                var activity = Forms.Context as Activity;

                var metrics = activity.Resources.DisplayMetrics;

                return metrics.Xdpi;
            }
        }

        public float Ydpi
        {
            get
            {
                var activity = Forms.Context as Activity;

                var metrics = activity.Resources.DisplayMetrics;

                return metrics.Ydpi;
            }
        }

        /// <summary>
        /// Looks up the system dimension resource status_bar_height in the android package.
        /// GetIdentifier yields 0 when no such resource exists, and the height is then reported as
        /// 0. The result is in physical pixels, not Forms units.
        /// </summary>
        public float StatusBarHeight
        {
            get
            {
                var activity = Forms.Context as Activity;

                int resourceId = activity.Resources.GetIdentifier("status_bar_height", "dimen", "android");

                if (resourceId > 0)
                {
                   return activity.Resources.GetDimensionPixelSize(resourceId);
                }

                return 0;
            }
        }

        public string DeviceName => Build.Manufacturer + " " + Build.Model;

        /// <summary>
        /// Fixed values: this implementation reports no notch and no bottom safe area, with a
        /// margin of 0.
        /// </summary>
        public bool HasNotch => false;

        public bool HasBottomSafeArea => false;

        public float BottomSafeAreaMargin => 0;
    }
}
