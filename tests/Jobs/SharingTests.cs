using System.IO;
using System.Runtime.InteropServices;
using SkiaSharp;
using Xunit;
using ZXing;
using ZXing.Common;
using static Tests.Start.StartTests;

namespace Tests.Jobs
{
    /// <summary>
    /// Renting shared bikes on the started app: signed in to the sharing operator, a vehicle
    /// number typed at the map's QR scan is booked once the terms are accepted; the camera then
    /// sees a code that names no vehicle, which is refused, and right after it the code of another
    /// bike, which is rented too; the sharing overview lists both rentals, and one is paused.
    /// </summary>
    public class SharingTests
    {
        [Fact]
        public void RentsVehiclesByTheirNumberAndCodeAndPausesARental()
        {
            string unknown = QRCodeImage("https://elbrad.example/hilfe");
            string bike = QRCodeImage("https://elbrad.example/rad/B-21");
            try
            {
                string screen = RunHost("menu", "tap Sidebar_ModeSharingOverview", "", "tap MODESHARING_LOGIN", "", "", "tap link: Anmelden", "",
                    "back", "menu", "tap Sidebar_InteractiveMap", "", "tap ModeSharing_ScanQRCode", "", "type 1 B-12", "tap 2", "", "",
                    "tap switch", "tap MODESHARING_BOOK", "", "tap Confirm",
                    "menu", "tap Sidebar_InteractiveMap", "", "tap ModeSharing_ScanQRCode", "camera " + unknown, "", "",
                    "camera " + bike, "tap 1", "", "", "tap switch", "tap MODESHARING_BOOK", "", "tap Confirm",
                    "menu", "tap Sidebar_ModeSharingOverview", "", "", "tap MODESHARING_PAUSERENTAL", "", "tap Confirm", "", "quit");

                Assert.DoesNotContain("[crash]", screen);
                Assert.Contains("ModeSharing_Invalid_QRCode", screen);
                string rentals = screen.Substring(screen.LastIndexOf("[ModeSharingOverviewPage]"));
                Assert.Contains("B-12", rentals);
                Assert.Contains("B-21", rentals);
                Assert.Contains("ElbRad Hauptbahnhof", rentals);
                Assert.Contains("MODESHARING_UNPAUSERENTAL", rentals);
            }
            finally
            {
                File.Delete(unknown);
                File.Delete(bike);
            }
        }

        /// <summary>A picture of the QR code of the text, as a camera would see it.</summary>
        private static string QRCodeImage(string text)
        {
            var writer = new BarcodeWriterPixelData { Format = BarcodeFormat.QR_CODE, Options = new EncodingOptions { Width = 300, Height = 300, Margin = 4 } };
            var pixels = writer.Write(text);
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".png");
            using (var bitmap = new SKBitmap(new SKImageInfo(pixels.Width, pixels.Height, SKColorType.Bgra8888, SKAlphaType.Premul)))
            {
                Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
                using (var png = bitmap.Encode(SKEncodedImageFormat.Png, 100))
                    File.WriteAllBytes(file, png.ToArray());
            }
            return file;
        }
    }
}
