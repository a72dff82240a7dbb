/*
 * Lays a control layer over the camera view of the QR scanner. Row 0 holds a manual vehicle-number
 * entry with a send icon; row 1 holds a centered square frame and a flashlight button sharing the
 * same cell. The send icon is enabled only while the entry has text. Tapping it builds a Vehicle
 * from the trimmed text and the configured operator and replaces the top page with a booking page,
 * without any QR decoding. The flashlight button only raises FlashlightClicked, leaving the torch
 * to the subscriber.
 */
using System;
using System.Linq;
using static Com.Evletro.Common.Efa.Basic.Odv;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Efa.Views.Geometry;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Template.Page;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Views.ModeSharing
{
    public class SharingQRCodeScanningCustomOverlay : Grid
    {
        /// <summary>
        /// Read by the send tap and watched by its own TextChanged handler to enable or disable the
        /// send icon.
        /// </summary>
        private EvletroEntry _vehicleNumberEntry;
        /// <summary>
        /// Wraps the send icon; its IsEnabled and Opacity act as the send control's on and off
        /// state.
        /// </summary>
        private ContentView _imageWrapper;
        public event EventHandler FlashlightClicked;

        #region Public Methods

        public SharingQRCodeScanningCustomOverlay() : base()
        {
            InitLayout();
            InitContent();
        }

        private void InitLayout()
        {
            // The auto row takes the header's natural height and the star row gives the scan area
            // all the remaining height.
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
        }

        private void InitContent()
        {
            Children.Add(GetEntryAndSendView(), 0, 0);
            Children.Add(GetScanAreaView(), 0, 1);
            // Added after the scan area in the same cell, so it sits above the frame; its End
            // alignment places it bottom-right.
            Children.Add(GetFlashlightButton(), 0, 1);
        }

        private View GetScanAreaView()
        {
            ContentView wrapperView = new ContentView { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };

            EvletroGeometry evletroGeometry = new EvletroGeometry
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };

            // Recomputed on every size change as half the smaller side, so a 400 by 600 area
            // yields a 200 by 200 square frame.
            wrapperView.SizeChanged += (object s, EventArgs e) =>
            {
                double size = Math.Min(wrapperView.Height, wrapperView.Width) * 0.5;

                evletroGeometry.WidthRequest = size;
                evletroGeometry.HeightRequest = size;

                EvletroRectangle rectangle = new EvletroRectangle(evletroGeometry, 0, 0, size, size, 0, Color.Transparent, null)
                {
                    StrokeColor = Color.White,
                    Stroke = 2
                };

                // Clearing before adding keeps exactly one frame rectangle after repeated resizes.
                if (evletroGeometry.GeometryList.Count > 0)
                {
                    evletroGeometry.GeometryList.Clear();
                }

                evletroGeometry.AddGeometry(rectangle);
            };

            wrapperView.Content = evletroGeometry;

            return wrapperView;
        }

        private View GetEntryAndSendView()
        {
            Grid grid = new Grid
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"],
                Padding = new Thickness(16, 8, 16, 16),
            };

            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // The star column lets the entry fill the width while the auto column keeps the send
            // icon at its natural size.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // The entry is built before the send button, but its handler only touches
            // _imageWrapper on later text changes, after GetSendButton has assigned it.
            grid.Children.Add(GetEntryView(), 0, 0);
            grid.Children.Add(GetSendButton(), 1, 0);

            return grid;
        }

        private View GetEntryView()
        {
            _vehicleNumberEntry = new EvletroEntry
            {
                Margin = EvletroThickness.Thickness(16, 0, 32, 0),
                Placeholder = I18n.Get("ModeSharing_QRCode_ManualEntry_Placeholder"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            _vehicleNumberEntry.TextChanged += (object s, TextChangedEventArgs e) =>
            {
                // A null or empty value disables the icon at half opacity, matching its initial
                // state; a text of only spaces counts as non-empty here.
                if (!string.IsNullOrEmpty(e.NewTextValue))
                {
                    _imageWrapper.IsEnabled = true;
                    _imageWrapper.Opacity = 1;
                }
                else
                {
                    _imageWrapper.IsEnabled = false;
                    _imageWrapper.Opacity = 0.5;
                }
            };

            _vehicleNumberEntry.SetAutomationProperties("SharingQRCodeScanningCustomOverlay.Entry.ManualQRCode");

            // The text colour is overridden only on Android; other platforms keep the entry
            // default.
            if (Device.RuntimePlatform == Device.Android)
            {
                _vehicleNumberEntry.TextColor = (Color)Application.Current.Resources["ToolbarElementColor"];
            }

            return _vehicleNumberEntry;
        }

        private View GetSendButton()
        {
            _imageWrapper = new ContentView
            {
                Padding = new Thickness(4, 4, 4, 4),
            };

            Xamarin.Forms.Image image = new Xamarin.Forms.Image
            {
                Source = ImageHelper.GetImageSource("toolbar_send"),
                HeightRequest = 25,
                WidthRequest = 25,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };

            image.SetAutomationProperties("SharingQRCodeScanningCustomOverlay.Image.Send");

            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (object s, EventArgs e) =>
            {
                // Trim strips surrounding whitespace, so an entry of "  42 " produces the Id "42",
                // and an entry of only spaces produces an empty Id.
                string number = _vehicleNumberEntry.Text.Trim();
                // OperatorId falls back to an empty string when no booking config is present, and
                // the vehicle type is always "bike".
                Vehicle vehicle = new Vehicle
                {
                    Id = number,
                    OperatorId = AppConfig.Instance.ModeSharingBookingConfig != null ? AppConfig.Instance.ModeSharingBookingConfig.OperatorID : "",
                    VehicleType = "bike",
                };
                // Removes the top page of this overlay's navigation stack before pushing the
                // booking page, just as the scan result path does.
                Navigation.RemovePage(Navigation.NavigationStack.Last());
                NavigationManager.Instance.PushAsync(new ModeSharingBookingPage(vehicle), false, false);
            };

            _imageWrapper.Content = image;
            _imageWrapper.GestureRecognizers.Add(tapGestureRecognizer);
            // Starts disabled at half opacity because the entry starts empty and TextChanged has
            // not fired yet.
            _imageWrapper.IsEnabled = false;
            _imageWrapper.Opacity = 0.5;

            return _imageWrapper;
        }

        private EvletroButton GetFlashlightButton()
        {
            Xamarin.Forms.Image flashLightImage = new Xamarin.Forms.Image()
            {
                Source = ImageHelper.GetImageSource("flashlight"),
                WidthRequest = 25,
                HeightRequest = 25,
            };

            EvletroButton flashlightButton = new EvletroButton(flashLightImage, EvletroButton.ButtonShape.Round)
            {
                FillColor = (Color)Application.Current.Resources["MapButtonFillColor"],
                BorderColor = (Color)Application.Current.Resources["MapButtonStrokeColor"],
                Stroke = (int)Application.Current.Resources["MapButtonStroke"],
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Margin = EvletroThickness.Thickness(0, 0, 24, 24),
            };

            flashlightButton.Clicked += (object s, EventArgs e) =>
            {
                // Re-raised with this overlay as sender; with no subscriber the null-conditional
                // call does nothing.
                FlashlightClicked?.Invoke(this, EventArgs.Empty);
            };

            flashlightButton.SetAutomationProperties("SharingQRCodeScanningCustomOverlay.Button.Flashlight");

            return flashlightButton;
        }
        #endregion
    }
}
