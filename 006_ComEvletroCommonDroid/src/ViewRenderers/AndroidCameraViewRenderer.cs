/*
 * Connects a Forms CameraView to a native CameraPreview and opens the Android camera into it. When
 * an element is attached, the renderer creates the preview, opens the camera and registers itself
 * on the view, so the shared view code can call StartCamera and StopCamera. Those methods switch
 * only the preview on and off through the IsPreviewing flag, and Dispose releases the camera.
 */
using System;
using Android.Content;
using Android.Hardware;
using Android.Views;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Java.Interop;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Camera = Android.Hardware.Camera;

namespace Com.Evletro.Common.Droid.ViewRenderers
{
    /// <summary>
    /// Renderer für den Camera View
    /// </summary>
    public class AndroidCameraViewRenderer : ViewRenderer<CameraView, CameraPreview>, ICameraViewRenderer
    {
        /// <summary>
        /// Created lazily by InitCamera and also installed as Control, so both names reach the same
        /// preview until Dispose clears this field.
        /// </summary>
        CameraPreview _cameraPreview;
        /// <summary>
        /// Left at 0 here, so Camera.Open always opens camera id 0.
        /// </summary>
        int _cameraId;
        /// <summary>
        /// Kept so InitCamera can report an open failure back to the Forms view.
        /// </summary>
        CameraView _xfCameraView;
        
        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="context"></param>
        public AndroidCameraViewRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Änderungen an den nativen elementen einer Ansicht zur Laufzeit.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<CameraView> e)
        {
            base.OnElementChanged(e);

            // The old view loses its renderer reference, so it can no longer call a renderer that
            // is being replaced.
            if (e.OldElement != null)
            {
                ((CameraView) e.OldElement).CameraViewRenderer = null;
            }

            if (e.NewElement != null)
            {
                // This has to be set before InitCamera, because InitCamera's error path calls
                // InvokeError on it.
                _xfCameraView = (e.NewElement as CameraView);
                
                InitCamera ();

                // Registered only after the camera has been opened, so the view gets a renderer
                // whose preview already exists.
                _xfCameraView.CameraViewRenderer = this;
            }
        }
        
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Releasing the camera frees it for other apps; the preview field is then cleared
                // so StartCamera would build a new one.
                if (Control.Preview != null)
                {
                    Control.Preview.Release();
                }
                _cameraPreview = null;
            }

            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Methode zum Starten der Kamera.
        /// </summary>
        public void StartCamera()
        {
            // After Dispose, or before any element is attached, this rebuilds the preview and
            // reopens the camera.
            if (_cameraPreview == null) {
                InitCamera ();
            }

            // The flag makes repeated calls harmless, and it is set even when Preview is null
            // because opening the camera failed.
            if (!_cameraPreview.IsPreviewing) {
                if (_cameraPreview.Preview != null)
                    _cameraPreview.Preview.StartPreview ();
                _cameraPreview.IsPreviewing = true;
            }
        }

        private void InitCamera()
        {
            if (_cameraPreview == null)
            {
                _cameraPreview = new CameraPreview (Context);
                SetNativeControl (_cameraPreview);
            }
            
            try {
                // Camera.Open throws when the camera is busy or cannot be reached; in that case
                // Preview keeps its previous value.
                Control.Preview = Camera.Open (_cameraId);
            } catch (Exception ex) {
                EvletroLogger.e("Failed to open camera. Maybe the camera is in use by another process?", ex);
                // The failure is logged and passed to the view as a translated message instead of
                // being rethrown.
                _xfCameraView.InvokeError(Com.Evletro.Common.I18n.I18n.Get("Error_Camera_InUse"));
            }
        }

        /// <summary>
        /// Methode zum Stopen der Kamera. Stopt nur die Preview
        /// </summary>
        public void StopCamera()
        {
            // With no preview or no running preview, this does nothing; the camera stays open and
            // is released only in Dispose.
            if (_cameraPreview != null)
            {
                if (_cameraPreview.IsPreviewing) {
                    if (_cameraPreview.Preview != null)
                        _cameraPreview.Preview.StopPreview ();
                    _cameraPreview.IsPreviewing = false;
                }
            }
        }
    }
}
