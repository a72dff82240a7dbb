/*
 * Shows the tariff net operator for a trip as a full-width, three-row grid. A fixed caption sits
 * on top, the bound operator name with a tap command sits in the middle, and a gray separator sits
 * at the bottom. The constructor creates a TicketListNetOperatorViewModel from the trip and makes
 * it the BindingContext before building layout and then content. Whether the view shows at all is
 * decided by the view model's NetOperatorViewVisibility.
 */
using System;
using Xamarin.Forms;
using Evletro.Companion.Efa.ViewModels.Tickets;
using Trip = Com.Evletro.Common.Efa.Basic.Trip;
using I18n = Com.Evletro.Common.I18n.I18n;

namespace Evletro.Companion.Efa.Views.Tickets
{
    public class TicketListNetOperatorView : Grid
    {
        public static Type TEMPLATE_TYPE = typeof(TicketListNetOperatorView);

        /// <summary>
        /// Kept only so the view holds the view model it created. All reads go through bindings on
        /// BindingContext.
        /// </summary>
        private TicketListNetOperatorViewModel viewModel;

        public static TicketListNetOperatorView CreateInstance(Trip trip)
        {
            return (TicketListNetOperatorView) Activator.CreateInstance(TEMPLATE_TYPE, trip);
        }

        /// <summary>
        /// InitLayout must run before InitContent, since InitContent places children into the three
        /// rows the layout defines. Both are virtual and called from the constructor, so overrides
        /// run before a derived class's constructor body.
        /// </summary>
        public TicketListNetOperatorView(Trip trip)
        {
            this.viewModel = TicketListNetOperatorViewModel.CreateInstance(trip);
            this.BindingContext = viewModel;

            this.InitLayout();
            this.InitContent();
        }

        protected virtual void InitLayout()
        {
            // Children are cleared before layout, but row and column definitions are only added
            // to, never removed.
            this.Children.Clear();
            this.VerticalOptions = LayoutOptions.Start;
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.BackgroundColor = (Color) Application.Current.Resources["PrimaryColor"];
            this.RowSpacing = 0;
            this.ColumnSpacing = 0;

            this.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Star});
            this.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
            this.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
            this.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});

            // Binds the grid's own visibility, which hides the caption, the name and the separator
            // together.
            this.SetBinding(IsVisibleProperty, "NetOperatorViewVisibility");
        }

        protected virtual void InitContent()
        {
            Label netOperatorLabel = new Label
                                     {
                                         VerticalOptions = LayoutOptions.Start,
                                         Margin = new Thickness(15, 7),
                                         Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                                         TextColor = (Color) Application.Current.Resources["PrimaryTextColor"],
                                         Text = I18n.Get("TariffNetOperator")
                                     };
            Label netOperatorNameLabel = new Label
                                         {
                                             Margin = new Thickness(15, 0, 7, 7),
                                             TextColor = (Color) Application.Current.Resources["PrimaryTextColor"],
                                             Style = Application.Current.Resources["LabelMediumStyle"] as Style
                                         };
            // FormattedText lets the view model style parts of the operator name.
            netOperatorNameLabel.SetBinding(Label.FormattedTextProperty, "NetOperatorName");

            // The recognizer is attached only to the name label, so only taps on the name run
            // NetOperatorNameOnClickCommand. The caption and the separator ignore taps.
            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, "NetOperatorNameOnClickCommand");
            netOperatorNameLabel.GestureRecognizers.Add(tap);

            // No width is requested, so the one-unit box stretches across the single star column
            // as a divider.
            BoxView gapView = new BoxView()
                              {
                                  HeightRequest = 1,
                                  BackgroundColor = Color.Gray,
                              };

            this.Children.Add(netOperatorLabel, 0, 0);
            this.Children.Add(netOperatorNameLabel, 0, 1);
            this.Children.Add(gapView, 0, 2);
        }
    }
}
