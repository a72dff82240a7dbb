using System.Collections.Generic;
using Xamarin.Forms;

namespace Com.Evletro.Common.Efa.Views.Settings
{
    /**
     * 
     * Interface describing a setting type.
      */
    public interface ISettingsType
    {

        string Key { get;  }
        string Type { get; }
        string DefaultValue { get; }

        /// <summary>
        /// Hidden settings can be switched with Hide and UnHide without being removed.
        /// </summary>
        bool IsHidden { get; }

        /** Copies this element including all its child elements recursively. */
        ISettingsType Copy();

        View GetView();

        /** Called, when the view is added to a Dialog. */
        void Open();

        /** Called, when the reset button is pressed. Must reset internal values and the representative view. */
        void SetToDefaultValue();

        /** Called, when the unchecked button is pressed. Must reset internal values and the representative view. */
        void SetToUncheckedValue();

        void Hide();

        void UnHide();

        /// <summary>
        /// ignoreEfaSetting skips EFA settings. appSettingsWhiteList limits which app settings are
        /// included.
        /// </summary>
        string GetChangedSettingAsString(bool ignoreEfaSetting, List<string> appSettingsWhiteList);

        /**
         * Retrieves a list of Strings representing this {@link ISettingsType}'s current value and all its optional
         * subtypes current values. Must be called on the main thread.
         */
        List<string> GetChangedSettingAsStringList(bool ignoreEfaSetting, List<string> appSettingsWhiteList);

        /// <summary>
        /// Settings that depend on this one's value, for example to hide or reset along with it.
        /// </summary>
        List<ISettingsType> DependentSettingsList { get; set; }
    }
}
