/*
 * A settings picker stored under the "OpeningPage" key in the Keys.App group; Copy duplicates it
 * through the copy constructor.
 */
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Views.Settings;
using Com.Evletro.Common.Util;

namespace Evletro.Companion.Efa.Views.Settings
{
    public class SettingsPickerOpeningPages : Com.Evletro.Common.Views.Settings.SettingsPicker
    {
        /// <summary>
        /// Passes the source's options list and default value to the base constructor under the
        /// same key and group.
        /// </summary>
        public SettingsPickerOpeningPages(SettingsPickerOpeningPages inputPicker) : base("OpeningPage", Keys.App,
            inputPicker._optionsList, inputPicker._defaultValue)
        {
        }

        public SettingsPickerOpeningPages(List<string> inputOptions, string defaultValue) : base("OpeningPage", Keys.App,
            inputOptions, defaultValue)
        {
        }

        public override ISettingsType Copy()
        {
            // Returns the concrete type so the copy keeps this picker's key and group.
            return new SettingsPickerOpeningPages(this);
        }
    }
}
