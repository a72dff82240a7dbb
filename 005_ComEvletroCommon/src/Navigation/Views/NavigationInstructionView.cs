/*
 * Builds the navigation instruction panel from five parts: an icon with the instruction text, a
 * hint line above it, a tappable secondary "child" instruction block, a list of nearby vehicles
 * and a row of service-request buttons. The first three parts are driven entirely by bindings to
 * NavigationInstructionViewModel properties. The vehicle list and the buttons are rebuilt in code
 * whenever the view model raises PropertyChanged for Vehicles or CurrentVehicle. The view
 * subscribes to that event when its BindingContext becomes such a view model. Each rebuild clears
 * the owning StackLayout first, so repeated notifications replace content rather than append it.
 */
using System.ComponentModel;
using System.Linq;
using Com.Evletro.Common.Util.Helpers;
using Xamarin.Forms;
using Com.Evletro.Common.Accessibility;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Navigation.ViewModels;
using Com.Evletro.Common.Views;

namespace Com.Evletro.Common.Navigation.Views
{
    public class NavigationInstructionView : Grid
    {
        /// <summary>
        /// Holds the buttons built by UpdateVehicleButtons; only its visibility is bound.
        /// </summary>
        private readonly StackLayout _serviceButtonsLayout;
        /// <summary>
        /// Holds the header and one row per vehicle built by UpdateNearbyVehicles; only its
        /// visibility is bound.
        /// </summary>
        private readonly StackLayout _nearbyVehiclesLayout;
        
        public NavigationInstructionView() {
            _serviceButtonsLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(0, 10, 0, 0), Spacing = 20 };

            _nearbyVehiclesLayout = new StackLayout { Orientation = StackOrientation.Vertical, Padding = new Thickness(0, 40, 0, 0), Spacing = 5 };

            // Both layouts must exist before InitContent, which places them in rows 3 and 4 and
            // binds their visibility.
            InitLayout();
            InitContent();
        }

        /// <summary>
        /// Row layout: row 0 hint, row 1 main instruction, row 2 child block, row 3 nearby
        /// vehicles, row 4 service buttons. Column 0 is a fixed 80 wide for icons.
        /// </summary>
        private void InitLayout() {
            RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
            RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
            RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
            RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
            RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
            ColumnDefinitions.Add(new ColumnDefinition() {Width = 80});
            ColumnDefinitions.Add(new ColumnDefinition() {Width = GridLength.Star});
        }

        private void InitContent() {
            var image = new Image {
                HeightRequest = 50,
                WidthRequest = 50,
                Margin = 20,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            }.SetAutomationProperties(accessibilityId:"NavigationInstructionView.Image.Instruction");
            image.SetValue(RowSpanProperty, 2);
            image.SetBinding(Image.SourceProperty, nameof(NavigationInstructionViewModel.InstructionImageSource));
            var label = new Label
                {Style = Application.Current.Resources["LabelNavigationInstructionStyle"] as Style, VerticalOptions = LayoutOptions.Center, Margin = EvletroThickness.Thickness(4, 0, 0, 0) }
                .SetAutomationProperties(accessibilityId:"NavigationInstructionView.Label.Instruction");
            label.SetBinding(Label.TextProperty, nameof(NavigationInstructionViewModel.InstructionText));

            var hintLabel = new Label { Style = Application.Current.Resources["LabelMediumStyle"] as Style, VerticalOptions = LayoutOptions.Center, Margin = EvletroThickness.Thickness(4, 0, 0, 0) }
                .SetAutomationProperties(accessibilityId:"NavigationInstructionView.Label.InstructionHint");
            hintLabel.SetBinding(Label.TextProperty, nameof(NavigationInstructionViewModel.InstructionHintText));

            Children.Add(hintLabel, 1, 0);
            // Left 0, right 1, top 0, bottom 2: the icon fills column 0 across rows 0 and 1,
            // beside both the hint and the instruction label.
            Children.Add(image, 0, 1, 0, 2);
            Children.Add(label, 1, 1);

            // Repeats the 80/star column split so the child icon and text line up with the main
            // instruction above.
            var grid = new Grid() {BackgroundColor = Color.Transparent, Margin = EvletroThickness.Thickness(0, 32, 0, 0)};
            grid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
            grid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
            grid.ColumnDefinitions.Add(new ColumnDefinition() {Width = 80});
            grid.ColumnDefinitions.Add(new ColumnDefinition() {Width = GridLength.Star});

            grid.SetBinding(IsVisibleProperty, nameof(NavigationInstructionViewModel.IsChildInstructionVisible));
            
            // The recognizer sits on the whole child grid, so a tap anywhere in the block executes
            // the bound ChildInstructionClickCommand.
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(NavigationInstructionViewModel.ChildInstructionClickCommand));
            grid.GestureRecognizers.Add(tap);
            
            var childLabel = new Label
                {Text = I18n.I18n.Get("Now") + ":", Style = Application.Current.Resources["LabelMediumStyle"] as Style, Margin = EvletroThickness.Thickness(4, 0, 0, 0) , FontAttributes = FontAttributes.Bold};
            childLabel.SetBinding(Label.TextProperty, nameof(NavigationInstructionViewModel.ChildInstructionLabelText));
            grid.Children.Add(childLabel,1, 0);
            
            var childImage = new Image
            {
                Margin = 20,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            }
            .SetAutomationProperties(accessibilityId:"NavigationInstructionView.Image.ChildInstruction");
            childImage.SetBinding(Image.SourceProperty, nameof(NavigationInstructionViewModel.ChildInstructionImageSource));
            childImage.SetBinding(IsVisibleProperty, nameof(NavigationInstructionViewModel.IsChildInstructionImageVisible));
            
            grid.Children.Add(childImage,0, 1, 0, 2);

            var childInstructionLabel = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style, VerticalOptions = LayoutOptions.Center, Margin = EvletroThickness.Thickness(4, 0, 0, 0)
            }
            .SetAutomationProperties(accessibilityId:"NavigationInstructionView.Label.ChildInstruction");
            // Bound to FormattedText rather than Text, so the view model supplies styled spans for
            // this label.
            childInstructionLabel.SetBinding(Label.FormattedTextProperty, nameof(NavigationInstructionViewModel.ChildInstructionText));
            grid.Children.Add(childInstructionLabel, 1, 1);
            
            
            Children.Add(grid,0,2,2,3); 

            _nearbyVehiclesLayout.SetBinding(IsVisibleProperty, nameof(NavigationInstructionViewModel.VehicleListVisisble));
            Children.Add(_nearbyVehiclesLayout, 0, 3);
            SetColumnSpan(_nearbyVehiclesLayout, 2);

            _serviceButtonsLayout.SetBinding(IsVisibleProperty, nameof(NavigationInstructionViewModel.ServiceButtonsVisisble));
            Children.Add(_serviceButtonsLayout, 0, 4);
            SetColumnSpan(_serviceButtonsLayout, 2);
        }

        /// <summary>
        /// Lists are not built here, so vehicle rows and buttons first appear only when the model
        /// raises Vehicles or CurrentVehicle. A BindingContext of any other type gets no
        /// subscription.
        /// </summary>
        protected override void OnBindingContextChanged() {
            base.OnBindingContextChanged();
            if (BindingContext is NavigationInstructionViewModel model) {
                model.PropertyChanged += ModelPropertyChanged;
            }
        }

        /// <summary>
        /// Property names are compared as plain strings, and each check triggers only its own
        /// rebuild.
        /// </summary>
        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName.Equals("CurrentVehicle")) {
                UpdateVehicleButtons();
            }    
            if (e.PropertyName.Equals("Vehicles")) {
                UpdateNearbyVehicles();
            }
        }

        private void UpdateNearbyVehicles() {
            // Returns before clearing, so with no BindingContext the existing rows stay.
            if (BindingContext == null) {
                return;
            }

            var model = BindingContext as NavigationInstructionViewModel;
            var vehicles = model.Vehicles;
            
            // Clearing comes before the empty check, so a null or empty list leaves the layout
            // empty.
            _nearbyVehiclesLayout.Children.Clear();

            if (vehicles == null || vehicles.Count == 0) {
                return;
            }
            
            var children = _nearbyVehiclesLayout.Children;
            // Picks one of two localized titles depending on whether TripEvent.IsEnterEvent
            // accepts the model's CurrentTripEvent.
            var headerLabel = new Label
                {Style = Application.Current.Resources["LabelSmallStyle"] as Style, Text = TripEvent.IsEnterEvent(model.CurrentTripEvent) ? I18n.I18n.Get("Navigation_Vehicles_List_Title") : I18n.I18n.Get("Navigation_Vehicles_Current_Title")};
            children.Add(headerLabel);

            const string format = "Navigation_Vehicle_Format";
            // Fetched once and reused for every vehicle. For example, a format "-line- to
            // -direction-" with line "U2" and direction "Centre" gives "U2 to Centre".
            var stringFormat = I18n.I18n.Get(format);
            
            foreach (var vehicle in vehicles) {
                var layout = new StackLayout { Orientation = StackOrientation.Horizontal };
                // Icon choice is "mot_5" by default, "mot_2" when the line name starts with "U",
                // else "mot_4" when the Id contains ":11". The line check wins, so line "U1" with
                // Id "a:11" gets "mot_2".
                var imageSrc = "mot_5";
                if (vehicle.LineName.StartsWith("U")) {
                    imageSrc = "mot_2";
                }
                else if (vehicle.Id.Contains(":11")) {
                    imageSrc = "mot_4";
                }
                var image = new Image
                {
                    Margin = 10,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.Center,
                    Source = ImageHelper.GetImageSource(imageSrc)
                };
                layout.Children.Add(image);

                var label = stringFormat.Replace("-line-", vehicle.LineName);
                label = label.Replace("-direction-", vehicle.Direction);
                
                var infoLabel = new Label()
                {
                    Text = label,
                    Padding = new Thickness(0,4,0,4),
                    Style = Application.Current.Resources["LabelLargeStyle"] as Style,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                layout.Children.Add(infoLabel);
                _nearbyVehiclesLayout.Children.Add(layout);
            }
        }
        
        /// <summary>
        /// With no context the old buttons stay; with no vehicle, or a null or empty service list,
        /// the row is cleared and left empty.
        /// </summary>
        private void UpdateVehicleButtons() {
            if (BindingContext == null) {
                return;
            }

            var model = BindingContext as NavigationInstructionViewModel;
            var vehicle = model.CurrentVehicle;
            
            _serviceButtonsLayout.Children.Clear();

            if (vehicle == null || vehicle.Services==null || vehicle.Services.Length==0) {
                return;
            }

            // Builds one button per service code. Its image name ends in "_enabled" only when
            // enabled is true and the vehicle lists that code, otherwise "_disabled". The click
            // handler is attached only when the code is listed, and it passes the code and null to
            // the vehicle's RequestServiceAction if that is set. A button without a handler still
            // shows but does nothing. Example: key "stop" with the stop code listed gives
            // "navigation_request_stop_enabled".
            Button ServiceRequestButton(string key, int code, bool enabled) {
                var hasService = vehicle.Services.Any(s=>s.Code == code);
                var name = $"navigation_request_{key}_{(enabled && hasService ? "enabled" : "disabled")}";
                var button = new Button {ImageSource =ImageHelper.GetImageSource(name)};

                // The localization key is built from the same key, so each button key needs a
                // matching accessibility text entry.
                button.SetAutomationProperties(accessibilityLabel: I18n.I18n.Get($"Accessibility_Navigation_Vehicle_Buttons_{key}"));
                
                if (hasService) {
                    button.Clicked += (sender, args) => {
                        vehicle.RequestServiceAction?.Invoke(code, null);
                    };
                }

                return button;
            }

            // Buttons are added in fixed order: stop, then door, then service. Every call passes
            // enabled true, so each image reflects only whether the vehicle offers that service.
            var stopButton = ServiceRequestButton("stop", NavigationVehicle.Service.StopRequestCode, true);
            _serviceButtonsLayout.Children.Add(stopButton);
            
            // The door button is added only when the IAccessibilityUtils dependency reports
            // activation, so the row holds either two or three buttons.
            if (DependencyService.Get<IAccessibilityUtils>().IsActivated()) {
                var doorButton = ServiceRequestButton("door", NavigationVehicle.Service.DoorSignalRequest, true);
                _serviceButtonsLayout.Children.Add(doorButton);    
            }

            var serviceButton = ServiceRequestButton("service", NavigationVehicle.Service.ServiceRequest, true);
            _serviceButtonsLayout.Children.Add(serviceButton);
        }
    }

}
