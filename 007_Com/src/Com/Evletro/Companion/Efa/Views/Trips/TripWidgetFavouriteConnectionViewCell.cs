/*
 * List cell whose content comes from FavouriteConnectionView.CreateInstance in the
 * Evletro.Companion.Efa.Views.Trips namespace. CreateInstance here builds whatever type
 * TEMPLATE_TYPE holds, which must derive from this cell and have a public parameterless
 * constructor.
 */
using System;
using Evletro.Companion.Efa.Views.Trips;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Trips
{
    public class TripWidgetFavouriteConnectionViewCell : ViewCell
    {
        public static Type TEMPLATE_TYPE = typeof(TripWidgetFavouriteConnectionViewCell);

        public static TripWidgetFavouriteConnectionViewCell CreateInstance()
        {
            return (TripWidgetFavouriteConnectionViewCell)Activator.CreateInstance(TEMPLATE_TYPE);
        }

        public TripWidgetFavouriteConnectionViewCell()
        {
            this.View = FavouriteConnectionView.CreateInstance();
        }
    }
}
