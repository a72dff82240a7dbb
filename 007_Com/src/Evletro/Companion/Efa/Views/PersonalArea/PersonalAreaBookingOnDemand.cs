/*
 * Builds a vertical card for an on-demand booking: a localized title, three detail lines and a
 * tappable cancel label, all styled from application resources. Callers get an instance through
 * CreateInstance, so a subclass type stored in TEMPLATE_TYPE can replace this one, and then call
 * GetView to obtain the layout. Subclasses can override InitLayout to change the card, and
 * OnCancelReservationButtonClicked to react to the cancel tap, which does nothing here.
 */
using System;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace Evletro.Companion.Efa.Views.PersonalArea
{
    public class PersonalAreaBookingOnDemand
    {
        /// <summary>
        /// Activator is called with no arguments, so any replacement type needs a public
        /// parameterless constructor and must derive from this class for the cast to succeed.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(PersonalAreaBookingOnDemand);
        
        /// <summary>
        /// Stays null until GetView runs InitLayout for the first time.
        /// </summary>
        protected StackLayout _wrapperLayout;

        public static PersonalAreaBookingOnDemand CreateInstance()
        {
            return (PersonalAreaBookingOnDemand) Activator.CreateInstance(TEMPLATE_TYPE);
        }

        public PersonalAreaBookingOnDemand()
        {
            
        }

        /// <summary>
        /// Each call runs InitLayout again, so it returns a new StackLayout rather than reusing the
        /// previous one.
        /// </summary>
        public StackLayout GetView()
        {
            InitLayout();
            return _wrapperLayout;
        }

        protected virtual void InitLayout()
        {
            _wrapperLayout = new StackLayout
            {
                Margin = EvletroThickness.Thickness(10, 5, 10, 10),
                BackgroundColor = Color.Transparent
            };

            var serviceHeader = new Label
            {
                Text = I18n.Get("PersonalArea_booking_on_demand_title"),
                LineBreakMode = LineBreakMode.TailTruncation,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                TextColor = (Color) Application.Current.Resources["PersonalAreaPrimaryTextColor"],
            };

            var serviceName = new Label
            {
                Text = "TestAuto",
                LineBreakMode = LineBreakMode.TailTruncation,
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                TextColor = (Color) Application.Current.Resources["PersonalAreaSecondaryTextColor"],
            };

            var pickuptime = new Label
            {
                Text = "Musterstadt, Musterstraße",
                LineBreakMode = LineBreakMode.TailTruncation,
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                TextColor = (Color) Application.Current.Resources["PersonalAreaSecondaryTextColor"],
            };


            var boardingTime = new Label
            {
                Text = "14.05.2019 8:23 Uhr",
                LineBreakMode = LineBreakMode.TailTruncation,
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                TextColor = (Color) Application.Current.Resources["PersonalAreaSecondaryTextColor"],
            };

            var cancelButton = new Label
            {
                Text = I18n.Get("PersonalArea_booking_on_demand_cancel_button"),
                LineBreakMode = LineBreakMode.TailTruncation,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                TextColor = (Color) Application.Current.Resources["PersonalAreaPrimaryTextColor"],
                HorizontalTextAlignment = TextAlignment.End
            };
            // A Label has no Clicked event, so a tap gesture recognizer catches the tap and
            // forwards it to the virtual handler.
            var cancelButtonGestureRecognizer = new TapGestureRecognizer();
            cancelButtonGestureRecognizer.Tapped += (s, e) => OnCancelReservationButtonClicked();
            cancelButton.GestureRecognizers.Add(cancelButtonGestureRecognizer);

            // A StackLayout stacks children top to bottom in the order they are added, so this
            // order is the visual order.
            _wrapperLayout.Children.Add(serviceHeader);
            _wrapperLayout.Children.Add(serviceName);
            _wrapperLayout.Children.Add(pickuptime);
            _wrapperLayout.Children.Add(boardingTime);
            _wrapperLayout.Children.Add(cancelButton);
        }

        protected virtual void OnCancelReservationButtonClicked()
        {
            
        }
    }
}
