/*
 * Specializes the single-select picker for stops whose option values use the '#'-separated
 * place#name#id form. The picker shows "name, place", while the reported value is the full
 * original entry. A predefined stop is matched to an entry by id or by name and then locked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Views.CustomOptions
{
    public class EvletroTicketingStopSingleSelectCustomOptionView : EvletroTicketingSingleSelectCustomOptionView
    {
        public EvletroTicketingStopSingleSelectCustomOptionView(EvletroTicketingCustomOption customOption, EventHandler<EvletroTicketingCustomOptionViewArgs> onValueChangedHandler = null) : base(customOption, onValueChangedHandler) { }

        protected override List<string> GetPickerLabels()
        {
            List<string> result = new List<string>();
            foreach (string value in _customOption.Values)
            {
                string[] valueSplitted = value.Split('#');
                string label;
                if (valueSplitted.Length > 1)
                {
                    // "Town#Main St#7" shows as "Main St, Town", and an entry without '#' shows as
                    // it is.
                    label = valueSplitted[1] + ", " + valueSplitted[0];
                }
                else
                {
                    label = valueSplitted[0];
                }
                result.Add(label);
            }
            return result;
        }

        protected override List<string> GetPickerValues()
        {
            // The full entries are reported, so the receiver gets place, name and id together.
            return _customOption.Values.ToList<string>();
        }

        public override void SetPredefinedValue(string value, Dictionary<string, string> additionalData, bool valueChangeAllowed = false)
        {
            string nameIdPredefinedValue = null;
            string predefinedValueName = null;
            // value must not be null, because it is split directly.
            string[] predefinedValueSplitted = value.Split('#');
            if (predefinedValueSplitted.Length > 2)
            {
                nameIdPredefinedValue = predefinedValueSplitted[2];
            }
            if (predefinedValueSplitted.Length > 1)
            {
                predefinedValueName = predefinedValueSplitted[1];
            }
            else
            {
                predefinedValueName = predefinedValueSplitted[0];
            }
            for (int i = 0; i < _customOption.Values.Count; ++i)
            {
                predefinedValueSplitted = _customOption.Values[i].Split('#');
                string nameId = null;
                string name = null;
                if (predefinedValueSplitted.Length > 2)
                {
                    nameId = predefinedValueSplitted[2];
                }
                if (predefinedValueSplitted.Length > 1)
                {
                    name = predefinedValueSplitted[1];
                }
                else
                {
                    name = predefinedValueSplitted[0];
                }
                // When both sides carry an id, only the ids are compared and the name is not
                // tried, so "A#Main St#7" does not match "B#Main St#8". When either side lacks an
                // id, the names are compared, so "Main St" matches "Town#Main St#7".
                if (nameId != null && nameIdPredefinedValue != null)
                {
                    if (nameId.Equals(nameIdPredefinedValue))
                    {
                        _picker.SelectedIndex = i;
                        // A match locks the choice in every case, as the base class does when
                        // change is not allowed. No match leaves the view unchanged.
                        _clickableLabel.IsEnabled = false;
                        _clickableLabel.GestureRecognizers.Clear();
                        return;
                    }
                }
                else if (name != null && predefinedValueName != null && name.Equals(predefinedValueName))
                {
                    _picker.SelectedIndex = i;
                    _clickableLabel.IsEnabled = false;
                    _clickableLabel.GestureRecognizers.Clear();
                    return;
                }
            }
        }
    }
}
