/*
 * Builds a horizontal, wrapping row of transport-mode icons and line labels for a trip, one group
 * per shown leg, with optional ">" separators between them. GetMotLayout walks the trip's partial
 * trips in order and picks each leg's icon from a custom line icon, a line image, a parking image
 * or fallbacks. It appends each group, or inserts it at the front when the layout is
 * right-to-left, so the visual order follows reading direction. GetSperatorView supplies the
 * separator, and both methods are virtual so subclasses can change the result.
 */
namespace Com.Evletro.Companion.Efa.Views
{
    using System.Linq;
    using Com.Evletro.Common.Efa.Basic;
    using Com.Evletro.Common.Extensions;
    using Com.Evletro.Common.Util;
    using Com.Evletro.Common.Util.Helpers;
    using Com.Evletro.Common.Views;
    using global::Evletro.Companion.Util;
    using Xamarin.Forms;

    /// <summary>
    /// View Helper
    /// </summary>
    public class TripViewCustomiser
    {
        /// <summary>
        /// Gets the mot layout.
        /// </summary>
        /// <param name="trip">The trip.</param>
        /// <param name="addMarginToITIcons">if set to <c>true</c> [add margin to it icons].</param>
        /// <returns></returns>
        public virtual Layout<View> GetMotLayout(Trip trip, bool addMarginToITIcons = false)
        {
            var root = new StackLayout();
            // The FlexLayout wraps its children onto new rows, so long trips flow over several
            // lines instead of being clipped; it is the only child of the returned root.
            var dynamicContentLayout = new FlexLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                AlignItems = FlexAlignItems.Start,
                Wrap = FlexWrap.Wrap,
                JustifyContent = FlexJustify.Start,
                VerticalOptions = LayoutOptions.Start,
                AlignContent = FlexAlignContent.Start,
            };
            root.Children.Add(dynamicContentLayout);

            StackLayout layout = null;
            Image image = null;
            PartialTrip partialTrip = null;

            for (int i = 0; i < trip.PartialTripCount; i++)
            {
                partialTrip = trip.PartialTrips[i];
                // Artificial interchange legs get no group and no separator of their own.
                if (!partialTrip.IsArtificialInterchange)
                {
                    // When the connection-info flag is off, the leg right after a code-97 leg is
                    // skipped as a whole, including any separator it would add.
                    if (i > 0 && trip.PartialTrips[i - 1].Line.MotTypeOrCode == 97 && !AppConfig.Instance.TripView_ShowConnectionInfo97Icon)
                    {
                        continue;
                    }

                    // Codes 96 up to this bound get no mode image. The bound is 99 for middle legs
                    // and 98 for the first and last leg. For example, code 99 gets an image as the
                    // first leg (99 > 98) but not in the middle (99 > 99 is false).
                    var last98Index = 99;
                    if (i == 0 || i == (trip.PartialTripCount - 1))
                    {
                        last98Index = 98;
                    }

                    layout = new StackLayout()
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.Start,
                        Padding = new Thickness(0, 0, 0, 5),
                    };
                    // Tracks whether this group got a mode icon, which decides below whether a
                    // separator may follow it. The code-97 icon does not set it.
                    var motIconAdded = false;
                    // A custom icon for the line number takes precedence over every mode-code
                    // rule, so no line-number label is added for such legs.
                    if (CustomLineIconHelper.HasCustomLineIconInformation(partialTrip.Line.Number))
                    {
                        var customLineIconHelper = new CustomLineIconHelper(partialTrip.Line.Number);
                        var customLineIcon = customLineIconHelper.GetCustomLineIcon();
                        layout.Children.Add(customLineIcon);
                        motIconAdded = true;
                    }
                    else
                    {
                        if (partialTrip.Line.MotTypeOrCode < 96 || partialTrip.Line.MotTypeOrCode > last98Index)
                        {
                            var imageSource = ImageHelper.GetLineImageSource(partialTrip.Line.Number, partialTrip.Line.Net, partialTrip.Line.MotTypeOrCode, partialTrip.Line.Branch);
                            // Park-and-ride legs replace the line image with a parking image whose
                            // name carries an occupation suffix. Real-time data at the origin is
                            // preferred over the destination.
                            if (partialTrip.Line.MotTypeOrCode == 104)
                            {
                                //// Parking
                                var occupationSurfix = string.Empty;
                                if (partialTrip.Origin.CoordInfoDetail?.RealTimeInfo != null)
                                {
                                    occupationSurfix = ParkingManager.Instance.GetParkingIconOccupationSurfix(partialTrip.Origin.CoordInfoDetail.RealTimeInfo);
                                }
                                else if (partialTrip.Destination.CoordInfoDetail?.RealTimeInfo != null)
                                {
                                    occupationSurfix = ParkingManager.Instance.GetParkingIconOccupationSurfix(partialTrip.Destination.CoordInfoDetail.RealTimeInfo);
                                }

                                imageSource = ImageHelper.GetImageSource("parking_park_and_ride" + occupationSurfix, true);
                                // Falls back to the image without suffix when no image matches the
                                // suffixed name.
                                if (imageSource == null)
                                {
                                    imageSource = ImageHelper.GetImageSource("parking_park_and_ride", true);
                                }
                            }

                            // This runs when no image was found yet, for code 107, or whenever the
                            // line has a number. A destination foreign key, if present, replaces
                            // the current source with its mode-sharer image. Otherwise the origin
                            // is tried, but only if the source is still null. The generic
                            // "mot_<code>" image is the last resort.
                            if (imageSource == null || partialTrip.Line.MotTypeOrCode == 107 || !string.IsNullOrEmpty(partialTrip.Line.Number))
                            {
                                if (partialTrip.Destination?.ForeignKey != null)
                                {
                                    imageSource = ImageHelper.GetModeSharerImageSource(partialTrip.Destination.ForeignKey);
                                }

                                if (imageSource == null)
                                {
                                    if (partialTrip.Origin?.ForeignKey != null)
                                    {
                                        imageSource = ImageHelper.GetModeSharerImageSource(partialTrip.Origin.ForeignKey);
                                    }
                                }

                                if (imageSource == null)
                                {
                                    imageSource = ImageHelper.GetImageSource("mot_" + partialTrip.Line.MotTypeOrCode.ToString(), true);
                                }
                            }

                            image = new Image()
                            {
                                Source = imageSource,
                                HeightRequest = 20,
                                Aspect = Aspect.AspectFit,
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                            };
                            // Only codes above the bound get the optional 5-unit margin, placed on
                            // the side facing the next group for the current direction.
                            if (partialTrip.Line.MotTypeOrCode > last98Index && addMarginToITIcons)
                            {
                                if (AppConfig.Instance.Layout_RTL)
                                {
                                    image.Margin = EvletroThickness.Thickness(5, 0, 0, 0);
                                }
                                else
                                {
                                    image.Margin = EvletroThickness.Thickness(0, 0, 5, 0);
                                }
                            }

                            image.SetAutomationProperties("TripView.View.MotLayout.Image.Mot");
                            layout.Children.Add(image);
                            motIconAdded = true;
                        }
                        else if (partialTrip.Line.MotTypeOrCode == 97 && AppConfig.Instance.TripView_ShowConnectionInfo97Icon)
                        {
                            var image97 = new Image()
                            {
                                Source = ImageHelper.GetImageSource("mot_97", true),
                                HorizontalOptions = LayoutOptions.Center,
                                HeightRequest = 20,
                                WidthRequest = 20,
                                Margin = EvletroThickness.Thickness(0, 0, 6, 0),
                            };
                            if (AppConfig.Instance.Layout_RTL)
                            {
                                image97.Margin = EvletroThickness.Thickness(6, 0, 0, 0);
                            }

                            image97.SetAutomationProperties("TripView.View.MotLayout.Image.ConnectionInfo97");

                            layout.Children.Add(image97);
                        }

                        // Only regular modes below 96 get a text label with the line number next
                        // to the icon.
                        if (partialTrip.Line.MotTypeOrCode < 96)
                        {
                            var lineNumber = string.Empty;
                            if (partialTrip.Line.Number != null)
                            {
                                // Numbers with a length of TripView_MaxMotDescriptionLength or
                                // more are cut to that length. With a limit of 4, "S12345" becomes
                                // "S123".
                                lineNumber = partialTrip.Line.Number.Length < AppConfig.Instance.TripView_MaxMotDescriptionLength ? partialTrip.Line.Number : partialTrip.Line.Number.Substring(0, AppConfig.Instance.TripView_MaxMotDescriptionLength);
                            }

                            if (!string.IsNullOrEmpty(lineNumber))
                            {
                                // The auto-sized single-cell grid keeps the label only as wide as
                                // its text.
                                var grid = new Grid();
                                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                                var label = new Label()
                                {
                                    Text = lineNumber,
                                    Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                                    VerticalOptions = LayoutOptions.Center,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    Margin = EvletroThickness.Thickness(4, 0, 4, 0),
                                };
                                label.SetAutomationProperties("TripView.View.MotLayout.Label.Mot");
                                grid.Children.Add(label);
                                layout.Children.Add(grid);
                            }
                        }
                    }

                    // In right-to-left layouts each new group is inserted at index 0, so the first
                    // leg ends up rightmost.
                    if (AppConfig.Instance.Layout_RTL)
                    {
                        dynamicContentLayout.Children.Insert(0, layout);
                    }
                    else
                    {
                        dynamicContentLayout.Children.Add(layout);
                    }

                    // A separator follows only a group with a mode icon, and only when the
                    // separator flag is on.
                    if (motIconAdded && AppConfig.Instance.TripView_ShowMotSeperator)
                    {
                        //// show only if its not the last image
                        if ((i < trip.PartialTripCount - 1 && trip.PartialTrips[i + 1].Line.MotTypeOrCode != 97) &&
                            !(i == trip.PartialTripCount - 2 && trip.PartialTrips.Last().IsArtificialInterchange))
                        {
                            if (AppConfig.Instance.Layout_RTL)
                            {
                                // Inserting at index 0 after the group puts the separator on the
                                // group's left, which is the reading-order "after" in
                                // right-to-left layouts.
                                dynamicContentLayout.Children.Insert(0, this.GetSperatorView());
                            }
                            else
                            {
                                dynamicContentLayout.Children.Add(this.GetSperatorView());
                            }
                        }
                    }
                }
            }

            return root;
        }

        /// <summary>
        /// Gets the sperator view.
        /// </summary>
        /// <returns>Sperator label with margin</returns>
        protected virtual View GetSperatorView()
        {
            // The grid has one auto-sized row and column, matching the line-number labels, so the
            // separator lines up with them vertically.
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var label = new Label()
            {
                Text = ">",
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(2, 0, 7, 0),
            };
            grid.Children.Add(label);

            return grid;
        }
    }
}
