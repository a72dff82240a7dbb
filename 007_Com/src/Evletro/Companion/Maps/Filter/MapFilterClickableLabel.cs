/*
 * Renders a map filter as a tappable row holding a localized title, an optional localized subtitle
 * and an optional ">" indicator. GetView builds a new grid on every call and routes taps on the
 * text block to OnTapped. OnTapped is empty here, so subclasses supply the action. Title and
 * subtitle are stored as I18n keys and resolved only when the view is built.
 */
using System;
using Com.Evletro.Common.Maps.Filter;
using Com.Evletro.Common.Util;
using Xamarin.Forms;
using Com.Evletro.Common.Extensions;
using Xamarin.Forms.Xaml;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Companion.Template.Page;
using Com.Evletro.Common.Profile;

namespace Evletro.Companion.Maps.Filter
{
    public class MapFilterClickableLabel : MapFilterBaseClass
    {
        /// <summary>
        /// Set only by GetView, and only when a subtitle exists; otherwise it stays null or keeps a
        /// label from an earlier call.
        /// </summary>
        public Label _nameSubtitle;

        protected Label _indicatorLabel = new Label();

        protected bool _showIndicatorLabel;

        public MapFilterClickableLabel(string textTitleKey, string textSubtitleKey, bool showIndicatorLabel)
        {
            _textTitleKey = textTitleKey;
            _textSubtitleKey = textSubtitleKey;
            _showIndicatorLabel = showIndicatorLabel;
        }

        /// <summary>
        /// Leaves _showIndicatorLabel false, so no indicator is shown.
        /// </summary>
        public MapFilterClickableLabel(string textTitleKey, string textSubtitleKey)
        {
            _textTitleKey = textTitleKey;
            _textSubtitleKey = textSubtitleKey;
        }

        /// <summary>
        /// Copies only the text keys and the indicator flag; Key and the other base-class settings
        /// keep their defaults.
        /// </summary>
        public MapFilterClickableLabel(MapFilterClickableLabel inputClickableLabel)
        {
            _textTitleKey = inputClickableLabel._textTitleKey;
            _textSubtitleKey = inputClickableLabel._textSubtitleKey;
            _showIndicatorLabel = inputClickableLabel._showIndicatorLabel;
        }

        public override View GetView()
        {
            // Replaces the label made at field initialization, so each built view gets its own
            // indicator.
            _indicatorLabel = new Label
            {
                Text = ">",
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(10, 0, 15, 0),
            };
            Grid parent = new Grid();
            parent.RowDefinitions.Add(new RowDefinition
            {
                Height = GridLength.Auto
            });

            // Column 0 sizes to the text block and column 1 takes the remaining width, holding the
            // indicator when it is shown.
            parent.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Auto
            });
            parent.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Star
            });

            StackLayout toolbarLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
            };
            // Automation ids derive from Key, e.g. Key "a" gives "MapFilter.Setting_a" and
            // "MapFilter.Setting_a.Label.Title".
            toolbarLayout.SetAutomationProperties("MapFilter.Setting_" + Key);
            Label _nameTitle = new Label
            {
                Text = I18n.Get(_textTitleKey),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style
            };
            _nameTitle.SetAutomationProperties("MapFilter.Setting_" + Key + ".Label.Title");

            toolbarLayout.Children.Add(_nameTitle);

            if (HasSubtitle())
            {
                _nameSubtitle = new Label
                {
                    Text = I18n.Get(_textSubtitleKey),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Style = Application.Current.Resources["LabelSmallStyle"] as Style
                };
                _nameSubtitle.SetAutomationProperties("MapFilter.Setting_" + Key + ".Label.Subtitle");

                toolbarLayout.Children.Add(_nameSubtitle);
            }
            else
            {
                // Without a subtitle, the title-only block gets 12 units of padding above and
                // below.
                toolbarLayout.Padding = new Thickness(0, 12, 0, 12);
            }

            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += OnTapped;
            // Only the text block takes taps; the indicator label has no recognizer.
            toolbarLayout.GestureRecognizers.Add(tapGestureRecognizer);
            parent.Children.Add(toolbarLayout, 0, 0);
            if (_showIndicatorLabel)
            {
                parent.Children.Add(_indicatorLabel, 1, 0);
            }
            return parent;
        }

        protected virtual bool HasSubtitle()
        {
            // Decides on whether the key exists in I18n, not on the resolved text.
            return I18n.Has(_textSubtitleKey);
        }

        protected virtual void OnTapped(object sender, EventArgs e)
        {
        }
    }
}
