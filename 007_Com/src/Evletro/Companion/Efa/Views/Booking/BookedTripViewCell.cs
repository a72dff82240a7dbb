/*
 * Lays out a list cell for a booked trip as nested grids of labels whose values come from data
 * bindings, so the cell shows whatever object is set as its BindingContext. The constructor calls
 * the virtual Init, which builds the whole tree and assigns it to View. Init in turn calls three
 * virtual hooks for the departure, arrival and time-change status slots, so a subclass can replace
 * those pieces or the whole layout. Captions are localised through I18n, and the booking-title,
 * wheelchair and cancel-button elements show or hide through boolean bindings.
 */
using System;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace Evletro.Companion.Efa.Views.Booking
{
	public class BookedTripViewCell : ViewCell
	{
        /// <summary>
        /// CreateInstance uses the parameterless constructor of whatever type is stored here, so a
        /// replacement type needs a public one.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(BookedTripViewCell);
		/// <summary>
		/// The outer grid set by Init; a subclass can add to it after calling the base Init.
		/// </summary>
		protected Grid _rootLayout;

		public static BookedTripViewCell CreateInstance()
		{
			Type type = TEMPLATE_TYPE;
			return (BookedTripViewCell)Activator.CreateInstance(type);
		}

		public BookedTripViewCell()
		{
			// Because Init is virtual and called here, an override runs before the derived class's
			// own constructor body, so fields assigned only in that body still hold their defaults
			// inside the override.
			Init();
		}

		public virtual void Init()
		{
			// The outer grid has one auto column and five auto rows, filled in this order: title
			// (0), detail grid (1), status text (2), time-change status view (3) and cancel button
			// (4).
			this._rootLayout =
				new Grid
				{
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand
				};
			this._rootLayout.ColumnDefinitions.Add(
				new ColumnDefinition
				{
					Width = GridLength.Auto
				});

			for (int i = 0; i < 5; i++)
			{
				this._rootLayout.RowDefinitions.Add(
					new RowDefinition
					{
						Height = GridLength.Auto
					});
			}

			this._rootLayout.Children.Add(
				new Label
				{
					Text = I18n.Get("BookingOnDemand_BookedTrip", null),
					Style = Application.Current.Resources["LabelMediumStyle"] as Style,
					LineBreakMode = LineBreakMode.NoWrap,
					FontAttributes = FontAttributes.Bold,
					Margin = EvletroThickness.Thickness(12.0, 12.0, 12.0, 0.0)
				}, 0, 0);

			// The detail grid pairs an auto-width caption column with a star column that takes the
			// remaining width. Its seven rows hold, in order, booking title, line, date,
			// departure, arrival, passengers and wheelchair.
			Grid grid =
				new Grid
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
					BackgroundColor = Color.Transparent,
					ColumnSpacing = 10.0,
					Padding = new Thickness(12.0, 12.0, 12.0, 0.0)
				};
			grid.ColumnDefinitions.Add(
				new ColumnDefinition
				{
					Width = new GridLength(1.0, GridUnitType.Auto)
				});
			grid.ColumnDefinitions.Add(
				new ColumnDefinition
				{
					Width = new GridLength(1.0, GridUnitType.Star)
				});
			for (int j = 0; j < 7; j++)
			{
				grid.RowDefinitions.Add(
					new RowDefinition
					{
						Height = new GridLength(1.0, GridUnitType.Auto)
					});
			}

			Label bookingTitleCaptionLabel =
				new Label
				{
                    Text = I18n.Get("BookingOnDemand_BookingTitle"),
                    Style = Application.Current.Resources["LabelSmallStyle"] as Style,
					LineBreakMode = LineBreakMode.NoWrap,
					Margin = EvletroThickness.Thickness(0.0, 0.0, 0.0, 5.0)
				};
			// Both caption and value of the booking title row follow IsRecurringBooking, so they
			// show or hide together.
			bookingTitleCaptionLabel.SetBinding(VisualElement.IsVisibleProperty, "IsRecurringBooking");
			grid.Children.Add(bookingTitleCaptionLabel, 0, 0);

			Label bookingTitleLabel =
				new Label
				{
                    Style = Application.Current.Resources["LabelSmallStyle"] as Style,
					LineBreakMode = LineBreakMode.NoWrap,
					Margin = EvletroThickness.Thickness(0.0, 0.0, 0.0, 5.0)
                };
			// Binding paths are plain property names resolved against the cell's BindingContext;
			// the value labels use FormattedTextProperty, while the status label further down uses
			// TextProperty.
			bookingTitleLabel.SetBinding(Label.FormattedTextProperty, "BookingTitle");
			bookingTitleLabel.SetBinding(VisualElement.IsVisibleProperty, "IsRecurringBooking");
			grid.Children.Add(bookingTitleLabel, 1, 0);

			grid.Children.Add(
				new Label
				{
					Text = I18n.Get("BookingOnDemand_Line"),
                    Style = Application.Current.Resources["LabelSmallStyle"] as Style,
					LineBreakMode = LineBreakMode.NoWrap,
					Margin = EvletroThickness.Thickness(0.0, 0.0, 0.0, 5.0)
				}, 0, 1);

			Label lineLabel =
				new Label
				{
                    Style = Application.Current.Resources["LabelSmallStyle"] as Style,
					LineBreakMode = LineBreakMode.NoWrap,
					Margin = EvletroThickness.Thickness(0.0, 0.0, 0.0, 5.0)
                };
			lineLabel.SetBinding(Label.FormattedTextProperty, "Line");
			grid.Children.Add(lineLabel, 1, 1);

			grid.Children.Add(
				new Label
				{
					Text = I18n.Get("BookingOnDemand_Date"),
                    Style = Application.Current.Resources["LabelSmallStyle"] as Style,
					LineBreakMode = LineBreakMode.NoWrap,
					Margin = EvletroThickness.Thickness(0.0, 0.0, 0.0, 5.0)
				}, 0, 2);

			Label dateLabel =
				new Label
				{
                    Style = Application.Current.Resources["LabelSmallStyle"] as Style,
					LineBreakMode = LineBreakMode.NoWrap,
					Margin = EvletroThickness.Thickness(0.0, 0.0, 0.0, 5.0)
                };
			dateLabel.SetBinding(Label.FormattedTextProperty, "Date");
			grid.Children.Add(dateLabel, 1, 2);

			grid.Children.Add(
				new Label
				{
					Text = I18n.Get("DateTime_IsDepart"),
                    Style = Application.Current.Resources["LabelSmallStyle"] as Style,
					LineBreakMode = LineBreakMode.NoWrap,
					Margin = EvletroThickness.Thickness(0.0, 0.0, 0.0, 5.0)
				}, 0, 3);

			// Cell (1,3) is filled by the GetDepartureView hook rather than a fixed label, so a
			// subclass can place any View there; GetArrivalView fills (1,4) the same way.
			grid.Children.Add(
				this.GetDepartureView(), 1, 3);

			grid.Children.Add(
				new Label
				{
					Text = I18n.Get("DateTime_IsArrival"),
                    Style = Application.Current.Resources["LabelSmallStyle"] as Style,
					LineBreakMode = LineBreakMode.NoWrap,
					Margin = EvletroThickness.Thickness(0.0, 0.0, 0.0, 5.0)
				}, 0, 4);

			grid.Children.Add(
				this.GetArrivalView(), 1, 4);

			grid.Children.Add(
				new Label
				{
					Text = I18n.Get("BookingOnDemand_PassegerCount_Label"),
                    Style = Application.Current.Resources["LabelSmallStyle"] as Style,
					LineBreakMode = LineBreakMode.NoWrap,
					Margin = EvletroThickness.Thickness(0.0, 0.0, 0.0, 5.0)
				}, 0, 5);

			Label passengersLabel =
				new Label
				{
                    Style = Application.Current.Resources["LabelSmallStyle"] as Style,
					LineBreakMode = LineBreakMode.NoWrap,
					Margin = EvletroThickness.Thickness(0.0, 0.0, 0.0, 5.0)
                };
			passengersLabel.SetBinding(Label.FormattedTextProperty, "Passengers");
			grid.Children.Add(passengersLabel, 1, 5);

			// Unlike the other labels, this caption sets no LineBreakMode, so it keeps the Label
			// default of word wrapping. Its visibility, like the value beside it, follows
			// AdditionalSpaceAvailable.
			Label wheelchairCaptionLabel =
				new Label
				{
					Text = I18n.Get("BookingOnDemand_BookedTrip_Wheelchair_Label"),
                    Style = Application.Current.Resources["LabelSmallStyle"] as Style,
					Margin = EvletroThickness.Thickness(0.0, 0.0, 0.0, 5.0)
				};
			wheelchairCaptionLabel.SetBinding(VisualElement.IsVisibleProperty, "AdditionalSpaceAvailable");
			grid.Children.Add(wheelchairCaptionLabel, 0, 6);

			Label wheelchairLabel =
				new Label
				{
                    Style = Application.Current.Resources["LabelSmallStyle"] as Style,
					LineBreakMode = LineBreakMode.NoWrap,
					Margin = EvletroThickness.Thickness(0.0, 0.0, 0.0, 5.0)
                };
			wheelchairLabel.SetBinding(VisualElement.IsVisibleProperty, "AdditionalSpaceAvailable");
			wheelchairLabel.SetBinding(Label.FormattedTextProperty, "Wheelchair");
			grid.Children.Add(wheelchairLabel, 1, 6);

			this._rootLayout.Children.Add(grid, 0, 1);

			Label statusLabel =
				new Label
				{
                    Style = Application.Current.Resources["LabelSmallStyle"] as Style,
					LineBreakMode = LineBreakMode.NoWrap,
					FontAttributes = FontAttributes.Italic,
					Margin = EvletroThickness.Thickness(12.0, 0.0, 12.0, 12.0)
				};
			// Status is plain text in italic, with side and bottom margins matching the default
			// time-change view placed in the next row.
			statusLabel.SetBinding(Label.TextProperty, "Status");
			this._rootLayout.Children.Add(statusLabel, 0, 2);

			this._rootLayout.Children.Add(this.GetFrozenStatusView(), 0, 3);

			// Shown only for recurring bookings. A tap runs whatever ICommand the context exposes
			// as CancelRecurringBookingButtonClickCommand.
			Button cancelRecurringBookingButton =
				new Button
				{
					Text = I18n.Get("BookingOnDemand_CancelRecurringBooking"),
					HorizontalOptions = LayoutOptions.Center,
					TextColor = Color.Black,
					BackgroundColor = Color.LightGray,
					Margin = EvletroThickness.Thickness(12.0, 0.0, 12.0, 12.0),
					Padding = EvletroThickness.Thickness(4.0, 0.0, 4.0, 0.0)
				};
			cancelRecurringBookingButton.SetBinding(VisualElement.IsVisibleProperty, "IsRecurringBooking");
			cancelRecurringBookingButton.SetBinding(Button.CommandProperty, "CancelRecurringBookingButtonClickCommand");
			this._rootLayout.Children.Add(cancelRecurringBookingButton, 0, 4);

			// Assigning View last hands the finished tree to the cell; an override of Init that
			// skips the base call has to set View itself.
			base.View = this._rootLayout;
		}

		/// <summary>
		/// Default departure slot: a small no-wrap label bound to Departure, styled like the other
		/// value labels so an override can keep the column aligned.
		/// </summary>
		protected virtual View GetDepartureView()
		{
			Label label = new Label
			{
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
				LineBreakMode = LineBreakMode.NoWrap,
				Margin = EvletroThickness.Thickness(0.0, 0.0, 0.0, 5.0)
			};
			label.SetBinding(Label.FormattedTextProperty, "Departure");
			return label;
		}

		protected virtual View GetArrivalView()
		{
			Label label = new Label
			{
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
				LineBreakMode = LineBreakMode.NoWrap,
				Margin = EvletroThickness.Thickness(0.0, 0.0, 0.0, 5.0)
			};
			label.SetBinding(Label.FormattedTextProperty, "Arrival");
			return label;
		}

		/// <summary>
		/// Default time-change slot, placed in the outer grid rather than the detail grid. It is an
		/// italic label bound to TimeChangeStatus and allowed to wrap, unlike the NoWrap value
		/// labels.
		/// </summary>
		protected virtual View GetFrozenStatusView()
		{
			Label label = new Label
			{
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
				FontAttributes = FontAttributes.Italic,
				LineBreakMode = LineBreakMode.WordWrap,
				Margin = EvletroThickness.Thickness(12.0, 0.0, 12.0, 12.0)
			};
			label.SetBinding(Label.TextProperty, "TimeChangeStatus");
			return label;
		}
	}
}
