/*
 * Shows the checkout screen for a ticketing shopping cart that arrives in the page bundle: one
 * block of rows per cart item, an optional credit summary, the account's payment method, a terms
 * switch and a single purchase button. OnNavigatedTo subscribes to the ticketing manager's events
 * and syncs server time. It then runs FillContent, followed by UpdateCreditInfo,
 * UpdatePaymentMethod and the card-expiry check; OnNavigatedFrom removes the same handlers. The
 * purchase button's text and its one Clicked handler are switched between sign-in, plain purchase,
 * credit charging and paying with existing credits. Each purchase path runs PreparePurchase and a
 * stale-time check before the cart goes to the manager. Results come back as manager events that
 * pop back to the ticket list, open a web page or show an alert.
 */
namespace Com.Evletro.Companion.Template.Page
{
	using Com.Evletro.Common.Efa.Basic;
	using Com.Evletro.Common.Efa.EvletroTicketing;
	using Com.Evletro.Common.Efa.EvletroTicketing.Data;
	using Com.Evletro.Common.Efa.Views;
	using Com.Evletro.Common.Extensions;
	using Com.Evletro.Common.Http;
	using Com.Evletro.Common.I18n;
	using Com.Evletro.Common.Page;
	using Com.Evletro.Common.Profile;
	using Com.Evletro.Common.Util;
	using Com.Evletro.Common.Util.Basic;
	using Com.Evletro.Common.Util.Helpers;
	using Com.Evletro.Common.Views;
	using global::Evletro.Companion.Template.Page;
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Threading.Tasks;
	using Xamarin.Forms;

	public class EvletroTicketingConfirmationPage : AbstractEvletroTicketingPage
	{
		/// <summary>
		/// CreateInstance builds whatever type is stored here through Activator, so assigning a
		/// subclass type makes CreateInstance return that subclass; a type that doesn't derive from
		/// this page makes the cast in CreateInstance throw.
		/// </summary>
		public static Type TEMPLATE_TYPE = typeof(EvletroTicketingConfirmationPage);
		/// <summary>
		/// Credit top-up item built by UpdateCreditInfo when the available credits are short;
		/// ChargeCredits sends it to the manager, so it is only meaningful after that branch has
		/// run.
		/// </summary>
		private EvletroTicketingShoppingCartItem _chargeCreditsItem;
		/// <summary>
		/// Cart shown and purchased by this page, taken from the bundle in OnNavigatedTo; credit
		/// and single-ticket paths read only element 0.
		/// </summary>
		protected List<EvletroTicketingShoppingCartItem> _items;
		/// <summary>
		/// These two labels are reassigned for every item in FillContent, so afterwards they belong
		/// to the last cart item; UpdateCreditInfo rewrites them into the credit-charge line and
		/// must therefore run after FillContent.
		/// </summary>
		private Label _ticketNameTextView;
		private Label _ticketPriceTextView;
		/// <summary>
		/// Hidden until UpdateCreditInfo finds a credit charge SKU in the cart, then made visible
		/// with required and available credits and a hint.
		/// </summary>
		private StackLayout _creditInfoLayout;
		private Label _requiredCreditsTextView;
		private Label _userCreditsTextView;
		private Label _creditInfoHint;
		/// <summary>
		/// Runs from page creation until UpdatePaymentMethod resolves the user data, or until a
		/// caller hides it when UpdateCreditInfo returns false.
		/// </summary>
		private ActivityIndicator _paymentMethodActivityIndicator;
		private Label _paymentMethodLabel;
		private StackLayout _paymentMethodLayout;
		private Label _paymentMethodValue;
		protected StackLayout _ticketinfoLayout;
		/// <summary>
		/// Terms switch; PreparePurchase refuses to continue while it is off, and most places that
		/// enable the purchase button copy its state.
		/// </summary>
		private Switch _agbCheckbox;
		private Grid _agbLayout;
		private EvletroButton _purchaseButton;
		/// <summary>
		/// On UWP, OnNavigatedTo writes the localized title into this label instead of the page
		/// Title.
		/// </summary>
		private Label _uwpTitleLabel;

		/// <summary>
		/// Start of validity in UTC for the last cart item that carries a validFrom option;
		/// ShowTimeChangedDialog measures how long the page has been open against it.
		/// </summary>
		private DateTime? _validFromDateUTC = null;
		/// <summary>
		/// Account data from the manager, refreshed by PreparePurchase and UpdatePaymentMethod;
		/// null until loaded or when loading failed.
		/// </summary>
		private Com.Evletro.Common.Efa.EvletroTicketing.Data.EvletroTicketingUserData _userData;
		/// <summary>
		/// Set by UpdateCreditInfo to true when existing credits cover the cart; it is passed to
		/// IsEligibleToPurchase and skips the card-expiry check.
		/// </summary>
		private bool _isPurchaseOnlyUseCredit = false;

		/// <summary>
		/// Instantiates the type held in TEMPLATE_TYPE instead of this class directly, so a
		/// replacement registered there is used by callers of this factory.
		/// </summary>
		public static EvletroTicketingConfirmationPage CreateInstance()
		{
			return (EvletroTicketingConfirmationPage)Activator.CreateInstance(TEMPLATE_TYPE);
		}

		/// <summary>
		/// Passed unchanged to the manager's purchase calls; stays null unless the caller sets it.
		/// </summary>
		public PurchasedFromValues? PurchaseSource { get; set; } = null;

		public EvletroTicketingConfirmationPage()
		{
			this._analyticsPageName = "EvletroTicketingConfirmationPage";
		}

		/// <summary>
		/// Builds only the fixed skeleton inside a scroll view: ticket rows, credit info, divider,
		/// spinner, payment method block, terms row, conditions box, purchase button and bottom
		/// padding, in that order. The ticket rows and most texts are filled in later by
		/// FillContent and UpdateCreditInfo.
		/// </summary>
		protected override View CreatePageLayout()
		{
			ScrollView evletroTicketingConfirmationPage = new ScrollView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Content = new StackLayout
				{
				},
			};

			// The content was created as a StackLayout just above, so the cast cannot fail.
			StackLayout layout = (StackLayout)evletroTicketingConfirmationPage.Content;
			this._ticketinfoLayout = new StackLayout()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
				Padding = new Thickness(12)
			};
			layout.Children.Add(this._ticketinfoLayout);

			// Starts hidden; UpdateCreditInfo shows it only for carts that are paid with credits.
			_creditInfoLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
				Padding = new Thickness(12, 0, 12 , 12),
				IsVisible = false
			};

			_requiredCreditsTextView = new Label { Style = Xamarin.Forms.Application.Current.Resources["LabelMediumStyle"] as Style};
			_requiredCreditsTextView.SetAutomationProperties("EvletroTicketingConfirmationPage.Label.RequiredCredits");
			_creditInfoLayout.Children.Add(_requiredCreditsTextView);

			_userCreditsTextView = new Label { Style = Xamarin.Forms.Application.Current.Resources["LabelMediumStyle"] as Style};
			_userCreditsTextView.SetAutomationProperties("EvletroTicketingConfirmationPage.Label.AvailableCredits");
			_creditInfoLayout.Children.Add(_userCreditsTextView);

			_creditInfoHint = new Label { Style = Xamarin.Forms.Application.Current.Resources["LabelMediumStyle"] as Style};
			_creditInfoHint.SetAutomationProperties("EvletroTicketingConfirmationPage.Label.CreditInfoHint");
			_creditInfoLayout.Children.Add(_creditInfoHint);

			layout.Children.Add(_creditInfoLayout);

			// Uses the ticketing-specific primary colour when the app resources define it,
			// otherwise the general primary colour; the same fallback is used for the lower
			// divider.
			var dividerTop = new BoxView()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 2,
				BackgroundColor = Application.Current.Resources.ContainsKey("EvletroTicketingPrimaryColor") ? (Color)Application.Current.Resources["EvletroTicketingPrimaryColor"] : (Color)Application.Current.Resources["PrimaryColor"],
				Margin = EvletroThickness.Thickness(0, 0, 0, 0)
			};
			layout.Children.Add(dividerTop);

			// Starts spinning so the area shows progress until the payment method is known.
			_paymentMethodActivityIndicator = new ActivityIndicator
			{
				Margin = EvletroThickness.Thickness(0, 10),
				HorizontalOptions = LayoutOptions.Center,
				IsRunning = true,
			};
			layout.Children.Add(_paymentMethodActivityIndicator);

			// Hidden until UpdatePaymentMethod has valid user data; tapping anywhere in it starts
			// the change-payment-method request.
			this._paymentMethodLayout = new StackLayout()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
				Padding = new Thickness(0, 12, 0 , 0),
				IsVisible = false
			};
			_paymentMethodLayout.SetAutomationProperties("EvletroTicketingConfirmationPage.View.PaymentMethodLayout");
			var recog = new TapGestureRecognizer();
			recog.Tapped += PaymentMethod_Tapped;
			_paymentMethodLayout.GestureRecognizers.Add(recog);

			var paymentMethodTitle = new Label
			{
				Style = Xamarin.Forms.Application.Current.Resources["LabelMediumStyle"] as Style,
				Text = I18n.Get("EvletroTicketing_PaymentMethod_Title"),
				Margin = EvletroThickness.Thickness(12, 0, 0, 0)
			};
			paymentMethodTitle.SetAutomationProperties("EvletroTicketingConfirmationPage.Label.PaymentMethodTitle");
			_paymentMethodLayout.Children.Add(paymentMethodTitle);

			_paymentMethodLabel = new Label
			{
				Style = Xamarin.Forms.Application.Current.Resources["LabelMediumStyle"] as Style,
				Margin = EvletroThickness.Thickness(12, 0, 0, 0)
			};
			_paymentMethodLabel.SetAutomationProperties("EvletroTicketingConfirmationPage.Label.PaymentMethod");

			_paymentMethodLayout.Children.Add(_paymentMethodLabel);

			_paymentMethodValue = new Label
			{
				Style = Xamarin.Forms.Application.Current.Resources["LabelMediumStyle"] as Style,
				Margin = EvletroThickness.Thickness(12, 0, 0, 0)
			};
			_paymentMethodLayout.Children.Add(_paymentMethodValue);


			var clickToChange = new Label
			{
				Style = Xamarin.Forms.Application.Current.Resources["LabelMediumStyle"] as Style,
				Text = I18n.Get("EvletroTicketing_PaymentMethod_ClickToChange"),
				Margin = EvletroThickness.Thickness(12, 0, 0, 0)
			};
			_paymentMethodLayout.Children.Add(clickToChange);

			var divider = new BoxView()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 2,
				BackgroundColor = Application.Current.Resources.ContainsKey("EvletroTicketingPrimaryColor") ? (Color)Application.Current.Resources["EvletroTicketingPrimaryColor"] : (Color)Application.Current.Resources["PrimaryColor"],
				Margin = EvletroThickness.Thickness(0, 12, 0, 0)
			};
			_paymentMethodLayout.Children.Add(divider);

			layout.Children.Add(_paymentMethodLayout);

			// Three columns: the switch sized to its content, the terms text taking the remaining
			// width, and a fixed 20-unit column for the arrow. A tap on the row opens the
			// configured terms URL in the external browser.
			_agbLayout = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = EvletroThickness.Thickness(20, 20, 20, 0)
			};
			_agbLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			_agbLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			_agbLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });

			recog = new TapGestureRecognizer();
			recog.Tapped += (object s, EventArgs args) =>
			{
				Device.OpenUri(new Uri(AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_AGBUrl, UriKind.Absolute));
			};
			_agbLayout.GestureRecognizers.Add(recog);

			_agbCheckbox = new Switch();
			// Recomputes the button state on every toggle: without loaded user data, the
			// credit-only flag alone stands in for eligibility; otherwise the account must be
			// eligible for the current purchase mode, and in both cases the switch must be on.
			_agbCheckbox.Toggled += (object s, ToggledEventArgs args) =>
			{
				bool buttonState = _isPurchaseOnlyUseCredit;
				if (_userData != null)
				{
					buttonState = _userData.IsEligibleToPurchase(_isPurchaseOnlyUseCredit);
				}
				_purchaseButton.IsEnabled = buttonState && _agbCheckbox.IsToggled;
			};
			_agbLayout.Children.Add(_agbCheckbox, 0, 0);

			var agbText = new Label
			{
				Style = Xamarin.Forms.Application.Current.Resources["LabelMediumStyle"] as Style,
				VerticalOptions = LayoutOptions.Center,
				Margin = EvletroThickness.Thickness(20, 0),
				Text = I18n.Get("EvletroTicketing_AcceptTerms")
			};
			_agbLayout.Children.Add(agbText, 1, 0);

			// The arrow points in the reading direction: left for right-to-left layouts, right
			// otherwise.
			var clickArrow = new Image
			{
				Source = ImageHelper.GetImageSource(AppConfig.Instance.Layout_RTL ? "arrow_left" : "arrow_right", true),
				HeightRequest = 20,
				WidthRequest = 20
			};
			_agbLayout.Children.Add(clickArrow, 2, 0);

			layout.Children.Add(_agbLayout);

			var conditionsText = new Label
			{
				Style = Xamarin.Forms.Application.Current.Resources["LabelMediumStyle"] as Style
			};

			// Prefers the confirmation-specific conditions text and falls back to the general one.
			// The split is on the two characters backslash and n, not on a real newline, so
			// translations can carry line breaks: "A\nB" becomes spans "A", newline, "B".
			string[] lines = (I18n.Has("EvletroTicketing_Confirmation_Conditions") ? I18n.Get("EvletroTicketing_Confirmation_Conditions") : I18n.Get("EvletroTicketing_Conditions")).Split(new string[] { "\\n" }, StringSplitOptions.None);
			FormattedString formattedText = new FormattedString();
			int lineCounter = 0;
			foreach (string line in lines)
			{
				if (lineCounter > 0)
				{
					formattedText.Spans.Add(new Span { Text = Environment.NewLine });
				}
				formattedText.Spans.Add(new Span { Text = line });
				lineCounter++;
			}
			conditionsText.FormattedText = formattedText;

			// Fixed grey background box around the conditions text.
			var conditions = new ContentView
			{
				Content = conditionsText,
				Padding = new Thickness(13),
				Margin = EvletroThickness.Thickness(20, 24, 20, 20),
				BackgroundColor = Color.FromHex("#ffbfbfbf")
			};
			layout.Children.Add(conditions);

			// Disabled until FillContent, UpdateCreditInfo or UpdatePaymentMethod decides it may
			// be used; optional resource colours override fill and text colour.
			this._purchaseButton = new EvletroButton(I18n.Get("EvletroTicketing_Purchase"))
			{
				HorizontalOptions = LayoutOptions.End,
				Margin = EvletroThickness.Thickness(0, 0, 18, 0),
				TextColor = Color.Black,
				IsEnabled = false
			};

			if (Application.Current.Resources.ContainsKey("EvletroTicketingPurchaseButtonColor"))
			{
				_purchaseButton.FillColor = (Color)Application.Current.Resources["EvletroTicketingPurchaseButtonColor"];
			}
			if (Application.Current.Resources.ContainsKey("EvletroTicketingPurchaseButtonTextColor"))
			{
				_purchaseButton.TextColor = (Color)Application.Current.Resources["EvletroTicketingPurchaseButtonTextColor"];
			}

			layout.Children.Add(_purchaseButton);

			// Empty space at the bottom so the button isn't flush with the end of the scroll area.
			ContentView bottomSpacing = new ContentView
			{
				HeightRequest = 50
			};
			layout.Children.Add(bottomSpacing);

			return evletroTicketingConfirmationPage;
		}
		/// <summary>
		/// Redraws the ticket rows from _items and sets the purchase button for the signed-in
		/// state. It is called again after sign-in, so it clears the rows first. Each known custom
		/// option adds one small label, built from a localized template whose "{$}" is replaced by
		/// the option value.
		/// </summary>
		protected virtual void FillContent()
		{
			// Without a cart there is nothing to show; the error alert also pops this page.
			if (_items == null)
			{
				ShowError(I18n.Get("EvletroTicketing_Error_Unknown"), false);
				return;
			}

			// Without this clear, a second call (for example after sign-in) would append a
			// duplicate set of rows.
			_ticketinfoLayout.Children.Clear();

			// Prices are always formatted in the ticketing default culture, not the device
			// culture.
			CultureInfo currencyCulture = new CultureInfo(Ticket.DEFAULT_CULTURE);
			int aboTicket = 0;

			float totalPrice = 0F;
			int counter = 0;
			foreach (EvletroTicketingShoppingCartItem item in _items)
			{
				// Total over all items, for example 2 × 2.50 plus 1 × 3.00 gives 8.00, which later
				// goes into the button text.
				totalPrice += ((item.Price * item.Quantity));
				// Only the last item's value survives the loop and later picks the subscription
				// button template.
				aboTicket = item.AboTicket;


				// A thin line separates the blocks of consecutive items; none is drawn before the
				// first item.
				if (counter > 0)
				{
					var divider = new BoxView
					{
						HeightRequest = 1,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						BackgroundColor = Color.FromHex("#bfbfbf"),
						Margin = EvletroThickness.Thickness(0, 0, 0, 0)
					};
					_ticketinfoLayout.Children.Add(divider);
				}

				StackLayout ticketNameLayout = new StackLayout
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Orientation = StackOrientation.Vertical
				};

				Grid ticketNamePriceLayout = new Grid
				{
					HorizontalOptions = LayoutOptions.FillAndExpand
				};
				ticketNamePriceLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				ticketNamePriceLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				_ticketNameTextView = new Label { Style = Xamarin.Forms.Application.Current.Resources["LabelMediumStyle"] as Style,
					FontAttributes = FontAttributes.Bold,
					Text = item.Name
				};

				ticketNamePriceLayout.Children.Add(_ticketNameTextView);
				_ticketPriceTextView = new Label
				{
					Style = Xamarin.Forms.Application.Current.Resources["LabelMediumStyle"] as Style,
					FontAttributes = FontAttributes.Bold,
					Text = item.Name
				};
				ticketNamePriceLayout.Children.Add(_ticketPriceTextView, 1, 0);

				// The price is shown only for positive-priced products whose parent has no credit
				// charge SKU; credit products get their price line from UpdateCreditInfo instead.
				if (item.ChildProduct.ParentProduct.CreditProductInfo == null || item.ChildProduct.ParentProduct.CreditProductInfo.ChargeSKU == null)
				{
					if (item.Price > 0)
					{
						_ticketPriceTextView.Text = (item.Price).ToString("c", currencyCulture);
					}
					else
					{
						this._ticketPriceTextView.IsVisible = false;
					}
				}
				else
				{
					this._ticketPriceTextView.IsVisible = false;
				}

				ticketNameLayout.Children.Add(ticketNamePriceLayout);
				_ticketinfoLayout.Children.Add(ticketNameLayout);

				// Each option below is rendered only when its key is present, so an item without
				// custom options shows just its name row.
				if (item.CustomOptions.ContainsKey("priceLevel"))
				{
					string priceLevel = item.CustomOptions["priceLevel"];
					Label ticketPriceLevel = new Label { Style = Xamarin.Forms.Application.Current.Resources["LabelSmallStyle"] as Style };
					string text = I18n.Get("EvletroTicketing_priceLevel");
					text = text.Replace("{$}", priceLevel);
					ticketPriceLevel.Text = text;
					_ticketinfoLayout.Children.Add(ticketPriceLevel);
				}

				if (item.CustomOptions.ContainsKey("zoneFrom"))
				{
					Label ticketZoneFrom = new Label { Style = Xamarin.Forms.Application.Current.Resources["LabelSmallStyle"] as Style };
					// '#' separates parts of the stored zone value; here the parts are only joined
					// with spaces for display.
					string zoneFrom = item.CustomOptions["zoneFrom"].Replace('#', ' ');
					string text = I18n.Get("EvletroTicketing_zoneFrom");
					text = text.Replace("{$}", zoneFrom);
					ticketZoneFrom.Text = text;
					_ticketinfoLayout.Children.Add(ticketZoneFrom);
				}

				if (item.CustomOptions.ContainsKey("zoneTo"))
				{
					Label ticketZoneTo = new Label { Style = Xamarin.Forms.Application.Current.Resources["LabelSmallStyle"] as Style };
					string zoneTo = item.CustomOptions["zoneTo"].Replace('#', ' ');
					string text = I18n.Get("EvletroTicketing_zoneTo");
					text = text.Replace("{$}", zoneTo);
					ticketZoneTo.Text = text;
					_ticketinfoLayout.Children.Add(ticketZoneTo);
				}

				// A zoneVia of "-" means no via zone and produces no row.
				if (item.CustomOptions.ContainsKey("zoneVia") && !"-".Equals(item.CustomOptions["zoneVia"]))
				{
					Label ticketZoneVia = new Label { Style = Xamarin.Forms.Application.Current.Resources["LabelSmallStyle"] as Style };
					string zoneVia = item.CustomOptions["zoneVia"].Replace('#', ' ');
					string text = I18n.Get("EvletroTicketing_zoneVia");
					text = text.Replace("{$}", zoneVia);
					ticketZoneVia.Text = text;
					_ticketinfoLayout.Children.Add(ticketZoneVia);
				}

				if (item.CustomOptions.ContainsKey("originStop") || item.CustomOptions.ContainsKey("jp_originStop"))
				{
					Label ticketOriginStop = new Label { Style = Xamarin.Forms.Application.Current.Resources["LabelSmallStyle"] as Style };
					string originStop = null;
					// The "jp_" variant wins when both keys exist.
					if (item.CustomOptions.ContainsKey("jp_originStop"))
					{
						originStop = item.CustomOptions["jp_originStop"];
					}
					else
					{
						originStop = item.CustomOptions["originStop"];
					}
					// Values of the form "a#b" are shown as "b, a"; a value without '#' is shown
					// as is.
					string[] additional = originStop.Split('#');
					if (additional.Length > 1)
					{
						originStop = additional[1] + ", " + additional[0];
					}
					string text = I18n.Get("EvletroTicketing_originStop");
					text = text.Replace("{$}", originStop);
					ticketOriginStop.Text = text;
					_ticketinfoLayout.Children.Add(ticketOriginStop);
				}

				if (item.CustomOptions.ContainsKey("originPlace"))
				{
					Label ticketOriginPlace = new Label { Style = Xamarin.Forms.Application.Current.Resources["LabelSmallStyle"] as Style };
					string originPlace = item.CustomOptions["originPlace"];
					string[] additional = originPlace.Split('#');
					if (additional.Length > 1)
					{
						originPlace = additional[1] + ", " + additional[0];
					}
					string text = I18n.Get("EvletroTicketing_originPlace");
					text = text.Replace("{$}", originPlace);
					ticketOriginPlace.Text = text;
					_ticketinfoLayout.Children.Add(ticketOriginPlace);
				}

				// The product instance row takes precedence; the relation row is only considered
				// when that key is absent, and both show only the part after the first '#' when
				// there is one.
				if (item.CustomOptions.ContainsKey("originProductInstance"))
				{
					Label ticketOriginProductInstance = new Label { Style = Xamarin.Forms.Application.Current.Resources["LabelSmallStyle"] as Style };
					string originProductInstance = item.CustomOptions["originProductInstance"];
					string[] additional = originProductInstance.Split('#');
					if (additional.Length > 1)
					{
						originProductInstance = additional[1];
					}
					string text = I18n.Get("EvletroTicketing_originProductInstance");
					text = text.Replace("{$}", originProductInstance);
					ticketOriginProductInstance.Text = text;
					_ticketinfoLayout.Children.Add(ticketOriginProductInstance);
				}
				else if (item.CustomOptions.ContainsKey("relationId") && !HandleCustomOptionDisplay("relationId"))
				{
					string relationId = item.CustomOptions["relationId"];
					Label ticketrelationId = new Label { Style = Xamarin.Forms.Application.Current.Resources["LabelSmallStyle"] as Style };
					string[] additional = relationId.Split('#');
					if (additional.Length > 1)
					{
						relationId = additional[1];
					}
					string text = I18n.Get("EvletroTicketing_relationId");
					text = text.Replace("{$}", relationId);
					ticketrelationId.Text = text;
					_ticketinfoLayout.Children.Add(ticketrelationId);
				}

				// Subclasses can take over the display of this option through
				// HandleCustomOptionDisplay; the raw value is inserted unchanged.
				if (item.CustomOptions.ContainsKey("extraTariffItems") && !HandleCustomOptionDisplay("extraTariffItems"))
				{
					string extraTariffItems = item.CustomOptions["extraTariffItems"];
					Label ticketextraTariffItems = new Label { Style = Xamarin.Forms.Application.Current.Resources["LabelSmallStyle"] as Style };
					string text = I18n.Get("EvletroTicketing_extraTariffItems");
					text = text.Replace("{$}", extraTariffItems);
					ticketextraTariffItems.Text = text;
					_ticketinfoLayout.Children.Add(ticketextraTariffItems);
				}

				if (item.CustomOptions.ContainsKey("destinationStop") || item.CustomOptions.ContainsKey("jp_destinationStop"))
				{
					Label ticketDestinationStop = new Label { Style = Xamarin.Forms.Application.Current.Resources["LabelSmallStyle"] as Style };
					string destinationStop = null;
					if (item.CustomOptions.ContainsKey("jp_destinationStop"))
					{
						destinationStop = item.CustomOptions["jp_destinationStop"];
					}
					else
					{
						destinationStop = item.CustomOptions["destinationStop"];
					}
					string[] additional = destinationStop.Split('#');
					if (additional.Length > 1)
					{
						destinationStop = additional[1] + ", " + additional[0];
					}
					string text = I18n.Get("EvletroTicketing_destinationStop");
					text = text.Replace("{$}", destinationStop);
					ticketDestinationStop.Text = text;
					_ticketinfoLayout.Children.Add(ticketDestinationStop);
				}

				// Renders the start of validity. Any exception inside the try logs and falls back
				// to the raw option text, so a bad date never hides the row.
				if (item.CustomOptions.ContainsKey("validFrom"))
				{
					string text = I18n.Get("EvletroTicketing_validFrom");
					try
					{
						string validFromDate = item.CustomOptions["validFrom"];
						// Reset per item so a failed parse doesn't leave the previous item's value
						// in place.
						_validFromDateUTC = null;

						// "-1" means "valid from now": the current server-based time is resolved,
						// written back into the item as a formatted string, and validUntil is
						// computed from it, so the purchase request carries concrete times.
						if ("-1".Equals(validFromDate))
						{
							// Multiplying by 10000 turns the millisecond count into DateTime
							// ticks; the result is read as time in the ticketing system zone and
							// converted to UTC.
							_validFromDateUTC = TimeZoneInfo.ConvertTimeToUtc(new DateTime(EvletroTicketingManager.NowTimeStamp() * 10000), AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_SystemTimeZone);
							// Overwrites the "-1" in the cart item, so a second FillContent call
							// takes the parse branch below.
							item.AddCustomOption("validFrom", _validFromDateUTC.Value.ToString(EvletroTicketingManager.GetTicketingSystemDateTimeFormat()));
							try
							{
								DateTime validUntil = AppConfig.Instance.Ticketing_Customizer.GetEvletroTicketingValidUntil(_validFromDateUTC, item);
								item.AddCustomOption("validUntil", validUntil.ToString(EvletroTicketingManager.GetTicketingSystemDateTimeFormat()));
							}
							catch (ArgumentException)
							{
								// A missing calendar makes the end of validity uncomputable; the
								// return leaves FillContent entirely, so later items and the
								// button setup are skipped and the error alert pops the page.
								ShowError(I18n.Get("EvletroTicketing_Error_CalendarNotLoaded"), false);
								return;
							}
						}
						else
						{
							// Stored values are in the ticketing system format and are treated as
							// UTC here.
							_validFromDateUTC = DateTime.ParseExact(validFromDate, EvletroTicketingManager.GetTicketingSystemDateTimeFormat(), null);
						}
						
						
						if (_validFromDateUTC != null)
						{
							String timeFormat;
							// A product-specific format wins; otherwise the culture's short date
							// gets a four-digit year and a 24-hour time, for example "M/d/yy"
							// becomes "M/d/yyyy HH:mm".
							if (!String.IsNullOrEmpty(item.ChildProduct.ParentProduct.ValidityFormat))
							{
								timeFormat = item.ChildProduct.ParentProduct.ValidityFormat;
							}
							else
							{
								timeFormat = I18n.CULTURE.DateTimeFormat.ShortDatePattern;
								// match old pattern if 4 digit year is missing (i.e. for de-DE it will be M/d/yyyy /H:mm instead of M/d/yy H:mm)
								if (!timeFormat.Contains("yyyy") && timeFormat.Contains("yy"))
								{
									timeFormat = timeFormat.Replace("yy", "yyyy");
								}
								timeFormat = timeFormat + " HH:mm";
							}

							// The "-oclock-" placeholder is filled with the localized suffix only
							// when the format shows a time; date-only formats drop it.
							if (timeFormat.Contains("H") || timeFormat.Contains("h") || timeFormat.Contains("mm"))
							{
								text = text.Replace("-oclock-", I18n.Get("EvletroTicketing_OClock"));
							}
							else
							{
								text = text.Replace("-oclock-", "");
							}

							// Converts the UTC value back into the ticketing system zone so the
							// user sees local system time.
							DateTime validFrom = TimeZoneInfo.ConvertTimeFromUtc(_validFromDateUTC.Value, AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_SystemTimeZone);
							text = text.Replace("{$}", validFrom.ToString(timeFormat));
						}
					}
					catch (Exception e)
					{
						// Parse or conversion failures fall back to the raw option value in the
						// label.
						EvletroLogger.e(e);
						text = text.Replace("{$}", item.CustomOptions["validFrom"]);
					}

					Label ticketValidFrom = new Label { Style = Xamarin.Forms.Application.Current.Resources["LabelSmallStyle"] as Style };
					ticketValidFrom.Text = text;
					_ticketinfoLayout.Children.Add(ticketValidFrom);
				}

				// The end date is computed by the app's customizer from the item rather than
				// parsed from the option; the option text is only the fallback when that throws.
				if (item.CustomOptions.ContainsKey("validUntil"))
				{
					string text = I18n.Get("EvletroTicketing_validUntil");
					try
					{
						DateTime validUntil = AppConfig.Instance.Ticketing_Customizer.GetEvletroTicketingValidUntil(item);

						String timeFormat;
						if (!string.IsNullOrEmpty(item.ChildProduct.ParentProduct.ValidityFormat))
						{
							timeFormat = item.ChildProduct.ParentProduct.ValidityFormat;
						}
						else
						{
							timeFormat = I18n.CULTURE.DateTimeFormat.ShortDatePattern;
							// match old pattern if 4 digit year is missing (i.e. for de-DE it will be M/d/yyyy /H:mm instead of M/d/yy H:mm)
							if (!timeFormat.Contains("yyyy") && timeFormat.Contains("yy"))
							{
								timeFormat = timeFormat.Replace("yy", "yyyy");
							}
							timeFormat = timeFormat + " HH:mm";
						}

						if (timeFormat.Contains("H") || timeFormat.Contains("h") || timeFormat.Contains("mm"))
						{
							text = text.Replace("-oclock-", I18n.Get("EvletroTicketing_OClock"));
						}
						else
						{
							text = text.Replace("-oclock-", "");
						}
						text = text.Replace("{$}", validUntil.ToString(timeFormat));
					}
					catch (Exception e)
					{
						EvletroLogger.e(e);
						text = text.Replace("{$}", item.CustomOptions["validUntil"]);
					}

					Label ticketValidUntil = new Label { Style = Xamarin.Forms.Application.Current.Resources["LabelSmallStyle"] as Style };
					ticketValidUntil.Text = text;
					_ticketinfoLayout.Children.Add(ticketValidUntil);
				}

				// The holder value is "name#title#date": a non-empty title becomes the localized
				// "EvletroTicketing_Title_" text before the name, and a non-empty third part adds
				// the date after a comma.
				if (item.CustomOptions.ContainsKey("ticketHolder"))
				{
					string[] ticketHolderCs = item.CustomOptions["ticketHolder"].Split('#');
					string text = "";
					if (ticketHolderCs.Length > 1 && !String.Empty.Equals(ticketHolderCs[1]))
					{
						text += I18n.Get("EvletroTicketing_Title_" + ticketHolderCs[1]);
						text += " ";
					}
					text += ticketHolderCs[0];
					if (ticketHolderCs.Length > 2 && !String.Empty.Equals(ticketHolderCs[2]))
					{
						try
						{
							// Parsed with the ticketing date format and converted into the system
							// zone; an unparsable date is appended as raw text instead.
							DateTime validUntil = DateTime.ParseExact(ticketHolderCs[2], EvletroTicketingManager.GetTicketingSystemDateFormat(), null);
							validUntil = TimeZoneInfo.ConvertTimeFromUtc(validUntil, AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_SystemTimeZone);
							text += ", " + validUntil.ToShortDateString();
						}
						catch (Exception)
						{
							text += ", " + ticketHolderCs[2];
						}
					}
					string displayText = I18n.Get("EvletroTicketing_ticketHolder");
					displayText = displayText.Replace("{$}", text);
					Label ticketValidUntil = new Label { Style = Xamarin.Forms.Application.Current.Resources["LabelSmallStyle"] as Style };
					ticketValidUntil.Text = displayText;
					_ticketinfoLayout.Children.Add(ticketValidUntil);
				}

				if (item.CustomOptions.ContainsKey("licensePlate"))
				{
					string licensePlate = item.CustomOptions["licensePlate"];
					string text = I18n.Get("EvletroTicketing_licensePlate");
					text = text.Replace("{$}", licensePlate);
					Label ticketLicensePlate = new Label { Style = Xamarin.Forms.Application.Current.Resources["LabelSmallStyle"] as Style };
					ticketLicensePlate.Text = text;
					_ticketinfoLayout.Children.Add(ticketLicensePlate);
				}
				counter++;
			}

			// Signed-out users see no terms row; the button becomes an always-enabled sign-in
			// button.
			if (!_ticketingManager.IsSignedIn())
			{
				_agbLayout.IsVisible = false;
				_purchaseButton.Text = I18n.Get("EvletroTicketing_SignIn");
				_purchaseButton.IsEnabled = true;
				RemoveAllEventHandlersFromPurchaseButton();
				_purchaseButton.Clicked += SignInPurchase;
			}
			else
			{
				_agbLayout.IsVisible = true;
				// Only ever enables here: if an earlier step already enabled the button, it is
				// left on even when the switch is off.
				if (!_purchaseButton.IsEnabled)
				{
					_purchaseButton.IsEnabled = _agbCheckbox.IsToggled;
				}
				string buttontext = I18n.Get("EvletroTicketing_PurchaseButton_Template");
				// A positive subscription value from the last item selects a per-value template
				// key, for example "EvletroTicketing_PurchaseButton_Template_Abo_2".
				if (aboTicket > 0)
				{
					buttontext = I18n.Get("EvletroTicketing_PurchaseButton_Template_Abo_" + aboTicket);
				}
				buttontext = buttontext.Replace("{$}", (totalPrice).ToString("c", currencyCulture));
				_purchaseButton.Text = buttontext;
				// Detaching every known handler first keeps exactly one Clicked handler on the
				// button.
				RemoveAllEventHandlersFromPurchaseButton();
				_purchaseButton.Clicked += DefaultPurchase;
			}
		}

		/// <summary>
		/// Hook for subclasses: returning true for a key suppresses the default row for relationId
		/// and extraTariffItems, so the subclass can render it itself.
		/// </summary>
		protected virtual bool HandleCustomOptionDisplay(string key)
		{
			return false;
		}

		/// <summary>
		/// Removing a delegate that isn't attached does nothing, so this can be called before every
		/// += regardless of the current mode.
		/// </summary>
		private void RemoveAllEventHandlersFromPurchaseButton()
		{
			_purchaseButton.Clicked -= DefaultPurchase;
			_purchaseButton.Clicked -= ChargeCredit;
			_purchaseButton.Clicked -= SignInPurchase;
			_purchaseButton.Clicked -= UseCreditPurchase;
		}

		/// <summary>
		/// Asks the user to confirm when the shown start time has gone stale. It resolves true to
		/// continue and false to stop; a cart with any fixed-start product always continues.
		/// </summary>
		private async Task<bool> ShowTimeChangedDialog()
		{
			foreach (EvletroTicketingShoppingCartItem item in _items)
			{
				// Products with a fixed start time don't depend on when the page was opened, so no
				// check is needed.
				if (item.ChildProduct.FixedValidFrom != null || item.ChildProduct.FixedValidFromWeekend != null)
				{
					return true;
				}
			}

			// Current time derived the same way as the "-1" validFrom, so the difference measures
			// only elapsed time.
			DateTime dateTimeNow = TimeZoneInfo.ConvertTimeToUtc(new DateTime(EvletroTicketingManager.NowTimeStamp() * 10000), AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_SystemTimeZone);

			if (_validFromDateUTC != null)
			{
				// Ticks / 10000 gives milliseconds, then seconds, then minutes: a start of 10:00
				// and a now of 10:16 give 16, which triggers the dialog when the configured limit
				// is 15 or less.
				long timeDifferenceInMinutes = (dateTimeNow.Ticks - _validFromDateUTC.Value.Ticks) / 10000 / 1000 / 60;
				if (timeDifferenceInMinutes >= AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_MaxIdleTimeOnConfirmationPage)
				{
					HideProgressDialog();
					bool accept = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(I18n.Get("Information"),
						I18n.Get("EvletroTicketing_Hint_TimeChanged"),
						I18n.Get("Continue"),
						I18n.Get("Cancel"));
					// Cancelling re-enables the button; continuing leaves it disabled for the
					// purchase that follows.
					_purchaseButton.IsEnabled = !accept;
					return accept;
				}
			}
			return true;
		}

		/// <summary>
		/// Handler for the normal paid purchase: terms, sign-in and eligibility check, then the
		/// stale-time check, then the whole cart goes to the manager.
		/// </summary>
		private async void DefaultPurchase(object sender, EventArgs e)
		{
			bool prepareSuccess = await PreparePurchase();
			if (prepareSuccess)
			{
				bool continue_purchase_time = await ShowTimeChangedDialog();
				if (continue_purchase_time)
				{
					PurchaseTickets();
				}
			}
		}

		/// <summary>
		/// Handler when credits are short: after the checks, the user confirms buying credits. The
		/// charge item from UpdateCreditInfo is then sent, and OnCreditCharged continues with the
		/// ticket purchase; cancelling re-enables the button.
		/// </summary>
		private async void ChargeCredit(object sender, EventArgs e)
		{
			bool prepareSuccess = await PreparePurchase();
			if (prepareSuccess)
			{
				bool continue_purchase_time = await ShowTimeChangedDialog();
				if (continue_purchase_time)
				{
					HideProgressDialog();
					bool continueCharging = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(I18n.Get("Information"),
						I18n.Get("EvletroTicketing_Proceed_BuyCredit"),
						I18n.Get("Continue"),
						I18n.Get("Cancel"));
					if (continueCharging)
					{
						ChargeCredits();
					} else
					{
						_purchaseButton.IsEnabled = true;
					}
				}
			}
		}

		/// <summary>
		/// Handler while signed out; a successful login arrives through OnSignIn, which redraws the
		/// page.
		/// </summary>
		private void SignInPurchase(object sender, EventArgs e)
		{
			HideProgressDialog();
			ShowLoginDialog();
		}

		/// <summary>
		/// Handler when existing credits cover the cart: after the checks, the first cart item is
		/// bought with credits.
		/// </summary>
		private async void UseCreditPurchase(object sender, EventArgs e)
		{
			bool prepareSuccess = await PreparePurchase();
			if (prepareSuccess)
			{
				bool continue_purchase_time = await ShowTimeChangedDialog();
				if(continue_purchase_time)
				{
					PurchaseCreditTicket();
				}
			}
		}

		/// <summary>
		/// Only starts the charge; the result comes back through OnCreditCharged or
		/// OnTicketingError, which close the progress dialog path.
		/// </summary>
		private void ChargeCredits()
		{
			ShowProgressDialog();
			_ticketingManager.ChargeCredits(_chargeCreditsItem);
		}

		/// <summary>
		/// Only the first cart item is bought; the credit flow assumes a single-item cart.
		/// </summary>
		private void PurchaseCreditTicket()
		{
			ShowProgressDialog();
			_ticketingManager.PurchaseCreditTicket(this._items[0], PurchaseSource);
		}

		/// <summary>
		/// Sends the full cart; completion and errors arrive as manager events.
		/// </summary>
		private void PurchaseTickets()
		{
			ShowProgressDialog();
			_ticketingManager.PurchaseTickets(this._items, PurchaseSource);
		}

		/// <summary>
		/// Checks terms, sign-in and fresh user data before a purchase and resolves true only when
		/// all pass. On failure it either re-enables the button or shows an error that also
		/// navigates away, so the button is never left disabled on a page that stays open without a
		/// reason shown.
		/// </summary>
		private async Task<bool> PreparePurchase()
		{
			// Disabled first so repeated taps can't start a second purchase while this one is
			// being checked.
			_purchaseButton.IsEnabled = false;
			if (_agbCheckbox.IsToggled)
			{
				if (_ticketingManager.IsSignedIn())
				{
					ShowProgressDialog();
					_userData = null;
					// User data is loaded on a worker thread while the progress dialog is shown;
					// the field is cleared beforehand so stale data can't pass the checks.
					await Task.Factory.StartNew(() =>
					{
						_userData = _ticketingManager.GetUserData(true, true);
					});

					HideProgressDialog();
					if (_userData != null)
					{
						if (_userData.IsEligibleToPurchase(_isPurchaseOnlyUseCredit))
						{
							return true;
						}
						else
						{
							// The account can't pay; passing true makes the error pop back to the
							// ticket list.
							ShowError(I18n.Get("EvletroTicketing_Error_LogPayState_Inactive"), true);
						}
					}
					else
					{
						ShowError(I18n.Get("EvletroTicketing_Error_GetUserCredit"), false);
					}
				}
				else
				{
					HideProgressDialog();
					ShowLoginDialog();
					_purchaseButton.IsEnabled = true;
				}
			}
			else
			{
				// Terms not accepted: the hint is shown on the main thread and the button is
				// re-enabled afterwards.
				MainThreadHelper.InvokeOnMainThread(async () =>
				{
					HideProgressDialog();
					await DisplayAlert(I18n.Get("Information"), I18n.Get("EvletroTicketing_Hint_ConfirmTerms"), I18n.Get("Ok"));
					_purchaseButton.IsEnabled = true;
				});
			}
			return false;
		}

		/// <summary>
		/// Detaches exactly the handlers OnNavigatedTo attaches; keeping the two lists identical
		/// prevents duplicate calls after repeated navigation and events reaching a page that has
		/// left.
		/// </summary>
		public override void OnNavigatedFrom(NavigationMode mode)
		{
            base.OnNavigatedFrom(mode);

			_ticketingManager.OnChangePaymentMethodRequestFinished -= TicketingManager_OnChangePaymentMethodRequestFinished;
			_ticketingManager.OnCreditCharged -= TicketingManager_OnCreditCharged;
			_ticketingManager.OnTicketingError -= TicketingManager_OnTicketingError;
			_ticketingManager.OnPurchaseCompleted -= TicketingManager_OnPurchaseCompleted;
			_ticketingManager.OnSignIn -= TicketingManager_OnSignIn;
			_ticketingManager.PSD2AuthorizationRequired -= TicketingManager_PSD2AuthorizationRequired;
		}


		/// <summary>
		/// Subscribes to manager events, sets the title, reads the bundle, and then draws the cart
		/// and credit state. Bundle cart present: after a server time sync. No cart: after a short
		/// delay.
		/// </summary>
		public override void OnNavigatedTo(NavigationMode mode, Type previousPageType)
		{
			base.OnNavigatedTo(mode, previousPageType);

			_ticketingManager.OnChangePaymentMethodRequestFinished += TicketingManager_OnChangePaymentMethodRequestFinished;
			_ticketingManager.OnCreditCharged += TicketingManager_OnCreditCharged;
			_ticketingManager.OnTicketingError += TicketingManager_OnTicketingError;
			_ticketingManager.OnPurchaseCompleted += TicketingManager_OnPurchaseCompleted;
			_ticketingManager.OnSignIn += TicketingManager_OnSignIn;
			_ticketingManager.PSD2AuthorizationRequired += TicketingManager_PSD2AuthorizationRequired;

			string title = I18n.Get("EvletroTicketing_Confirmation_Title");
			if (Device.RuntimePlatform == Device.UWP)
			{
				_uwpTitleLabel.Text = title;
			}
			else
			{
				Title = title;
			}

			bool updateCreditInfo = true;

			// The cart comes from the bundle (when the page is opened and on restore), and the
			// server clock is synced before the ticket rows and credit state are drawn, because a
			// "-1" validFrom resolves to the server time.
			if(Bundle != null)
			{
				// A pending login action is consumed once, so restoring the page doesn't show the
				// login dialog again.
				if (ACTION_LOGIN.Equals(Bundle.GetValue<string>("Action")))
				{
					Bundle.Remove("Action");
					ShowLoginDialog();
				}
				List<EvletroTicketingShoppingCartItem> items = Bundle.GetValue<List<EvletroTicketingShoppingCartItem>>("ShoppingCartItems");
				// A bundle without a cart keeps any cart already held from an earlier visit.
				if(items != null)
				{
					_items = items;
				}

				if (_items != null)
				{
					updateCreditInfo = false;

					// Drawing waits for the sync so a "-1" validFrom resolves to server time. When
					// UpdateCreditInfo returns false (credits suffice or an error was shown), the
					// payment method is not loaded and only the spinner is hidden.
					_ticketingManager.SyncServerTime(new Action(() => {
						MainThreadHelper.CheckedInvokeOnMainThread(() =>
						{
							FillContent();
							if (UpdateCreditInfo())
							{
								UpdatePaymentMethod();
								CheckForCreditCardExpiration();
							}
							else
							{
								_paymentMethodActivityIndicator.IsVisible = false;
							}
						});
					}));
				}
				
			}

			// Runs even while the sync above is pending; without network the button is disabled
			// and the error alert pops the page.
			if (!DependencyService.Get<INetworkInformation>(DependencyFetchTarget.NewInstance).HasInternetAccess())
			{
				_purchaseButton.IsEnabled = false;
				ShowError(I18n.Get("EvletroTicketing_Error_NoNetwork"), false);
				return;
			}

			if (updateCreditInfo)
			{
				// Path without a cart: credit and payment state are still refreshed, after a 200
				// ms delay on a worker task, back on the main thread.
				Task.Factory.StartNew(async () =>
				{
					//give page some time to settle otherwise there will be a mislayouted elements till the next refresh
					await Task.Delay(200);
					MainThreadHelper.CheckedInvokeOnMainThread(() => {
						if (UpdateCreditInfo())
						{
							UpdatePaymentMethod();
							CheckForCreditCardExpiration();
						}
						else
						{
							_paymentMethodActivityIndicator.IsVisible = false;
						}
					});
				});
			}
		}

		/// <summary>
		/// The manager needs a payment authorization: a web page is pushed, in the credit variant
		/// when the cart has a credit charge SKU.
		/// </summary>
		private void TicketingManager_PSD2AuthorizationRequired(object sender, EvletroTicketingPSD2Data e)
		{
			HideProgressDialog();

			MainThreadHelper.InvokeOnMainThread(async () =>
			{
				EvletroTicketingWebViewPage page = null;
				if (GetCreditSku() != null)
				{
					page = new EvletroTicketingWebViewPage("PSD2AuthorizationCredit");
				}
				else
				{
					page = new EvletroTicketingWebViewPage("PSD2Authorization");
				}
				page.PSD2Data = e;

				await NavigationManager.Instance.PushAsync(page, false, false);
			});
		}

		/// <summary>
		/// Credits were bought for the cart: the checks run again and the first item is then
		/// purchased with credits, completing the ChargeCredit flow.
		/// </summary>
		private void TicketingManager_OnCreditCharged(object sender, EventArgs e)
		{
			MainThreadHelper.CheckedInvokeOnMainThread(async () =>
			{
				bool prepareSuccess = await PreparePurchase();
				if (prepareSuccess)
				{
					PurchaseCreditTicket();
				}
			});
		}

		/// <summary>
		/// After a login the page is redrawn for the signed-in state and the modal login page is
		/// closed if this page opened it.
		/// </summary>
		private void TicketingManager_OnSignIn(object sender, string e)
		{
			MainThreadHelper.CheckedInvokeOnMainThread(() =>
			{
				FillContent();
				UpdatePaymentMethod();
				UpdateCreditInfo();

				if(_loginPage != null)
				{
					_loginPage.Navigation.PopModalAsync();
					_loginPage = null;
				}

				CheckForCreditCardExpiration();
			});
		}

		/// <summary>
		/// Warns about the stored card when paying by account rather than credits. A card valid
		/// through the current month gets a dismissable reminder; an older card disables the button
		/// and shows an alert.
		/// </summary>
		private void CheckForCreditCardExpiration()
		{
			if (_isPurchaseOnlyUseCredit)
			{
				return;
			}
			if (_userData != null)
			{

				Tuple<int, int> validity = _userData.GetCreditCardValidity();
				if (validity != null)
				{
					// Shared by both dialogs: "change now" starts the payment method change, and
					// "don't show again" remembers the card's validity string; any other choice
					// just closes the dialog.
					ActionSelectedHandler handler = new ActionSelectedHandler(delegate (string buttonText) {

					if (buttonText.Equals(I18n.Get("EvletroTicketing_CheckCreditCard_ChangeNow")))
					{
						ShowProgressDialog();
						_ticketingManager.StartChangePaymentMethodRequest();
					}
					else if (buttonText.Equals(I18n.Get("EvletroTicketing_CheckCreditCard_DontShowAgain")))
					{
							// Suppression is keyed by the validity string, so a different card
							// brings the reminder back.
							ProfileManager.Instance.AddAppSetting("EvletroTicketing_CheckCreditCard_DontShowAgain", _userData.GetCreditCardValidityString());
					}
					});

					DateTime now = DateTime.Now;
					// Validity is (month, year): a card valid through month 5 shows the reminder
					// in month 5 of the same year unless suppressed for this card.
					if (!ProfileManager.Instance.GetAppSetting("EvletroTicketing_CheckCreditCard_DontShowAgain", string.Empty).Equals(_userData.GetCreditCardValidityString()) && validity.Item1 == now.Month && validity.Item2 == now.Year)
					{
						String[] buttonTexts = { I18n.Get("EvletroTicketing_CheckCreditCard_ChangeNow"), I18n.Get("EvletroTicketing_CheckCreditCard_Continue"), 
								I18n.Get("EvletroTicketing_CheckCreditCard_DontShowAgain") };
							ShowActionSheet(I18n.Get("EvletroTicketing_CheckCreditCard_AboutToExpire"), null, buttonTexts, handler);
					}
					else if ((validity.Item1 < now.Month && validity.Item2 == now.Year) || validity.Item2 < now.Year)
					{
						// Past the validity month of the current year, or any earlier year; the
						// button stays disabled until the user acts.
						_purchaseButton.IsEnabled = false;
						ShowAlertDialog(I18n.Get("Information"), I18n.Get("EvletroTicketing_CheckCreditCard_Expired"),
								I18n.Get("EvletroTicketing_CheckCreditCard_ChangeNow"), I18n.Get("EvletroTicketing_CheckCreditCard_Continue"), handler);
					}
				}
			}
		}

		/// <summary>
		/// Loads user data synchronously and shows the payment method block, or hides it on
		/// failure. On success it sets the button from the terms switch.
		/// </summary>
		private void UpdatePaymentMethod()
		{
			_paymentMethodActivityIndicator.IsVisible = true;
			_paymentMethodLayout.IsVisible = false;

			_userData = _ticketingManager.GetUserData(true, true);
			if (_userData != null)
			{
				// A positive code means the payment account is not usable; the block stays hidden,
				// and every code except the child-account one also shows an error that pops to the
				// ticket list.
				if (_userData.LogPayErrorCode > 0)
				{
					_paymentMethodLayout.IsVisible = false;
					if(_userData.LogPayErrorCode != EvletroTicketingUserData.LOGPAYERROR_NOID_CHILDACCOUNT)
					{
						ShowError(I18n.Get("EvletroTicketing_Error_LogPayState_Inactive"), true);
					}
					_paymentMethodActivityIndicator.IsVisible = false;
				} else {
					_paymentMethodActivityIndicator.IsVisible = false;
					_paymentMethodLayout.IsVisible = true;

					if (_paymentMethodLabel != null)
					{
						String text = _userData.PaymentMethod;
						// A localized name for the method is used when one exists, otherwise the
						// raw method string.
						string key = "EvletroTicketing_PaymentMethod_" + _userData.PaymentMethod;
						if (I18n.Has(key))
						{
							text = I18n.Get(key);
						}

						_paymentMethodLabel.Text = text;
					}

					if (_paymentMethodValue != null)
					{
						// The POSTCC label is split on '/'. All parts but the last are joined with
						// " / ", and when there are more than two parts, part 2 is read as yyyyMM:
						// "A/B/202512" shows "A / B" and then the localized "valid until" text
						// with 12/2025.
						if("POSTCC".Equals(_userData.PaymentMethod, StringComparison.OrdinalIgnoreCase))
						{
							try
							{
								string[] paymentDetails = _userData.PaymentLabel.Split('/');
								FormattedString foString = new FormattedString();
								// The loop stops before the last part, so a label without '/'
								// produces no text from the loop.
								for (int i = 0; i < paymentDetails.Length - 1; i++)
								{
									if (i > 0)
									{
										foString.Spans.Add(new Span { Text = " / " });
									}
									foString.Spans.Add(new Span { Text = paymentDetails[i] });
								}
								if (paymentDetails.Length > 2)
								{
									foString.Spans.Add(new Span { Text = Environment.NewLine });
									string expires = paymentDetails[2].Trim();
									// A part shorter than four characters throws here, and the
									// catch shows the whole label unchanged.
									string year = expires.Substring(0, 4);
									string month = expires.Substring(4);
									foString.Spans.Add(new Span { Text = I18n.Get("EvletroTicketing_PaymentMethod_POSTCC_ValidUntil") + " " + month + "/" + year });
								}
								_paymentMethodValue.FormattedText = foString;
							}
							catch (Exception)
							{
								// Any parsing problem falls back to the raw label in one span.
								FormattedString foString = new FormattedString();
								foString.Spans.Add(new Span { Text = _userData.PaymentLabel });
								_paymentMethodValue.FormattedText = foString;
							}
						}
						else
						{
							FormattedString foString = new FormattedString();
							foString.Spans.Add(new Span { Text = _userData.PaymentLabel});
							_paymentMethodValue.FormattedText = foString;
						}
					}
					// Usable payment data: the button follows the terms switch.
					_purchaseButton.IsEnabled = _agbCheckbox.IsToggled;
				}
			}
			else
			{
				_paymentMethodActivityIndicator.IsVisible = false;
				_paymentMethodLayout.IsVisible = false;
				// Failed user-data load: the button is disabled for signed-in users; signed-out
				// users keep the sign-in button.
				if (_ticketingManager.IsSignedIn())
				{
					_purchaseButton.IsEnabled = false;
				}
			}
		}

		/// <summary>
		/// Finds the credit charge SKU of the cart, or null for a normal paid cart. A child-product
		/// SKU of a later item replaces an earlier one, while a parent-product SKU is taken only
		/// while none has been found yet.
		/// </summary>
		private string GetCreditSku()
		{
			string chargeSku = null;
			if (_items != null) {
				foreach (EvletroTicketingShoppingCartItem item in _items)
				{
					if (item.ChildProduct.CreditProductInfo != null && item.ChildProduct.CreditProductInfo.ChargeSKU != null)
					{
						chargeSku = item.ChildProduct.CreditProductInfo.ChargeSKU;
					}
					if (chargeSku == null && item.ChildProduct.ParentProduct.CreditProductInfo != null && item.ChildProduct.ParentProduct.CreditProductInfo.ChargeSKU != null)
					{
						chargeSku = item.ChildProduct.ParentProduct.CreditProductInfo.ChargeSKU;
					}
				}
			}
			return chargeSku;
		}

		/// <summary>
		/// Sets up the credit part of the page and picks the button mode. It returns false when
		/// credits already cover the cart or when an error was shown, and true when the payment
		/// method should still be loaded: signed out, no cart, no credit SKU, or credits short.
		/// </summary>
		private bool UpdateCreditInfo()
		{
			
			// Signed-out users only get the sign-in button; true lets callers still run the
			// payment method steps.
			if (!_ticketingManager.IsSignedIn())
			{
				_purchaseButton.Text = I18n.Get("EvletroTicketing_SignIn");
				_agbLayout.IsVisible = false;
				RemoveAllEventHandlersFromPurchaseButton();
				_purchaseButton.Clicked += SignInPurchase;
				_purchaseButton.IsEnabled = true;
				return true;
			}

			// No cart yet: nothing credit-related to show.
			if (_items == null)
			{
				return true;
			}
			string chargeSku = GetCreditSku();
			if (chargeSku != null)
			{
				// For catalog placeholder products the real SKU is the item's "id" option; without
				// it the credit state can't be determined, so the button is disabled and the error
				// pops the page.
				if (_items[0].ChildProduct.IsFakeCatalogProduct || _items[0].ChildProduct.ParentProduct.IsFakeCatalogProduct)
				{
					if (_items[0].CustomOptions.ContainsKey("id"))
					{
						chargeSku = _items[0].CustomOptions["id"];
					}
					else
					{
						_purchaseButton.IsEnabled = false;
						ShowError(I18n.Get("EvletroTicketing_Error_ConfirmationFragment_GetUserCredit"), false);
						return false;
					}
				}
			}

			if (chargeSku != null)
			{
				// Credit balances by key. Placeholder products need an exact key match and stop at
				// the first one.
				Dictionary<String, int> creditInfo = _ticketingManager.GetUserCredits();
				int availableCredits = 0;
				foreach (String key in creditInfo.Keys)
				{
					if (_items[0].ChildProduct.IsFakeCatalogProduct || _items[0].ChildProduct.ParentProduct.IsFakeCatalogProduct)
					{
						if (chargeSku.Equals(key))
						{
							availableCredits = creditInfo[key];
							break;
						}
					}
					else
					{
						// Regular products match any key that is a prefix of the SKU; when several
						// match, the last one enumerated wins.
						if (chargeSku.StartsWith(key))
						{
							availableCredits = creditInfo[key];
						}
					}

				}

				CultureInfo currencyCulture = new CultureInfo(Ticket.DEFAULT_CULTURE);
				int requiredCredits = 0;

				// the charge item that will contain required credits information
				AbstractEvletroTicketingProduct creditProduct = null;

				// Gather all credit products so customer can see which one he tries to charge
				foreach (EvletroTicketingShoppingCartItem item in _items)
				{
					// Credits are added per item from its child product, and also from the parent
					// when no credit product has been found yet; the last child credit product
					// found becomes the one to top up.
					if (item.ChildProduct.CreditProductInfo != null && item.ChildProduct.CreditProductInfo.ChargeSKU != null)
					{
						creditProduct = item.ChildProduct;
						requiredCredits += item.ChildProduct.NumCredits;
					}
					if (creditProduct == null && item.ChildProduct.ParentProduct.CreditProductInfo != null && item.ChildProduct.ParentProduct.CreditProductInfo.ChargeSKU != null)
					{
						creditProduct = item.ChildProduct.ParentProduct;
						requiredCredits += item.ChildProduct.NumCredits;
					}
				}

				// At least one credit is always required, so a cart whose products report no
				// credits still needs one.
				requiredCredits = Math.Max(1, requiredCredits);

				// Negative means the user must buy credits: 2 available and 5 required give −3.
				int creditDifference = availableCredits - requiredCredits;

				// The labels and button are changed on the main thread, while the return value
				// below is decided from creditDifference outside the callback and doesn't depend
				// on when the callback runs.
				MainThreadHelper.CheckedInvokeOnMainThread(() => {
					String text = I18n.Get("EvletroTicketing_RequiredCredit");
					if (0 == requiredCredits || requiredCredits > 1)
					{
						if (I18n.Has("EvletroTicketing_RequiredCredit_plural"))
						{
							text = I18n.Get("EvletroTicketing_RequiredCredit_plural");
						}
					}
					text = text.Replace("{$}", Convert.ToString(requiredCredits));
					_requiredCreditsTextView.Text = text;

					// The plural templates are used for zero or several credits when the
					// translation provides them.
					if (0 == availableCredits || availableCredits > 1)
					{
						if (I18n.Has("EvletroTicketing_UserCredit_plural"))
						{
							text = I18n.Get("EvletroTicketing_UserCredit_plural");
						}
						else
						{
							text = I18n.Get("EvletroTicketing_UserCredit");
						}
					}
					else
					{
						text = I18n.Get("EvletroTicketing_UserCredit");
					}
					text = text.Replace("{$}", Convert.ToString(availableCredits));
					_userCreditsTextView.Text = text;

					// Enough credits: no price is shown, the payment method block is hidden, and
					// the button validates the ticket using existing credits.
					if (creditDifference >= 0)
					{
						_isPurchaseOnlyUseCredit = true;
						_ticketPriceTextView.Text = "";
						_creditInfoHint.Text = I18n.Get("EvletroTicketing_Hint_CreditEnough");
						_purchaseButton.Text = I18n.Get("EvletroTicketing_Validate");
						RemoveAllEventHandlersFromPurchaseButton();
						_purchaseButton.Clicked += UseCreditPurchase;
						_paymentMethodLayout.IsVisible = false;

					}
					else
					{
						_isPurchaseOnlyUseCredit = false;
						// The top-up item is built from the credit product found above;
						// placeholder products copy their name and id from the first cart item.
						this._chargeCreditsItem = new EvletroTicketingCreditShoppingCartItem(creditProduct);
						if (_items[0].ChildProduct.IsFakeCatalogProduct || _items[0].ChildProduct.ParentProduct.IsFakeCatalogProduct)
						{
							if (_items[0].CustomOptions.ContainsKey("name"))
							{
								this._chargeCreditsItem.Name = _items[0].CustomOptions["name"];
							}
							if (_items[0].CustomOptions.ContainsKey("id"))
							{
								((EvletroTicketingCreditShoppingCartItem)this._chargeCreditsItem).ID = _items[0].CustomOptions["id"];
							}
						}
						// Enough packs to cover the shortfall, rounded up: a shortfall of 3 with 2
						// credits per pack gives Math.Ceiling(1.5) = 2 packs, and the amount is
						// the product price times 2.
						this._chargeCreditsItem.Quantity = (int)Math.Ceiling(((double)Math.Abs(creditDifference) / creditProduct.CreditProductInfo.NumberOfCreditsToAdd));

						float amountToPay = creditProduct.Price * this._chargeCreditsItem.Quantity;
						this._ticketPriceTextView.Text = amountToPay.ToString("c", currencyCulture);
						this._ticketPriceTextView.IsVisible = true;

						text = _chargeCreditsItem.Quantity > 1 ? I18n.Get("EvletroTicketing_ConfirmTemplate_MultiPurchase")
								: I18n.Get("EvletroTicketing_ConfirmTemplate_SinglePurchase");
						text = text.Replace("$quantity$", Convert.ToString(_chargeCreditsItem.Quantity));
						text = text.Replace("$ticketname$", creditProduct.Name);

						// An optional per-SKU unit text, such as the number of credits per pack,
						// is inserted into the name template; without it the placeholder is
						// removed.
						string unitKey = "EvletroTicketing_UnitTemplate_" + creditProduct.CreditProductInfo.ChargeSKU.ToLower();
						if (I18n.Has(unitKey))
						{
							text = text.Replace("$amountCredits$", " (" + I18n.Get(unitKey).Replace("{$}", Convert.ToString(creditProduct.CreditProductInfo.NumberOfCreditsToAdd)) + ")");
						}
						else
						{
							text = text.Replace("$amountCredits$", "");
						}
						_ticketNameTextView.Text = text;

						this._creditInfoHint.Text = I18n.Get("EvletroTicketing_Hint_CreditNotEnough");

						String buttontext = I18n.Get("EvletroTicketing_PurchaseButton_Template");
						buttontext = buttontext.Replace("{$}", ((amountToPay).ToString("c", currencyCulture)));
						_purchaseButton.Text = buttontext;
						RemoveAllEventHandlersFromPurchaseButton();
						_purchaseButton.Clicked += ChargeCredit;
					}

					// In both credit modes the button follows the terms switch and the credit
					// summary becomes visible.
					_purchaseButton.IsEnabled = _agbCheckbox.IsToggled;
					_creditInfoLayout.IsVisible = true;
				});

				// Credits suffice, so callers skip loading the payment method.
				if (creditDifference >= 0)
				{
					return false; 
				}
			}
			return true;
		}

		/// <summary>
		/// After a purchase the orders tab is marked for selection and the navigation returns to
		/// the ticket list.
		/// </summary>
		private void TicketingManager_OnPurchaseCompleted(object sender, EventArgs e)
		{
			HideProgressDialog();

			MainThreadHelper.CheckedInvokeOnMainThread(async () =>
			{
				GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("SelectedTab", "OrderTab");
				await PopToTicketList();
			});
		}

		/// <summary>
		/// Walks the stack from the top, removing product and detail pages and noting whether a
		/// ticket list page is below. It then pops this page, animated only on iOS; without a
		/// ticket list page it also switches to the ticket shop section.
		/// </summary>
		private async Task PopToTicketList()
		{
			bool foundTicketListPage = false;
			for (int i = Navigation.NavigationStack.Count - 1; i >= 0; i--)
			{
				Xamarin.Forms.Page page = Navigation.NavigationStack[i];
				if (page is EvletroTicketingProductPage || page is EvletroTicketingDetailPage)
				{
					Navigation.RemovePage(page);
				}
				else if(page is EvletroTicketingPage)
				{
					foundTicketListPage = true;
				}
			}

			if (foundTicketListPage)
			{
				await Navigation.PopAsync(Device.RuntimePlatform == Device.iOS);
			}
			else
			{
				await Navigation.PopAsync(Device.RuntimePlatform == Device.iOS);
				NavigationManager.Instance.SwitchToSection(AppConfig.SidebarMenuEntry.TICKETSHOP, null);
			}
		}

		/// <summary>
		/// Starts the payment method change; the manager answers with
		/// OnChangePaymentMethodRequestFinished, which opens the returned URL.
		/// </summary>
		private void PaymentMethod_Tapped(object sender, EventArgs e)
        {
            ShowProgressDialog();  
            _ticketingManager.StartChangePaymentMethodRequest();
        }

        /// <summary>
        /// Routes manager errors by process and then by error type. Branch order matters: a
        /// Purchase error is always shown as a plain alert, and a user-data error with a ticket
        /// limit falls through to the limit branch.
        /// </summary>
        private void TicketingManager_OnTicketingError(object sender, EvletroTicketingError error)
		{
			if (error.ProcessType == EvletroTicketingError.Process.SignIn)
			{
				MainThreadHelper.CheckedInvokeOnMainThread(() =>
				{
					if (_loginPage != null)
					{
						// Sign-in errors go back to the open login dialog, which returns to its
						// idle state with the message.
						_loginPage.SetDialogState(LoginPage.IDLE_STATE, error.GetMessage());
					}
				});
			}
			else if (error.ProcessType == EvletroTicketingError.Process.Purchase)
			{
				MainThreadHelper.InvokeOnMainThread(() =>
				{
					HideProgressDialog();
					DisplayAlert(I18n.Get("Information"),
						error.GetMessage(),
						I18n.Get("Ok"));
				});
			}
			else if (error.ProcessType == EvletroTicketingError.Process.GetUserData && error.ErrorType != EvletroTicketingError.ErrorTypes.TICKETLIMIT)
			{
				// Credit or user-data load failed: the error pops the page and the button is
				// disabled.
				MainThreadHelper.InvokeOnMainThread(() =>
				{
					ShowError(I18n.Get("EvletroTicketing_Error_ConfirmationFragment_GetUserCredit"), false);
					_purchaseButton.IsEnabled = false;
				});
			}
			else if (error.ErrorType == EvletroTicketingError.ErrorTypes.TICKETLIMIT) // limit violated
			{
				// Ticket limit exceeded: after the alert the credit state is recomputed; the page
				// stays open.
				MainThreadHelper.InvokeOnMainThread(async () =>
				{
					HideProgressDialog();
					await DisplayAlert(I18n.Get("Information"),
						error.GetMessage(),
						I18n.Get("Ok"));
					UpdateCreditInfo();
				});
			}
			else if (error.ErrorType == EvletroTicketingError.ErrorTypes.TICKET_NOT_AVAILABLE) // ticket not available
			{
				MainThreadHelper.InvokeOnMainThread(async () =>
				{
					// The product is no longer sold, so the page is closed after the alert.
					await DisplayAlert(I18n.Get("Information"),
						error.GetMessage(),
						I18n.Get("Ok"));
					await Navigation.PopAsync(Device.RuntimePlatform == Device.iOS);
				});
			} else
			{
				MainThreadHelper.InvokeOnMainThread(async () =>
				{
					HideProgressDialog();
					await DisplayAlert(I18n.Get("Information"),
						error.GetMessage(),
						I18n.Get("Ok"));
					await Navigation.PopAsync(Device.RuntimePlatform == Device.iOS);
				});
			}
		}

        /// <summary>
        /// Opens the change-payment-method web page at the URL from the manager.
        /// </summary>
        private void TicketingManager_OnChangePaymentMethodRequestFinished(object sender, string url)
        {
			MainThreadHelper.InvokeOnMainThread(() =>
			{
				HideProgressDialog();
				Navigation.PushAsync(new EvletroTicketingWebViewPage("ChangePaymentMethod") { Url = url }, Device.RuntimePlatform == Device.iOS);
			});
		}

        /// <summary>
        /// Shows a message and then leaves the page: with popToRoot it returns to the ticket list,
        /// otherwise it pops only this page. Callers therefore need not re-enable anything after an
        /// error.
        /// </summary>
        private void ShowError(String message, bool popToRoot)
		{
			MainThreadHelper.InvokeOnMainThread(async () =>
			{
				await DisplayAlert(I18n.Get("Information"), message, I18n.Get("Ok"));
				if(popToRoot)
				{
					await PopToTicketList();
				}
				else
				{
					await Navigation.PopAsync(Device.RuntimePlatform == Device.iOS);
				}
			});
		}
	}
}
