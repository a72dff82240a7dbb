/*
 * Finds drawable resources by name in the ImageHelper.ANDROID_PACKAGE package through the current
 * activity's resources. IconExists only reports whether the name resolves. GetImageAsByteArray
 * loads the drawable's bitmap and re-encodes it as PNG bytes.
 */
using Android.App;
using Android.Graphics.Drawables;
using Android.Util;
using Com.Evletro.Common.Droid;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util.Helpers;
using Java.Nio;
using System.IO;
using Xamarin.Forms;

namespace Com.Evletro.Common.Droid.Util
{
    public class AndroidImageHelperUtils : Com.Evletro.Common.Util.Helpers.IImageHelperUtils
    {
        public bool IconExists(string filename)
        {
            var activity = (CommonApplication.ActivityContext as Activity);

            // With no current activity, no resource lookup is possible and the icon counts as
            // missing.
            if(activity == null)
            {
                return false;
            }

            // The full "package:drawable/name" form carries the type and package, so both
            // remaining arguments are null. GetIdentifier returns 0 when nothing matches.
            int resID = activity.Resources.GetIdentifier(Com.Evletro.Common.Util.Helpers.ImageHelper.ANDROID_PACKAGE + ":drawable/" + filename, null, null);

            if (resID == 0)
            {
                return false;
            }

            return true;
        }

        public byte[] GetImageAsByteArray(string filename)
        {
            var activity = (CommonApplication.ActivityContext as Activity);

            int resID = activity.Resources.GetIdentifier(ImageHelper.ANDROID_PACKAGE + ":drawable/" + filename, null, null);

            // Assumes the name resolves, which IconExists can check first, and that the resource
            // is a bitmap drawable rather than, for example, a vector.
            var bitmap = (activity.Resources.GetDrawable(resID) as BitmapDrawable).Bitmap;
            var imageBytes = new MemoryStream();
            // PNG is lossless, so the quality value 100 has no effect here.
            bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, imageBytes);
            return imageBytes.ToArray();
        }

    }
}
