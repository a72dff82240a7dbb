/*
 * Supplies overridable ticket logic and ticket views for trips. GetArtificalTicketForTheWholeTrip
 * gathers each ticket name's leg ranges, keeps the names whose ranges cover every public-transport
 * leg index from GetPublicTransportIndicesInTrip, and prices them from per-leg ticket lists. The
 * two view builders each pick one ticket to show, either the one named by the configured
 * single-ticket identifier or the one from GetMostImportantTicket, and attach the given command as
 * a tap handler. The remaining methods work out when shopping cart tickets stop being valid, and
 * give small hooks for subclasses. Settings are read from AppConfig.Instance throughout.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.EvletroTicketing;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace Com.Evletro.Common.Efa.Views
{
	public class TicketingCustomizer
	{
		/// <summary>
		/// Key of the placeholder ticket from CreateEmptyTripTicket; the detail view treats a
		/// ticket with this key like the configured single ticket.
		/// </summary>
		public static readonly string ARTIFICIAL_SINGEL_TICKET_KEY = "SINGLE_TICKET";

		public virtual Ticket CreateEmptyTripTicket()
		{
			return new Ticket()
			{
				Name = I18n.I18n.Get("Ticket_SINGLE_TICKET"),
				Key = ARTIFICIAL_SINGEL_TICKET_KEY,
				Fare = 0f
			};
		}

		/// <summary>
		/// Returns one synthetic ticket per name valid over the whole trip, with Key and Name both
		/// set to that name; an empty list comes back when the trip, its partial trips or
		/// partialTripTickets is null.
		/// </summary>
		public virtual List<Ticket> GetArtificalTicketForTheWholeTrip(Trip trip, Dictionary<int, List<Ticket>> partialTripTickets)
		{
			if (trip == null || trip.PartialTrips == null || partialTripTickets == null)
			{
				return new List<Ticket>();
			}

			List<Ticket> ticketsForTheWholeTrip = new List<Ticket>();
			Dictionary<string, List<ValidityPair>> ticketIdentifierValidities = new Dictionary<string, List<ValidityPair>>();
			bool isFirstPtTicketsFound = false;
			// Interchanges, individual transport and legs without tickets are skipped. The first
			// remaining leg decides which names are candidates, and later legs can only add ranges
			// to those names, so a name first seen on a later leg is never offered.
			foreach (PartialTrip pt in trip.PartialTrips)
			{
				if (pt.IsArtificialInterchange == true || pt.IsIndividualTransport == true || pt.Tickets == null)
				{
					continue;
				}

				if (isFirstPtTicketsFound == false)
				{
					foreach (Ticket t in pt.Tickets)
					{
						ValidityPair pair = new ValidityPair
						{
							FromPr = t.FromPr,
							ToPr = t.ToPr
						};

						List<ValidityPair> validityPairs = new List<ValidityPair> { pair };
						// When the first leg lists the same name twice, only the range of the
						// first occurrence is kept.
						if (!ticketIdentifierValidities.ContainsKey(t.Name))
						{
							ticketIdentifierValidities.AddOrReplace(t.Name, validityPairs);
						}
					}
					isFirstPtTicketsFound = true;
				}
				else
				{
					foreach (Ticket t in pt.Tickets)
					{
						if (ticketIdentifierValidities.ContainsKey(t.Name))
						{
							ValidityPair pair = new ValidityPair
							{
								FromPr = t.FromPr,
								ToPr = t.ToPr
							};

							List<ValidityPair> validityPairs = ticketIdentifierValidities[t.Name];
							validityPairs.Add(pair);
						}
					}
				}
			}

			// The index list counts every public-transport leg, including legs skipped above for
			// having no tickets, so such a leg is covered only by a range that reaches over it.
			List<string> names = GetTicketIdentifiersValidForTheWholeTrip(ticketIdentifierValidities, GetPublicTransportIndicesInTrip(trip));

			foreach (string name in names)
			{
				Ticket ticket = new Ticket
				{
					Fare = 0,
					Name = name,
					Key = name
				};
				// From each leg's list, only the first ticket with a non-negative fare whose Key
				// is null or contains the name is added. Example: for name A, lists {0: [key B
				// 2.0, key A 3.0], 2: [key A 1.0]} give 3.0 + 1.0 = 4.0. Contains is a substring
				// test, so a key AB also matches A.
				foreach (KeyValuePair<int, List<Ticket>> kvp in partialTripTickets)
				{
					foreach (Ticket t in kvp.Value)
					{
						if (!(t.Fare < 0) && (t.Key == null || t.Key.Contains(name)))
						{
							ticket.Fare = ticket.Fare + t.Fare;
							break;
						}
					}
				}
				ticketsForTheWholeTrip.Add(ticket);
			}

			return ticketsForTheWholeTrip;
		}

		/// <summary>
		/// Keeps every name whose pairs together cover each index in publicTransportIndices, and an
		/// empty index list lets every name through. Example: pairs 0 to 1 and 2 to 3 cover indices
		/// 0, 2 and 3, while a single pair 0 to 1 fails on 2.
		/// </summary>
		protected virtual List<string> GetTicketIdentifiersValidForTheWholeTrip(Dictionary<string, List<ValidityPair>> ticketIdentifierValidities,
			List<int> publicTransportIndices)
		{
			if (ticketIdentifierValidities == null || publicTransportIndices == null)
			{
				return new List<string>();
			}

			List<string> namesValidFromStartToEnd = new List<string>();
			foreach (KeyValuePair<string, List<ValidityPair>> kvp in ticketIdentifierValidities)
			{
				bool isValidFromStartToEnd = true;
				foreach (int i in publicTransportIndices)
				{
					bool isValid = false;
					foreach (ValidityPair pair in kvp.Value)
					{
						// A pair only counts for leg i when FromPr <= i and ToPr >= i, so FromPr
						// is the lower bound and ToPr the upper. With FromPr 1 and ToPr 3, legs 1
						// to 3 are covered.
						if (pair.FromPr <= i && pair.ToPr >= i)
						{
							isValid = true;
							break;
						}
					}
					if (isValid == false)
					{
						isValidFromStartToEnd = false;
						break;
					}
				}
				if (isValidFromStartToEnd)
				{
					namesValidFromStartToEnd.Add(kvp.Key);
				}
			}

			return namesValidFromStartToEnd;
		}

		/// <summary>
		/// Positions are indices into trip.PartialTrips, so other legs leave gaps: for walk, bus,
		/// interchange, train the result is 1 and 3.
		/// </summary>
		protected List<int> GetPublicTransportIndicesInTrip(Trip trip)
		{
			if (trip == null || trip.PartialTrips == null)
			{
				return new List<int>();
			}

			List<int> indices = new List<int>();
			for (int i = 0; i < trip.PartialTrips.Count; ++i)
			{
				if (IsPublicTransport(trip.PartialTrips[i]) == true)
				{
					indices.Add(i);
				}
			}

			return indices;
		}

		private bool IsPublicTransport(PartialTrip pt)
		{
			if (pt == null || pt.IsArtificialInterchange == true || pt.IsIndividualTransport == true)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns null when the trip has no tickets; otherwise builds a tappable row with a
		/// star-width column for the cart icon, an auto-width column for the two text rows and a
		/// fixed 32-wide column for the arrow.
		/// </summary>
		public virtual Layout<View> GetTicketInfoForTripDetailOverview(Trip trip, ICommand ticketButtonClickedCommand)
		{
			if (trip.Tickets.Count == 0)
			{
				return null;
			}

			Grid outerLayout = new Grid
			{
				BackgroundColor = Color.LightGray,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(0.0, 6.0, 0.0, 8.0)
			};
			outerLayout.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1.0, GridUnitType.Star)
			});
			outerLayout.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1.0, GridUnitType.Auto)
			});
			outerLayout.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(32.0, GridUnitType.Absolute)
			});

			Grid innerLayout = new Grid
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = EvletroThickness.Thickness(12.0, 0.0, 12.0, 0.0),
				RowSpacing = 3.0
			};
			innerLayout.SetValue(Grid.ColumnProperty, 1);
			innerLayout.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1.0, GridUnitType.Star)
			});
			innerLayout.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1.0, GridUnitType.Star)
			});
			outerLayout.Children.Add(innerLayout);

			Image iconImage = new Image
			{
				Source = ImageHelper.GetImageSource("shopping_cart", true),
				HeightRequest = 20.0,
				WidthRequest = 20.0,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				Margin = EvletroThickness.Thickness(12.0, 0.0, 0.0, 0.0)
			};
			outerLayout.Children.Add(iconImage);

			Label infoTicketLabel = new Label();
			infoTicketLabel.Style = Application.Current.Resources["LabelMediumStyle"] as Style;
			innerLayout.Children.Add(infoTicketLabel);

			Label clickForMoreDetailsTicketsLabel = new Label();
			clickForMoreDetailsTicketsLabel.Style = Application.Current.Resources["LabelSmallStyle"] as Style;
			clickForMoreDetailsTicketsLabel.Text = I18n.I18n.Get("ClickForMoreTicketInfo");
			clickForMoreDetailsTicketsLabel.SetValue(Grid.RowProperty, 1);
			innerLayout.Children.Add(clickForMoreDetailsTicketsLabel);

			// Shows a left arrow when AppConfig sets right-to-left layout.
			Image arrowImage = new Image
			{
				Source = ImageHelper.GetImageSource(AppConfig.Instance.Layout_RTL ? "arrow_left" : "arrow_right", false),
				Aspect = Aspect.AspectFit,
				HeightRequest = 16.0,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				Margin = EvletroThickness.Thickness(0.0, 0.0, 12.0, 0.0)
			};
			arrowImage.SetValue(Grid.ColumnProperty, 2);
			outerLayout.Children.Add(arrowImage);

			Ticket ticketToDisplay = null;
			// A ticket matches when its name equals the configured identifier or it carries the
			// placeholder key; with no match, or no identifier, the ticket from
			// GetMostImportantTicket is shown.
			if (AppConfig.Instance.Ticket_SingleTicketIdentifier != null)
			{
				foreach (Ticket tk in trip.Tickets)
				{
					if (tk.Name.Equals(AppConfig.Instance.Ticket_SingleTicketIdentifier) || tk.Key.Equals(ARTIFICIAL_SINGEL_TICKET_KEY))
					{
						ticketToDisplay = tk;
						break;
					}
				}
				if (ticketToDisplay == null)
				{
					ticketToDisplay = GetMostImportantTicket(trip);
				}
			}
			else
			{
				ticketToDisplay = GetMostImportantTicket(trip);
			}

			if (ticketToDisplay != null)
			{
				infoTicketLabel.Text = GetTicketToDisplayTextForDetails(ticketToDisplay);
			}
			else
			{
				infoTicketLabel.Text = "";
			}

			TapGestureRecognizer tapGesture = new TapGestureRecognizer()
			{
				Command = ticketButtonClickedCommand
			};
			outerLayout.GestureRecognizers.Add(tapGesture);

			// For Accessibility
			outerLayout.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
			outerLayout.SetAutomationProperties("TicketInfo.View", infoTicketLabel.Text + ". " + clickForMoreDetailsTicketsLabel.Text
				+ I18n.I18n.Get("Accessibility_Role_Button"));

			return outerLayout;
		}

		/// <summary>
		/// Returns the name and FormattedFare, then the translated "or" and the filled units
		/// template. The units part is dropped when the template's translation equals its own key
		/// or the ticket has no Units. Example: template -value- -unitName- with Units 2 and
		/// UnitName zones adds "or 2 zones".
		/// </summary>
		protected virtual string GetTicketToDisplayTextForDetails(Ticket ticketToDisplay)
		{
			if (ticketToDisplay == null)
			{
				return "";
			}

			string unitInfo = I18n.I18n.Get("Ticket_UnitsTemplate");
			if (unitInfo.Equals("Ticket_UnitsTemplate") || ticketToDisplay.Units == null)
			{
				unitInfo = "";
			}
			else
			{
				unitInfo = unitInfo.Replace("-value-", ticketToDisplay.Units).Replace("-unitName-", ticketToDisplay.UnitName);
			}

			string ret = ticketToDisplay.Name + " " + ticketToDisplay.FormattedFare;
			if (!string.Empty.Equals(unitInfo))
			{
				ret = ret + " " + I18n.I18n.Get("or") + " " + unitInfo;
			}

			return ret;
		}

		/// <summary>
		/// Returns null when AppConfig hides ticket views; otherwise the label shows the chosen
		/// fare, a not-available text, or a no-purchasable-ticket text for a ticketless trip that
		/// is not only individual transport. The tap command is attached only when the trip has
		/// tickets.
		/// </summary>
		public virtual Layout<View> GetTicketInfoForTripOverview(Trip trip, ICommand ticketButtonClickedCommand)
		{
			if (AppConfig.Instance.TripView_ShowTicketView == false)
			{
				// Hide the information about the Ticket if the needed property is set to false.
				return null;
			}

			string roleTicket = "";

			StackLayout ticketsLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.Center
			};
			Label infoTicketLabel = new Label();
			infoTicketLabel.VerticalOptions = LayoutOptions.Center;
			infoTicketLabel.HorizontalTextAlignment = TextAlignment.Center;
			infoTicketLabel.Style = Application.Current.Resources["LabelMediumStyle"] as Style;

			// For Accessibility
			infoTicketLabel.SetAutomationProperties("TicketInfo.Label.TicketInfo");

			ticketsLayout.Children.Add(infoTicketLabel);
			if (trip.Tickets.Count > 0)
			{
				Ticket ticketToDisplay = null;
				// Unlike the detail view, nothing falls back here: with an identifier set and no
				// ticket of that name, the label shows Ticket_NotAvailable.
				if (AppConfig.Instance.Ticket_SingleTicketIdentifier != null)
				{
					foreach (Ticket tk in trip.Tickets)
					{
						if (tk.Name.Equals(AppConfig.Instance.Ticket_SingleTicketIdentifier))
						{
							ticketToDisplay = tk;
							break;
						}
					}
				}
				else
				{
					ticketToDisplay = GetMostImportantTicket(trip);
				}

				// A negative fare leaves the label empty, with no cart icon and no click hint in
				// the accessibility text.
				if (ticketToDisplay != null && ticketToDisplay.Fare >= 0)
				{
					if (AppConfig.Instance.TripView_ShowTicketsUnitName)
					{
						infoTicketLabel.Text = GetTicketToDisplayTextForOverview(ticketToDisplay);
					}
					else if (AppConfig.Instance.TripView_ShowTicketButton)
					{
						infoTicketLabel.Text = ticketToDisplay.FormattedFare;
					}
					else
					{
						infoTicketLabel.Text = ticketToDisplay.FormattedFare + "  ";
					}

					if (AppConfig.Instance.TripView_ShowShoppingCartIcon)
					{
						Image ticketInfoIconImage = new Image
						{
							Source = ImageHelper.GetImageSource("shopping_cart", true),
							VerticalOptions = LayoutOptions.Center,
							HeightRequest = 20.0,
							WidthRequest = 20.0,
							Margin = EvletroThickness.Thickness(6.0, 0.0, 0.0, 0.0)
						};

						// For Accessibility
						ticketInfoIconImage.SetAutomationProperties("TicketInfo.Image.ShoppingCart");
						ticketsLayout.Children.Add(ticketInfoIconImage);
					}

					roleTicket = I18n.I18n.Get("ClickForMoreTicketInfo") + " " + I18n.I18n.Get("Accessibility_Role_Button");
				}
				else if (ticketToDisplay == null && trip.Tickets.Count > 0)
				{
					infoTicketLabel.Text = I18n.I18n.Get("Ticket_NotAvailable");
				}
				else
				{
					infoTicketLabel.Text = "";
				}

				TapGestureRecognizer tapGesture = new TapGestureRecognizer()
				{
					Command = ticketButtonClickedCommand
				};
				ticketsLayout.GestureRecognizers.Add(tapGesture);
			}
			else if (!trip.IsIndividualTransportTrip() && trip.Tickets.Count == 0)
			{
				infoTicketLabel.Text = I18n.I18n.Get("Ticketing_NoPurchasableTicketForTrip");
			}
			else
			{
				infoTicketLabel.Text = I18n.I18n.Get("Ticket_NotAvailable");
			}

			// For Accessibility
			ticketsLayout.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
			ticketsLayout.SetAutomationProperties("TicketInfo.View", infoTicketLabel.Text + ". " + roleTicket);

			return ticketsLayout;
		}

		/// <summary>
		/// Puts Units and a slash before the fare when Units is non-empty; a null Units adds
		/// nothing. Example: Units 3 with fare 2,50 gives "3 / 2,50" plus two spaces.
		/// </summary>
		protected virtual string GetTicketToDisplayTextForOverview(Ticket ticketToDisplay)
		{
			if (ticketToDisplay == null)
			{
				return "";
			}
			string ret = ticketToDisplay.Units;
			if (ret != null && ret.Length > 0)
			{
				ret += " / ";
			}
			ret = ret + ticketToDisplay.FormattedFare + "  ";

			return ret;
		}

		/// <summary>
		/// An empty Tickets list throws here, so both view builders check the count first.
		/// </summary>
		public virtual Ticket GetMostImportantTicket(Trip trip)
		{
			return trip.Tickets[0];
		}

		/// <summary>
		/// Ignores the trip and returns the configured partial-trip ticket key.
		/// </summary>
		public virtual string GetMostImportantTicketKey(Trip trip)
		{
			return AppConfig.Instance.TripCalculation_PartialTripTripTicketKey;
		}

		/// <summary>
		/// Counts legs that are not individual transport, interchanges included, so the result is
		/// true for zero or one such leg.
		/// </summary>
		public virtual bool HasOnlyOnePartialTrip(Trip trip)
		{
			return trip.PartialTrips.FindAll(delegate (PartialTrip obj)
			{
				return obj.IsIndividualTransport == false;
			}).Count <= 1;
		}

		/// <summary>
		/// Does nothing here; overriding classes can change the list in place.
		/// </summary>
		public virtual void AdjustTickets(List<Ticket> tickets)
		{

		}

		/// <summary>
		/// Parses validFrom from the item's options in the ticketing format, converts it from UTC
		/// to the system time zone and classifies that day. Non-zero weekend minutes replace the
		/// normal ones on Saturday, Sunday or holiday. The end is _validFromDateUTC plus those
		/// minutes, so it must have a value. Example: 60 normal, 1440 weekend, Saturday 08:00 start
		/// gives 08:00 next day.
		/// </summary>
		public virtual DateTime GetEvletroTicketingValidUntil(DateTime? _validFromDateUTC, EvletroTicketingShoppingCartItem item)
		{
			EvletroTicketingDateTypeHelper.EvletroTicketingDateType validFromDateType = EvletroTicketingDateTypeHelper.Instance.GetDateType(TimeZoneInfo.ConvertTimeFromUtc(DateTime.ParseExact(item.CustomOptions["validFrom"], EvletroTicketingManager.GetTicketingSystemDateTimeFormat(), null), AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_SystemTimeZone));

			int validityTime = item.ChildProduct.ValidityMinutes;
			if (item.ChildProduct.ValidityMinutesWeekend != 0)
			{
				if (validFromDateType == EvletroTicketingDateTypeHelper.EvletroTicketingDateType.SundayOrHoliday || validFromDateType == EvletroTicketingDateTypeHelper.EvletroTicketingDateType.Saturday)
				{
					validityTime = item.ChildProduct.ValidityMinutesWeekend;
				}
			}
			DateTime validUntilDateUTC = new DateTime(_validFromDateUTC.Value.Ticks);
			validUntilDateUTC = validUntilDateUTC.AddMinutes(validityTime);
			return validUntilDateUTC;
		}

		/// <summary>
		/// Parses validUntil from the item's options and converts it from UTC, so unlike the other
		/// overload the result is local time of the ticketing system's zone.
		/// </summary>
		public virtual DateTime GetEvletroTicketingValidUntil(EvletroTicketingShoppingCartItem item)
		{
			return TimeZoneInfo.ConvertTimeFromUtc(DateTime.ParseExact(item.CustomOptions["validUntil"], EvletroTicketingManager.GetTicketingSystemDateTimeFormat(), null), AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_SystemTimeZone);
		}
	}
}
