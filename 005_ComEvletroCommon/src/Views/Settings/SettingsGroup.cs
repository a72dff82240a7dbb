/*
 * Renders a titled group of settings rows in a mode named by the Mode string. "listMode" stacks a
 * header above the rows, "hierarchicalMode" returns only the header, and any other mode yields
 * null. The header shows the translated, upper-cased title, an optional reset icon and, when a
 * "<title>_Subtitle" translation exists and is non-empty, a second-line subtitle. Rows come from
 * the subsettings list, which the copy constructor leaves null until SetSubsettings supplies one.
 * Confirming the reset dialog calls SetToDefaultValue on every row.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Views.Settings;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util.Helpers;
using Xamarin.Forms;
using Com.Evletro.Common.Extensions;

namespace Com.Evletro.Common.Views.Settings
{
	// reusable view for settings group (master/detail view)
	public class SettingsGroup : ISettingsGroup
	{
		public string Title { get; set; }
		public string Mode { get; set; }

		private bool _showResetButton;
		private bool _showHeaderView;
		private string _subTitle;
		/// <summary>
		/// May be null, e.g. after the copy constructor; GetSettingsGroupDetail then returns null
		/// and no rows appear.
		/// </summary>
		private List<ISettingsType> _subsettings;

		public SettingsGroup(string title, string mode, List<ISettingsType> subsettings, bool showResetButton = true, bool showHeaderView = true)
		{
			this.Title = title;
			this.Mode = mode;
			_showResetButton = showResetButton;
			_showHeaderView = showHeaderView;
			_subsettings = subsettings;
			// For title "Display" the subtitle key becomes "Display_Subtitle", which
			// GetSettingsGroupMaster looks up.
			_subTitle = title + "_Subtitle";
		}

		public SettingsGroup(SettingsGroup inputSettingsGroup)
		{
			this.Title = inputSettingsGroup.Title;
			this.Mode = inputSettingsGroup.Mode;
			_showResetButton = inputSettingsGroup._showResetButton;
			_showHeaderView = inputSettingsGroup._showHeaderView;
			// Rows are not carried over; the copy shows no detail rows until SetSubsettings is
			// called.
			_subsettings = null;
			_subTitle = inputSettingsGroup._subTitle;
		}

		public View GetView()
		{
			// Mode must be non-null here, because Equals is called on it.
			if (Mode.Equals("listMode"))
			{
				var mainStackLayout = new StackLayout();
				if (_showHeaderView)
				{
					var headerGridView = GetSettingsGroupMaster();
					mainStackLayout.Children.Add(headerGridView);
				}
				var detailView = GetSettingsGroupDetail();
				// A null detail view happens when there are no subsettings, leaving only the
				// header in the stack.
				if (detailView != null)
				{
					mainStackLayout.Children.Add(detailView);
				}
				return mainStackLayout;
			}
			if (Mode.Equals("hierarchicalMode"))
			{
				return GetSettingsGroupMaster();
			}
			return null;
		}

		private View GetSettingsGroupMaster()
		{
			// A Grid with one star column and a fixed height of 60; the reset icon adds an
			// auto-width column 1, and the subtitle goes in row 1.
			var stackLayout = new Grid { Margin = EvletroThickness.Thickness(0, 0, 0, 4) };
			stackLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			stackLayout.BackgroundColor = (Color)Application.Current.Resources["SettingsHeaderBackgroundColor"];
			stackLayout.HeightRequest = 60.0;

			var settingsGroupNameLabel = new Label { Text = I18n.I18n.Get(Title).ToUpper(), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start, HorizontalTextAlignment = TextAlignment.Start, Style = Application.Current.Resources["LabelMediumStyle"] as Style, TextColor = (Color)Application.Current.Resources["SettingsHeaderTitleColor"], Margin = EvletroThickness.Thickness(10, 0, 0, 0) };
			settingsGroupNameLabel.SetAutomationProperties("SettingsPage.SettingsGroup_" + Title + ".Label.Title");
			// The header is put in the accessibility tree with the translated
			// "Accessibility_Header" text as help text.
			settingsGroupNameLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
			settingsGroupNameLabel.SetValue(AutomationProperties.HelpTextProperty, I18n.I18n.Get("Accessibility_Header"));
			stackLayout.Children.Add(settingsGroupNameLabel, 0, 0);

			if (_showResetButton)
			{
				stackLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				var resetButtonImageSource = ImageHelper.GetImageSource("settings_reset_group", false);
				var resetImage = new Image { HeightRequest = 25.0, WidthRequest = 25.0, Source = resetButtonImageSource };
				resetImage.SetAutomationProperties("SettingsPage.SettingsGroup_" + Title + ".Image.Reset");
				var resetView = new ContentView { HeightRequest = 25.0, WidthRequest = 25.0, Content = resetImage, VerticalOptions = LayoutOptions.Center, Margin = EvletroThickness.Thickness(0, 0, 15, 0) };
				// The "-groupname-" placeholder in the translated template is replaced by the
				// translated group title.
				resetView.SetAutomationProperties(null, I18n.I18n.Get("Accessibility_Settings_ResetGroup").Replace("-groupname-", I18n.I18n.Get(Title)));
				resetView.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
				TapGestureRecognizer tapResetGestureRecognizer = new TapGestureRecognizer();
				tapResetGestureRecognizer.Tapped += OnButtonClicked;
				resetView.GestureRecognizers.Add(tapResetGestureRecognizer);
				stackLayout.Children.Add(resetView, 1, 0);
			}

			// The subtitle needs both an existing key and a non-empty translation; a key that
			// translates to an empty string adds nothing and no top padding.
			if (I18n.I18n.Has(_subTitle))
			{
				if (!string.IsNullOrEmpty(I18n.I18n.Get(_subTitle)))
				{
					stackLayout.Padding = new Thickness(0, 5, 0, 0);
					var subSettingTitleLabel = new Label { Text = I18n.I18n.Get(_subTitle), Margin = EvletroThickness.Thickness(10, 0, 0, 0), Style = Application.Current.Resources["LabelSmallStyle"] as Style, HorizontalOptions = LayoutOptions.Start, HorizontalTextAlignment = TextAlignment.Start };
					subSettingTitleLabel.SetAutomationProperties("SettingsPage.SettingsGroup_" + _subTitle + ".Label.Subtitle");
					stackLayout.Children.Add(subSettingTitleLabel, 0, 1);
				}
			}

			return stackLayout;
		}

		public View GetSettingsGroupDetail()
		{
			// Both languages are read before the null check but are used only for the iOS
			// "UseAnalytics" margin.
			var deviceLanguage = DependencyService.Get<ILocale>().GetDeviceLanguage();
			var selectedLanguage = I18n.I18n.LANGUAGE;

			if (_subsettings == null)
			{
				return null;
			}

			var mainStackLayout = new StackLayout { Padding = new Thickness(20, 0, 20, 0), BackgroundColor = (Color)Application.Current.Resources["SettingsItemBackgroundColor"] };
			// i counts rows from 1, so i != Count is false only on the last row, and separators
			// fall only between rows: three rows give row, line, row, line, row.
			int i = 1;
			foreach (var subsetting in _subsettings)
			{
				// On iOS, margins are set only on non-last rows, so the last row keeps its own
				// margin; other platforms give every row 5 units above and below.
				if (Device.RuntimePlatform == Device.iOS)
				{
					var subView = subsetting.GetView();
					mainStackLayout.Children.Add(subView);
					if (i != _subsettings.Count)
					{
						if (subsetting.Key != null)
						{
							if (subsetting.Key.Equals("UseAnalytics"))
							{
								// When either the device or the selected language is "en", the
								// "UseAnalytics" row gets 0 above and 15 below instead of 5 and 5.
								if (deviceLanguage.Equals("en") || selectedLanguage.Equals("en"))
								{
									subView.Margin = EvletroThickness.Thickness(0, 0, 0, 15.0);
								}
								else
								{
									subView.Margin = EvletroThickness.Thickness(0, 5.0, 0, 5.0);
								}
							}
							else
							{
								subView.Margin = EvletroThickness.Thickness(0, 5.0, 0, 5.0);
							}
						}
						else
						{
							subView.Margin = EvletroThickness.Thickness(0, 5.0, 0, 5.0);
						}
						mainStackLayout.Children.Add(CreateBoxView());
					}
				}
				else
				{
					var subView = subsetting.GetView();
					subView.Margin = EvletroThickness.Thickness(0, 5.0, 0, 5.0);
					mainStackLayout.Children.Add(subView);
					if (i != _subsettings.Count)
					{
						mainStackLayout.Children.Add(CreateBoxView());
					}
				}
				i++;
			}
			return mainStackLayout;
		}

		/// <summary>
		/// Runs from the reset icon's tap.
		/// </summary>
		private async void OnButtonClicked(object sender, EventArgs e)
		{
			string contentSubtitle = I18n.I18n.Get("Settings_Reset_SubtitleTemplate");
			string name = I18n.I18n.Get(Title).ToUpper();
			// The "-name-" placeholder becomes the upper-cased translated title.
			contentSubtitle = contentSubtitle.Replace("-name-", name);
			// DisplayAlert returns true only for the Confirm button, so Cancel leaves every row
			// unchanged.
			if (await Application.Current.MainPage.DisplayAlert(I18n.I18n.Get("Settings_Reset_Title"), contentSubtitle, I18n.I18n.Get("Confirm"), I18n.I18n.Get("Cancel")))
			{
				foreach (var subsetting in _subsettings)
				{
					subsetting.SetToDefaultValue();
				}
			}
		}

		private BoxView CreateBoxView()
		{
			// Thin separator placed between rows: 1 unit high, gray at 20% opacity.
			return new BoxView
			{
				HeightRequest = 1.0,
				Color = Color.Gray,
				Opacity = 0.20
			};
		}

		public List<ISettingsType> GetSubsettings()
		{
			return _subsettings;
		}

		/// <summary>
		/// Replaces the row list; views already built keep the old rows until GetView runs again.
		/// </summary>
		public void SetSubsettings(List<ISettingsType> subsettings)
		{
			_subsettings = subsettings;
		}
	}
}
