/*
 * Shows one rentable vehicle as a row of icon, description and rent button. All three take their
 * data from bindings by name to SharingSingleVehicleRentalViewModel, so the BindingContext set by
 * the owner must provide ImageSource, VehicleDescription and RentalClickCommand. The view itself
 * holds no vehicle data or state.
 */
using System;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.ViewModels.ModeSharing;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Views.ModeSharing
{
    public class SharingSingleVehicleRentalView : Grid
    {
        /// <summary>
        /// CreateInstance builds whatever type this static field holds, so assigning a subclass
        /// type here changes what CreateInstance, including the list cell, creates.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(SharingSingleVehicleRentalView);

        #region Create Instance

        public static SharingSingleVehicleRentalView CreateInstance()
        {
            return (SharingSingleVehicleRentalView)Activator.CreateInstance(TEMPLATE_TYPE);
        }
        #endregion

        #region Public Methods

        public SharingSingleVehicleRentalView() : base()
        {
            InitLayout();
            InitContent();
        }

        /// <summary>
        /// With zero spacing and an auto, star, auto column layout, the icon and button keep their
        /// natural width and the description fills the rest.
        /// </summary>
        private void InitLayout()
        {
            RowSpacing = 0;
            ColumnSpacing = 0;
            Margin = EvletroThickness.Thickness(8, 8, 8, 8);
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        }

        private void InitContent()
        {
            Children.Add(GetIconView(), 0, 0);
            Children.Add(GetVehicleDescriptionView(), 1, 0);
            Children.Add(GetRentButtonView(), 2, 0);
        }

        private View GetIconView()
        {
            Xamarin.Forms.Image view = new Xamarin.Forms.Image()
            {
                HeightRequest = 25,
                WidthRequest = 25,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(4, 4, 4, 4),
            };

            view.SetAutomationProperties("SharingSingleVehicleRentalView.Image.VehicleIcon");

            // Bound by property name, so the source is resolved against the BindingContext at
            // runtime and stays empty if that property is missing.
            view.SetBinding(Xamarin.Forms.Image.SourceProperty, nameof(SharingSingleVehicleRentalViewModel.ImageSource));

            return view;
        }

        protected virtual View GetVehicleDescriptionView()
        {
            Label label = new Label()
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = EvletroThickness.Thickness(8, 0, 0, 0),
            };

            label.SetAutomationProperties("SharingSingleVehicleRentalView.Label.VehicleDescription");

            // The text comes only from the binding, so the label is blank until a BindingContext
            // with VehicleDescription is set.
            label.SetBinding(Label.TextProperty, nameof(SharingSingleVehicleRentalViewModel.VehicleDescription));

            return label;
        }

        protected virtual View GetRentButtonView()
        {
            EvletroButton button = new EvletroButton(I18n.Get("ModeSharing_StartRenting"), EvletroButton.ButtonShape.Rectangle);

            button.SetAutomationProperties("SharingSingleVehicleRentalView.Button.StartRenting");

            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            // The rent action is bound to a tap gesture rather than the button's Clicked event, so
            // the command runs on tap with no parameter.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, nameof(SharingSingleVehicleRentalViewModel.RentalClickCommand));

            button.GestureRecognizers.Add(tapGestureRecognizer);

            return button;
        }
        #endregion
    }
}
