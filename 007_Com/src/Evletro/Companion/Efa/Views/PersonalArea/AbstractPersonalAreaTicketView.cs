/*
 * Abstract Grid base whose CreateInstance builds whatever subclass TEMPLATE_TYPE holds; that field
 * starts null, so it must be set to a concrete type with a parameterless constructor first.
 */
using System;
using Xamarin.Forms;

namespace Evletro.Companion.Efa.Views.PersonalArea
{
    public abstract class AbstractPersonalAreaTicketView : Grid
    {
        public static Type TEMPLATE_TYPE;

        public static AbstractPersonalAreaTicketView CreateInstance()
        {
            return (AbstractPersonalAreaTicketView) Activator.CreateInstance(TEMPLATE_TYPE);
        }

        protected AbstractPersonalAreaTicketView()
        {
        }

        public abstract void Refresh();
    }
}
