// Stand-in for ZXing.Net.Mobile.Forms.ZXingScannerPage: a page with the overlay over the camera
// view. The stand-in device's camera sees the image file named by EVLETRO_CAMERA_IMAGE (nothing
// when unset); while the page is shown and scanning, each frame is decoded with ZXing.Net and
// every code found is raised, off the main thread, through OnScanResult. The torch reports its
// state on the console, as the other stand-in device parts do.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;
using ZXing.Common;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerPage : ContentPage
    {
        private static readonly TimeSpan FrameInterval = TimeSpan.FromMilliseconds(500);

        private readonly BarcodeReaderGeneric _reader = new BarcodeReaderGeneric();
        private CancellationTokenSource _camera;
        private bool _torchOn;

        public ZXingScannerPage(DecodingOptions options = null, View customOverlay = null)
        {
            if (options != null)
            {
                _reader.Options = options;
            }
            Content = customOverlay;
        }

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning { get; set; }

        public void ToggleTorch()
        {
            _torchOn = !_torchOn;
            Console.WriteLine("[torch] " + (_torchOn ? "on" : "off"));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsScanning = true;
            _camera = new CancellationTokenSource();
            CancellationToken token = _camera.Token;
            Task.Run(() => RunCamera(token));
        }

        protected override void OnDisappearing()
        {
            IsScanning = false;
            _camera?.Cancel();
            base.OnDisappearing();
        }

        private async Task RunCamera(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                await Task.Delay(FrameInterval).ConfigureAwait(false);
                if (!IsScanning || token.IsCancellationRequested)
                {
                    continue;
                }
                Result result = DecodeFrame();
                if (result != null)
                {
                    OnScanResult?.Invoke(result);
                }
            }
        }

        private Result DecodeFrame()
        {
            string frame = Environment.GetEnvironmentVariable("EVLETRO_CAMERA_IMAGE");
            if (string.IsNullOrEmpty(frame) || !File.Exists(frame))
            {
                return null;
            }
            using (SKBitmap decoded = SKBitmap.Decode(frame))
            {
                if (decoded == null)
                {
                    return null;
                }
                using (SKBitmap bitmap = decoded.Copy(SKColorType.Bgra8888))
                {
                    return _reader.Decode(bitmap.Bytes, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.BGRA32);
                }
            }
        }
    }
}
