/*
 * Builds the header for a trip's ticket list. The constructor creates a TicketListHeaderViewModel
 * from the trip and makes it the BindingContext, then builds the layout. The layout has a coloured
 * title bar with an icon, and below it a side grid with three auto-height rows: an optional
 * different-date hint, a line with departure time and duration, and a slot for a bound
 * means-of-transport view. Most values come from view-model bindings. The accessibility
 * description is built once from the trip's origin and destination names.
 */
using System;
using Com.Evletro.Common.Util;
using Xamarin.Forms;
using Evletro.Companion.Efa.ViewModels.Tickets;
using Trip = Com.Evletro.Common.Efa.Basic.Trip;
using I18n = Com.Evletro.Common.I18n.I18n;
using ImageHelper = Com.Evletro.Common.Util.Helpers.ImageHelper;
using EvletroThickness = Com.Evletro.Common.Views.EvletroThickness;
using AccessibilityExtension = Com.Evletro.Common.Extensions.AccessibilityExtension;

namespace Evletro.Companion.Efa.Views.Tickets
{
    public class TicketListHeaderView : StackLayout
    {
        public static System.Type TEMPLATE_TYPE = typeof(TicketListHeaderView);
        /// <summary>
        /// Settable, but assigning a new view model here does not update BindingContext, which
        /// keeps the instance set in the constructor.
        /// </summary>
        public TicketListHeaderViewModel TicketListHeaderViewModel { get; set; }
        public Trip Trip { get; set; }

        public static TicketListHeaderView CreateInstance(Trip trip)
        {
            return (TicketListHeaderView) System.Activator.CreateInstance(TEMPLATE_TYPE, trip);
        }

        /// <summary>
        /// Trip must be assigned before Init runs, because InitLayout reads Trip.Origin.Name and
        /// Trip.Destination.Name for the accessibility description. With Init first, Trip would
        /// still be null and the layout would throw.
        /// </summary>
        public TicketListHeaderView(Trip trip)
        {
            TicketListHeaderViewModel = TicketListHeaderViewModel.CreateInstance(trip);
            BindingContext = TicketListHeaderViewModel;
            Trip = trip;
            Init();
        }

        /// <summary>
        /// Raises PropertyChanged on this view with an empty name, which by the
        /// INotifyPropertyChanged convention means every property changed. It is raised on the
        /// view, not on the view model.
        /// </summary>
        public void InvokeAllOnPropertyChanged()
        {
            OnPropertyChanged(string.Empty);
        }

        protected virtual void Init()
        {
            InitLayout();
            InvokeAllOnPropertyChanged();
        }

        protected virtual void InitLayout()
        {
            // Parses the hex string into a Color through Xamarin's converter. This colour shows as
            // the background behind and between the two child stacks.
            BackgroundColor = (Color) new ColorTypeConverter().ConvertFromInvariantString("#44888888");

            var headerStack = new StackLayout
                              {
                                  BackgroundColor = (Color) Application.Current.Resources["PrimaryColor"],
                                  VerticalOptions = LayoutOptions.FillAndExpand,
                                  Orientation = StackOrientation.Horizontal
                              };
            Image image = new Image
                          {
                              Source = ImageHelper.GetImageSource("icon", true),
                              HeightRequest = 54,
                              WidthRequest = 54,
                              VerticalOptions = LayoutOptions.Center,
                              HorizontalOptions = LayoutOptions.Center
                          };
            // Uses the TripTicketListPage_Header text when that key exists, and otherwise falls
            // back to the app name.
            Label header = new Label
                           {
                               Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                               TextColor = (Color) Application.Current.Resources["PrimaryTextColor"],
                               VerticalOptions = LayoutOptions.Center,
                               Text = I18n.Has("TripTicketListPage_Header")
                                   ? I18n.Get("TripTicketListPage_Header")
                                   : I18n.Get("app_name"),
                               Margin = 10
                           };

            headerStack.Children.Add(image);
            headerStack.Children.Add(header);
            Children.Add(headerStack);

            // This stack holds the date hint image and red date text. The whole stack appears only
            // while IsDifferentDate is true.
            var outStack = new StackLayout
                                     {
                                         Margin = EvletroThickness.Thickness(0),
                                         Orientation = StackOrientation.Horizontal
                                     };
            // nameof yields just the property name, so the binding path is "IsDifferentDate"
            // resolved on the BindingContext.
            outStack.SetBinding(IsVisibleProperty, nameof(TicketListHeaderViewModel.IsDifferentDate));
            Image differentDateImage = new Image
                                        {
                                            WidthRequest = 20,
                                            HeightRequest = 20,
                                            VerticalOptions = LayoutOptions.Center,
                                            Margin = EvletroThickness.Thickness(0, 0, 4, 0),
                                            IsOpaque = true
                                        };
            AccessibilityExtension.SetAutomationProperties(differentDateImage,
                $"{nameof(TicketListHeaderView)}.TripView.Image.DateHint", null, null);
            differentDateImage.SetBinding(Image.SourceProperty,
                nameof(TicketListHeaderViewModel.DifferentDateImageSource));
            outStack.Children.Add(differentDateImage);
            Label tripDate = new Label
                             {
                                 Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                                 LineBreakMode = LineBreakMode.NoWrap,
                                 VerticalOptions = LayoutOptions.End,
                                 VerticalTextAlignment = TextAlignment.End,
                                 TextColor = Color.Red
                             };
            AccessibilityExtension.SetAutomationProperties(tripDate,
                $"{nameof(TicketListHeaderView)}.TripView.Label.DateHint", null, null);
            tripDate.SetBinding(Label.TextProperty, nameof(TicketListHeaderViewModel.TripDateString));
            outStack.Children.Add(tripDate);

            // Three auto rows in the side grid: row 0 is the date hint, row 1 is the time and
            // duration line, and row 2 is the transport content.
            Grid sideGrid = new Grid
                            {
                                RowSpacing = 3,
                                HorizontalOptions = LayoutOptions.Fill,
                                Padding = new Thickness(12, 0, 6, 0)
                            };
            sideGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
            sideGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
            sideGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
            sideGrid.Children.Add(outStack, 0, 0);

            Grid innerGrid = new Grid
                             {
                                 HorizontalOptions = LayoutOptions.FillAndExpand
                             };
            AccessibilityExtension.SetAutomationProperties(innerGrid,
                $"{nameof(TicketListHeaderView)}.TripView.Grid.TimeGrid", null, null);
            innerGrid.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Star});
            innerGrid.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});
            Label tripDepTime = new Label
                                {
                                    HorizontalOptions = LayoutOptions.Start
                                };
            AccessibilityExtension.SetAutomationProperties(tripDepTime,
                $"{nameof(TicketListHeaderView)}.TripView.Label.TripTime", null, null);
            // Binds FormattedText rather than Text, so TripTime on the view model supplies styled
            // spans.
            tripDepTime.SetBinding(Label.FormattedTextProperty, nameof(TicketListHeaderViewModel.TripTime));
            innerGrid.Children.Add(tripDepTime);
            Label tripDuration = new Label
                                 {
                                     Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                                     HorizontalOptions = LayoutOptions.End
                                 };
            AccessibilityExtension.SetAutomationProperties(tripDuration,
                $"{nameof(TicketListHeaderView)}.TripView.Label.TripDuration", null, null);
            // Adding a child to a Grid without coordinates places it in column 0. Setting the
            // attached Column property moves the duration into the auto-sized second column,
            // aligned to the right.
            tripDuration.SetValue(Grid.ColumnProperty, 1);
            tripDuration.SetBinding(Label.TextProperty, nameof(TicketListHeaderViewModel.TripDuration));
            innerGrid.Children.Add(tripDuration);
            sideGrid.Children.Add(innerGrid, 0, 1);

            ContentView motContent = new ContentView {HorizontalOptions = LayoutOptions.FillAndExpand};
            // The view model's MotLayout supplies a whole View, which is swapped into this
            // ContentView whenever the binding updates.
            motContent.SetBinding(ContentView.ContentProperty, "MotLayout");
            sideGrid.Children.Add(motContent, 0, 2);
            // The screen-reader description is composed from localized "from" and "to" words plus
            // the origin and destination names. It is set once and does not follow later changes
            // to Trip.
            AccessibilityExtension.SetAutomationProperties(this, "TripTicketList.Header",
                $"{I18n.Get("BookingOnDemand_From")} {Trip.Origin.Name} {I18n.Get("Accessibility_To")} {Trip.Destination.Name}",
                null);
            // Includes the header itself in the accessibility tree so that the description above
            // is exposed as an element.
            SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            Children.Add(sideGrid);
        }
    }
}
