// Stand-in for SkiaSharp.Views.Forms.SKBitmapImageSource: an image source made from an SKBitmap,
// read by Xamarin.Forms as a stream of the bitmap encoded as PNG.
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public sealed class SKBitmapImageSource : StreamImageSource
    {
        public SKBitmapImageSource(SKBitmap bitmap)
        {
            Bitmap = bitmap;
            Stream = token => Task.FromResult<Stream>(new MemoryStream(EncodePng()));
        }

        public SKBitmap Bitmap { get; }

        private byte[] EncodePng()
        {
            using (SKImage image = SKImage.FromBitmap(Bitmap))
            using (SKData data = image.Encode(SKEncodedImageFormat.Png, 100))
            {
                return data.ToArray();
            }
        }

        public static implicit operator SKBitmapImageSource(SKBitmap bitmap) => new SKBitmapImageSource(bitmap);
    }
}
