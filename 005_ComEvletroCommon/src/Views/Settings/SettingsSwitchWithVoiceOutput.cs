/*
 * Extends the settings switch so that turning it on also queues a spoken, localized confirmation
 * through TextToSpeechManager.
 */
using System;
using Com.Evletro.Common.Efa.Views.Settings;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Xamarin.Forms;

namespace Com.Evletro.Common.Views.Settings
{
    public class SettingsSwitchWithVoiceOutput : SettingsSwitch
    {
        public SettingsSwitchWithVoiceOutput(string key, string type, bool defaultValue, string checkedValue, string uncheckedValue) : base(key, type, defaultValue, checkedValue, uncheckedValue)
        {
        }

        public SettingsSwitchWithVoiceOutput(SettingsSwitchWithVoiceOutput settingsSwitchWithVoiceOutput) : base(settingsSwitchWithVoiceOutput.Key, settingsSwitchWithVoiceOutput.Type, settingsSwitchWithVoiceOutput.DefaultValueAsBool, settingsSwitchWithVoiceOutput.CheckedValue, settingsSwitchWithVoiceOutput.UncheckedValue)
        {
        }

        protected override void Switch_ToggledAsync(object sender, ToggledEventArgs e)
        {
            // The base handling runs first. Speech is queued only when the new value is on; for
            // Key Sound the text comes from Sound_Enabled, and turning the switch off says
            // nothing.
            base.Switch_ToggledAsync(sender, e);
            if (e.Value)
            {
                TextToSpeechParameter parameter = new TextToSpeechParameter
                {
                    TextToSpeech = I18n.I18n.Get(Key + "_Enabled"),
                    GUID = Guid.NewGuid()
                };
                TextToSpeechManager.Instance.AddParamertersToQueue(parameter);
            }
        }

        /// <summary>
        /// Copy goes through the copy constructor, which rebuilds the switch from the source's key,
        /// type, default, checked and unchecked values.
        /// </summary>
        public override Efa.Views.Settings.ISettingsType Copy()
        {
            return new SettingsSwitchWithVoiceOutput(this);
        }
    }
}
