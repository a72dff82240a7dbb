/*
 * Provides a settings row for one sharing vehicle mode that summarises which providers the user
 * has selected and opens a multi-selection page to change them. The mode fixes the settings Key,
 * and every lookup of provider dictionaries and selected ids goes through
 * ModeSharingManager.Instance using that Key. GetView builds the title, an optional subtitle and a
 * tap handler. A tap pushes a selection page, and that page's Disappearing event refreshes the
 * subtitle. The subtitle reads as all providers, a comma-separated list of names or a none text,
 * and an app setting decides between all and none when no explicit selection applies.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Efa.Views.Settings;
using Xamarin.Forms;
using Com.Evletro.Common.Page;
using Com.Evletro.Companion.Template.Page;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Views.Settings;

namespace Com.Evletro.Companion.Views.Settings
{
    public class SettingsModeProviderLabel : SettingsClickableLabel
    {
        /// <summary>
        /// Each value has its own case in DetermineKey, GetSubTitleText, GetSelectedProviderText
        /// and OnTapped, so a new value needs a case in each of them.
        /// </summary>
        public enum ProviderMode
        {
            BIKE,
            CAR,
            MOTORCYCLE,
            MINIVEHICLE
        }

        /// <summary>
        /// The title key goes to the base constructor, and the NONE key also serves as the
        /// existence check in HasSubtitle.
        /// </summary>
        static string _titlekey = "Settings_ModeSharer_Provider";
        static string _subtitlekey_NONE = "Settings_ModeSharer_Provider_NONE";
        static string _subtitlekey_ALL = "Settings_ModeSharer_Provider_ALL";

        Label _selectionLabel;
        SettingsMultiSelectionPage _settingsMultiSelectionPage;
        ProviderMode _providerMode;

        /// <summary>
        /// Used by Copy; it takes only the mode from the source, and it neither calls DetermineKey
        /// nor adds to KeyList.
        /// </summary>
        public SettingsModeProviderLabel(SettingsModeProviderLabel inputClickableLabel) : base(inputClickableLabel)
        {
            _providerMode = inputClickableLabel._providerMode;
        }

        /// <summary>
        /// DetermineKey must run before the KeyList registration, otherwise the Key added would not
        /// yet reflect the mode.
        /// </summary>
        public SettingsModeProviderLabel(ProviderMode providerMode) : base(_titlekey, "")
        {
            _providerMode = providerMode;
            DetermineKey();
            ModeSharingManager.Instance.KeyList.Add(Key);
        }

        /// <summary>
        /// Same as the mode-only constructor, but also passes the indicator flag on to the base.
        /// </summary>
        public SettingsModeProviderLabel(bool showIndicatorLabel, ProviderMode providerMode) : base(_titlekey, "", showIndicatorLabel)
        {
            _providerMode = providerMode;
            DetermineKey();
            ModeSharingManager.Instance.KeyList.Add(Key);
        }

        /// <summary>
        /// Builds a fresh layout on each call and stores the subtitle label in _nameSubtitle, so
        /// later refreshes can change its text in place.
        /// </summary>
        public override View GetView()
        {
            StackLayout mainLayout = new StackLayout() { VerticalOptions = LayoutOptions.Center };
            mainLayout.SetAutomationProperties("Settings.Setting_" + Key);

            #region Title Labels
            StackLayout titleLayout = new StackLayout() { VerticalOptions = LayoutOptions.Center, Orientation = StackOrientation.Horizontal, Spacing = 5 };

            Label nameTitle = new Label() { Text = I18n.Get(_textTitleKey, null), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.StartAndExpand, Style = Application.Current.Resources["LabelMediumStyle"] as Style, MaxLines = 1 };
            nameTitle.SetAutomationProperties("Settings.Setting_" + Key + ".Label.Title");

            titleLayout.Children.Add(nameTitle);
            mainLayout.Children.Add(titleLayout);
            #endregion

            #region Subtitle Labels
            if (HasSubtitle())
            {
                _nameSubtitle = new Label() { Text = GetSubTitleText(), VerticalOptions = LayoutOptions.CenterAndExpand, Style = Application.Current.Resources["LabelSmallStyle"] as Style };
                _nameSubtitle.SetAutomationProperties("Settings.Setting_" + Key + ".Label.Subtitle");
                mainLayout.Children.Add(_nameSubtitle);
            }
            else
            {
                // Without a subtitle, 12 units of padding above and below keep the row from
                // collapsing to a single short line.
                mainLayout.Padding = new Thickness(0, 12, 0, 12);
            }
            #endregion

            #region Touch Event
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += OnTapped;
            mainLayout.GestureRecognizers.Add(tapGestureRecognizer);
            #endregion
            return mainLayout;
        }

        /// <summary>
        /// Depends only on whether the NONE translation exists, not on the current selection.
        /// </summary>
        private bool HasSubtitle()
        {
            return I18n.Has(_subtitlekey_NONE);
        }

        /// <summary>
        /// A selection containing "-1" skips the count checks and falls through to the
        /// default-filter flag.
        /// </summary>
        private string GetSubTitleText()
        {
            List<string> ids = ModeSharingManager.Instance.GetSelectedProviderIds(Key);

            // Example: with three car providers, ids a, b and c give 3 >= 3 and the ALL text,
            // while id a alone gives its name. An empty list gives 0 < 3 and the fallback text,
            // unless the dictionary is also empty, in which case 0 >= 0 gives ALL.
            if (_providerMode == ProviderMode.CAR && !ids.Contains("-1"))
            {
                if (ids.Count >= ModeSharingManager.Instance.GetCarProviderDic().Count)
                {
                    return I18n.Get(_subtitlekey_ALL);
                }
                else
                {
                    return GetSelectedProviderText(ids);
                }
            }
            else if (_providerMode == ProviderMode.BIKE && !ids.Contains("-1"))
            {
                if (ids.Count >= ModeSharingManager.Instance.GetBikeProviderDic().Count)
                {
                    return I18n.Get(_subtitlekey_ALL);
                }
                else
                {
                    return GetSelectedProviderText(ids);
                }
            }
            else if (_providerMode == ProviderMode.MOTORCYCLE && !ids.Contains("-1"))
            {
                if (ids.Count >= ModeSharingManager.Instance.GetMotorcycleProviderDic().Count)
                {
                    return I18n.Get(_subtitlekey_ALL);
                }
                else
                {
                    return GetSelectedProviderText(ids);
                }
            }
            else if (_providerMode == ProviderMode.MINIVEHICLE && !ids.Contains("-1"))
            {
                if (ids.Count >= ModeSharingManager.Instance.GetMiniVehProviderDic().Count)
                {
                    return I18n.Get(_subtitlekey_ALL);
                }
                else
                {
                    return GetSelectedProviderText(ids);
                }
            }

            // Reached only when the selection contains "-1" or the mode matched no branch above; a
            // missing setting counts as false and gives the NONE text.
            if (ProfileManager.Instance.GetBoolAppSettings(Key + "_DefaultFilter", false))
            {
                return I18n.Get(_subtitlekey_ALL);
            }

            return I18n.Get(_subtitlekey_NONE);
        }

        /// <summary>
        /// The new modifier hides any base member of the same name, and this version is the one the
        /// disappearing handler calls.
        /// </summary>
        private new void UpdateNameSubtitle()
        {
            if (HasSubtitle() && _nameSubtitle != null)
                _nameSubtitle.Text = GetSubTitleText();
        }

        private string GetSelectedProviderText(List<string> providerIds = null)
        {
            // A null or empty list and a list containing "-1" all fall back to the subtitle text
            // held by the base.
            if (providerIds == null || providerIds.Count == 0)
            {
                return I18n.Get(_textSubtitleKey);
            }

            if (providerIds.Contains("-1"))
            {
                return I18n.Get(_textSubtitleKey);
            }

            string providerText = "";
            switch (_providerMode)
            {
                case ProviderMode.BIKE:
                    // Ids missing from the mode's dictionary are skipped without notice, and the
                    // dictionary is fetched again for each lookup.
                    foreach (string id in providerIds)
                    {
                        if (ModeSharingManager.Instance.GetBikeProviderDic().ContainsKey(id))
                        {
                            providerText += ModeSharingManager.Instance.GetBikeProviderDic()[id] + ", ";
                        }
                    }
                    break;

                case ProviderMode.CAR:
                    foreach (string id in providerIds)
                    {
                        if (ModeSharingManager.Instance.GetCarProviderDic().ContainsKey(id))
                        {
                            providerText += ModeSharingManager.Instance.GetCarProviderDic()[id] + ", ";
                        }
                    }
                    break;
                case ProviderMode.MOTORCYCLE:
                    foreach (string id in providerIds)
                    {
                        if (ModeSharingManager.Instance.GetMotorcycleProviderDic().ContainsKey(id))
                        {
                            providerText += ModeSharingManager.Instance.GetMotorcycleProviderDic()[id] + ", ";
                        }
                    }
                    break;

                case ProviderMode.MINIVEHICLE:
                    foreach (string id in providerIds)
                    {
                        if (ModeSharingManager.Instance.GetMiniVehProviderDic().ContainsKey(id))
                        {
                            providerText += ModeSharingManager.Instance.GetMiniVehProviderDic()[id] + ", ";
                        }
                    }
                    break;

                default:
                    break;

            }
            // Reached when no id matched a known provider, so the fallback text is shown instead
            // of an empty subtitle.
            if (String.IsNullOrEmpty(providerText))
            {
                return I18n.Get(_textSubtitleKey);
            }

            if (providerText.Length > 1)
            {
                // Each name was appended with ", ", so this removes the final separator; for
                // example "Foo, Bar, " becomes "Foo, Bar".
                return providerText.Substring(0, providerText.Length - 2);
            }

            return providerText;
        }

        /// <summary>
        /// A mode with no matching case leaves Key as it was.
        /// </summary>
        private void DetermineKey()
        {
            switch (_providerMode)
            {
                case ProviderMode.BIKE:
                    Key = "ModeSharer_Provider_BikeSharing";
                    break;
                case ProviderMode.CAR:
                    Key = "ModeSharer_Provider_CarSharing";
                    break;
                case ProviderMode.MOTORCYCLE:
                    Key = "ModeSharer_Provider_MotorcycleSharing";
                    break;
                case ProviderMode.MINIVEHICLE:
                    Key = "ModeSharer_Provider_MiniVehicleSharing";
                    break;

                default:
                    break;
            }
        }

        public override ISettingsType Copy()
        {
            return new SettingsModeProviderLabel(this);
        }

        public override void SetToUncheckedValue() { }

        /// <summary>
        /// Resets the stored selection for this Key first, so the refreshed subtitle reflects the
        /// default.
        /// </summary>
        public override void SetToDefaultValue()
        {
            ModeSharingManager.Instance.SetSettingToDefault(Key);
            if (HasSubtitle() && _nameSubtitle != null)
                _nameSubtitle.Text = GetSubTitleText();

        }

        protected override void OnTapped(object sender, EventArgs e)
        {
            base.OnTapped(sender, e);

            // Each tap builds a new page from the current provider dictionary, so providers added
            // since the last tap appear.
            switch (_providerMode)
            {
                case ProviderMode.BIKE:
                    _settingsMultiSelectionPage = new SettingsMultiSelectionPage(Key, ModeSharingManager.Instance.GetBikeProviderDic(), true, true);
                    break;
                case ProviderMode.CAR:
                    _settingsMultiSelectionPage = new SettingsMultiSelectionPage(Key, ModeSharingManager.Instance.GetCarProviderDic(), true, true);
                    break;
                case ProviderMode.MOTORCYCLE:
                    _settingsMultiSelectionPage = new SettingsMultiSelectionPage(Key, ModeSharingManager.Instance.GetMotorcycleProviderDic(), true, true);
                    break;
                case ProviderMode.MINIVEHICLE:
                    _settingsMultiSelectionPage = new SettingsMultiSelectionPage(Key, ModeSharingManager.Instance.GetMiniVehProviderDic(), true, true);
                    break;
                default:
                    break;
            }
            // The subscription is made on the new page before it is pushed, so closing it always
            // triggers a subtitle refresh.
            _settingsMultiSelectionPage.Disappearing += OnSettingsMultiSelectionPageDisappearing;
            NavigationManager.Instance.PushAsync(_settingsMultiSelectionPage, false, false);
        }

        /// <summary>
        /// Runs when the selection page leaves the screen, which is when a changed selection needs
        /// to reach the subtitle.
        /// </summary>
        private void OnSettingsMultiSelectionPageDisappearing(object sender, EventArgs e)
        {
            UpdateNameSubtitle();
        }
    }
}
