/*
 * Presents one Ticket as a list row: a display name, price text, additional text, purchase button
 * visibility and a purchase command. The constructor subscribes to the ticket's PropertyChanged.
 * Ticket_PropertyChanged turns Purchasable and TouchedZones changes into notifications for the
 * properties that depend on them, and the finalizer unsubscribes. CreateInstance builds each
 * instance through TEMPLATE_TYPE, so assigning a subclass type there changes what every later call
 * returns.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util;
using Xamarin.Forms;

namespace Com.Evletro.Common.ViewModels.Ticketing
{
    public class TicketViewModel : ViewModel
    {
        public static TicketViewModel CreateInstance(Ticket ticket)
        {
            // Activator needs a public constructor on TEMPLATE_TYPE that takes a single Ticket.
            // The cast requires that type to be a TicketViewModel.
            return (TicketViewModel)Activator.CreateInstance(TEMPLATE_TYPE, new object[] { ticket });
        }

        protected Ticket _ticket;
        protected ICommand _purchaseButtonClickCommand;
        /// <summary>
        /// Set while ShowProduct runs, so a second execution during that call does nothing.
        /// </summary>
        private bool _lock;
        /// <summary>
        /// Backing field for IsAdditionalTextLabelVisible. AdditionalText sets it directly, which
        /// raises no notification.
        /// </summary>
        bool isAdditionalTextLabelVisible;

        public TicketViewModel(Ticket ticket)
        {
            _ticket = ticket;
            // The ticket must not be null, because it is dereferenced here and by every property.
            _ticket.PropertyChanged += Ticket_PropertyChanged;
        }

        ~TicketViewModel()
        {
            if (_ticket != null)
            {
                _ticket.PropertyChanged -= Ticket_PropertyChanged;
            }
        }

        protected virtual void Ticket_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Purchasable drives both ShowPurchaseButton and IsVisible, so both are notified.
            if ("Purchasable".Equals(e.PropertyName))
            {
                OnPropertyChanged("ShowPurchaseButton");
                OnPropertyChanged("IsVisible");
            }
            else if ("TouchedZones".Equals(e.PropertyName))
            {
                OnPropertyChanged("TicketPrice");
            }
        }

        /// <summary>
        /// Static and writable. It is read on each CreateInstance call, so a change affects only
        /// instances created afterwards.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(TicketViewModel);

        public virtual ICommand PurchaseButtonClickCommand
        {
            get
            {
                if (_purchaseButtonClickCommand == null)
                {
                    // Created once on first access and cached, so bindings share one Command.
                    _purchaseButtonClickCommand = new Command(() =>
                    {
                        if (!_lock)
                        {
                            _lock = true;
                            if (AppConfig.Instance.TicketingManager != null)
                            {
                                AppConfig.Instance.TicketingManager.ShowProduct(_ticket,null);
                            }
                            _lock = false;
                        }
                    });
                }
                return _purchaseButtonClickCommand;
            }
        }

        public virtual string TicketName
        {
            get
            {
                // The ticket name is used as a translation key when I18n knows it; otherwise the
                // raw name is shown.
                if (I18n.I18n.Has(_ticket.Name))
                {
                    return I18n.I18n.Get(_ticket.Name, null);
                }
                else
                {
                    return _ticket.Name;
                }
            }
        }

        public virtual string TicketPrice
        {
            get
            {
                String fare = _ticket.FormattedFare;

                // Only the nullness of the configured zones name is checked, not its value.
                // Example: fare "2,50 €", key "SINGLE_TICKET", TouchedZones 3 gives "2,50 € (3)".
                if (AppConfig.Instance.Ticket_TouchedZonesName != null && _ticket.Key.Equals("SINGLE_TICKET"))
                {
                    fare = fare + " (" + _ticket.TouchedZones + ")";
                }

                return fare;
            }
        }

        public bool IsAdditionalTextLabelVisible
        {
            get
            {
                return isAdditionalTextLabelVisible;
            }

            set
            {
                // The event below is raised even when the value is unchanged.
                if (isAdditionalTextLabelVisible != value)
                {
                    isAdditionalTextLabelVisible = value;
                }
                OnPropertyChanged("IsAdditionalTextLabelVisible");
            }
        }

        public virtual string AdditionalText
        {
            get
            {
                // Looks for the "Zusatztext" attribute. A non-empty value is returned and marks
                // the label visible. An empty value or a missing key yields an empty string.
                foreach (var key in _ticket.Attributes.Keys)
                {
                    if (key.Equals("Zusatztext"))
                    {
                        if (!String.IsNullOrEmpty(_ticket.Attributes[key]))
                        {
                            isAdditionalTextLabelVisible = true;
                            return _ticket.Attributes[key];
                        }
                        return "";
                    }
                }
                return string.Empty;
            }
        }

        public virtual bool ShowPurchaseButton
        {
            get
            {
                return _ticket.Purchasable;
            }
        }

        public virtual bool IsVisible
        {
            get
            {
                // The config flag shows every ticket; otherwise only purchasable tickets are
                // visible.
                if (AppConfig.Instance.TicketListView_ShowNonPurchasableTickets)
                {
                    return true;
                }

                return _ticket.Purchasable;
            }
        }

        public String AccessibilityName
        {
            get
            {
                // Reading AdditionalText here can also set the label visibility flag as a side
                // effect.
                return TicketName + "  " + TicketPrice + "  " + AdditionalText;
            }
        }
    }
}
