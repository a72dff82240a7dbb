/*
 * Builds a settings page where several entries can be selected under one settings key. Title and
 * summary texts come from I18n keys built from that key. A list of entries is first turned into a
 * dictionary, and the dictionary form then drives layout. A controller created per page owns the
 * selection view and its persistence. Optional buttons forward to that controller. Leaving the
 * page saves the selection to preferences and, when the app config flag is set, for the map.
 */
using System.Collections.Generic;
using Com.Evletro.Common.Accessibility;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Controller.Page;
using Com.Evletro.Companion.Efa.Views.Settings;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Template.Page
{
	public class SettingsMultiSelectionPage : EvletroContentPage
	{
		private SettingsMultiSelectionPageController _settingsMultiSelectionPageController;
		private string _prefix;

		private string _key;
		private bool _showSelectionButton;
		private bool _showSaveSelectionForMapButton;

		private Grid _contentLayout;
		private Grid _rootLayout;

		private SettingsButton _saveSelectionForMapButton;
		private SettingsButton _toggleAll;

		public SettingsMultiSelectionPage(string key, List<string> entries, string prefix, bool showSelectionButton = true, bool showSaveSelectionForMapButton = false)
		{
			_prefix = prefix;
			_key = key;
			_showSelectionButton = showSelectionButton;
			_showSaveSelectionForMapButton = showSaveSelectionForMapButton;
			Init(entries);
		}

		/// <summary>
		/// In this overload _prefix stays unset, and the dictionary is passed on as given.
		/// </summary>
		public SettingsMultiSelectionPage(string key, Dictionary<string, string> entries, bool showSelectionButton = true, bool showSaveSelectionForMapButton = false)
		{
			_key = key;
			_showSelectionButton = showSelectionButton;
			_showSaveSelectionForMapButton = showSaveSelectionForMapButton;
			Init(entries);
		}

		/// <summary>
		/// Each entry maps to the prefix, a space and the entry, so prefix "Mode" and entry "Bus"
		/// give "Bus" → "Mode Bus". A duplicate entry makes Dictionary.Add throw ArgumentException.
		/// </summary>
		void Init(List<string> entries)
		{
			Dictionary<string, string> entriesDictionary = new Dictionary<string, string>();
			foreach (string entry in entries)
			{
				entriesDictionary.Add(entry, _prefix + " " + entry);
			}

			Init(entriesDictionary);
		}

		private void Init(Dictionary<string, string> entries)
		{
			Title = I18n.Get("Settings_" + _key + "_Title");

			_settingsMultiSelectionPageController = new SettingsMultiSelectionPageController(_key);

			// With zero or one entry the select/deselect-all button is dropped. This must run
			// before InitLayout, which reads _showSelectionButton to decide whether to create it.
			if (entries.Count <= 1)
			{
				_showSelectionButton = false;
			}

			InitLayout();

			_settingsMultiSelectionPageController.AddEntries(entries);
			// Children.Add without coordinates keeps the controller's view at the grid's default
			// row 0, column 0.
			_contentLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			_contentLayout.Children.Add(_settingsMultiSelectionPageController.SettingsMultiSelectionView);
		}


		/// <summary>
		/// Root rows hold, in order, the summary, the map button, the toggle button and the content
		/// grid. The first three are Auto, so a row whose button was not created takes no height.
		/// The last row is Star and fills the remaining space.
		/// </summary>
		public virtual void InitLayout()
		{
			_rootLayout = new Grid
			{
				VerticalOptions = LayoutOptions.FillAndExpand,

				RowDefinitions =
				{
					new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)},
					new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)},
					new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)},
					new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
				},
				ColumnDefinitions =
				{
					new ColumnDefinition {Width = GridLength.Auto}
				},

				BackgroundColor = Color.White
			};

			Label SummaryLabel = new Label
			{
				Text = I18n.Get("Settings_" + _key + "_Summary"),
				Margin = EvletroThickness.Thickness(10, 1, 10, 0)
			};

			// The summary label is hidden when the I18n lookup yields null or an empty string.
			if (string.IsNullOrEmpty(SummaryLabel.Text))
			{
				SummaryLabel.IsVisible = false;
			}

			// The explicit map button is offered only when the config flag is off. When the flag
			// is on, OnDisappearing saves the selection for the map anyway.
			if (_showSaveSelectionForMapButton && !AppConfig.Instance.Map_UseSettingsForModesharerMapFilter)
			{
				_saveSelectionForMapButton = new SettingsButton(I18n.Get("Settings_UseProvidersForMapButton"), null,
					() => { _settingsMultiSelectionPageController.SaveSelectionForMap(); });
			}

			if (_showSelectionButton)
			{
				_toggleAll = new SettingsButton(I18n.Get("Settings_MultiSelection_SelectAll_Or_DeselectAll"), null, () =>
				{
					_settingsMultiSelectionPageController.ToggleAll();
				});
			}

			_contentLayout = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				RowSpacing = 0,
				ColumnSpacing = 0,
				Margin = EvletroThickness.Thickness(10, 10, 10, 0),
			};

			_contentLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

			_rootLayout.Children.Add(SummaryLabel, 0, 0);

			if (_saveSelectionForMapButton != null)
			{
				_rootLayout.Children.Add(_saveSelectionForMapButton.GetView(), 0, 1);
			}

			if(_toggleAll != null)
			{
				_rootLayout.Children.Add(_toggleAll.GetView(), 0, 2);
			}

			_rootLayout.Children.Add(_contentLayout, 0, 3);

			Content = _rootLayout;
		}

		/// <summary>
		/// Preferences are written every time the page disappears. The map copy is also written on
		/// every disappearance while the config flag is set.
		/// </summary>
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			_settingsMultiSelectionPageController.SaveSelectedSettingsStringToPreferences();

			if (AppConfig.Instance.Map_UseSettingsForModesharerMapFilter)
			{
				_settingsMultiSelectionPageController.SaveSelectionForMap();
			}
		}
	}
}
