/*
 * Builds a button showing a camera icon and a localized scan label that opens a QR code scanner
 * for shared vehicles. A click checks the camera permission on a background task and, if it is
 * granted, builds a ZXing scanner page with the custom overlay on the main thread and pushes it.
 * Each scan result reaches ScanPage_OnScanResult, which stops scanning and detaches itself. It
 * then either replaces the scanner page with a booking page for the vehicle found in the code, or
 * shows an alert and resumes scanning. The overlay's flashlight event toggles the scanner torch,
 * and _scanPage is the state shared by the click, appearing, flashlight and result handlers.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using static Com.Evletro.Common.Efa.Basic.Odv;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.ModeSharing;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Template.Page;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace Com.Evletro.Companion.Views.ModeSharing
{
    public class SharingQRCodeScanButton : ContentView
    {
        /// <summary>
        /// CreateInstance builds whatever type this static field holds, so assigning a subclass
        /// type here makes every CreateInstance call return that subclass; the type needs a public
        /// parameterless constructor and must derive from this class, or the cast throws.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(SharingQRCodeScanButton);

        /// <summary>
        /// Used as both width and height of the camera icon; it is read while the base constructor
        /// runs, so changing it later does not resize the icon already built.
        /// </summary>
        protected int _buttonSize = 20;

        /// <summary>
        /// Replaced on every click that passes the permission check; the handlers read this field
        /// rather than a captured local, so they act on the most recently created page.
        /// </summary>
        private ZXingScannerPage _scanPage;

        #region Create Instance

        public static SharingQRCodeScanButton CreateInstance()
        {
            return (SharingQRCodeScanButton)Activator.CreateInstance(TEMPLATE_TYPE);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Both virtual initializers run from here, so an override executes before the subclass
        /// constructor body has run.
        /// </summary>
        public SharingQRCodeScanButton() : base()
        {
            InitLayout();
            InitContent();
        }

        protected virtual void InitLayout()
        {
            VerticalOptions = LayoutOptions.Center;
        }

        protected virtual void InitContent()
        {
            // The casts are unguarded, so these resource keys must exist with a Color or int
            // value.
            EvletroButton button = new EvletroButton(GetButtonContent(), EvletroButton.ButtonShape.RoundedRectangle)
            {
                FillColor = (Color)Application.Current.Resources["MapButtonFillColor"],
                BorderColor = (Color)Application.Current.Resources["MapButtonStrokeColor"],
                Stroke = (int)Application.Current.Resources["MapButtonStroke"],
                BorderRadius = 6,
                EvletroButtonMargin = 8,
            };

            button.Clicked += OnButtonClicked;

            Content = button;
        }
        #endregion

        #region Event Methods

        protected virtual void OnButtonClicked(Object sender, EventArgs e)
        {
            // StartNew with an async lambda returns once the lambda reaches its first await, so
            // the click handler does not wait for the permission check to finish.
            Task.Factory.StartNew(async () =>
            {
                // A new permission manager instance is fetched on each click; when the check
                // yields false, nothing is shown or pushed.
                if (await DependencyService.Get<IPermissionManager>(DependencyFetchTarget.NewInstance).CheckAndAskForPermission(new EvletroPermission("android.permission.CAMERA", "Camera", "", "")))
                {
                    // The overlay and scanner page are views, so they are created on the main
                    // thread after the permission await completes on the background task.
                    MainThreadHelper.InvokeOnMainThread(() =>
                    {
                        SharingQRCodeScanningCustomOverlay customOverlay = new SharingQRCodeScanningCustomOverlay();

                        // Passing null leaves the scanner options at the library defaults, and the
                        // custom overlay replaces the default one.
                        _scanPage = new ZXingScannerPage(null, customOverlay)
                        {
                            Title = I18n.Get("Title_QRCodePage"),
                        };

                        // The result handler is attached on Appearing rather than at construction;
                        // removing it first keeps one handler however often the page reappears.
                        _scanPage.Appearing += (Object sender, EventArgs eventArgs) =>
                        {
                            _scanPage.OnScanResult -= ScanPage_OnScanResult;
                            _scanPage.OnScanResult += ScanPage_OnScanResult;
                        };

                        customOverlay.FlashlightClicked += (Object sender, EventArgs eventArgs) =>
                        {
                            _scanPage.ToggleTorch();
                        };

                        // The page is pushed with animation only on iOS, because the second
                        // argument is true only on that platform.
                        MainThreadHelper.InvokeOnMainThread(() => Navigation.PushAsync(_scanPage, Device.RuntimePlatform == Device.iOS));
                    });
                }
            });
        }

        private void ScanPage_OnScanResult(ZXing.Result result)
        {
            // Detaching and pausing first means no further results arrive while the navigation or
            // the alert below is in progress.
            _scanPage.OnScanResult -= ScanPage_OnScanResult;
            _scanPage.IsScanning = false;

            // The extractor parses the scanned text and fills vehicle only on success; a false
            // result goes to the alert branch.
            if (ModeSharingQRCodeVehicleIDExtractor.CreateInstance().ExtractIdFromUrl(result.Text, out Vehicle vehicle))
            {
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    // The last page of this view's stack is taken to be the scanner page, so
                    // removing it keeps Back on the booking page from returning to the scanner;
                    // with an empty stack the navigation manager pops instead.
                    if (Navigation.NavigationStack.Count > 0)
                    {
                        Navigation.RemovePage(Navigation.NavigationStack.Last());
                    }
                    else
                    {
                        NavigationManager.Instance.PopAsync();
                    }

                    NavigationManager.Instance.PushAsync(new ModeSharingBookingPage(vehicle), false, false);
                });
            }
            else
            {
                // On an unreadable code the handler is reattached and scanning resumed only after
                // the alert closes, so the same bad code cannot stack alerts.
                MainThreadHelper.InvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert(I18n.Get("Information"), I18n.Get("ModeSharing_Invalid_QRCode"), I18n.Get("Confirm"));

                    _scanPage.OnScanResult += ScanPage_OnScanResult;
                    _scanPage.IsScanning = true;
                });
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// One row with two auto-width columns holds the icon in column 0 and the label in column
        /// 1; this method is virtual and runs during construction.
        /// </summary>
        protected virtual View GetButtonContent()
        {
            Grid grid = new Grid();

            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            Xamarin.Forms.Image bikeQRCodeImage = new Xamarin.Forms.Image
            {
                Source = ImageHelper.GetImageSource("camera"),
                HeightRequest = _buttonSize,
                WidthRequest = _buttonSize,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(4, 4, 4, 4),
            };

            bikeQRCodeImage.SetAutomationProperties("SharingQRCodeScannButton.Image.Camera");

            Label bikeQRCodeLabel = new Label
            {
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = EvletroThickness.Thickness(8, 0, 0, 0),
                Text = I18n.Get("ModeSharing_ScanQRCode"),
            };

            bikeQRCodeLabel.SetAutomationProperties("SharingQRCodeScannButton.Label.ScanQRCode");

            grid.Children.Add(bikeQRCodeImage, 0, 0);
            grid.Children.Add(bikeQRCodeLabel, 1, 0);

            return grid;
        }

        #endregion
    }

}
