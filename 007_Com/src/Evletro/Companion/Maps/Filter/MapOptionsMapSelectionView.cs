/*
 * Builds a vertical list for picking a map type: a bold header, then one tappable row per default
 * map config, with thin separators between rows. Each row's check icon starts visible only for the
 * saved "MapType" app setting, or for the first default config if nothing is saved. Tapping a row
 * raises MapLayerSelected with its key, saves that key as the setting, hides every icon and shows
 * the tapped row's icon. The constructor runs InitLayout and then InitContent, and InitContent
 * fills _imageList as rows are built.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Maps;
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace Evletro.Companion.Maps.Filter
{
    internal class MapOptionsMapSelectionView : StackLayout
    {
        /// <summary>
        /// Holds the check icon of every row in build order; every tap handler hides all of them,
        /// so each new row must add its icon here.
        /// </summary>
        private List<Image> _imageList;

        /// <summary>
        /// CreateInstance builds through Activator from this static field, so assigning another
        /// subtype here changes what every later call returns.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(MapOptionsMapSelectionView);

        public static MapOptionsMapSelectionView CreateInstance()
        {
            return (MapOptionsMapSelectionView)Activator.CreateInstance(TEMPLATE_TYPE);
        }

        /// <summary>
        /// The argument is the tapped row's map config key, raised before the key is saved.
        /// </summary>
        public event EventHandler<string> MapLayerSelected;

        public MapOptionsMapSelectionView()
        {
            // Both methods are virtual and run from this constructor, so a subclass override runs
            // before that subclass's own constructor body.
            InitLayout();
            InitContent();
        }

        protected virtual void InitContent()
        {
            Label layerDescription = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                TextColor = (Color)Application.Current.Resources["PrimaryColor"],
                Margin = EvletroThickness.Thickness(25, 10),
                Text = I18n.Get("MapOptions_MapSelectionHeader").ToUpper()
            };
            Children.Add(layerDescription);

            List<EvletroMapConfig> mapOptionsList = CommonMapHandler.DefaultMapConfigs;
            foreach (EvletroMapConfig config in mapOptionsList)
            {
                Children.Add(GetMapSelectionEntry(config.Key));
                // A separator follows every row but the last; for three configs the children are
                // header, row, line, row, line, row.
                if (mapOptionsList.IndexOf(config) < mapOptionsList.Count - 1)
                {
                    Children.Add(CreateBoxView());
                }
            }
        }

        protected virtual void InitLayout()
        {
            Margin = EvletroThickness.Thickness(0, 0, 0, 15);
        }

        private View GetMapSelectionEntry(string key)
        {
            Grid layerViewGrid = new Grid();
            layerViewGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            layerViewGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            Label layerDescription = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = EvletroThickness.Thickness(25, 0),
                Text = I18n.Get("MapOptions_" + key)
            };

            // The saved setting wins even when it matches no row, which leaves every icon hidden.
            bool visible = false;
            if (ProfileManager.Instance.HasAppSetting("MapType"))
            {
                object value = ProfileManager.Instance.GetAppSetting("MapType");
                if (value.Equals(key))
                {
                    visible = true;
                }
            }
            else
            {
                List<EvletroMapConfig> mapConfigs = CommonMapHandler.DefaultMapConfigs;
                // With no saved setting, only the first default config's row starts selected.
                if (mapConfigs != null && mapConfigs.Count > 0 && mapConfigs[0].Key.Equals(key))
                {
                    visible = true;
                }
            }

            var selectedIcon = new Image
            {
                WidthRequest = 20,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 20,
                IsVisible = visible,
                Source = ImageHelper.GetImageSource("map_active", true)
            };

            // Created when the first row is built, because rows are built during construction.
            if (_imageList == null)
            {
                _imageList = new List<Image>();
            }

            _imageList.Add(selectedIcon);
            layerViewGrid.Children.Add(layerDescription, 0, 0);
            layerViewGrid.Children.Add(selectedIcon, 1, 0);

            var gesture = new TapGestureRecognizer();
            gesture.Tapped += (s, e) =>
            {
                // Listeners get the key before it is stored in the profile.
                MapLayerSelected?.Invoke(this, key);

                // SaveAppSetting
                ProfileManager.Instance.AddAppSetting("MapType", key);

                if(_imageList != null)
                {
                    // The tapped row's own icon is hidden here too; the show below is queued after
                    // all the hides.
                    foreach (Image entry in _imageList)
                    {
                        MainThreadHelper.InvokeOnMainThread(() =>
                        {
                            entry.IsVisible = false;
                        });
                    }
                }

                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    selectedIcon.IsVisible = true;
                });
            };
            layerViewGrid.GestureRecognizers.Add(gesture);

            return layerViewGrid;
        }

        /// <summary>
        /// Builds the faint one-unit gray line placed between rows.
        /// </summary>
        private BoxView CreateBoxView()
        {
            var result = new BoxView
            {
                HeightRequest = 1,
                Color = Color.Gray,
                Opacity = 0.2,
                Margin = EvletroThickness.Thickness(15, 7)
            };
            return result;
        }
    }
}
