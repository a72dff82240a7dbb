/*
 * Date picker that also stores a combined date and time, replaced only by SetCurrentDate, which
 * then raises DateSet with the new value.
 */
using System;
using Xamarin.Forms;

namespace Com.Evletro.Common.Views
{
    public class EvletroDateTimePicker : DatePicker
    {
        public event EventHandler<DateChangedEventArgs> DateSelected;
        public event EventHandler<DateTime> DateSet;

        /// <summary>
        /// Holds the creation time until SetCurrentDate replaces it.
        /// </summary>
        public DateTime CombinedDateTime { get; private set; } = DateTime.Now;


        public EvletroDateTimePicker()
        {
        }

        public void SetCurrentDate(DateTime dt)
        {

            CombinedDateTime = dt;
            this.DateSet?.Invoke(this, dt);
        }
    }
}
