/*
 * Provides a settings row that shows the total map cache size summed over every default map
 * config. Tapping the row opens a confirm dialog, and on confirm every config's drawing backend is
 * cleared. The size is computed when the view is built and recomputed only after a confirmed
 * clear, when it is written into the subtitle label that GetView created. The constructors all
 * chain to the parameterless one, so Key and the base title are always set before the dialog keys
 * are replaced.
 */
using System.Linq;
using Com.Evletro.Common.Maps;
using Com.Evletro.Common.Extensions;
using Xamarin.Forms;
using Com.Evletro.Common.Efa.Views.Settings;

namespace Com.Evletro.Companion.Efa.Views.Settings
{
    public class SettingsClickableLabelClearMapCache : Common.Views.Settings.SettingsClickableLabel
    {
        /// <summary>
        /// These are resource keys for the confirm dialog's title, message, confirm button and
        /// cancel button. They are resolved through I18n.Get at tap time.
        /// </summary>
        private string _titleKey;
        private string _descriptionKey;
        private string _confirmKey;
        private string _cancelKey;

        /// <summary>
        /// The base receives the title key and an empty subtitle key. Key "clearMapCache" becomes
        /// part of every automation id built in GetView.
        /// </summary>
        public SettingsClickableLabelClearMapCache() : base("Settings_ClearMapeCache_Label_Title", "")
        {
            Key = "clearMapCache";
            _titleKey = "Settings_ClearMapeCache_Label_Title";
            _descriptionKey = "ConfirmationTitle";
            _confirmKey="Confirm";
            _cancelKey="Cancel";
        }
        /// <summary>
        /// Runs this() first, then replaces only the four dialog keys; the row title passed to the
        /// base stays the default one.
        /// </summary>
        public SettingsClickableLabelClearMapCache(string title, string description, string confirm, string cancel) : this()
        {
            _titleKey = title;
            _descriptionKey = description;
            _confirmKey = confirm;
            _cancelKey = cancel;

        }
        /// <summary>
        /// Used by Copy, so a copy keeps the same dialog keys as the source.
        /// </summary>
        public SettingsClickableLabelClearMapCache(SettingsClickableLabelClearMapCache inputClickableLabelClearMapCache) : this()
        {
            _titleKey = inputClickableLabelClearMapCache._titleKey;
            _descriptionKey = inputClickableLabelClearMapCache._descriptionKey;
            _confirmKey = inputClickableLabelClearMapCache._confirmKey;
            _cancelKey = inputClickableLabelClearMapCache._cancelKey;
        }

        public override ISettingsType Copy()
        {
            return new SettingsClickableLabelClearMapCache(this);
        }
        protected override async void OnTapped(object sender, System.EventArgs e)
        {
            // DisplayAlert returns true only when the confirm button is pressed; cancel leaves the
            // cache untouched.
            var result = await Application.Current.MainPage.DisplayAlert(Common.I18n.I18n.Get(_titleKey), Common.I18n.I18n.Get(_descriptionKey), Common.I18n.I18n.Get(_confirmKey), Common.I18n.I18n.Get(_cancelKey));

            if (result)
            {
                // Every default config's cache is cleared first, and the size is then summed again
                // over the same configs, so the subtitle shows the value after clearing.
                CommonMapHandler.DefaultMapConfigs.ForEach(obj => {
                    obj.DrawingBackend.ClearCachedData();
                });
                _nameSubtitle.Text = GetMapCacheSize();
            }

        }

        /// <summary>
        /// Sums CachedDataSize over all default configs and picks the largest unit the total
        /// reaches. For example, 1536 bytes gives 1.5 KB, and exactly 1048576 gives "1 MB" because
        /// "##.##" drops trailing zeros.
        /// </summary>
        private string GetMapCacheSize()
        {
            long total=CommonMapHandler.DefaultMapConfigs.Sum(arg => arg.DrawingBackend.CachedDataSize);
            // A total of zero or below keeps this literal text, with no localized unit word.
            string title = "0 Bytes";
            if (total >= 1024 * 1024 * 1024)
            {
                title = string.Format("{0:##.##}", (double)total / (1024 * 1024 * 1024)) + " " + Common.I18n.I18n.Get("GB");
            }
            else if (total >= 1024 * 1024)
            {
                title = string.Format("{0:##.##}", (double)total / (1024 * 1024)) + " " + Common.I18n.I18n.Get("MB");
            }
            else if (total >= 1024)
            {
                title = string.Format("{0:##.##}", (double)total / 1024) + " " + Common.I18n.I18n.Get("KB");
            }
            else if (total > 0 && total < 1024)
            {
                title = $"{total} {Common.I18n.I18n.Get("Bytes")}";
            }
            // Number translation is applied to every branch, including the literal zero case.
            return Common.I18n.I18n.TranslateNumbers(title);
        }

        public override View GetView()
        {
            // The hint collects the title, the size text and the localized button role word,
            // separated by spaces, and is set on the whole row.
            string accessibilityHint = "";
            var stackLayout = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Center,
            };
            stackLayout.SetAutomationProperties("SettingsPage.Setting_" + Key);

            var titleLabel = new Label()
            {
                Text = Common.I18n.I18n.Get(_textTitleKey),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
            };
            accessibilityHint += Common.I18n.I18n.Get(_textTitleKey) + " ";
            titleLabel.SetAutomationProperties("SettingsPage.Setting_" + Key + ".Label.Title");

            stackLayout.Children.Add(titleLabel);
            // The subtitle starts with the size as it is when the view is built.
            string title = GetMapCacheSize();
            _nameSubtitle = new Label
            {
                Text = title,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
            };
            accessibilityHint += title + " ";
            _nameSubtitle.SetAutomationProperties("SettingsPage.Setting_" + Key + ".Label.Subtitle");
            stackLayout.Children.Add(_nameSubtitle);

            accessibilityHint += Com.Evletro.Common.I18n.I18n.Get("Accessibility_Role_Button");
            stackLayout.SetAutomationProperties(null, accessibilityHint);

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += OnTapped;
            stackLayout.GestureRecognizers.Add(tapGestureRecognizer);

            return stackLayout;
        }
    }
}
