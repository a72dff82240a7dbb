using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Views.CustomOptions
{
    /// <summary>
    /// Base of the views that let the buyer fill in one custom option of a product. Subclasses
    /// build their views in InitViews and report each new value through InvokeValueChanged.
    /// </summary>
    public abstract class AbstractEvletroTicketingCustomOptionView : StackLayout
    {
        /// <summary>
        /// A new value of a custom option; Data carries the relation key behind a relation id.
        /// </summary>
        public class EvletroTicketingCustomOptionViewArgs : EventArgs
        {
            public string CustomOptionName { get; set; }
            public string Value { get; set; }
            public RelationKey Data { get; set; }
            public bool DoNotSetValidUntil { get; set; }
        }

        protected readonly EvletroTicketingCustomOption _customOption;
        protected readonly EvletroTicketingChildProduct _childProduct;
        protected Label _label;

        private readonly EventHandler<EvletroTicketingCustomOptionViewArgs> _onValueChanged;

        public event EventHandler<string> OnError;

        public event EventHandler<string> OnOdvSuggestRequired;

        public string CustomOptionName
        {
            get { return _customOption.Name; }
        }

        protected AbstractEvletroTicketingCustomOptionView(EvletroTicketingCustomOption customOption, EventHandler<EvletroTicketingCustomOptionViewArgs> onValueChangedHandler)
            : this(null, customOption, onValueChangedHandler)
        {
        }

        protected AbstractEvletroTicketingCustomOptionView(EvletroTicketingChildProduct childProduct, EvletroTicketingCustomOption customOption, EventHandler<EvletroTicketingCustomOptionViewArgs> onValueChangedHandler)
        {
            _childProduct = childProduct;
            _customOption = customOption;
            _onValueChanged = onValueChangedHandler;
            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            InitViews();
        }

        protected abstract void InitViews();

        /// <summary>
        /// Sets the starting value when nothing is preset.
        /// </summary>
        internal abstract void InitValues();

        internal abstract void SetStateToMissingInformation();

        internal abstract void SetStateToNormal();

        /// <summary>
        /// Loads what the view offers to choose from; most views have nothing to load.
        /// </summary>
        public virtual void LoadData()
        {
        }

        /// <summary>
        /// Shows a value given beforehand, e.g. from a trip; additionalData holds further values
        /// of the order.
        /// </summary>
        public virtual void SetPredefinedValue(string value, Dictionary<string, string> additionalData, bool valueChangeAllowed = false)
        {
            InvokeValueChanged(_customOption.Name, value, null);
        }

        /// <summary>
        /// The label in front of the option, named by the key "EvletroTicketing_{name}_Label";
        /// the same label on every call.
        /// </summary>
        public virtual View GetLabelView()
        {
            if (_label == null)
            {
                _label = new Label
                {
                    Text = I18n.I18n.Get("EvletroTicketing_" + _customOption.Name + "_Label"),
                    VerticalOptions = LayoutOptions.Center,
                    Style = Application.Current?.Resources["LabelSmallStyle"] as Style,
                    Margin = EvletroThickness.Thickness(10, 5, 0, 5)
                };
                _label.SetAutomationProperties("TicketingProductPage.OptionsLayout." + _customOption.Name + ".Label.Title", _label.Text);
            }
            return _label;
        }

        protected void InvokeValueChanged(string customOptionName, string value, RelationKey data = null, bool doNotSetValidUntil = false)
        {
            _onValueChanged?.Invoke(this, new EvletroTicketingCustomOptionViewArgs
            {
                CustomOptionName = customOptionName,
                Value = value,
                Data = data,
                DoNotSetValidUntil = doNotSetValidUntil
            });
        }

        protected void InvokeOdvSuggestRequired(string customOptionName)
        {
            OnOdvSuggestRequired?.Invoke(this, customOptionName);
        }

        protected void InvokeError(string message)
        {
            OnError?.Invoke(this, message);
        }
    }
}
