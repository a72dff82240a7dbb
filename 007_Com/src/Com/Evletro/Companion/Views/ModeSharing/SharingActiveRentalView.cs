/*
 * Builds a rental-status panel entirely in code, as a single-column grid of ten auto-height rows,
 * each holding one child made by a private factory method. Every child gets its text, image,
 * visibility and click commands through bindings by property name, so the panel shows nothing
 * useful until a binding context supplying those names is set; none is assigned here. The paused
 * notice, vehicle icon, open section and pause, unpause, damage and stop buttons each have their
 * own boolean visibility binding. Each element also gets an automation identifier built from the
 * class name plus a kind and role suffix.
 */
using System;

using Xamarin.Forms;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.I18n;

namespace Com.Evletro.Companion.Views.ModeSharing
{
    /// <summary>
    /// Special view which is composed programmatically.
    /// </summary>
    public class SharingActiveRentalView : Grid
    {
        /// <summary>
        /// Public and writable, so code can assign a subclass type here to change what
        /// CreateInstance builds.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof( SharingActiveRentalView );

        /// <summary>
        /// Creates an instance of the template type.
        /// </summary>
        public static SharingActiveRentalView CreateInstance()
        {
            // The type must have a public parameterless constructor for Activator, and the cast
            // throws if the type does not derive from SharingActiveRentalView.
            return (SharingActiveRentalView) Activator.CreateInstance(TEMPLATE_TYPE);
        }

        /// <summary>
        /// Creates an instance programmatically.
        /// </summary>
        public SharingActiveRentalView() : base()
        {
            // The row indices 0 to 9 used by InitContent match the ten rows InitLayout declares.
            InitLayout();
            InitContent();
        }

        /// <summary>
        /// Sets the properties of the outer grid.
        /// </summary>
        private void InitLayout()
        {
            // Uniform margin of PADDING_16 on all four sides of the panel.
            Margin = EvletroThickness.Thickness(EvletroThickness.PADDING_16, EvletroThickness.PADDING_16, EvletroThickness.PADDING_16, EvletroThickness.PADDING_16);

            // One auto-height row per child added in InitContent, so each row takes the height of
            // its content.
            RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
        }

        /// <summary>
        /// Creates the content.
        /// </summary>
        private void InitContent()
        {
            // The row argument alone sets the top-to-bottom order; reordering the panel means
            // changing these indices, not the order of the calls.
            Children.Add(GetRentalIsPausedView(), 0, 0);
            Children.Add(GetVehicleView(), 0, 1);
            Children.Add(GetLocationDescriptionView(), 0, 2);
            Children.Add(GetStartRentalTimeView(), 0, 3);
            Children.Add(GetTimeSinceRentalStartView(), 0, 4);
            Children.Add(GetPauseRentalButton(), 0, 5);
            Children.Add(GetUnpauseRentalButton(), 0, 6);
            Children.Add(GetOpenRentalButton(), 0, 7);
            Children.Add(GetReportDamageButton(), 0, 8);
            Children.Add(GetStopRentalButton(), 0, 9);
        }

        /// <summary>
        /// A textual description if the rental is paused.
        /// </summary>
        private View GetRentalIsPausedView()
        {
            Label label = new Label();
            // The as cast leaves Style null if the resource entry is not a Style.
            label.Style  = Application.Current.Resources["LabelTitleStyle"] as Style;
            // A locally set TextColor takes precedence over the color from the style, so the
            // notice stays red.
            label.TextColor = Color.Red;
            label.VerticalOptions = LayoutOptions.Center;
            label.HorizontalOptions = LayoutOptions.Center;
            label.Margin = EvletroThickness.Thickness(0, 0, 0, EvletroThickness.PADDING_8);

            // Yields the identifier "SharingActiveRentalView.Label.RentalIsPauseDescription".
            AccessibilityExtension.SetAutomationProperties(label, $"{nameof(SharingActiveRentalView)}.Label.RentalIsPauseDescription");

            // Bindings name properties by string, so a misspelled name compiles and only leaves
            // the label empty at runtime.
            label.SetBinding(Label.TextProperty, "RentalPausedDescription");
            // IsVisibleProperty is the inherited VisualElement property, so it applies to the
            // label as well as to the grid.
            label.SetBinding(IsVisibleProperty, "IsPauseRentalDescriptionVisible");

            return label;
        }

        /// <summary>
        /// A vehicle icon and its description.
        /// </summary>
        private View GetVehicleView()
        {
            // Nested grid of two auto rows in one auto column, placing the icon above the vehicle
            // description.
            Grid grid = new Grid();

            grid.HorizontalOptions = LayoutOptions.Center;
            grid.Margin = EvletroThickness.Thickness(0, 0, 0, EvletroThickness.PADDING_8);

            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Fixed requested size of 60 by 60 for the vehicle icon.
            Image image = new Image()
            {
                HeightRequest = 60,
                WidthRequest = 60,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            AccessibilityExtension.SetAutomationProperties(image, $"{nameof(SharingActiveRentalView)}.Image.ModeSharer");
            image.SetBinding(Image.SourceProperty, "VehicleImageSource");
            // Only the icon has a visibility binding; the description below it stays shown when
            // the icon is hidden.
            image.SetBinding(IsVisibleProperty, "IsVehicleIconVisible");
            grid.Children.Add(image, 0, 0);

            grid.Children.Add(GetVehicleDescriptionView(), 0, 1);

            return grid;
        }

        /// <summary>
        /// A textual description of the vehicle.
        /// </summary>
        private View GetVehicleDescriptionView()
        {
            Label label = new Label();
            label.Style = Application.Current.Resources["LabelLargeStyle"] as Style;
            label.VerticalOptions = LayoutOptions.Center;
            label.HorizontalOptions = LayoutOptions.Center;
            // No margin here because the enclosing vehicle grid already adds the bottom spacing.
            label.Margin = EvletroThickness.Thickness(0, 0, 0, 0);

            AccessibilityExtension.SetAutomationProperties(label, $"{nameof(SharingActiveRentalView)}.Label.VehicleDescription");

            label.SetBinding(Label.TextProperty, "VehicleDescription");

            return label;
        }

        /// <summary>
        /// A textual description of the location.
        /// </summary>
        private View GetLocationDescriptionView()
        {
            Label label = new Label();
            // Same small style as the start-time label that follows.
            label.Style = Application.Current.Resources["LabelSmallStyle"] as Style;
            label.VerticalOptions = LayoutOptions.Center;
            label.HorizontalOptions = LayoutOptions.Center;
            label.Margin = EvletroThickness.Thickness(0, 0, 0, 0);

            AccessibilityExtension.SetAutomationProperties(label, $"{nameof(SharingActiveRentalView)}.Label.LocationDescription");

            label.SetBinding(Label.TextProperty, "LocationDescription");

            return label;
        }

        /// <summary>
        /// A textual description of the start time of rental.
        /// </summary>
        private View GetStartRentalTimeView()
        {
            Label label = new Label();
            label.Style = Application.Current.Resources["LabelSmallStyle"] as Style;
            label.VerticalOptions = LayoutOptions.Center;
            label.HorizontalOptions = LayoutOptions.Center;
            label.Margin = EvletroThickness.Thickness(0, 0, 0, 0);

            AccessibilityExtension.SetAutomationProperties(label, $"{nameof(SharingActiveRentalView)}.Label.StartRentalTime");

            // Shows whatever string the context provides; no formatting happens here.
            label.SetBinding(Label.TextProperty, "StartRentalTime");

            return label;
        }

        /// <summary>
        /// A textual description of the time that has elapsed since the start of the rental.
        /// </summary>
        private View GetTimeSinceRentalStartView()
        {
            Label label = new Label();
            label.Style  = Application.Current.Resources["LabelTitleStyle"] as Style;
            label.VerticalOptions = LayoutOptions.Center;
            label.HorizontalOptions = LayoutOptions.Center;
            // PADDING_16 above and below sets the elapsed time apart from the labels above and the
            // buttons below.
            label.Margin = EvletroThickness.Thickness(0, EvletroThickness.PADDING_16, 0, EvletroThickness.PADDING_16);

            AccessibilityExtension.SetAutomationProperties(label, $"{nameof(SharingActiveRentalView)}.Label.TimeSinceRentalStart");

            label.SetBinding(Label.TextProperty, "TimeSinceRentalStart");

            return label;
        }

        /// <summary>
        /// A button to pause the rental.
        /// </summary>
        private View GetPauseRentalButton()
        {
            // The caption is looked up once at construction through I18n.Get and is not bound.
            EvletroButton button = new EvletroButton(I18n.Get("ModeSharing_PauseRental"));
            // Tapping runs whatever command the context exposes as PauseRentalClickCommand.
            button.SetBinding(EvletroButton.ClickCommandProperty, "PauseRentalClickCommand");
            button.SetBinding(IsVisibleProperty, "IsPauseRentalButtonVisible");
            AccessibilityExtension.SetAutomationProperties(button, $"{nameof(SharingActiveRentalView)}.Button.PauseRental");
            // FillAndExpand stretches the button across the full width of the column.
            button.HorizontalOptions = LayoutOptions.FillAndExpand;

            return button;
        }

        /// <summary>
        /// A button to unpause the rental.
        /// </summary>
        private View GetUnpauseRentalButton()
        {
            EvletroButton button = new EvletroButton(I18n.Get("ModeSharing_UnpauseRental"));
            button.SetBinding(EvletroButton.ClickCommandProperty, "UnpauseRentalClickCommand");
            // Pause and unpause use separate visibility flags, so the context decides which of the
            // two is shown.
            button.SetBinding(IsVisibleProperty, "IsUnpauseRentalButtonVisible");
            AccessibilityExtension.SetAutomationProperties(button, $"{nameof(SharingActiveRentalView)}.Button.UnpauseRental");
            button.HorizontalOptions = LayoutOptions.FillAndExpand;

            return button;
        }

        /// <summary>
        /// A textual description and button to open the rental.
        /// </summary>
        private View GetOpenRentalButton()
        {
            StackLayout stackLayout = new StackLayout();
            // Visibility is bound on the whole stack, so the unlock-failed message and the open
            // button appear and disappear together.
            stackLayout.SetBinding(IsVisibleProperty, "IsOpenButtonVisible");

            // Static text, left-aligned with Start unlike the centered labels above, with 16 above
            // and 8 below it.
            Label label = new Label()
            {
                Text = I18n.Get("ModeSharing_UnlockFailed"),
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = EvletroThickness.Thickness(0, EvletroThickness.PADDING_16, 0, EvletroThickness.PADDING_8)
            };
            AccessibilityExtension.SetAutomationProperties(label, $"{nameof(SharingActiveRentalView)}.Label.UnlockFailed");

            EvletroButton button = new EvletroButton(I18n.Get("ModeSharing_Open"));
            // The open button has no visibility binding of its own and relies on the stack's.
            button.SetBinding(EvletroButton.ClickCommandProperty, "OpenClickCommand");
            AccessibilityExtension.SetAutomationProperties(button, $"{nameof(SharingActiveRentalView)}.Button.Open");
            button.HorizontalOptions = LayoutOptions.FillAndExpand;

            stackLayout.Children.Add(label);
            stackLayout.Children.Add(button);

            return stackLayout;
        }

        /// <summary>
        /// A button to report a damage.
        /// </summary>
        private View GetReportDamageButton()
        {
            EvletroButton button = new EvletroButton(I18n.Get("ModeSharing_ReportDamage"));
            button.SetBinding(EvletroButton.ClickCommandProperty, "ReportDamageClickCommand");
            // Shown or hidden independently of the rental's pause state.
            button.SetBinding(IsVisibleProperty, "IsReportDamageButtonVisible");
            AccessibilityExtension.SetAutomationProperties(button, $"{nameof(SharingActiveRentalView)}.Button.ReportDamage");
            button.HorizontalOptions = LayoutOptions.FillAndExpand;

            return button;
        }

        /// <summary>
        /// A button to stop the rental.
        /// </summary>
        private View GetStopRentalButton()
        {
            EvletroButton button = new EvletroButton(I18n.Get("ModeSharing_StopRental"));
            button.SetBinding(EvletroButton.ClickCommandProperty, "StopRentalClickCommand");
            // Last row of the panel, below the damage report button.
            button.SetBinding(IsVisibleProperty, "IsStopRentalButtonVisible");
            AccessibilityExtension.SetAutomationProperties(button, $"{nameof(SharingActiveRentalView)}.Button.StopRental");
            button.HorizontalOptions = LayoutOptions.FillAndExpand;

            return button;
        }

    }
}
