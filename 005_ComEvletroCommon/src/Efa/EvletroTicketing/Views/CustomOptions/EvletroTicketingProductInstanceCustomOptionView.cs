/*
 * A value display for a custom option that the user cannot edit: a single label shows a value
 * pushed in from outside and passes that value on through the base class's value-changed callback
 * under the option's name. InitViews creates the label, so it must run before any value or state
 * is set. Both the direct setter and the preset path go through SetSelectedValue, and the two
 * state methods only recolour the label's text.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Views.CustomOptions
{
    /// <summary>
    /// Shows the product instance (relation key) of the chosen origin stop; the value is set from
    /// outside once the stop's zones are known.
    /// </summary>
    public class EvletroTicketingProductInstanceCustomOptionView : AbstractEvletroTicketingCustomOptionView
    {
        private Label _valueLabel;

        public EvletroTicketingProductInstanceCustomOptionView(EvletroTicketingChildProduct childProduct, EvletroTicketingCustomOption customOption, EventHandler<EvletroTicketingCustomOptionViewArgs> onValueChangedHandler)
            : base(childProduct, customOption, onValueChangedHandler)
        {
        }

        protected override void InitViews()
        {
            _valueLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(10, 5, 0, 5)
            };
            // The automation id comes from the option name, e.g. an option named "Zone" gets
            // "TicketingProductPage.OptionsLayout.Zone.Label.Value".
            _valueLabel.SetAutomationProperties("TicketingProductPage.OptionsLayout." + _customOption.Name + ".Label.Value");
            Children.Add(_valueLabel);
        }

        /// <summary>
        /// Shows and reports the value; null clears it.
        /// </summary>
        public void SetSelectedValue(string value)
        {
            // Null is shown as empty text, but listeners still receive null rather than "", so a
            // cleared value is reported as unset.
            _valueLabel.Text = value ?? "";
            InvokeValueChanged(_customOption.Name, value);
        }

        public override void SetPredefinedValue(string value, Dictionary<string, string> additionalData, bool valueChangeAllowed = false)
        {
            // A preset takes the same path as a normal value, so it is displayed and reported at
            // once.
            SetSelectedValue(value);
        }

        /// <summary>
        /// There is nothing to preload here; the label stays blank until a value arrives from
        /// outside.
        /// </summary>
        internal override void InitValues()
        {
        }

        internal override void SetStateToMissingInformation()
        {
            // Red text marks the option as still lacking a value.
            _valueLabel.TextColor = Color.Red;
        }

        internal override void SetStateToNormal()
        {
            // Color.Default returns to the platform's text colour.
            _valueLabel.TextColor = Color.Default;
        }
    }
}
