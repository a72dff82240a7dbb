/*
 * Builds the trip detail overview layout on top of TripView. InitLayout replaces the inherited
 * grid setup with a star-width column, a 12-unit column and two auto-height rows. AddTicketInfo
 * and AddBookingOnDemandInfo each add a ContentView that spans both columns; its content, its tap
 * command and, for booking, its visibility come from bindings resolved against the view's binding
 * context. The ticket area is added only when AppConfig asks for ticket info shown below.
 */
using System;
using System.Linq;

using Xamarin.Forms;

using Com.Evletro.Common.Util;

namespace Com.Evletro.Companion.Efa.Views.Trips
{
    public class TripDetailOverviewView : TripView
    {

        // --- Public constants ---

        public static System.Type TEMPLATE_TYPE = typeof(TripDetailOverviewView);

        /// <summary>
        /// Builds whatever type TEMPLATE_TYPE holds at call time, so reassigning that public static
        /// field changes what this returns. Activator.CreateInstance needs a public parameterless
        /// constructor, and the cast throws InvalidCastException if the type is not a TripView.
        /// </summary>
        public static TripView CreateInstance()
        {
            return (TripView)Activator.CreateInstance(TEMPLATE_TYPE);
        }


        // --- View Layout manipulation ---

        protected override void InitLayout()
        {
            // Both definition lists are cleared first so the definitions added below replace the
            // inherited ones instead of being appended to them.
            _rootGrid.ColumnDefinitions.Clear();
            _rootGrid.RowDefinitions.Clear();

            // reset stuff defined in superclass
            _rootGrid.HeightRequest = -1;
            _rootGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
            _rootGrid.RowSpacing = 4;
            _rootGrid.Padding = new Thickness(0, 0, 0, 0);

            // define 2 columns
            _rootGrid.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1.0, GridUnitType.Star),
            });

            // Fixed 12-unit second column. The star column before it takes all remaining width,
            // and children with ColumnSpan 2 cover both columns.
            _rootGrid.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(12.0, GridUnitType.Absolute),
            });

            // Rows 0 and 1 both size to their content. AddTicketInfo places its view in row 1.
            _rootGrid.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(1.0, GridUnitType.Auto),
            });

            _rootGrid.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(1, GridUnitType.Auto),
            });
        }

        // --- View Layout manipulation ---

        protected override void SetBindingForMainLayout(Grid mainLayout)
        {
        }

        // --- Overwritten from subclasses ---

        protected override void AddTicketInfo()
        {
            {
                // Both conditions must hold: the configured location is below and ShowTicketInfo
                // is true. Otherwise nothing is added and row 1 has no content.
                if ((Com.Evletro.Common.Util.AppConfig.Instance.TripDetails_TicketInfoLocation == Com.Evletro.Common.Util.AppConfig.TicketInfoLocation.TICKET_INFO_LOCATION_BELOW) && Com.Evletro.Common.Util.AppConfig.Instance.TripDetails_ShowTicketInfo)
                {
                    ContentView ticketInfoLayout = new ContentView();
                    // The content is whatever the binding context's TicketInfoLayout property
                    // supplies. It is resolved by name at runtime, not checked at compile time.
                    ticketInfoLayout.SetBinding(ContentView.ContentProperty, new Binding()
                    {
                        Path = "TicketInfoLayout",
                        Mode = BindingMode.Default,
                    });

                    ticketInfoLayout.HorizontalOptions = LayoutOptions.FillAndExpand;

                    ticketInfoLayout.SetValue(Grid.RowProperty, 1);
                    ticketInfoLayout.SetValue(Grid.ColumnSpanProperty, 2);

                    // A tap anywhere on the ticket area runs TicketButtonClickedCommand from the
                    // binding context.
                    TapGestureRecognizer ticketOnClickLayoutGestureRecognizer = new TapGestureRecognizer();
                    ticketOnClickLayoutGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding()
                    {
                        Path = "TicketButtonClickedCommand",
                        Mode = BindingMode.Default,
                    });

                    ticketInfoLayout.GestureRecognizers.Add(ticketOnClickLayoutGestureRecognizer);

                    _rootGrid.Children.Add(ticketInfoLayout);
                }
            }

        }

        /// <summary>
        /// Adds a booking-on-demand area in grid row 2, spanning both columns. Its content,
        /// visibility and tap command all come from binding-context properties named below,
        /// resolved at runtime.
        /// </summary>
        protected void AddBookingOnDemandInfo()
        {
            ContentView bookingOnDemandBelowRoot = new ContentView();
            bookingOnDemandBelowRoot.SetBinding(ContentView.ContentProperty, new Binding()
            {
                Path = "BookingOnDemandLayout",
                Mode = BindingMode.Default,
            });
            // Visibility follows BookingOnDemandIsVisible, so the area can be hidden while staying
            // in the grid's children.
            bookingOnDemandBelowRoot.SetBinding(ContentView.IsVisibleProperty, new Binding()
            {
                Path = "BookingOnDemandIsVisible",
                Mode = BindingMode.Default,
            });
        
            bookingOnDemandBelowRoot.HorizontalOptions = LayoutOptions.FillAndExpand;
            
            bookingOnDemandBelowRoot.SetValue(Grid.RowProperty, 2);
            bookingOnDemandBelowRoot.SetValue(Grid.ColumnSpanProperty, 2);

            TapGestureRecognizer bodLayoutGestureRecognizer = new TapGestureRecognizer();
            bodLayoutGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding()
            {
                Path = "BookingOnDemmandButtonClickedCommand",
                Mode = BindingMode.Default,
            });

            bookingOnDemandBelowRoot.GestureRecognizers.Add(bodLayoutGestureRecognizer);

            _rootGrid.Children.Add(bookingOnDemandBelowRoot);
        }
    }
}
