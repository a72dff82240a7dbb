/*
 * Builds a tappable settings row: a grid holding a title label, a subtitle label only when its
 * translation key resolves, and a ">" indicator in a second column when requested. Tapping the
 * row, or calling Open, runs the action given at construction and passes the row itself. The grid
 * exists only once GetView has run, so Hide, UnHide and IsHidden depend on an earlier GetView
 * call. Copy builds a fresh instance with the same keys, indicator flag and action, but none of
 * the built views. The value-related members report no change or do nothing here, and subclasses
 * can override them.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Views.Settings;
using Com.Evletro.Common.Extensions;
using Xamarin.Forms;

namespace Com.Evletro.Common.Views.Settings
{
	////////////////////
	/// contains a label thas can be clicked
	////////////////////
	public class SettingsClickableLabel : SettingsBaseClass, ISettingsType
	{
		private Grid _rootLayout;
		private Label _nameTitle;
		/// <summary>
		/// Stays null unless GetView found a translation for the subtitle key.
		/// </summary>
		public Label _nameSubtitle;
		private List<string> _texttitle;
		protected bool _showIndicatorLabel;
		protected Action<SettingsClickableLabel> _action;
		private Label _indicatorLabel;

		public virtual string Type { get { return ""; } }
		public virtual string DefaultValue { get { return null; } }
		/// <summary>
		/// Reads the grid from the last GetView call, so calling this before any GetView throws a
		/// NullReferenceException.
		/// </summary>
		public bool IsHidden { get { return !_rootLayout.IsVisible; } }

		public  SettingsClickableLabel(string textTitleKey, string textSubtitleKey, bool showIndicatorLabel = false, Action<SettingsClickableLabel> action = null)
		{
			_texttitle = new List<string>();
			// Each constructor builds the indicator, but GetView adds it to the grid only when
			// _showIndicatorLabel is true.
			_indicatorLabel = new Label
			{
				Text = ">",
				Style = Application.Current.Resources["LabelMediumStyle"] as Style,
				VerticalOptions = LayoutOptions.Center,
				Margin = EvletroThickness.Thickness(10, 0, 15, 0)
			};
			_textTitleKey = textTitleKey;
			_textSubtitleKey = textSubtitleKey;
			_showIndicatorLabel = showIndicatorLabel;
			_action = action;
		}

		/// <summary>
		/// C# picks this overload for a call with exactly two strings instead of the
		/// optional-parameter constructor above, so such rows keep _showIndicatorLabel false and
		/// _action null.
		/// </summary>
		public SettingsClickableLabel(string textTitleKey, string textSubtitleKey)
		{
			_texttitle = new List<string>();
			_indicatorLabel = new Label
			{
				Text = ">",
				Style = Application.Current.Resources["LabelMediumStyle"] as Style,
				VerticalOptions = LayoutOptions.Center,
				Margin = EvletroThickness.Thickness(10, 0, 15, 0)
			};
			_textTitleKey = textTitleKey;
			_textSubtitleKey = textSubtitleKey;
		}

		/// <summary>
		/// Copies the key, both translation keys, the indicator flag and the same action delegate;
		/// the copy's views are built by its own GetView call.
		/// </summary>
		public SettingsClickableLabel(SettingsClickableLabel inputClickableLabel)
		{
			_texttitle = new List<string>();
			_indicatorLabel = new Label
			{
				Text = ">",
				Style = Application.Current.Resources["LabelMediumStyle"] as Style,
				VerticalOptions = LayoutOptions.Center,
				Margin = EvletroThickness.Thickness(10, 0, 15, 0)
			};
			this.Key = inputClickableLabel.Key;
			_textTitleKey = inputClickableLabel._textTitleKey;
			_textSubtitleKey = inputClickableLabel._textSubtitleKey;
			_showIndicatorLabel = inputClickableLabel._showIndicatorLabel;
			_action = inputClickableLabel._action;
			_texttitle.Clear();
		}

		public virtual View GetView()
		{
			// Collects the title, the subtitle if present and the button-role word, each separated
			// by a space, e.g. "Title Subtitle " followed by the role text.
			string accessibilityLabel = "";
			_rootLayout = new Grid();
			_rootLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			// Column 0 sizes to the labels, and column 1 takes the remaining width for the
			// indicator.
			_rootLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			_rootLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var labelStackLayout = new StackLayout { VerticalOptions = LayoutOptions.Center };
			// Automation ids derive from Key, e.g. Key "Language" gives
			// "SettingsPage.Setting_Language" here and "SettingsPage.Setting_Language.Label.Title"
			// for the title.
			labelStackLayout.SetAutomationProperties("SettingsPage.Setting_" + this.Key);

			_nameTitle = new Label { Text = I18n.I18n.Get(_textTitleKey), VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.Start, HorizontalTextAlignment = TextAlignment.Start, Style = Application.Current.Resources["LabelMediumStyle"] as Style };
			_nameTitle.SetAutomationProperties("SettingsPage.Setting_" + this.Key + ".Label.Title");
			accessibilityLabel = accessibilityLabel + I18n.I18n.Get(_textTitleKey) + " ";
			labelStackLayout.Children.Add(_nameTitle);

			// A subtitle appears only when its key has a translation; otherwise the lone title
			// gets 12 units of padding above and below.
			if (I18n.I18n.Has(_textSubtitleKey))
			{
				_nameSubtitle = new Label { Text = I18n.I18n.Get(_textSubtitleKey), VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.Start, HorizontalTextAlignment = TextAlignment.Start, Style = Application.Current.Resources["LabelSmallStyle"] as Style };
				accessibilityLabel = accessibilityLabel + I18n.I18n.Get(_textSubtitleKey) + " ";
				_nameSubtitle.SetAutomationProperties("SettingsPage.Setting_" + this.Key + ".Label.Subtitle");
				labelStackLayout.Children.Add(_nameSubtitle);
			}
			else
			{
				labelStackLayout.Padding = new Thickness(0, 12, 0, 12);
			}

			// The recognizer sits on the whole grid, so a tap anywhere in the row fires OnTapped,
			// and each GetView call wires a new grid and recognizer.
			var tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.Tapped += OnTapped;
			_rootLayout.GestureRecognizers.Add(tapGestureRecognizer);

			_rootLayout.Children.Add(labelStackLayout, 0, 0);
			if (_showIndicatorLabel)
			{
				_rootLayout.Children.Add(_indicatorLabel, 1, 0);
			}

			accessibilityLabel += I18n.I18n.Get("Accessibility_Role_Button");
			_rootLayout.SetAutomationProperties(null, accessibilityLabel);

			return _rootLayout;
		}

		protected virtual void OnTapped(object sender, EventArgs e)
		{
			// A row built without an action ignores taps.
			_action?.Invoke(this);
		}

		public void Open()
		{
			// Open passes null event arguments, so an override of OnTapped must not rely on e.
			OnTapped(this, null);
		}

		public virtual ISettingsType Copy()
		{
			// A subclass that does not override Copy gets back a plain SettingsClickableLabel, not
			// its own type.
			return new SettingsClickableLabel(this);
		}

		/// <summary>
		/// Reports no changed value; GetChangedSettingAsStringList likewise returns an empty list.
		/// </summary>
		public virtual string GetChangedSettingAsString(bool ignoreEfaSetting, List<string> appSettingsWhiteList)
		{
			return null;
		}

		public virtual void SetToUncheckedValue()
		{
			return;
		}

		public virtual void SetToDefaultValue()
		{
			return;
		}

		/// <summary>
		/// Hide and UnHide act only on the grid from the most recent GetView call.
		/// </summary>
		public void Hide()
		{
			_rootLayout.IsVisible = false;
		}

		public void UnHide()
		{
			_rootLayout.IsVisible = true;
		}

		public virtual List<string> GetChangedSettingAsStringList(bool ignoreEfaSettings, List<string> appSettingsWhiteList)
		{
			return new List<string>();
		}
	}
}
