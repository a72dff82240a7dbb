/*
 * Provides a settings row for tariff zones. It shows a title, the manager's short string of
 * subscribed zones and an optional subtitle, and tapping it opens a multi-selection page of the
 * manager's currently available zones. The subtitle text comes from the stored "TariffZones" app
 * setting when that value is non-empty, and SetToDefaultValue removes that setting and restores
 * the localized subtitle.
 */
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views.Settings;
using Com.Evletro.Companion.Template.Page;
using Com.Evletro.Common.I18n;
using Xamarin.Forms;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Efa.Views.Settings;
using Com.Evletro.Common.Extensions;

namespace Com.Evletro.Companion.Efa.Views.Settings
{
    public class SettingsTariffZonesLabel : SettingsClickableLabel
    {
        TariffZonesManager _mng;
        SettingsMultiSelectionPage _settingsMultiSelectionPage;
        Label _zonesLabel;
        /// <summary>
        /// This key is used in the automation ids and passed to the selection page, and it matches
        /// the app setting name read in GetView.
        /// </summary>
        string _key = "TariffZones";
        public SettingsTariffZonesLabel(TariffZonesManager mng, string title="Settings_TariffZones_Title", string subtitle = "Settings_TariffZones_Subtitle") : base(title, subtitle)
        {
            _mng = mng;
        }
        public override ISettingsType Copy()
        {
            // The copy shares the same TariffZonesManager instance.
            return new SettingsTariffZonesLabel(_mng, "Settings_TariffZones_Title", "Settings_TariffZones_Subtitle");
        }

        protected override void OnTapped(object sender, System.EventArgs e)
        {
            // The base tap handling runs before the selection page is built.
            base.OnTapped(sender, e);
            // A fresh page is built on each tap from the zones available at that moment, with the
            // localized zone prefix.
            _settingsMultiSelectionPage = new SettingsMultiSelectionPage(_key, _mng.CurrentAvailableZones, I18n.Get("Settings_MultiSelection_ZonePrefix"), false);
            NavigationManager.Instance.PushAsync(_settingsMultiSelectionPage, false, false);
        }

        public override View GetView()
        {
            StackLayout innerLayout = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Center,
            };
            innerLayout.SetAutomationProperties("SettingsPage.Setting_" + _key);
            // A horizontal row: the title expands to fill the space, and the zone summary is
            // pinned to the right edge.
            StackLayout innerInnerLayout = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
            };

            var titleLabel = new Label()
            {
                Text = I18n.Get(_textTitleKey),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                MaxLines = 1
            };
            titleLabel.SetAutomationProperties("SettingsPage.Setting_" + _key + ".Label.Title");
            innerInnerLayout.Children.Add(titleLabel);
            _zonesLabel = new Label()
            {
                Text = _mng.ShortSubsribedZonesString(),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
            };
            innerInnerLayout.Children.Add(_zonesLabel);

            innerLayout.Children.Add(innerInnerLayout);

            // The subtitle label exists only when the subtitle key has a translation; otherwise
            // vertical padding of 12 keeps the row's height.
            if (I18n.Has(_textSubtitleKey))
            {
                _nameSubtitle = new Label
                {
                    Text = I18n.Get(_textSubtitleKey),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                };
                var tariffZones = ProfileManager.Instance.GetAppSetting("TariffZones");
                // The stored setting replaces the localized subtitle only when it exists and is
                // not an empty string.
                if (tariffZones != null && tariffZones.ToString() != "")
                {
                    _nameSubtitle.Text = tariffZones.ToString();
                }
                _nameSubtitle.SetAutomationProperties("SettingsPage.Setting_" + _key + ".Label.Subtitle");
                innerLayout.Children.Add(_nameSubtitle);
            }
            else
            {
                innerLayout.Padding = new Thickness(0, 12, 0, 12);
            }

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += OnTapped;
            innerLayout.GestureRecognizers.Add(tapGestureRecognizer);

            return innerLayout;
        }

        public override void SetToDefaultValue()
        {
            // The setting is removed only if it exists; the subtitle then goes back to its
            // localized default text.
            if (ProfileManager.Instance.HasAppSetting(_key))
            {
                ProfileManager.Instance.RemoveAppSetting(_key);
            }
            _nameSubtitle.Text = I18n.Get(_textSubtitleKey);
        }
    }
}
