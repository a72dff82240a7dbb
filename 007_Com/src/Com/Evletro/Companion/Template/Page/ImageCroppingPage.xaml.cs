/*
 * Decodes an image stream into a bitmap and shows it in a touch-enabled cropping view that the
 * user can rotate and then save. Rotation replaces the stored bitmap with a turned copy and builds
 * a new cropping view around it. Saving takes the cropping view's CroppedBitmap, stores it in
 * GlobalDataManager under CROPPED_IMAGE for whatever code reads that key, and pops the page. While
 * the page is shown, the master page's swipe gesture is turned off, so swipes over the image
 * cannot open the master menu.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.ImageCropping;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views.Utils;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Com.Evletro.Companion.Template.Page
{
    public partial class ImageCroppingPage : EvletroAnchorPage
    {
        /// <summary>
        /// Key under which SaveImage stores the cropped bitmap in GlobalDataManager.
        /// </summary>
        public static string CROPPED_IMAGE = "CROPPED_IMAGE";

        private ImageCroppingCanvasView _imageCroppingView;
        private ContentView _bitmapContenView;
        private SKBitmap _resourceBitmap;

        public ImageCroppingPage(Stream stream)
        {
            Title = I18n.Get("Title_ImageCroppingPage");
            _analyticsPageName = "ImageCroppingPage";

            // InitializeComponent runs before InitBitmap and SetCroppingView, because
            // SetCroppingView writes into _bitmapContenView, which is created in CreatePageLayout.
            InitializeComponent();

            InitBitmap(stream);
            SetCroppingView(_resourceBitmap);
        }

        /// <inheritdoc />
        protected override View CreatePageLayout()
        {
            _bitmapContenView = new ContentView
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            _bitmapContenView.SetAutomationProperties("ImageCroppingPage.View.BitmapContentView");

            return _bitmapContenView;
        }

        private void InitBitmap(Stream stream)
        {
            _resourceBitmap = SKBitmap.Decode(stream);
        }

        private void SetCroppingView(SKBitmap bitmap)
        {
            // Every call builds a new view and replaces the previous one in the content view, so
            // after a rotation the cropping starts again on the new bitmap.
            _imageCroppingView = new ImageCroppingCanvasView(bitmap, 1);
            _imageCroppingView.VerticalOptions = LayoutOptions.FillAndExpand;
            _imageCroppingView.EnableTouchEvents = true;
            _bitmapContenView.Content = _imageCroppingView;
        }

        /// <inheritdoc />
        public override void OnNavigatedFrom(NavigationMode mode)
        {
            base.OnNavigatedFrom(mode);
            // Enable master page gesture mode.
            NavigationManager.Instance.MasterDetailPage.IsGestureEnabled = true;
        }

        /// <inheritdoc />
        public override void OnNavigatedTo(NavigationMode mode, Type previousPageType)
        {
            base.OnNavigatedTo(mode, previousPageType);
            // Disable master page gesture mode.
            NavigationManager.Instance.MasterDetailPage.IsGestureEnabled = false;
        }

        /// <inheritdoc />
        protected override void UpdateToolbar()
        {
            // Init toolbar items.
            var toolbarItems = new List<EvletroToolbarItem>();

            // ROTATE
            var rotateItem = new EvletroToolbarItem(I18n.Get("Rotate"),
                ImageHelper.GetIconPath("toolbar_rotate"), () =>
                {
                    RotateImage();
                }, ToolbarItemOrder.Primary);
            rotateItem.SetAutomationProperties("ImageCroppingPage.Toolbar.Rotate",I18n.Get("Rotate"));
            toolbarItems.Add(rotateItem);

            var saveItem = new EvletroToolbarItem(I18n.Get("Save"),
                ImageHelper.GetIconPath("toolbar_save"), () =>
                {
                    SaveImage();
                }, ToolbarItemOrder.Primary);
            saveItem.SetAutomationProperties("ImageCroppingPage.Toolbar.Save",I18n.Get("Save"));
            toolbarItems.Add(saveItem);

            ToolbarHelper.UpdateToolbar(this, toolbarItems);
        }

        /// <summary>
        /// Rotates the image in the cropping view.
        /// </summary>
        private void RotateImage()
        {
            _resourceBitmap = GetRoatedBitmap(_resourceBitmap);
            SetCroppingView(_resourceBitmap);
        }

        private SKBitmap GetRoatedBitmap(SKBitmap input)
        {
            // The copy is disposed when the block ends, and the input bitmap itself is left
            // untouched.
            using (var origBitmap = input.Copy())
            {
                // Width and height are swapped to hold a quarter turn. For a 400×300 image the
                // target is 300×400. After translating by 300 and rotating 90 degrees, a source
                // point (x, y) lands at (300 − y, x). The top-left corner moves to the top-right,
                // so the turn is clockwise.
                SKBitmap rotatedBitmap = new SKBitmap(origBitmap.Height, origBitmap.Width);
                using (SKCanvas canvas = new SKCanvas(rotatedBitmap))
                {
                    canvas.Translate(rotatedBitmap.Width, 0);
                    canvas.RotateDegrees(90);
                    canvas.DrawBitmap(origBitmap, 0, 0);
                }

                return rotatedBitmap;
            }
        }

        /// <summary>
        /// Saves the image.
        /// </summary>
        private void SaveImage()
        {
            // Whatever CroppedBitmap returns is stored as is, and the page is popped right after.
            var croppedBitmap = _imageCroppingView.CroppedBitmap;
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(CROPPED_IMAGE, croppedBitmap);
            NavigationManager.Instance.PopAsync();
        }
    }
}
