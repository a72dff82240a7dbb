/*
 * Lets the user pick one of the option's values through a hidden Picker that opens when the
 * visible label is tapped. Two virtual methods split each entry of the option's Values into a
 * display label and a reported value. Their lists must keep the same order, because the picker's
 * selected index is used to look up both. Each change of the selected index, whether from the
 * user, InitValues or SetPredefinedValue, updates the label text and reports the matching value.
 */
using System.Collections.Generic;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Views.CustomOptions
{
    public class EvletroTicketingSingleSelectCustomOptionView : AbstractEvletroTicketingCustomOptionView
    {
        /// <summary>
        /// The picker is never shown. It supplies the platform's choice dialog and holds the
        /// selected index.
        /// </summary>
        protected Picker _picker;
        protected ClickableLabel _clickableLabel;

        public EvletroTicketingSingleSelectCustomOptionView(EvletroTicketingCustomOption customOption, System.EventHandler<EvletroTicketingCustomOptionViewArgs> onValueChangedHandler = null) : base(customOption, onValueChangedHandler) { }
        public EvletroTicketingSingleSelectCustomOptionView(EvletroTicketingChildProduct childProduct, EvletroTicketingCustomOption customOption) : base(childProduct, customOption, null) { }

        protected override void InitViews()
        {
            Label visibleLabel = new Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = Xamarin.Forms.Application.Current.Resources["LabelSmallStyle"] as Style,
            };
            visibleLabel.SetAutomationProperties("TicketingProductPage.OptionsLayout." + _customOption.Name + ".Label.Value", null, null);

            _clickableLabel = new ClickableLabel(visibleLabel)
            {
                Margin = EvletroThickness.Thickness(10, 5, 0, 5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            // With a single value there is nothing to choose, so the label is disabled and no tap
            // handler is attached.
            if (_customOption.Values.Count > 1)
            {
                TapGestureRecognizer gestureRecognizer = new TapGestureRecognizer();
                gestureRecognizer.Tapped += (s, e) =>
                {
                    // Focusing the hidden picker opens its chooser. The call runs on the main
                    // thread because it touches the UI.
                    MainThreadHelper.InvokeOnMainThread(() => _picker.Focus());
                };
                _clickableLabel.GestureRecognizers.Add(gestureRecognizer);
            }
            else
            {
                _clickableLabel.IsEnabled = false;
            }
            Children.Add(_clickableLabel);

            _picker = new Picker
            {
                IsVisible = false,
            };

            _picker.ItemsSource = GetPickerLabels();
            _picker.SelectedIndexChanged += (sender, e) =>
            {
                visibleLabel.Text = _picker.SelectedItem.ToString();
                // Reports the value at the same index as the shown label, so the entry "Adult;A"
                // shows "Adult" and reports "A".
                InvokeValueChanged(_customOption.Name, GetPickerValues()[_picker.SelectedIndex], null);
            };

            Children.Add(_picker);
        }

        internal override void InitValues()
        {
            // Selecting the first entry of a new picker fires SelectedIndexChanged, which reports
            // the first value as the default.
            _picker.SelectedIndex = 0;
        }

        protected virtual List<string> GetPickerLabels()
        {
            List<string> result = new List<string>();
            foreach (string value in _customOption.Values)
            {
                // The label is the part before the first ';', and an entry without ';' is its own
                // label.
                result.Add(value.Split(';')[0]);
            }
            return result;
        }

        protected virtual List<string> GetPickerValues()
        {
            List<string> result = new List<string>();
            foreach (string value in _customOption.Values)
            {
                string[] valueSplitted = value.Split(';');
                // The value is the second ';'-part, or the whole entry when there is none, so
                // "Child" gives "Child". Any third part is ignored.
                result.Add(valueSplitted[valueSplitted.Length > 1 ? 1 : 0]);
            }
            return result;
        }

        /// <summary>
        /// Compared against values, not labels. A match sets the choice and, unless the value may
        /// change, removes tapping; no match leaves the view unchanged.
        /// </summary>
        public override void SetPredefinedValue(string value, Dictionary<string, string> additionalData, bool valueChangeAllowed = false)
        {
            List<string> values = GetPickerValues();
            for (int i = 0; i < values.Count; ++i)
            {
                // Exact, case-sensitive string comparison. A null value matches nothing.
                if (values[i].Equals(value))
                {
                    _picker.SelectedIndex = i;
                    _clickableLabel.IsEnabled = valueChangeAllowed;
                    if (!valueChangeAllowed)
                    {
                        // This class does not add the recognizer back, so a locked choice stays
                        // untappable.
                        _clickableLabel.GestureRecognizers.Clear();
                    }
                    return;
                }
            }
        }

        internal override void SetStateToMissingInformation()
        {
            // Red border for the missing-information state. SetStateToNormal clears it.
            _clickableLabel.SetState(ClickableLabel.State.Border, Color.Red);
        }

        internal override void SetStateToNormal()
        {
            _clickableLabel.SetState(ClickableLabel.State.None, Color.Transparent);
        }
    }
}
