/*
 * Renders one season-ticket row as a two-column, two-row grid. Row 0 holds the ticket detail
 * labels beside a right arrow, and row 1 holds a thin separator line. Every label and the tap
 * command bind by path to the BindingContext set by the caller. A tap anywhere on the row runs
 * TicketSelectedCommand.
 */
using Xamarin.Forms;
using Evletro.Companion.Util;
using ImageHelper = Com.Evletro.Common.Util.Helpers.ImageHelper;
using EvletroThickness = Com.Evletro.Common.Views.EvletroThickness;

namespace Evletro.Companion.Efa.Views.Tickets
{
    public class SeasonTicketView : Grid
    {
        /// <summary>
        /// CreateInstance instantiates the type held here through its parameterless constructor, so
        /// assigning a derived type changes what the factory returns.
        /// </summary>
        public static System.Type TEMPLATE_TYPE = typeof(SeasonTicketView);

        public static SeasonTicketView CreateInstance()
        {
            return (SeasonTicketView) System.Activator.CreateInstance(TEMPLATE_TYPE);
        }

        public SeasonTicketView()
        {
            Init();
        }

        /// <summary>
        /// Virtual and called from the constructor, so an override runs before the body of a
        /// derived class's constructor has executed. Row and column definitions are set up before
        /// the content is placed into them.
        /// </summary>
        protected virtual void Init()
        {
            this.InitLayout();
            this.InitContent();
        }

        private void InitLayout()
        {
            RowSpacing = 0;
            ColumnSpacing = 0;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            Margin = EvletroThickness.Thickness(16, 0);

            // The star column takes the remaining width and the auto column sizes to its content.
            // Both children below are placed in column 0.
            ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Star});
            ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});
            RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
            RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
        }

        private void InitContent()
        {
            StackLayout stackLayout = new StackLayout {Orientation = StackOrientation.Horizontal};
            Image arrowRight = new Image
                               {
                                   Source = ImageHelper.GetImageSource("arrow_right", true),
                                   HeightRequest = 17,
                                   VerticalOptions = LayoutOptions.Center,
                                   HorizontalOptions = LayoutOptions.End
                               };
            // The one-unit-high box acts as a divider under the row. Its 16-unit top margin keeps
            // it clear of the last detail label.
            BoxView line = new BoxView
                           {
                               HeightRequest = 1,
                               BackgroundColor = Color.FromHex("#ffb9b9b9"),
                               HorizontalOptions = LayoutOptions.FillAndExpand,
                               Margin = new Thickness(0, 16, 0, 0)
                           };

            stackLayout.Children.Add(GetTicketDetails());
            stackLayout.Children.Add(arrowRight);

            Children.Add(stackLayout, 0, 0);
            Children.Add(line, 0, 1);

            // The recognizer sits on the grid itself, so taps on the labels, the arrow or the
            // divider all raise the bound command.
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, "TicketSelectedCommand");
            GestureRecognizers.Add(tap);
        }

        /// <summary>
        /// Builds a vertical stack of five labels bound to TicketName, MatchingName, PriceLevel,
        /// Zones and User, in that order. Only the name label gets the large style and word
        /// wrapping. The stack's FillAndExpand takes the horizontal space, which keeps the
        /// End-aligned arrow at the right edge.
        /// </summary>
        private View GetTicketDetails()
        {
            StackLayout stackLayout = new StackLayout
                                      {
                                          HorizontalOptions = LayoutOptions.FillAndExpand
                                      };
            Label ticketName = new Label
                               {
                                   Style = Application.Current.Resources["LabelLargeStyle"] as Style,
                                   Margin = new Thickness(0, 16, 0, 8),
                                   LineBreakMode = LineBreakMode.WordWrap
                               };
            ticketName.SetBinding(Label.TextProperty, "TicketName");
            Label matchingName = new Label();
            matchingName.SetBinding(Label.TextProperty, "MatchingName");
            Label priceLevel = new Label();
            priceLevel.SetBinding(Label.TextProperty, "PriceLevel");
            Label zones = new Label();
            zones.SetBinding(Label.TextProperty, "Zones");
            Label user = new Label();
            user.SetBinding(Label.TextProperty, "User");

            stackLayout.Children.Add(ticketName);
            stackLayout.Children.Add(matchingName);
            stackLayout.Children.Add(priceLevel);
            stackLayout.Children.Add(zones);
            stackLayout.Children.Add(user);

            return stackLayout;
        }
    }
}
