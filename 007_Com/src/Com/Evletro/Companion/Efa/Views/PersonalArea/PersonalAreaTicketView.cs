/*
 * Shows a personal-area card with the user's newest valid purchased ticket, or a hint text in its
 * place. Refresh checks sign-in first. When signed in, it shows a wait hint and scans the
 * purchased tickets on a background task for the valid one with the latest transaction time. After
 * a 300 ms delay it marshals either ShowTicket or ShowNoTicketHint to the main thread. Each
 * display state toggles which of the hint label and the ticket grid is visible (both sit in row
 * 2), rebuilds the accessibility text, and rewires the view's single tap recognizer so that
 * tapping opens the ticket shop with a state-specific bundle and closes the flyout.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Com.Evletro.Common.Efa.EvletroTicketing;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Evletro.Companion.Efa.Views.PersonalArea;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.PersonalArea
{
    /// <summary>
    /// Grid with four auto-height rows: the title goes in row 0, the separator in row 1, and the
    /// hint label and ticket detail grid share row 2.
    /// </summary>
    public class PersonalAreaTicketView : AbstractPersonalAreaTicketView
    {
        #region Variables

        /// <summary>
        /// Starts hidden; only ShowTicket makes it visible, and every hint method hides it again.
        /// </summary>
        protected Grid _ticketDetailWrapper;
        protected Label _hintLabel;

        /// <summary>
        /// Created per view instance; it answers the sign-in check and supplies the purchased
        /// ticket list used by Refresh.
        /// </summary>
        private readonly EvletroTicketingManager _ticketingManager;

        private Label _ticketName;
        private Label _validUntil;
        /// <summary>
        /// One recognizer covers the whole view; the tap handler attached to it changes with the
        /// shown state.
        /// </summary>
        private TapGestureRecognizer _tapGestureRecognizer;
        /// <summary>
        /// Set by ShowTicket and read by NavigateToTicket when the card is tapped; Refresh clears
        /// it first.
        /// </summary>
        private EvletroTicketingPurchasedTicket _currentTicket;

        #endregion Variables

        #region Lifecycle

        public PersonalAreaTicketView()
        {
            _ticketingManager = new EvletroTicketingManager();
            // InitLayout is virtual and runs inside this constructor, so a derived override
            // executes before the derived constructor's own body.
            InitLayout();
        }

        #endregion Lifecycle

        #region Layout initialization

        /// <summary>
        /// The detail grid and hint label must be built before they are added as children and
        /// before GetAccessibilityText reads _hintLabel, _ticketName and _validUntil.
        /// </summary>
        protected virtual void InitLayout()
        {
            RowSpacing = 0;
            Margin = EvletroThickness.Thickness(10, 10, 10, 0);

            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            InitTicketDetailView();
            InitHintLabel();

            Children.Add(GetTitle(), 0, 0);
            Children.Add(GetSeparatorView(), 0, 1);
            Children.Add(_ticketDetailWrapper, 0, 2);
            // Both views share row 2, so only their IsVisible flags decide which one appears.
            Children.Add(_hintLabel, 0, 2);

            _tapGestureRecognizer = new TapGestureRecognizer();
            GestureRecognizers.Add(_tapGestureRecognizer);

            // The hint label is still visible by default here and its text is unset, so the first
            // accessibility text is the title followed by a space and an empty hint.
            AccessibilityExtension.SetAutomationProperties(
                this,
                "MasterPage.PersonalArea.View.PersonalAreaTicket",
                GetAccessibilityText(),
                null);
        }

        /// <summary>
        /// Hint visible gives "Title Hint"; otherwise "Title TicketName ValidUntilText", with
        /// single spaces between parts.
        /// </summary>
        private string GetAccessibilityText()
        {
            var accessibilityText = new StringBuilder(GetTitleText());
            if (_hintLabel.IsVisible)
            {
                accessibilityText.Append(" ");
                accessibilityText.Append(_hintLabel.Text);
            }
            else
            {
                accessibilityText.Append(" ");
                accessibilityText.Append(_ticketName.Text);
                accessibilityText.Append(" ");
                accessibilityText.Append(_validUntil.Text);
            }

            return accessibilityText.ToString();
        }

        private void UpdateAccessibilityText()
        {
            AccessibilityExtension.SetAutomationProperties(this, null, GetAccessibilityText(), null);
        }

        public override void Refresh()
        {
            // Cleared up front so a ticket from an earlier refresh is not kept while the wait hint
            // or another hint is shown.
            _currentTicket = null;
            if (_ticketingManager.IsSignedIn())
            {
                ShowPleaseWait();
                // The lambda runs off the UI thread; every view update inside it goes through
                // MainThreadHelper.
                Task.Factory.StartNew(async () =>
                {
                    EvletroTicketingPurchasedTicket newestTicket = null;
                    foreach (var ticket in _ticketingManager.GetPurchasedTickets())
                    {
                        if (ticket.GetValidity() == EvletroTicketingPurchasedTicket.TicketValidity.Valid)
                        {
                            // The strict less-than means that, on equal transaction times, the
                            // first ticket met in the list is kept.
                            if (newestTicket == null || newestTicket.TransactionDateTime < ticket.TransactionDateTime)
                            {
                                newestTicket = ticket;
                            }
                        }
                    }

                    // The result is shown no earlier than 300 ms after the scan finishes.
                    await Task.Delay(300);

                    if (newestTicket == null)
                    {
                        MainThreadHelper.InvokeOnMainThread(() => ShowNoTicketHint());
                    }
                    else
                    {
                        MainThreadHelper.InvokeOnMainThread(() => ShowTicket(newestTicket));
                    }
                });
            }
            else
            {
                ShowNotSignedInHint();
            }
        }

        /// <summary>
        /// Fills the name and expiry labels, shows the detail grid, and makes a tap open this
        /// ticket.
        /// </summary>
        private void ShowTicket(EvletroTicketingPurchasedTicket ticket)
        {
            _currentTicket = ticket;

            _hintLabel.IsVisible = false;
            _ticketName.Text = ticket.TicketName;

            var validUntil = "";
            // Only the first custom option whose Name matches "validUntil" (ignoring case) is
            // used. If none matches, the expiry label is set to an empty string.
            foreach (var customOption in ticket.CustomOptions.Keys)
            {
                if (customOption.Name.Equals("validUntil", StringComparison.OrdinalIgnoreCase))
                {
                    // Localized template whose "-oclock-" and "{$}" markers are replaced below.
                    validUntil = I18n.Get("EvletroTicketing_validUntil");
                    var dateStr = ticket.CustomOptions[customOption];
                    // The option value must match the ticketing system format exactly; otherwise
                    // ParseExact throws a FormatException. With a null provider, parsing uses the
                    // current culture.
                    var dateTime = DateTime.ParseExact(
                        dateStr,
                        EvletroTicketingManager.GetTicketingSystemDateTimeFormat(),
                        null
                    );

                    // The parsed value is treated as UTC and shifted into the configured ticketing
                    // system time zone before formatting.
                    var date = TimeZoneInfo.ConvertTimeFromUtc(dateTime, AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_SystemTimeZone);
                    string dateFormat;
                    if (!string.IsNullOrEmpty(ticket.ValidityFormat))
                    {
                        dateFormat = ticket.ValidityFormat;
                    }
                    else
                    {
                        // The culture's short date pattern is read from a clone of its
                        // DateTimeFormatInfo.
                        dateFormat = ((System.Globalization.DateTimeFormatInfo)I18n.CULTURE.DateTimeFormat.Clone()).ShortDatePattern;

                        // A two-digit year is widened, e.g. "dd.MM.yy" becomes "dd.MM.yyyy", then
                        // " HH:mm" is appended, giving "dd.MM.yyyy HH:mm". "M/d/yyyy" is left
                        // unchanged before the suffix.
                        if (!dateFormat.Contains("yyyy") && dateFormat.Contains("yy"))
                        {
                            dateFormat = dateFormat.Replace("yy", "yyyy");
                        }

                        dateFormat += " HH:mm";
                    }

                    // Any hour or minute token keeps the o'clock word. The check is
                    // case-sensitive, so a month "MM" alone does not count. The culture fallback
                    // always contains HH:mm, so it always keeps the word.
                    if (dateFormat.Contains("H") || dateFormat.Contains("h") || dateFormat.Contains("mm"))
                    {
                        validUntil = validUntil.Replace("-oclock-", I18n.Get("EvletroTicketing_OClock"));
                    }
                    else
                    {
                        validUntil = validUntil.Replace("-oclock-", "");
                    }

                    dateStr = date.ToString(dateFormat);
                    validUntil = validUntil.Replace("{$}", dateStr);
                    break;
                }
            }

            _validUntil.Text = validUntil;
            _ticketDetailWrapper.IsVisible = true;
            // Detaching first stops repeated refreshes from stacking several handlers on the same
            // recognizer.
            RemoveTapEvents();
            _tapGestureRecognizer.Tapped += NavigateToTicket;
            UpdateAccessibilityText();
        }

        /// <summary>
        /// Passes the current ticket to the ticket shop section under the "ShowTicket" key.
        /// </summary>
        private void NavigateToTicket(object sender, EventArgs e)
        {
            var bundle = new EvletroBundle();
            bundle.PutValue("ShowTicket", _currentTicket);
            NavigationManager.Instance.SwitchToSection(AppConfig.SidebarMenuEntry.TICKETSHOP, bundle);
            // Closes the master-detail flyout after switching sections.
            NavigationManager.Instance.MasterDetailPage.IsPresented = false;
        }

        /// <summary>
        /// A 1-unit-high line in the primary text colour.
        /// </summary>
        private View GetSeparatorView()
        {
            return new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = (Color)Application.Current.Resources["PersonalAreaPrimaryTextColor"]
            };
        }

        /// <summary>
        /// IsVisible is left at its default; the text is first set by one of the Show methods.
        /// </summary>
        protected virtual void InitHintLabel()
        {
            _hintLabel = new Label
            {
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                TextColor = (Color)Application.Current.Resources["PersonalAreaSecondaryTextColor"],
                Margin = EvletroThickness.Thickness(0, 5, 0, 10)
            };

            AccessibilityExtension.SetAutomationProperties(_hintLabel, "PersonalAreaTicket.Label.HintLabel", null, null);
        }

        protected void InitTicketDetailView()
        {
            // Two columns (star width for the text, auto width for the barcode icon) and two rows:
            // the name goes in row 0, the expiry in row 1, and the barcode in column 1 of row 0.
            _ticketDetailWrapper = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = EvletroThickness.Thickness(0, 5, 0, 10),
                IsVisible = false
            };

            AccessibilityExtension.SetAutomationProperties(_ticketDetailWrapper, "PersonalAreaTicket.View.Ticket", null, null);

            _ticketDetailWrapper.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            _ticketDetailWrapper.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _ticketDetailWrapper.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            _ticketDetailWrapper.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Ticket name
            _ticketName = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                FontAttributes = FontAttributes.Bold
            };
            AccessibilityExtension.SetAutomationProperties(_ticketName, "PersonalAreaTicket.Label.TicketName", null, null);
            // Added without a position, so the name lands in column 0, row 0.
            _ticketDetailWrapper.Children.Add(_ticketName);

            // Date when ticket is valid until
            _validUntil = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
            };
            AccessibilityExtension.SetAutomationProperties(_validUntil, "PersonalAreaTicket.Label.ValidUntil", null, null);
            _ticketDetailWrapper.Children.Add(_validUntil, 0, 1);

            // Barcode image
            var barcodeImage = new Image
            {
                WidthRequest = 20,
                Source = ImageHelper.GetImageSource("personal_area_barcode", true)
            };
            AccessibilityExtension.SetAutomationProperties(barcodeImage, "PersonalAreaTicket.Image.Barcode", null, null);
            _ticketDetailWrapper.Children.Add(barcodeImage, 1, 0);
        }

        protected virtual View GetTitle()
        {
            var title = new Label
            {
                Text = GetTitleText(),
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                TextColor = (Color)Application.Current.Resources["PersonalAreaPrimaryTextColor"],
            };
            AccessibilityExtension.SetAutomationProperties(title, "PersonalAreaTicket.Label.Title", null, null);

            return title;
        }

        private string GetTitleText()
        {
            return I18n.Get("PersonalArea_TicketTitle");
        }

        #endregion Layout initialization


        #region Show hints
        #region Error
        /// <summary>
        /// Returns early if the hint label has not been created yet. No tap handler is attached
        /// afterwards, so tapping the error state does nothing.
        /// </summary>
        public void ShowError()
        {
            if (_hintLabel == null)
            {
                return;
            }

            _hintLabel.Text = I18n.Get("PersonalArea_TicketError");
            _hintLabel.IsVisible = true;
            UpdateAccessibilityText();
            _ticketDetailWrapper.IsVisible = false;
            RemoveTapEvents();
        }
        #endregion Error

        #region No ticket hint
        public void ShowNoTicketHint()
        {
            if (_hintLabel == null)
            {
                return;
            }

            _hintLabel.Text = I18n.Get("PersonalArea_NoTicket");
            _hintLabel.IsVisible = true;
            UpdateAccessibilityText();
            _ticketDetailWrapper.IsVisible = false;
            RemoveTapEvents();
            // In this state, tapping opens the ticket shop with its product tab selected.
            _tapGestureRecognizer.Tapped += ShowNoTicketHintTapped;
        }

        private void ShowNoTicketHintTapped(object sender, EventArgs e)
        {
            var bundle = new EvletroBundle();
            
            bundle.PutValue("SelectedTab", "ProductTab");

            NavigationManager.Instance.SwitchToSection(AppConfig.SidebarMenuEntry.TICKETSHOP, bundle);
            NavigationManager.Instance.MasterDetailPage.IsPresented = false;
        }
        #endregion No ticket hint

        #region Not sign in hint
        /// <summary>
        /// Called by Refresh when the user is not signed in; tapping then leads to the login
        /// action.
        /// </summary>
        private void ShowNotSignedInHint()
        {
            if (_hintLabel == null)
            {
                return;
            }

            _hintLabel.Text = I18n.Get("PersonalArea_NotSignedIn");
            _hintLabel.IsVisible = true;
            UpdateAccessibilityText();
            _ticketDetailWrapper.IsVisible = false;
            RemoveTapEvents();
            _tapGestureRecognizer.Tapped += ShowNotSignedInHintTapped;
        }

        /// <summary>
        /// Removing a handler that is not attached has no effect, so all three removals can run
        /// whatever the current state is.
        /// </summary>
        private void RemoveTapEvents()
        {
            _tapGestureRecognizer.Tapped -= ShowNoTicketHintTapped;
            _tapGestureRecognizer.Tapped -= ShowNotSignedInHintTapped;
            _tapGestureRecognizer.Tapped -= NavigateToTicket;
        }

        private void ShowNotSignedInHintTapped(object sender, EventArgs e)
        {
            var bundle = new EvletroBundle();
            // Asks the ticket shop section to start the login action.
            bundle.PutValue("Action", "Login");

            NavigationManager.Instance.SwitchToSection(AppConfig.SidebarMenuEntry.TICKETSHOP, bundle);
            NavigationManager.Instance.MasterDetailPage.IsPresented = false;
        }
        #endregion Not signed in

        #region Wait hint

        /// <summary>
        /// Shown while Refresh is loading tickets in the background; with no handler attached, taps
        /// do nothing until a result is displayed.
        /// </summary>
        public void ShowPleaseWait()
        {
            if (_hintLabel == null)
            {
                return;
            }

            _hintLabel.Text = I18n.Get("PleaseWait");
            _hintLabel.IsVisible = true;
            UpdateAccessibilityText();
            _ticketDetailWrapper.IsVisible = false;
            RemoveTapEvents();
        }

        #endregion Wait hint
        #endregion Show hints
    }
}
