/*
 * Cross-platform camera view that passes start and stop requests to an attached
 * ICameraViewRenderer, exposes the camera choice as a bindable property, and reports errors
 * through the Error event.
 */
using System;
using Xamarin.Forms;

namespace Com.Evletro.Common.Views
{
    public class CameraView : View
    {

        public static readonly BindableProperty CameraProperty =
            BindableProperty.Create("Camera", typeof(CameraOptions), typeof(CameraView), CameraOptions.Rear);

        public CameraOptions Camera
        {
            get => (CameraOptions)GetValue(CameraProperty); 
            set => SetValue(CameraProperty, value);
        }

        /// <summary>
        /// Settable from outside but readable only by subclasses; while it is null, StartCamera and
        /// StopCamera do nothing.
        /// </summary>
        public ICameraViewRenderer CameraViewRenderer { protected get; set; }

        public event EventHandler<string> Error;

        public void StartCamera() 
            => CameraViewRenderer?.StartCamera();

        public void StopCamera() 
            => CameraViewRenderer?.StopCamera();

        public void InvokeError(string message) 
            => Error?.Invoke(this, message);
    }
}
