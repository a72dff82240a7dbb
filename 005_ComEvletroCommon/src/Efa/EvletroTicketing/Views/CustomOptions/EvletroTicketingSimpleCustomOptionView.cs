/*
 * Displays a fixed value as a plain label with nothing to choose. SetPredefinedValue writes the
 * text and reports the value, and the initialization and validation-state hooks do nothing.
 */
using System.Collections.Generic;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Views.CustomOptions
{
    public class EvletroTicketingSimpleCustomOptionView : AbstractEvletroTicketingCustomOptionView
    {
        private Label _valueLabel;

        public EvletroTicketingSimpleCustomOptionView(EvletroTicketingCustomOption customOption, System.EventHandler<EvletroTicketingCustomOptionViewArgs> onValueChangedHandler = null) : base(customOption, onValueChangedHandler) { }

        public override void SetPredefinedValue(string value, Dictionary<string, string> additionalData, bool valueChangeAllowed = false)
        {
            // A null value shows as empty text but is still reported as null.
            _valueLabel.Text = value ?? "";
            InvokeValueChanged(_customOption.Name, value, null);
        }

        protected override void InitViews()
        {
            _valueLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Style = Xamarin.Forms.Application.Current.Resources["LabelSmallStyle"] as Style,
                Margin = EvletroThickness.Thickness(10, 5, 0, 5)
            };
            _valueLabel.SetAutomationProperties("TicketingProductPage.OptionsLayout." + _customOption.Name + ".Label.Value", null, null);
            Children.Add(_valueLabel);
        }

        /// <summary>
        /// There is no default to pick and no border to draw, so these hooks stay empty and the
        /// label starts blank until SetPredefinedValue runs.
        /// </summary>
        internal override void InitValues()
        {
        }

        internal override void SetStateToMissingInformation()
        {
        }

        internal override void SetStateToNormal()
        {
        }
    }
}
