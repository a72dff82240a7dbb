/*
 * Backs one entry of a product overview list, reading name, price and short description from the
 * parent product given to the constructor. A tap sends ITEM_SELECTED with the product to
 * ViewModelListener. PriceText and AccessibilityText build display strings from translation
 * templates.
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
    public class EvletroTicketingProductOverviewViewModel : ViewModel
    {

        /// <summary>
        /// TEMPLATE_TYPE must name this class or a subclass with a public constructor taking one
        /// parent product.
        /// </summary>
        public static EvletroTicketingProductOverviewViewModel CreateInstance(EvletroTicketingParentProduct product)
        {
            return (EvletroTicketingProductOverviewViewModel)Activator.CreateInstance(TEMPLATE_TYPE, product);
        }

        public static Type TEMPLATE_TYPE = typeof(EvletroTicketingProductOverviewViewModel);

        /// <summary>
        /// Protected so that subclasses built through TEMPLATE_TYPE can read the product.
        /// </summary>
        protected EvletroTicketingParentProduct _product;


        private Command _viewClickedCommand;

        public ICommand ViewClickCommand
        {
            get
            {
                if(_viewClickedCommand == null)
                {
                    // Built on first read and reused afterwards.
                    _viewClickedCommand = new Command(
                        () =>
                        {
                            if(ViewModelListener != null)
                            {
                                EvletroCommand command = new EvletroCommand(EvletroCommandAction.ITEM_SELECTED);
                                command.SetParameter(EvletroCommandParameter.PRODUCT, _product);
                                ViewModelListener.OnCommandTriggered(this, command);
                            }
                        });
                }

                return _viewClickedCommand;
            }
        }


        private bool _isSeparatorVisible = true;

        public EvletroTicketingProductOverviewViewModel(EvletroTicketingParentProduct product)
        {
            _product = product;
        }

        public string FormattedPrice
        {
            // Uses the configured ticket currency culture, not the UI culture.
            get => _product.Price.ToString("c", new CultureInfo(AppConfig.Instance.Ticket_CurrencyCulture));
        }

        public string AccessibilityText
        {
            get
            {
                // Fills -name- and -price-; the price is the full PriceText, so it may include the
                // overview wording. The -description token is replaced only when ShortDescription
                // is not null; otherwise it stays in the text.
                String aT = I18n.I18n.Get("Accessibility_Ticketing_ProductOverviewTemplate").Replace("-name-", Name).Replace("-price-", PriceText);
                if(ShortDescription != null)
                {
                    aT = aT.Replace("-description", ShortDescription);
                }
                return aT;
            }
        }

        public String Name
        {
            get => _product.Name;
        }

        public virtual bool IsPriceVisible
        {
            get => true;
        }

        public string PriceText
        {
            get
            {
                // Products whose SKU starts with DE-T show the bare price; all others put it into
                // the EvletroTicketing_PriceOverview template at -price-.
                if (_product.SKU.StartsWith("DE-T")) {
                    return FormattedPrice;
                }
                else {
                    return I18n.I18n.Get("EvletroTicketing_PriceOverview").Replace("-price-", FormattedPrice);
                }
            }
        }


        public bool IsSeparatorVisible
        {
            get => _isSeparatorVisible;
            set
            {
                _isSeparatorVisible = value;
                OnPropertyChanged(nameof(IsSeparatorVisible));
            }
        }

        public String ShortDescription
        {
            get => _product.ShortDescription;
        }
    }
}
