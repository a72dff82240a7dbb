/*
 * Holds the key, title and subtitle translation keys, active flag, type string and
 * dependent-settings list that settings rows share.
 */
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Views.Settings;

namespace Com.Evletro.Common.Views.Settings
{
	public class SettingsBaseClass
	{
		public string Key { get; set; } = "";
		protected bool _isActive;
		protected string _textTitleKey;
		protected string _textSubtitleKey;
		protected string _type;
		public List<ISettingsType> DependentSettingsList { get; set; } 
	}
}
