using Android.Content;
using Android.Views;
using Camera = Android.Hardware.Camera;

namespace Com.Evletro.Common.Droid.ViewRenderers
{
    /// <summary>
    /// The native view of a CameraView: it holds the opened camera and whether its preview runs.
    /// </summary>
    public class CameraPreview : ViewGroup
    {
        public CameraPreview(Context context) : base(context)
        {
        }

        public Camera Preview { get; set; }

        public bool IsPreviewing { get; set; }
    }
}
