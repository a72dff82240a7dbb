/*
 * Backs one row of the order list. The row is a segment header, the balance row or a purchased
 * ticket, chosen once in the constructor from the ticket passed in. Text properties build labels
 * from the ticket, the I18n culture, translations and the configured ticketing time zone, and
 * return empty text for header rows. Taps are turned into EvletroCommand objects and sent to
 * ViewModelListener. The download flow sets IsDownloadProgressVisible, which also changes which
 * command ViewClickCommand returns.
 */
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.ViewModels;
using System;
using System.Globalization;
using System.Windows.Input;
using Command = Xamarin.Forms.Command;

namespace Com.Evletro.Common.Efa.EvletroTicketing.ViewModels
{
    public class EvletroTicketingOrderViewModel : ViewModel
    {
        /// <summary>
        /// Builds whatever type TEMPLATE_TYPE names, which must have a public constructor taking
        /// one ticket. EvletroTicketingOrderSegments uses new directly, so changing TEMPLATE_TYPE
        /// does not affect the rows it creates.
        /// </summary>
        public static EvletroTicketingOrderViewModel CreateInstance(EvletroTicketingPurchasedTicket ticket)
        {
            return (EvletroTicketingOrderViewModel)Activator.CreateInstance(TEMPLATE_TYPE, ticket);
        }

        /// <summary>
        /// An assigned type must derive from this class, or the cast in CreateInstance throws
        /// InvalidCastException.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(EvletroTicketingOrderViewModel);

        public EvletroTicketingPurchasedTicket Ticket { get; private set; }

        private EvletroTicketingOrderViewType _viewType;
        private bool _isSeparatorVisible = true;
        private bool _isProgressVisible;
        private string _segmentName = "";

        /// <summary>
        /// A null ticket makes a header row, an EvletroTicketingCurrentBalance makes the balance
        /// row, and any other ticket makes an order row. The view type cannot change later, because
        /// its setter is private and only called here.
        /// </summary>
        public EvletroTicketingOrderViewModel(EvletroTicketingPurchasedTicket ticket)
        {
            if (ticket == null)
            {
                this.ViewType = EvletroTicketingOrderViewType.HeaderView;
            }
            else if (ticket is EvletroTicketingCurrentBalance)
            {
                this.ViewType = EvletroTicketingOrderViewType.BalanceView;
            }
            else
            {
                this.ViewType = EvletroTicketingOrderViewType.OrderView;
            }
            this.Ticket = ticket;
        }

        public EvletroTicketingOrderViewType ViewType
        {
            get => this._viewType;
            private set
            {
                _viewType = value;
                this.OnPropertyChanged(nameof(this.ViewType));
            }
        }

        public string TicketName
        {
            get {
                if(this.Ticket == null)
                {
                    return "";
                }
                return this.Ticket.TicketName;
            }
        }

        public string PriceText
        {
            get
            {
                if (this.Ticket == null)
                {
                    return "";
                }
                // Currency is formatted with the fixed culture from
                // Efa.Basic.Ticket.DEFAULT_CULTURE, whatever the UI culture is.
                CultureInfo cultureInfo = new CultureInfo(Efa.Basic.Ticket.DEFAULT_CULTURE);
                return this.Ticket.Price.ToString("c", cultureInfo);
            }
        }

        public string PurchasedTime
        {
            get
            {
                if (this.Ticket == null)
                {
                    return "";
                }
                DateTimeFormatInfo dateTimeFormatInfo = (DateTimeFormatInfo)I18n.I18n.CULTURE.DateTimeFormat.Clone();
                string dateTimePattern = dateTimeFormatInfo.ShortDatePattern;
                // Widens a two-digit year to four digits and then appends the time, so M/d/yy
                // becomes M/d/yyyy HH:mm.
                if(!dateTimePattern.Contains("yyyy") && dateTimePattern.Contains("yy"))
                {
                    dateTimePattern = dateTimePattern.Replace("yy","yyyy");
                }
                dateTimePattern += " HH:mm";
                String purchasedAt = I18n.I18n.Get("EvletroTicketing_PurchasedAt");
                // TransactionDateTime is read as UTC and converted to the ticketing system's time
                // zone, not the device's; the result fills the {$} placeholder in the translated
                // text.
                DateTime timeOfBuy = TimeZoneInfo.ConvertTimeFromUtc(this.Ticket.TransactionDateTime, AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_SystemTimeZone);
                return purchasedAt.Replace("{$}", timeOfBuy.ToString(dateTimePattern));
            }
        }

        public bool IsDownloadButtonVisible
        {
            // Download is offered only when no download is running, the ticket is not expired, it
            // has no barcode yet, and its DeviceID is the literal EMPTY or equals the app's
            // installid setting.
            get => !this._isProgressVisible && Ticket.GetValidity() != EvletroTicketingPurchasedTicket.TicketValidity.Expired && Ticket.Barcode == null && ("EMPTY".Equals(Ticket.DeviceID) || ((string)ProfileManager.Instance.GetAppSetting("installid")).Equals(Ticket.DeviceID));
        }

        public bool IsDownloadProgressVisible
        {
            get
            {
                return this._isProgressVisible;
            }
            // Also announces IsDownloadButtonVisible and ViewClickCommand, whose getters depend on
            // this flag, so bindings pick up the new visibility and a newly built command.
            set
            {
                _isProgressVisible = value;
                this.OnPropertyChanged(nameof(this.IsDownloadProgressVisible));
                this.OnPropertyChanged(nameof(this.IsDownloadButtonVisible));
                this.OnPropertyChanged(nameof(this.ViewClickCommand));
            }
        }

        public bool IsSeparatorVisible
        {
            get
            {
                return this._isSeparatorVisible;
            }
            set
            {
                this._isSeparatorVisible = value;
                this.OnPropertyChanged(nameof(this.IsSeparatorVisible));
            }
        }

        public string ValidFrom
        {
            get
            {
                if (this.Ticket == null)
                {
                    return "";
                }

                // Looks for a custom option named validFrom, ignoring case; if there is none, the
                // property is empty.
                foreach (EvletroTicketingCustomOption key in this.Ticket.CustomOptions.Keys)
                {
                    if (key.Name.Equals("validFrom", StringComparison.OrdinalIgnoreCase))
                    {
                        String validFromString = I18n.I18n.Get("EvletroTicketing_validFrom");
                        String dateTimeString = this.Ticket.CustomOptions[key];

                        try
                        {
                            DateTime validFromTime;
                            // The ticketing system's own format is tried first. If that parse
                            // throws, a fixed AM/PM pattern is tried with the current culture.
                            // Either result is treated as UTC and converted to the system time
                            // zone.
                            try
                            {
                                validFromTime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.ParseExact(dateTimeString, EvletroTicketingManager.GetTicketingSystemDateTimeFormat(), null), AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_SystemTimeZone);
                            }
                            catch (Exception)
                            {
                                validFromTime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.ParseExact(dateTimeString, "yyyy-MM-dd h:mm:ss tt", null), AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_SystemTimeZone);
                            }
                            String dateTimePattern;
                            // A format supplied by the ticket takes priority over the culture date
                            // plus HH:mm.
                            if (!string.IsNullOrEmpty(this.Ticket.ValidityFormat))
                            {
                                dateTimePattern = this.Ticket.ValidityFormat;
                            }
                            else
                            {
                                DateTimeFormatInfo dateTimeFormatInfo = (DateTimeFormatInfo)I18n.I18n.CULTURE.DateTimeFormat.Clone();
                                dateTimePattern = dateTimeFormatInfo.ShortDatePattern;
                                if (!dateTimePattern.Contains("yyyy") && dateTimePattern.Contains("yy"))
                                {
                                    dateTimePattern = dateTimePattern.Replace("yy", "yyyy");
                                }
                                dateTimePattern += " HH:mm";
                            }
                            // The -oclock- token is filled only when the pattern shows a time (any
                            // H, h or mm); for date-only formats it is removed.
                            if (dateTimePattern.Contains("H") || dateTimePattern.Contains("h") || dateTimePattern.Contains("mm"))
                            {
                                validFromString = validFromString.Replace("-oclock-", I18n.I18n.Get("EvletroTicketing_OClock"));
                            }
                            else
                            {
                                validFromString = validFromString.Replace("-oclock-", "");
                            }

                            dateTimeString = validFromTime.ToString(dateTimePattern);
                        }
                        catch (Exception)
                        {
                            // Any parse or format failure makes the label just Error, because the
                            // later {$} replacement finds no placeholder in it.
                            validFromString = "Error";
                        }
                        validFromString = validFromString.Replace("{$}", dateTimeString);
                        return validFromString;
                    }
                }
                return "";
            }
        }

        public string ValidUntil
        {
            get
            {
                if (this.Ticket == null)
                {
                    return "";
                }

                foreach (EvletroTicketingCustomOption key in this.Ticket.CustomOptions.Keys)
                {
                    // Same steps as ValidFrom, keyed on the validUntil option and its translation.
                    if (key.Name.Equals("validUntil", StringComparison.OrdinalIgnoreCase))
                    {
                        String validUntilString = I18n.I18n.Get("EvletroTicketing_validUntil");
                        String dateTimeString = this.Ticket.CustomOptions[key];
                        try
                        {                        
                            DateTime validUntilTime;
                            try
                            {
                                validUntilTime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.ParseExact(dateTimeString, EvletroTicketingManager.GetTicketingSystemDateTimeFormat(), null), AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_SystemTimeZone);
                            }
                            catch (Exception)
                            {
                                validUntilTime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.ParseExact(dateTimeString, "yyyy-MM-dd h:mm:ss tt", null), AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_SystemTimeZone);
                            }
                            String dateTimePattern;                        
                            if (!string.IsNullOrEmpty(this.Ticket.ValidityFormat))
                            {
                                dateTimePattern = this.Ticket.ValidityFormat;
                            }
                            else
                            {
                                DateTimeFormatInfo dateTimeFormatInfo = (DateTimeFormatInfo)I18n.I18n.CULTURE.DateTimeFormat.Clone();
                                dateTimePattern = dateTimeFormatInfo.ShortDatePattern;
                                if (!dateTimePattern.Contains("yyyy") && dateTimePattern.Contains("yy"))
                                {
                                    dateTimePattern = dateTimePattern.Replace("yy", "yyyy");
                                }
                                dateTimePattern += " HH:mm";
                            }
                            if (dateTimePattern.Contains("H") || dateTimePattern.Contains("h") || dateTimePattern.Contains("mm"))
                            {
                                validUntilString = validUntilString.Replace("-oclock-", I18n.I18n.Get("EvletroTicketing_OClock"));
                            }
                            else
                            {
                                validUntilString = validUntilString.Replace("-oclock-", "");
                            }
                            dateTimeString = validUntilTime.ToString(dateTimePattern);
                        }
                        catch(Exception)
                        {
                            validUntilString = "Error";
                        }
                        validUntilString = validUntilString.Replace("{$}", dateTimeString);
                        return validUntilString;
                    }
                }
                return "";
            }
        }

        public ICommand ViewClickCommand
        {
            get
            {
                // A new command is built on each read. In download mode, a tap while a download is
                // running does nothing; otherwise the tap sets the progress flag and then asks the
                // listener to download the ticket. Outside download mode, a tap sends
                // ITEM_SELECTED with the ticket.
                if(IsDownloadButtonVisible || IsDownloadProgressVisible)
                {
                    return new Command(
                        () =>
                        {
                            if (this.IsDownloadProgressVisible)
                            {
                                return;
                            }

                            // The flag is set before the listener call, and even without a
                            // listener, so a second tap returns early at the check above.
                            this.IsDownloadProgressVisible = true;
                            if (this.ViewModelListener != null)
                            {
                                EvletroCommand evletroCommand = new EvletroCommand(EvletroCommandAction.DOWNLOAD);
                                evletroCommand.SetParameter(EvletroCommandParameter.TICKETS, this.Ticket);
                                this.ViewModelListener.OnCommandTriggered(this, evletroCommand);
                            }
                        });
                }
                else
                {
                    return new Command(
                        () =>
                        {
                            if (this.ViewModelListener != null)
                            {
                                EvletroCommand evletroCommand = new EvletroCommand(EvletroCommandAction.ITEM_SELECTED);
                                evletroCommand.SetParameter(EvletroCommandParameter.TICKETS, this.Ticket);
                                this.ViewModelListener.OnCommandTriggered(this, evletroCommand);
                            }
                        });
                }
            }
        }

        private Command _balanceClickCommand;

        public ICommand BalanceClickCommand
        {
            get
            {
                // Built once and reused; the parameter from the view is passed on as VALUE
                // together with the ticket.
                if (this._balanceClickCommand == null)
                {
                    this._balanceClickCommand = new Command((parameter) =>
                    {
                        if (this.ViewModelListener != null)
                        {
                            EvletroCommand evletroCommand = new EvletroCommand(EvletroCommandAction.ITEM_SELECTED);
                            evletroCommand.SetParameter(EvletroCommandParameter.TICKETS, this.Ticket);
                            evletroCommand.SetParameter(EvletroCommandParameter.VALUE, parameter);
                            this.ViewModelListener.OnCommandTriggered(this, evletroCommand);
                        }
                    });
                }
                return this._balanceClickCommand;
            }
        }

        /// <summary>
        /// EvletroTicketingOrderSegments sets this on header rows; other rows keep the empty
        /// default. A change announces only SegmentName itself.
        /// </summary>
        public virtual String SegmentName
        {
            get
            {
                return this._segmentName;
            }
            set
            {
                this._segmentName = value;
                this.OnPropertyChanged(nameof(this.SegmentName));
            }
        }

        public String TranslatedSegmentName
        {
            // Segment names are translation keys, such as the segment constants in
            // EvletroTicketingOrderSegments.
            get => I18n.I18n.Get(this.SegmentName);
        }

        /// <summary>
        /// True when a translation exists under the segment name plus _Hint, for example
        /// EvletroTicketing_Orders_ActiveOrders_Hint.
        /// </summary>
        public bool IsHintTextVisible
        {
            get
            {
                return I18n.I18n.Has(SegmentName + "_Hint");
            }
        }

        public string HintText
        {
            get => I18n.I18n.Get(SegmentName + "_Hint");
        }

        
    }
}
