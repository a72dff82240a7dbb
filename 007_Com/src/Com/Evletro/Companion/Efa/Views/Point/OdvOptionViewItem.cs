/*
 * Builds a tappable option row that shows an image and a localized label side by side, and runs a
 * set of commands when it is tapped. The tag string picks the image name, the text key and the
 * automation ids. CreateInstance builds the object through Activator with TEMPLATE_TYPE. The
 * constructor stores the tag and the commands, then calls the virtual InitContent. InitContent
 * builds the grid and hooks the tap to FireCommands.
 */
using System;
using System.Windows.Input;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Point
{
    public class OdvOptionViewItem : Grid
    {
        public string Text { get; set; }

        public string Tag { get; set; }

        public ICommand[] Commands { get; set; }


        /// <summary>
        /// CreateInstance passes a string and an ICommand array to Activator, so any type put here
        /// must derive from OdvOptionViewItem and have a public constructor with those parameters,
        /// or creation or the cast fails.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(OdvOptionViewItem);


        /// <summary>
        /// With params, a call with no commands gives an empty array, and a tap then runs nothing.
        /// </summary>
        public static OdvOptionViewItem CreateInstance(string tag, params ICommand[] commands)
        {
            return (OdvOptionViewItem)Activator.CreateInstance(TEMPLATE_TYPE, tag, commands);
        }

        public OdvOptionViewItem(string tag, ICommand[] commands)
        {
            // Tag must be set before anything else, because the automation id, Text and
            // InitContent all build keys from it; tag "x" gives text key "OdvDetailOption_x" and
            // image name "odv_option_x".
            Tag = tag;

            SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            this.SetAutomationProperties("OdvOptionView.View." + Tag, I18n.Get("OdvDetailOption_" + Tag));

            Commands = commands;

            Text = I18n.Get("OdvDetailOption_" + Tag);
            // InitContent is virtual and runs inside this constructor, so an override runs before
            // the body of any subclass constructor.
            InitContent();
        }

        protected virtual void InitContent()
        {
            ColumnSpacing = 0;

            HorizontalOptions = LayoutOptions.Center;
            Padding = new Thickness(5, 15, 5, 15);

            // One auto-height row, an auto column sized to the image and a star column that gives
            // the label the rest of the width, so long text wraps there.
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // These values replace the HorizontalOptions set a few lines above, so the row ends up
            // centred and expanding both ways.
            HorizontalOptions = LayoutOptions.CenterAndExpand;
            VerticalOptions = LayoutOptions.CenterAndExpand;

            var image = new Image
            {
                Source = ImageHelper.GetImageSource("odv_option_" + Tag, true),
                HeightRequest = 20,
                WidthRequest = 20,
                VerticalOptions = LayoutOptions.Center,
            };
            image.SetAutomationProperties("OdvOptionView.View." + Tag + ".Image." + Tag);

            var label = new Label
            {
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                Text = I18n.Get("OdvDetailOption_" + Tag),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = EvletroThickness.Thickness(5, 0, 0, 0),
                LineBreakMode = LineBreakMode.WordWrap,
            };
            label.SetAutomationProperties("OdvOptionView.View." + Tag + ".Label." + Tag);

            Children.Add(image, 0, 0);
            Children.Add(label, 1, 0);

            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += (s, e) =>
            {
                FireCommands();
            };
            GestureRecognizers.Add(tapGesture);
        }

        /// <summary>
        /// Runs each non-null command in array order with a null parameter, without checking
        /// CanExecute; a null array or null entries are skipped, and because it is public it can be
        /// called without a tap.
        /// </summary>
        public void FireCommands()
        {
            if (Commands != null)
            {
                foreach (var command in Commands)
                {
                    if (command != null)
                    {
                        command.Execute(null);
                    }
                }
            }
        }

    }
}
