/*
 * Gives a transparent Grid whose created type can be swapped: CreateInstance builds whatever
 * TEMPLATE_TYPE holds, and the constructor calls the overridable InitLayout.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evletro.Companion.Efa.Views.Tickets
{
    public class ExternalTicketView : Grid
    {
		public static Type TEMPLATE_TYPE = typeof(ExternalTicketView);

		public static ExternalTicketView CreateInstance()
		{
			return (ExternalTicketView)Activator.CreateInstance(TEMPLATE_TYPE);
		}

		public ExternalTicketView()
        {
			InitLayout();
        }

		public virtual void InitLayout()
		{
			BackgroundColor = Color.Transparent;
		}
    }
}
