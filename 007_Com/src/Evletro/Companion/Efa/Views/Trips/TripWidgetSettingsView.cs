/*
 * Builds a vertical settings panel: a title, a header, then one tappable row per entry in
 * AppConfig.Instance.MotSettings, each with a label and a switch. Tapping a row flips its switch
 * and records, for every combined MOT of that entry, whether it is now excluded in MotSettings.
 * GetSettingsParameterString later turns the excluded entries into an ampersand-joined parameter
 * string. CreateInstance can build a subclass via TEMPLATE_TYPE, and Init is virtual so that
 * subclass can change the layout.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evletro.Companion.Efa.Views.Trips
{
	public class TripWidgetSettingsView : StackLayout
	{
		/// <summary>
		/// Key is the MOT number and true means excluded. Only row taps fill it, so a MOT never
		/// tapped has no entry and counts as allowed.
		/// </summary>
		public Dictionary<int, bool> MotSettings { get; private set; } = new Dictionary<int, bool>();

		public static Type TEMPLATE_TYPE = typeof(TripWidgetSettingsView);

		public static TripWidgetSettingsView CreateInstance()
		{
			// The cast needs TEMPLATE_TYPE to be this class or a subclass with a public
			// parameterless constructor.
			return (TripWidgetSettingsView)Activator.CreateInstance(TEMPLATE_TYPE);
		}

		public TripWidgetSettingsView()
		{
			Init();
		}

		protected virtual void Init()
		{
			Children.Add(new Label
			{
				Text = I18n.Get("TripWidget_YourSettings"),
				Style = Application.Current.Resources["LabelMediumStyle"] as Style,
				Margin = EvletroThickness.Thickness(10, 10, 0, 0)
			});

			Children.Add(GetMotSettingsHeaderView());

			// Rows follow the configuration's enumeration order, one per entry.
			foreach (var motSetting in AppConfig.Instance.MotSettings)
			{
				Children.Add(GetMotSettingView(motSetting));
			}
		}

		private View GetMotSettingsHeaderView()
		{
			var grid = new Grid
			{
				Margin = EvletroThickness.Thickness(0, 0, 0, 4),
			};
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			grid.BackgroundColor = (Color)Application.Current.Resources["SettingsHeaderBackgroundColor"];
			grid.HeightRequest = 60;

			var titleLabel = new Label
			{
				Text = I18n.Get("SettingsGroup_AllowedMeansOfTransport"),
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start,
				HorizontalTextAlignment = TextAlignment.Start,
				Style = Application.Current.Resources["LabelMediumStyle"] as Style,
				TextColor = (Color)Application.Current.Resources["SettingsHeaderTitleColor"],
				Margin = EvletroThickness.Thickness(10, 0, 0, 0)
			};

			grid.Children.Add(titleLabel, 0, 0);

			return grid;
		}

		private View GetMotSettingView(MotSetting motSetting)
		{
			var grid = new Grid
			{
				Padding = new Thickness(10, 10, 10, 10)
			};

			// Mot Label Column
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
			// Mot Setting Column
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			// On Iphone Scrollbar width must be regarded
			if (Device.RuntimePlatform == Device.iOS)
			{
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) });
			}

			// Three equal rows, so the tap overlay spanning all three covers the whole row area.
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

			var motLabel = new Label
			{
				Text = I18n.Get("Settings_exclMOT_" + motSetting.MotType),
				VerticalOptions = LayoutOptions.Center,
				Style = Application.Current.Resources["LabelMediumStyle"] as Style,
				HorizontalOptions = LayoutOptions.Start,
				HorizontalTextAlignment = TextAlignment.Start
			};

			var motImage = new Image
			{
				HeightRequest = 24,
				WidthRequest = 24,
				Margin = EvletroThickness.Thickness(0, 0, 5, 0),
				HorizontalOptions = LayoutOptions.Center,
			};

			// Starts on, matching the empty MotSettings where everything counts as allowed.
			var settingsSwitch = new Switch()
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				IsToggled = true, // Toggled => MOT is allowed
				InputTransparent = true // Do not forward touch events to switch, the tapdelegate of the grid will handle touch events
			};

			var clickableGrid = new Grid
			{
				BackgroundColor = Color.Transparent,
			};

			var vContainer = new Grid()
			{
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			vContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			vContainer.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			vContainer.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			
			vContainer.Children.Add(motLabel, 0, 0);

			grid.Children.Add(vContainer, 0, 0);
			grid.Children.Add(settingsSwitch, 1, 0);
			// Covers columns 0–1 and rows 0–2 (right and bottom bounds are exclusive). Added last,
			// it sits above the label and switch and takes their taps.
			grid.Children.Add(clickableGrid, 0, 2, 0, 3);


			var tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.Tapped += (s, e) =>
			{
				settingsSwitch.IsToggled = !settingsSwitch.IsToggled;
				foreach (var mot in motSetting.CombinedMots)
				{
					// Stores the inverted switch state. Example: the first tap turns the switch
					// off, so each combined MOT gets true (excluded). A second tap turns it on and
					// replaces the value with false.
					MotSettings.AddOrReplace(Convert.ToInt32(mot), !settingsSwitch.IsToggled);
				}
			};
			clickableGrid.GestureRecognizers.Add(tapGestureRecognizer);

			return grid;
		}


		public virtual string GetSettingsParameterString()
		{
			var paramBuilder = new System.Text.StringBuilder();
			int counter = 0;
			// Example: {2: true, 5: false, 7: true} gives "exclMOT_2=1&exclMOT_7=1". The counter
			// puts "&" only between written entries. The result is an empty string when nothing is
			// excluded.
			foreach (int mot in MotSettings.Keys)
			{
				if (MotSettings[mot]) // MOT is disabled
				{
					if (counter > 0)
					{
						paramBuilder.Append("&");
					}
					paramBuilder.Append("exclMOT_" + mot + "=1");
					counter++;
				}

			}
			return paramBuilder.ToString();
		}
	}
}
