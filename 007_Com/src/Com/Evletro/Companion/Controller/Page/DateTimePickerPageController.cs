/*
 * Holds two change flags for the date and time picker page and writes the chosen travel time to
 * GlobalDataManager under the "DateTimeSetting" key. The value written is either a given setting
 * or a new one built from the departure flag. Each save overwrites the previous value, so only the
 * latest one is kept. The lifecycle overrides do nothing.
 */
using Com.Evletro.Common.Efa.Content;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Companion.Controller.Page
{
    public class DateTimePickerPageController : PageController
    {

        /// <summary>
        /// Plain stored flags: this controller neither sets nor reads them itself.
        /// </summary>
        private bool _dateTimeHasChanged;
        public bool DateTimeHasChanged
        {
            get
            {
                return this._dateTimeHasChanged;
            }
            set
            {
                this._dateTimeHasChanged = value;
            }
        }

        private bool _isDepartHasChanged;
        public bool IsDepartHasChanged
        {
            get
            {
                return this._isDepartHasChanged;
            }
            set
            {
                this._isDepartHasChanged = value;
            }
        }

        /// <summary>
        /// Stores the current date time settings as desired travel time.  
        /// </summary>
        public void SaveCurrentDateTimeSetting(DateTimeSetting dts)
        {
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("DateTimeSetting", dts);
        }

        /// <summary>
        /// Saves current date as desired travel time.  
        /// </summary>
        public void SaveNowAsDateTimeSetting(bool isDeparture)
        {
            // Only the departure or arrival choice is passed in. Whatever time the setting holds
            // comes from DateTimeSetting itself.
            DateTimeSetting now = new DateTimeSetting(isDeparture);
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("DateTimeSetting", now);
        }

        public override void Resume()
        {
           
        }
        public override void Pause()
        {
            
        }

        public override void TearDown()
        {
            
        }
    }
}
