/*
 * Departure widget variant whose Currentposition has a new DepartureHelper, bound to this
 * instance, look up stops near a given Odv.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Content;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views.Settings;
using Com.Evletro.Companion.Controller.Page;
using Com.Evletro.Companion.Util;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Evletro.Companion.Widget;

namespace Com.Evletro.Companion.Droid.Widget
{
    public class WidgetCurrentPosition : CompanionDepartureWidget, IWidgetCurrentPosition
    {
        public void Currentposition (Odv odv)
        {
            
            // A new helper replaces any earlier one on every call, and 1000 and 5 are passed
            // through unchanged.
            _departureHelper = new DepartureHelper (this);            
            _departureHelper.DetermineNearbyStops (odv, 1000, 5);
          
        }

        /// <summary>
        /// Empty override: nothing runs here and the base implementation is not called.
        /// </summary>
        protected override void InitAppConfigIfNecessary (Context context)
        {

        }


    }
}
