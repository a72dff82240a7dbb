/*
 * Builds the booking screen for one shared vehicle: an icon and description on top, with a terms
 * switch and two action buttons below. The constructor fills a wrapper view with the vehicle
 * details first, then places that wrapper in the upper row of a two-row grid above the terms and
 * button block. Both buttons start disabled, and toggling the terms switch is the only thing in
 * this class that enables them. The book button raises RentButtonClicked only when access-token
 * parameters exist in app settings; otherwise it asks the user to log in. The report button and a
 * tap on the terms row open configured URLs.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Com.Evletro.Common.Efa.Basic;
using static Com.Evletro.Common.Efa.Basic.Odv;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Companion.Template.Page;
using Com.Evletro.Companion.ViewModels.ModeSharing;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.ModeSharing;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Views;
using Evletro.Companion.Util;

namespace Com.Evletro.Companion.Views.ModeSharing
{
    public class SharingBookingView : ContentView
    {
        /// <summary>
        /// Public and writable, so CreateInstance can build a subclass instead; any replacement
        /// type must derive from this class and have an (Odv, Vehicle) constructor, or the
        /// activation or the cast fails.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(SharingBookingView);

        private Grid _agbLayout;
        private Switch _agbCheckbox;
        private EvletroButton _bookButton;
        private EvletroButton _reportButton;

        /// <summary>
        /// These three are read by the layout builders, so they must be set before InitVehicleView
        /// runs.
        /// </summary>
        private Vehicle _vehicle;
        private VehicleSharingStation _station;
        private Odv _odv;
        /// <summary>
        /// Created with the field so InitContent can place it in the grid whatever it holds.
        /// </summary>
        private ContentView _vehicleDescriptionWrapper = new ContentView();

        public SharingBookingView(Odv odv, Vehicle vehicle) : base()
        {
            _odv = odv;
            _vehicle = vehicle;
            InitVehicleView();
            InitContent();
        }

        private void InitContent()
        {
            var grid = new Grid() { };
            // Row 0 takes the remaining height for the vehicle details, and row 1 sizes to the
            // terms and button block so that block sits at the bottom.
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            grid.Children.Add(_vehicleDescriptionWrapper, 0, 0);
            grid.Children.Add(GetAGBAndButtonView(), 0, 1);
            Content = grid;
        }

        private void InitVehicleView()
        {
            var stackLayout = new StackLayout()
            {
                Margin = EvletroThickness.Thickness(16, 32, 16, 16),
                HorizontalOptions = LayoutOptions.Center
            };
            stackLayout.Children.Add(GetVehicleView());
            // The station line is added only when _station holds a value; SetStation is what
            // assigns it.
            if (_station != null)
            {
                stackLayout.Children.Add(GetStationDescription());
            }
            _vehicleDescriptionWrapper.Content = stackLayout;
        }

        private View GetVehicleView()
        {
            var grid = new Grid()
            {
                HorizontalOptions = LayoutOptions.Center,
            };
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

            // The provider id is taken from the vehicle's operator first, then from the Odv's
            // coordinate detail, and stays empty if both are empty.
            var providerId = string.Empty;
            if (!string.IsNullOrEmpty(_vehicle.OperatorId))
                providerId = _vehicle.OperatorId;
            else if (!string.IsNullOrEmpty(_odv.CoordInfoDetail.ProviderID))
                providerId = _odv.CoordInfoDetail.ProviderID;
            var imageId = "modesharer_vehicle_" + providerId;

            // A provider- and class-specific icon is used when it exists. For example, provider
            // "xy" and class "Cargo" try "modesharer_vehicle_xy_cargo" and otherwise keep
            // "modesharer_vehicle_xy".
            if (!string.IsNullOrEmpty(_vehicle.VehicleFuncClass) && ImageHelper.IconExists("modesharer_vehicle_" + providerId + "_" + _vehicle.VehicleFuncClass.ToLower()))
            {
                imageId = "modesharer_vehicle_" + providerId + "_" + _vehicle.VehicleFuncClass.ToLower();
            }

            var image = new Image()
            {
                Source = ImageHelper.GetImageSource(imageId, true),
                HeightRequest = 60,
                WidthRequest = 60,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };

            image.SetAutomationProperties("ModeSharingBookingPage.Image.ModeSharer");

            grid.Children.Add(image, 0, 0);

            grid.Children.Add(GetVehicleDescription(), 0, 1);

            return grid;

        }
        private View GetVehicleDescription()
        {
            var label = new Label()
            {
                Style = Application.Current.Resources["LabelLargeStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            label.SetAutomationProperties("ModeSharingBookingPage.Label.BikeID");

            // The comparison is exact and case-sensitive, so only the type "bike" gets the
            // templated text; every other type shows the raw vehicle id.
            if ("bike".Equals(_vehicle.VehicleType))
            {
                var description = string.Empty;
                // An operator-specific template is preferred, and the generic template is the
                // fallback.
                if (I18n.Has("ModeSharing_VehicleDesriptionTemplate_" + _vehicle.OperatorId))
                {
                    description = I18n.Get("ModeSharing_VehicleDesriptionTemplate_" + _vehicle.OperatorId);
                }
                else
                {
                    description = I18n.Get("ModeSharing_VehicleDesriptionTemplate");
                }

                // Placeholders are replaced in the template text. With a template of "-provider-
                // -id-" and id "42", the label reads the provider's name followed by "42".
                if (description.Contains("-provider"))
                {
                    // The provider name comes from ModeSharingManager using the vehicle's operator
                    // id, not the fallback provider id used for the icon.
                    description = description.Replace("-provider-", ModeSharingManager.Instance.GetProvider(_vehicle.OperatorId).Name);
                }
                if (description.Contains("-id-"))
                {
                    description = description.Replace("-id-", _vehicle.Id);
                }
                label.Text = description;
            }
            else
            {
                label.Text = _vehicle.Id;
            }

            return label;
        }

        private View GetStationDescription()
        {
            var label = new Label()
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Text = _odv != null ? VehicleSharingStation.GetDescription(_odv) : "",
            };
            label.SetAutomationProperties("ModeSharingBookingPage.Label.BikeID");

            return label;
        }

        /// <summary>
        /// Raised only from the book button, and only after the access-token check passes, so
        /// handlers can assume the user has booking credentials.
        /// </summary>
        public event EventHandler RentButtonClicked;
        private View GetAGBAndButtonView()
        {
            var vs = new StackLayout();
            vs.Children.Add(GetAGBView());
            _bookButton = new EvletroButton(I18n.Get("ModeSharing_Book"))
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = EvletroThickness.Thickness(20, 10, 20, 10),
                IsEnabled = false
            };
            _bookButton.SetAutomationProperties("ModeSharingBookingPage.Button.Book");

            _bookButton.Clicked += (s, e) =>
            {
                // A missing access-token parameter set is treated as not logged in. The click then
                // ends at the login prompt, and no rent event is raised.
                if (ModeSharingBookingManager.GetAccessTokenParametersFromAppSettings() == null )
                {
                    AskUserToLogin();
                }
                else
                {
                    RentButtonClicked?.Invoke(this, EventArgs.Empty);
                    return;
                }
            };

            _reportButton = new EvletroButton(I18n.Get("ModeSharing_ReportDamage"))
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = EvletroThickness.Thickness(20, 10, 20, 10),
                IsEnabled = false
            };
            _reportButton.SetAutomationProperties("ModeSharingBookingPage.Button.Report");

            _reportButton.Clicked += (s, e) =>
            {
                // Nothing happens when no booking config or damage URL is configured.
                if (AppConfig.Instance.ModeSharingBookingConfig?.ReportDamageUrl != null)
                    Device.OpenUri(new Uri(AppConfig.Instance.ModeSharingBookingConfig.ReportDamageUrl));
            };


            vs.Children.Add(_bookButton);
            vs.Children.Add(_reportButton);

            return vs;
        }

        private View GetAGBView()
        {
            _agbLayout = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = EvletroThickness.Thickness(20, 20, 20, 20),
            };
            // The columns are the switch at its natural width, the label taking the remaining
            // space, and a fixed 20-unit column for the arrow icon.
            _agbLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = (GridLength.Auto) });
            _agbLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = (GridLength.Star) });
            _agbLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = (new GridLength(20)) });

            var tapped = new TapGestureRecognizer();
            // The recognizer is attached to the whole terms grid, so a tap anywhere on the row
            // opens the terms document.
            tapped.Tapped += (s, args) =>
            {
                var config = AppConfig.Instance.ModeSharingBookingConfig;
                // The tap does nothing if the config is missing or lists no terms URLs.
                if (config == null || config.BookingAGBUrls == null || config.BookingAGBUrls.Count == 0) return;

                string url;
                // The URL is chosen for the current UI language first, then the German entry, and
                // otherwise the first entry in the dictionary.
                if (config.BookingAGBUrls.ContainsKey(I18n.LANGUAGE))
                    url = config.BookingAGBUrls[I18n.LANGUAGE];
                else if (config.BookingAGBUrls.ContainsKey(Keys.De))
                    url = config.BookingAGBUrls[Keys.De];
                else
                    url = config.BookingAGBUrls.ElementAt(0).Value;

                Device.OpenUri(new Uri(url));
            };
            _agbLayout.GestureRecognizers.Add(tapped);
            _agbCheckbox = new Switch();
            // The switch state is passed straight to both buttons, so switching it off disables
            // them again.
            _agbCheckbox.Toggled += (s, args) =>
            {
                EnableButtonsProperties(args.Value);
            };
            _agbLayout.Children.Add(_agbCheckbox, 0, 0);

            var agbLabel = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(20, 0),
                Text = I18n.Get("ModeSharing_AcceptAgbs"),
            };
            agbLabel.SetAutomationProperties("ModeSharingBookingPage.Label.AccepTerms");
            _agbLayout.Children.Add(agbLabel, 1, 0);

            var arrow = new Image
            {
                Source = ImageHelper.GetImageSource(AppConfig.Instance.Layout_RTL ? "arrow_left" : "arrow_right", true),
                HeightRequest = 20,
                WidthRequest = 20,
            };
            arrow.SetAutomationProperties("ModeSharingBookingPage.Image.Arrow");

            _agbLayout.Children.Add(arrow, 2, 0);

            return _agbLayout;
        }

        private void EnableButtonsProperties(bool isEnabled)
        {
            _bookButton.IsEnabled = isEnabled;
            _reportButton.IsEnabled = isEnabled;
        }

        private void AskUserToLogin()
        {
            // The alert is shown from the main thread because the book click handler may end up
            // calling this from elsewhere.
            MainThreadHelper.InvokeOnMainThread(async () =>
            {
                var confirmed = await Application.Current.MainPage.DisplayAlert(I18n.Get("Information")
                , I18n.Get("ModeSharing_PromptToLogin"),
                I18n.Get("ModeSharing_PromptToLogin_Confirm"),
                I18n.Get("Cancel"));

                // The login page is pushed only when the user confirms; cancelling leaves the
                // booking screen unchanged.
                if (confirmed)
                    await NavigationManager.Instance.PushAsync(new ModeSharingLoginPage());
            });
        }

        /// <summary>
        /// Goes through TEMPLATE_TYPE instead of calling the constructor, so a registered subclass
        /// is built in its place.
        /// </summary>
        public static SharingBookingView CreateInstance(Odv odv, Vehicle vehicle)
        {
            return (SharingBookingView)Activator.CreateInstance(TEMPLATE_TYPE, odv, vehicle);
        }

        private void SetStation(Odv odv)
        {
            // Each link in the chain is checked for null, and an existing _station is kept when
            // the Odv has no station.
            if (odv?.CoordInfoDetail?.Station != null)
            {
                _station = odv.CoordInfoDetail.Station;
            }
        }
    }
}
