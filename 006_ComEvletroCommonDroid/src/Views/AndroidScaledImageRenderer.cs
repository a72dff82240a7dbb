/*
 * Loads a Forms image's source as a bitmap, scales it by the view's ScaleFactor and the screen
 * density, and caps both sides at 80% of the display width. The renderer registers itself on the
 * ScaledImage when attached, so the view can call Flip. The bitmap is loaded by a handler chosen
 * from the source type. After it is scaled and set on the ImageView, Forms is told that the native
 * size changed.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ImageSource = Xamarin.Forms.ImageSource;

namespace Com.Evletro.Common.Droid.Views
{
    public class AndroidScaledImageRenderer : ImageRenderer, ScaledImage.IScaledImageRenderer
    {
        public AndroidScaledImageRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged (ElementChangedEventArgs<Image> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                ((ScaledImage) e.OldElement).ScaledImageRenderer = null;
            }

            if (e.NewElement != null)
            {
                ((ScaledImage) e.NewElement).ScaledImageRenderer = this;
            }
        }
   
        /// <summary>
        /// Picks a loader by source type. Any other source type gives null, and the image is then
        /// left unchanged.
        /// </summary>
        /// <summary>
        /// Turns the image upside down and back, by scaling its height to -1 and then to 1 again.
        /// </summary>
        public ScaledImage.FlipAnimationResult Flip()
        {
            // Element is the Forms Image; it is null before attachment or after detachment.
            var image = Element;
            if (image == null)
            {
                return ScaledImage.FlipAnimationResult.Error;
            }
            // The animation is queued on the UI thread and not awaited, so Done means it was
            // started, not that it has finished.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Each half takes 250 ms, so one flip lasts about half a second.
                await image.ScaleYTo(-1, 250);
                await image.ScaleYTo(1, 250);
            });
            return ScaledImage.FlipAnimationResult.Done;
        }

        /// <summary>
        /// File, stream and URI sources each get their matching Forms handler, and the bitmap is
        /// loaded with the Forms context.
        /// </summary>
        async Task<Bitmap> GetImageFromImageSource(ImageSource imageSource)
        {
            IImageSourceHandler handler = null;

            if (imageSource is Xamarin.Forms.FileImageSource)
            {
                handler = new FileImageSourceHandler();
            }
            else if (imageSource is Xamarin.Forms.StreamImageSource)
            {
                handler = new StreamImagesourceHandler();
            }
            else if (imageSource is Xamarin.Forms.UriImageSource)
            {
                handler = new ImageLoaderSourceHandler();
            }
            else
            {
                return null;
            }

            if (handler != null)
            {
                return await handler.LoadImageAsync (imageSource, Forms.Context);
            }

            return null;
        }

        protected override async Task TryUpdateBitmap(Xamarin.Forms.Image previous = null)
        {
            // When the bitmap is null, for example for an unsupported source type, the control
            // keeps whatever it showed before.
            Bitmap bm = await GetImageFromImageSource (Element.Source);
            if (bm != null)
            {
                DisplayMetrics dm = Context.Resources.DisplayMetrics;
                
                EvletroLogger.d($"display width={dm.WidthPixels} display height={dm.HeightPixels} density={dm.Density}");
                EvletroLogger.d($"size of bitmap: width={bm.Width} height={bm.Height}");

                // Example: a 300×200 bitmap with ScaleFactor 1 on a screen with density 2 gives
                // 600×400 pixels.
                var newWidth = (int)(bm.Width * ((ScaledImage) Element).ScaleFactor * dm.Density);
                var newHeight = (int)(bm.Height * ((ScaledImage) Element).ScaleFactor * dm.Density);
                
                EvletroLogger.d($"requested new size: width={newWidth} height={newHeight}");

                // Both limits use 80% of the display width. On a 1080 px wide screen the cap is
                // 864, so 600×400 stays as it is, while a 1500×1500 request becomes 864×864.
                int cappedHeight = Math.Min(newHeight, (int)(0.8 * dm.WidthPixels));
                int cappedWidth = Math.Min(newWidth, (int)(0.8 * dm.WidthPixels));
                
                EvletroLogger.d($"imageview: width={cappedWidth} height={cappedHeight}");
                
                ImageView iv = Control;
                
                iv.SetMaxHeight(Math.Min(newHeight,cappedHeight));
                iv.SetMaxWidth(Math.Min(newWidth,cappedWidth));
                
                // CreateScaledBitmap is called with filter false, so the resize uses
                // nearest-neighbour sampling. The max sizes set above keep the ImageView from
                // growing past the bitmap.
                iv.SetImageBitmap (Bitmap.CreateScaledBitmap(bm, Math.Min(newWidth,cappedWidth), Math.Min(newHeight,cappedHeight), false));
                ((IVisualElementController)Element).NativeSizeChanged();
            }
        }
    }
}
