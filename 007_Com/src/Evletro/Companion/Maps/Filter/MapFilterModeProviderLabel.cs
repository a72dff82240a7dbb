/*
 * Shows one map-filter tile for a sharing mode's provider choice, with a subtitle that sums up
 * which providers are selected. The constructors map the mode to a settings key and add that key
 * to ModeSharingManager's KeyList. GetView builds the tile and hooks up the tap. A tap opens a
 * multi-selection page over that mode's provider dictionary. When that page disappears, the
 * subtitle is rebuilt from ModeSharingManager and a filter change is announced. SetToDefault
 * resets the stored selection through ModeSharingManager and refreshes the same subtitle label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Maps.Filter;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace Evletro.Companion.Maps.Filter
{
    public class MapFilterModeProviderLabel : MapFilterClickableLabel
    {
        /// <summary>
        /// MINIVEH has no case in DetermineKey, so Key keeps whatever value the base class gave it.
        /// </summary>
        public enum ProviderMode
        {
            BIKE,
            CAR,
            MINIVEH,
            MOTORCYCLE
        }

        private Label _selectionLabel;
        private MapFilterMultiSelectionPage _mapFilterMultiSelectionPage;
        private ProviderMode _providerMode;
        /// <summary>
        /// These are I18n keys: the title key goes to the base constructor, and the two subtitle
        /// keys choose the "all" and "none" texts.
        /// </summary>
        private static string _titlekey = "MapOptions_ModeSharer_Provider";
        private static string _subtitlekey_NONE = "MapOptions_ModeSharer_Provider_NONE";
        private static string _subtitlekey_ALL = "MapOptions_ModeSharer_Provider_ALL";

        /// <summary>
        /// Used by Copy. It copies only the mode, not the page or labels, and it does not add the
        /// key to KeyList again.
        /// </summary>
        public MapFilterModeProviderLabel(MapFilterModeProviderLabel inputClickableLabel) : base(inputClickableLabel)
        {
            _providerMode = inputClickableLabel._providerMode;
        }

        public MapFilterModeProviderLabel(ProviderMode providerMode) : base(_titlekey, "")
        {
            _providerMode = providerMode;
            DetermineKey();
            // DetermineKey has to run first, or KeyList would get the base Key instead of the
            // mode's key. Every non-copy construction adds the key once more.
            ModeSharingManager.Instance.KeyList.Add(Key);
        }

        public MapFilterModeProviderLabel(bool showIndicatorLabel, ProviderMode providerMode) : base(_titlekey, "",
            showIndicatorLabel)
        {
            _providerMode = providerMode;
            DetermineKey();
            ModeSharingManager.Instance.KeyList.Add(Key);
        }

        public override View GetView()
        {
            StackLayout mapSettingTile = new StackLayout() { VerticalOptions = LayoutOptions.Center };
            // Automation ids come from Key, for example "MapFilter.Setting_CarSharingProvider" for
            // CAR.
            mapSettingTile.SetAutomationProperties("MapFilter.Setting_"+Key);

            StackLayout mapSettingTileLabel = new StackLayout() { VerticalOptions = LayoutOptions.Center, Orientation = StackOrientation.Horizontal, Spacing = 5 };

            Label name = new Label()
            {
                Text = I18n.Get(_textTitleKey),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                MaxLines = 1
            };
            name.SetAutomationProperties("MapFilter.Setting_"+Key+".Label.Title");
            mapSettingTileLabel.Children.Add(name);
            mapSettingTile.Children.Add(mapSettingTileLabel);

            // HasSubtitle only checks that the NONE translation exists, whatever the mode. Without
            // it the tile gets 12 units of top and bottom padding instead of a subtitle.
            if (HasSubtitle())
            {
                // The label is kept in a field so UpdateNameSubtitle and SetToDefault can change
                // its text later. It always refers to the view built last.
                _nameSubtitle = new Label()
                {
                    Text = GetSubTitleText(),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Style = Application.Current.Resources["LabelSmallStyle"] as Style
                };
                _nameSubtitle.SetAutomationProperties("MapFilter.Setting_"+Key+".Label.Subtitle");

                mapSettingTile.Children.Add(_nameSubtitle);
            }
            else
            {
                mapSettingTile.Padding = new Thickness(0, 12, 0, 12);
            }

            TapGestureRecognizer gestureRecognizer = new TapGestureRecognizer();
            gestureRecognizer.Tapped += OnTapped;
            mapSettingTile.GestureRecognizers.Add(gestureRecognizer);

            return mapSettingTile;
        }


        private bool HasSubtitle()
        {
            return I18n.Has(_subtitlekey_NONE);
        }

        /// <summary>
        /// For BIKE, CAR or MOTORCYCLE, when the id "-1" is not selected, the text is "all" if the
        /// selected count equals the dictionary size, and the provider names otherwise. Only counts
        /// are compared: with 3 car providers, selected ids ["a","b","x"] give "all" even if "x" is
        /// not in the dictionary. A list holding "-1", and MINIVEH, use the app setting fallback
        /// below.
        /// </summary>
        private string GetSubTitleText()
        {
            List<string> selectedProviderIds = ModeSharingManager.Instance.GetSelectedProviderIds(Key);

            if (_providerMode == ProviderMode.CAR && !selectedProviderIds.Contains("-1"))
            {
                if (selectedProviderIds.Count == ModeSharingManager.Instance.GetCarProviderDic().Count)
                {
                    return I18n.Get(_subtitlekey_ALL);
                }

                return GetSelectedProviderText(selectedProviderIds);
            }
            else if (_providerMode == ProviderMode.BIKE && !selectedProviderIds.Contains("-1"))
            {
                if (selectedProviderIds.Count == ModeSharingManager.Instance.GetBikeProviderDic().Count)
                {
                    return I18n.Get(_subtitlekey_ALL);
                }

                return GetSelectedProviderText(selectedProviderIds);
            }
            else if (_providerMode == ProviderMode.MOTORCYCLE && !selectedProviderIds.Contains("-1"))
            {
                if (selectedProviderIds.Count == ModeSharingManager.Instance.GetMotorcycleProviderDic().Count)
                {
                    return I18n.Get(_subtitlekey_ALL);
                }

                return GetSelectedProviderText(selectedProviderIds);
            }
            else
            {
                // The flag Key + "_DefaultFilter" chooses "all" over "none". The sharing
                // controller clears this flag when its page loads.
                if (ProfileManager.Instance.GetBoolAppSettings(Key + "_DefaultFilter"))
                {
                    return I18n.Get(_subtitlekey_ALL);
                }

                return I18n.Get(_subtitlekey_NONE);
            }
        }

        private void UpdateNameSubtitle()
        {
            if (HasSubtitle() && _nameSubtitle != null)
            {
                _nameSubtitle.Text = GetSubTitleText();
            }
        }

        /// <summary>
        /// Turns ids into a comma-separated list of provider names. Ids missing from the dictionary
        /// are skipped. Example: ids ["7","9"] with {7:"A", 9:"B"} build "A, B, ", and the last two
        /// characters are cut to give "A, B". Null, empty, "-1" or no matches fall back to the base
        /// subtitle text.
        /// </summary>
        private string GetSelectedProviderText(List<string> providerIds = null)
        {
            if (providerIds == null || providerIds.Count == 0)
            {
                return I18n.Get(_textSubtitleKey);
            }

            if (providerIds.Contains("-1"))
            {
                return I18n.Get(_textSubtitleKey);
            }

            string selectedIdsString = "";

            Dictionary<string, string> dictionary = new Dictionary<string, string>();

            // MINIVEH has no case here, so the dictionary stays empty and the fallback text is
            // returned.
            switch (_providerMode)
            {
                case ProviderMode.BIKE:
                    dictionary = ModeSharingManager.Instance.GetBikeProviderDic();
                    break;
                case ProviderMode.CAR:
                    dictionary= ModeSharingManager.Instance.GetCarProviderDic();
                    break;
                case ProviderMode.MOTORCYCLE:
                    dictionary = ModeSharingManager.Instance.GetMotorcycleProviderDic();
                    break;
            }
            
            foreach (string providerId in providerIds)
            {
                if (dictionary.ContainsKey(providerId))
                {
                    selectedIdsString += dictionary[providerId] + ", ";
                }
            }

            if (string.IsNullOrEmpty(selectedIdsString))
            {
                return I18n.Get(_textSubtitleKey);
            }

            // Each name adds ", ", so a non-empty string always ends with those two characters.
            if (selectedIdsString.Length > 1)
            {
                return selectedIdsString.Substring(0, selectedIdsString.Length - 2);
            }

            return selectedIdsString;
        }

        private void DetermineKey()
        {
            switch (_providerMode)
            {
                case ProviderMode.BIKE:
                    Key = "BikeSharingProvider";
                    break;
                case ProviderMode.CAR:
                    Key = "CarSharingProvider";
                    break;
                case ProviderMode.MOTORCYCLE:
                    Key = "MotorcycleSharingProvider";
                    break;
            }
        }

        public override IMapFilter Copy()
        {
            return new MapFilterModeProviderLabel(this);
        }

        public override void SetToDefault()
        {
            // Only the stored selection is reset here. The subtitle is updated only if a view has
            // been built, because _nameSubtitle is null before GetView runs.
            ModeSharingManager.Instance.SetSettingToDefault(Key);

            if (HasSubtitle() && _nameSubtitle != null)
            {
                _nameSubtitle.Text = GetSubTitleText();
            }
        }

        protected override void OnTapped(object sender, EventArgs e)
        {
            // The base handler runs first, then a new page is made on every tap, so each tap
            // subscribes a fresh page.
            base.OnTapped(sender, e);

            // MINIVEH creates no page, so a tap on it opens nothing.
            switch (_providerMode)
            {
                case ProviderMode.BIKE:
                    _mapFilterMultiSelectionPage = new MapFilterMultiSelectionModeSharerPage(Key, ModeSharingManager.Instance.GetBikeProviderDic());
                    break;
                case ProviderMode.CAR:
                    _mapFilterMultiSelectionPage = new MapFilterMultiSelectionModeSharerPage(Key, ModeSharingManager.Instance.GetCarProviderDic());
                    break;
                case ProviderMode.MOTORCYCLE:
                    _mapFilterMultiSelectionPage = new MapFilterMultiSelectionModeSharerPage(Key, ModeSharingManager.Instance.GetMotorcycleProviderDic());
                    break;
                default:
                    return; }


            // The flag is written only when it is absent, so an existing value, even false, is
            // kept.
            if (!GlobalDataManager.Instance.HasGlobalValue(Keys.DisplayMapOptionsView))
            {
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(Keys.DisplayMapOptionsView, true);
            }
            
            _mapFilterMultiSelectionPage.Disappearing += OnMapFilterMultiSelectionPageDisappearing;
            // The push is not awaited, so OnTapped returns before navigation finishes.
            NavigationManager.Instance.PushAsync(_mapFilterMultiSelectionPage);
        }

        /// <summary>
        /// This reads the selection from ModeSharingManager, so the subtitle matches only after the
        /// page's OnDisappearing has saved it.
        /// </summary>
        private void OnMapFilterMultiSelectionPageDisappearing(object sender, EventArgs e)
        {
            UpdateNameSubtitle();
            NotifyMapFilterChanged(true);
        }
    }
}
