/*
 * Creates the ticket-holder option view by reflection from the public static TEMPLATE_TYPE, so
 * assigning another type there before calling CreateInstance changes which view is built.
 */
using System;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using Xamarin.Forms;
using static Com.Evletro.Common.Efa.EvletroTicketing.Views.CustomOptions.AbstractEvletroTicketingCustomOptionView;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Views.CustomOptions
{
    public class EvletroTicketingTicketHolderCustomOptionView
    {
        public static Type TEMPLATE_TYPE = typeof(EvletroTicketingUICTicketHolderCustomOptionView);

        public static AbstractEvletroTicketingCustomOptionView CreateInstance(EvletroTicketingCustomOption customOption, EventHandler<EvletroTicketingCustomOptionViewArgs> onValueChangedHandler = null)
        {
            // The type must derive from AbstractEvletroTicketingCustomOptionView and have a
            // constructor that takes the option and the handler.
            return (AbstractEvletroTicketingCustomOptionView)System.Activator.CreateInstance(TEMPLATE_TYPE, new object[] { customOption, onValueChangedHandler });
        }
    }
}
