/*
 * Lets the user choose a stop. Tapping the label raises a stop-suggestion request for this option,
 * and the view changes only when SetStop or SetPredefinedValue supplies a stop. Stops travel as
 * '#'-separated strings of place, name and id. GetOdvFromPredefinedValue parses that form into an
 * Odv, and SetStop writes it back in the same order when reporting. With no stop, the label shows
 * a placeholder from the option-specific translation key, or from a generic key when that is
 * missing.
 */
using System.Text;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Views.CustomOptions
{
    public class EvletroTicketingStopCustomOptionView : AbstractEvletroTicketingCustomOptionView
    {
        private ClickableLabel _originStopButton;

        public EvletroTicketingStopCustomOptionView(EvletroTicketingCustomOption customOption, System.EventHandler<EvletroTicketingCustomOptionViewArgs> onValueChangedHandler = null) : base(customOption, onValueChangedHandler) { }

        public Odv GetOdvFromPredefinedValue(string value)
        {
            if (value == null)
            {
                return null;
            }
            // One part is only the name. Two parts are place and name. A third part is the id, and
            // further parts are ignored, so "Town#Main St#12" gives place "Town", name "Main St"
            // and id "12".
            string[] strArray = value.Split('#');
            Odv odv = new Odv
            {
                Type = "stop"
            };
            if (strArray.Length == 1)
            {
                odv.Name = strArray[0];
            }
            else if (strArray.Length > 1)
            {
                odv.PlaceName = strArray[0];
                odv.Name = strArray[1];
                if (strArray.Length > 2)
                {
                    odv.Id = strArray[2];
                }
            }
            return odv;
        }

        public override void SetPredefinedValue(string value, System.Collections.Generic.Dictionary<string, string> additionalData, bool valueChangeAllowed = false)
        {
            SetStop(GetOdvFromPredefinedValue(value));
            // The stop is locked unless valueChangeAllowed is true. A null value leaves the
            // placeholder shown and reports null.
            _originStopButton.IsEnabled = valueChangeAllowed;
        }

        public void SetStop(Odv originStop)
        {
            if (originStop != null)
            {
                _originStopButton.Label.Text = originStop.FullName;
                // Rebuilds the place#name#id form. A null place or id adds nothing, so a stop
                // parsed from "Main St" is reported as "#Main St#".
                StringBuilder builder = new StringBuilder();
                if (originStop.PlaceName != null)
                {
                    builder.Append(originStop.PlaceName);
                }
                builder.Append("#");
                builder.Append(originStop.Name);
                builder.Append("#");
                builder.Append(originStop.Id);
                InvokeValueChanged(_customOption.Name, builder.ToString(), null);
            }
            else
            {
                // Tries the option-specific placeholder first and falls back to the generic one
                // when no translation exists. InitViews uses the same lookup.
                string text = "EvletroTicketing_" + _customOption.Name + "_Placeholder";
                if (!I18n.I18n.Has(text))
                {
                    text = "EvletroTicketing_StopSelect_Placeholder";
                }
                _originStopButton.Label.Text = I18n.I18n.Get(text);
                InvokeValueChanged(_customOption.Name, null, null);
            }
        }

        protected override void InitViews()
        {
            Label visibleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Style = Xamarin.Forms.Application.Current.Resources["LabelSmallStyle"] as Style,
            };
            visibleLabel.SetAutomationProperties("TicketingProductPage.OptionsLayout." + _customOption.Name + ".Label.Value", null, null);
            _originStopButton = new ClickableLabel(visibleLabel)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = EvletroThickness.Thickness(10, 5, 0, 5),
            };
            string key = "EvletroTicketing_" + _customOption.Name + "_Placeholder";
            if (!I18n.I18n.Has(key))
            {
                key = "EvletroTicketing_StopSelect_Placeholder";
            }
            _originStopButton.Label.Text = I18n.I18n.Get(key);
            TapGestureRecognizer gestureRecognizer = new TapGestureRecognizer();
            // A tap only requests suggestions, tagged with the option's name. A chosen stop
            // appears here only once it is passed to SetStop.
            gestureRecognizer.Tapped += (sender, e) => InvokeOdvSuggestRequired(_customOption.Name);
            _originStopButton.GestureRecognizers.Add(gestureRecognizer);
            Children.Add(_originStopButton);
        }

        /// <summary>
        /// Nothing to preset. InitViews already shows the placeholder, and no value is reported
        /// until a stop is set.
        /// </summary>
        internal override void InitValues()
        {
        }

        internal override void SetStateToMissingInformation()
        {
            _originStopButton.SetState(ClickableLabel.State.Border, Color.Red);
        }

        internal override void SetStateToNormal()
        {
            _originStopButton.SetState(ClickableLabel.State.None, Color.Transparent);
        }
    }
}
