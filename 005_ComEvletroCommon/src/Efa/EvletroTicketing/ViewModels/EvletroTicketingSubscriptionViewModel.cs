/*
 * Backs one row of a subscription list built from a subscription ticket. Its text properties show
 * the product name, the status and the subscription dates. Each date is converted from UTC to the
 * ticketing system time zone and formatted with the I18n culture's short date, widened to a
 * four-digit year, plus HH:mm. CancelSubscriptionCommand passes the ticket to ViewModelListener as
 * a CANCEL_SUBSCRIPTION command.
 */
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.ViewModels;
using System;
using System.Globalization;
using System.Windows.Input;
using Command = Xamarin.Forms.Command;

namespace Com.Evletro.Common.Efa.EvletroTicketing.ViewModels
{
    public class EvletroTicketingSubscriptionViewModel : ViewModel
    {
        /// <summary>
        /// TEMPLATE_TYPE must name this class or a subclass with a public constructor taking one
        /// subscription ticket.
        /// </summary>
        public static EvletroTicketingSubscriptionViewModel CreateInstance(EvletroTicketingSubscriptionTicket ticket)
        {
            return (EvletroTicketingSubscriptionViewModel)Activator.CreateInstance(TEMPLATE_TYPE, ticket);
        }

        public static Type TEMPLATE_TYPE = typeof(EvletroTicketingSubscriptionViewModel);

        public EvletroTicketingSubscriptionTicket Ticket { get; private set; }

        private bool _isSeparatorVisible = true;

        public EvletroTicketingSubscriptionViewModel(EvletroTicketingSubscriptionTicket ticket)
        {
            this.Ticket = ticket;
        }

        public string TicketName
        {
            get
            {
                if (this.Ticket == null)
                {
                    return string.Empty;
                }
                return this.Ticket.ProductName;
            }
        }

        public bool IsSubscriptionActive
        {
            // Active only for the exact, case-sensitive status subscribed; a null ticket or null
            // status counts as inactive.
            get => "subscribed".Equals(Ticket?.Status);
        }
        public string SubscriptionStatusText
        {
            get
            {
                if (this.Ticket == null)
                {
                    return "";
                }
                // Every status other than subscribed, including null, shows the unsubscribed text.
                if (!IsSubscriptionActive)
                {
                    return I18n.I18n.Get("EvletroTicketing_SubscriptionStatus_unsubscribed");
                }
                return I18n.I18n.Get("EvletroTicketing_SubscriptionStatus_subscribed");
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
                // Example: dd.MM.yy becomes dd.MM.yyyy, and the time is appended next.
                if (!dateTimePattern.Contains("yyyy") && dateTimePattern.Contains("yy"))
                {
                    dateTimePattern = dateTimePattern.Replace("yy", "yyyy");
                }
                dateTimePattern += " HH:mm";
                String purchasedAt = I18n.I18n.Get("EvletroTicketing_CreatedAt");
                // CreateDatetime must have a value, since reading Value on an empty nullable
                // throws InvalidOperationException; the stored time is treated as UTC.
                DateTime timeOfBuy = TimeZoneInfo.ConvertTimeFromUtc(this.Ticket.CreateDatetime.Value, AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_SystemTimeZone);
                return purchasedAt.Replace("{$}", timeOfBuy.ToString(dateTimePattern));
            }
        }

        public bool IsSeparatorVisible
        {
            get => this._isSeparatorVisible;
            set
            {
                this._isSeparatorVisible = value;
                this.OnPropertyChanged(nameof(this.IsSeparatorVisible));
            }
        }

        public String ValidFrom
        {
            get
            {
                if (this.Ticket == null)
                {
                    return "";
                }
                DateTimeFormatInfo dateTimeFormatInfo = (DateTimeFormatInfo)I18n.I18n.CULTURE.DateTimeFormat.Clone();
                string dateTimePattern = dateTimeFormatInfo.ShortDatePattern;
                if (!dateTimePattern.Contains("yyyy") && dateTimePattern.Contains("yy"))
                {
                    dateTimePattern = dateTimePattern.Replace("yy", "yyyy");
                }
                dateTimePattern += " HH:mm";
                String validFromString = I18n.I18n.Get("EvletroTicketing_validFrom");
                // AboFrom must have a value, as CreateDatetime must in PurchasedTime.
                DateTime validFromTime = TimeZoneInfo.ConvertTimeFromUtc(this.Ticket.AboFrom.Value, AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_SystemTimeZone);

                // The date fills {$} first; -oclock- is then filled when the pattern shows an hour
                // or minutes.
                validFromString = validFromString.Replace("{$}", validFromTime.ToString(dateTimePattern));
                if (dateTimePattern.Contains("H") || dateTimePattern.Contains("h") || dateTimePattern.Contains("mm"))
                {
                    validFromString = validFromString.Replace("-oclock-", I18n.I18n.Get("EvletroTicketing_OClock"));
                }
                else
                {
                    validFromString = validFromString.Replace("-oclock-", "");
                }

                return validFromString;
            }
        }

        public bool IsValidUntilVisible
        {
            // The end date is optional; a view can use this to hide the ValidUntil line.
            get => this.Ticket?.AboUntil != null;
        }

        public String ValidUntil
        {
            get
            {
                // The visibility check comes first, so AboUntil.Value below is read only when it
                // has a value.
                if (this.Ticket == null || !IsValidUntilVisible)
                {
                    return "";
                }
                DateTimeFormatInfo dateTimeFormatInfo = (DateTimeFormatInfo)I18n.I18n.CULTURE.DateTimeFormat.Clone();
                string dateTimePattern = dateTimeFormatInfo.ShortDatePattern;
                if (!dateTimePattern.Contains("yyyy") && dateTimePattern.Contains("yy"))
                {
                    dateTimePattern = dateTimePattern.Replace("yy", "yyyy");
                }
                dateTimePattern += " HH:mm";
                String validUntilString = I18n.I18n.Get("EvletroTicketing_validUntil");
                DateTime validUntilTime = TimeZoneInfo.ConvertTimeFromUtc(this.Ticket.AboUntil.Value, AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_SystemTimeZone);
                validUntilString = validUntilString.Replace("{$}", validUntilTime.ToString(dateTimePattern));
                if (dateTimePattern.Contains("H") || dateTimePattern.Contains("h") || dateTimePattern.Contains("mm"))
                {
                    validUntilString = validUntilString.Replace("-oclock-", I18n.I18n.Get("EvletroTicketing_OClock"));
                }
                else
                {
                    validUntilString = validUntilString.Replace("-oclock-", "");
                }
                
                return validUntilString;
            }
        }


        public ICommand CancelSubscriptionCommand
        {
            get
            {
                // A new command is built on each read; it sends the subscription ticket under the
                // TICKETS parameter.
                return new Command(
                    () =>
                    {
                        if (this.ViewModelListener != null)
                        {
                            EvletroCommand evletroCommand = new EvletroCommand(EvletroCommandAction.CANCEL_SUBSCRIPTION);
                            evletroCommand.SetParameter(EvletroCommandParameter.TICKETS, this.Ticket);
                            this.ViewModelListener.OnCommandTriggered(this, evletroCommand);
                        }
                    });
            }
        }
    }
}
