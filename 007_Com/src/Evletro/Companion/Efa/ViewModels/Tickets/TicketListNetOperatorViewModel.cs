/*
 * Exposes the tariff net operator of one Trip to a ticket list row: whether one exists, its name
 * as blue underlined text, and a command that opens its Url. All three ask NetOperatorManager for
 * each read or run. The name and command read GetTariffNetOperator(...).Name and .Url with no null
 * check of their own.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Views;
using System;
using Com.Evletro.Common.ViewModels;
using Xamarin.Forms;
using Com.Evletro.Common.Util;
using System.Windows.Input;

namespace Evletro.Companion.Efa.ViewModels.Tickets
{
    public class TicketListNetOperatorViewModel : ViewModel
    {
        /// <summary>
        /// Writable so CreateInstance can build a derived type instead; that type needs a public
        /// constructor taking one Trip.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(TicketListNetOperatorViewModel);

        protected Trip _trip;

        public static TicketListNetOperatorViewModel CreateInstance(Trip trip)
        {
            Type type = TEMPLATE_TYPE;
            return (TicketListNetOperatorViewModel)Activator.CreateInstance(type, new object[] { trip });
        }

        public TicketListNetOperatorViewModel(Trip trip)
            : base()
        {
            this._trip = trip;
        }

        public bool NetOperatorViewVisibility
        {
            get
            {
                return NetOperatorManager.Instance.HasTariffNetOperator(this._trip);
            }
        }

        public virtual FormattedString NetOperatorName
        {
            get
            {
                return new FormattedString
                {
                    Spans =
                    {
                        new Span
                        {
                            Text = NetOperatorManager.Instance.GetTariffNetOperator(this._trip).Name,
                            TextColor = Color.Blue,
                            TextDecorations = TextDecorations.Underline
                        }
                    }
                };
            }
        }

        public ICommand NetOperatorNameOnClickCommand
        {
            get
            {
                // A new Command is returned on each read, and the operator is looked up only when
                // the command runs. A Url that is not an absolute URI makes the Uri constructor
                // throw before Device.OpenUri is reached.
                return new Command(() =>
                {
                    Device.OpenUri(new Uri(NetOperatorManager.Instance.GetTariffNetOperator(this._trip).Url));
                });
            }
        }
    }
}
