/*
 * A picker for a descriptor's concerned custom options. Init offers the values of the first
 * concerned option. Each selection raises OnDescriptorCustomOptionFound with that option, the
 * chosen value, and the same value mapped to every other concerned option. If the product data
 * presets a listed value for the first option, Init selects it and locks the picker unless value
 * changes are allowed. Nothing is shown until Init runs, and the view stays empty when there are
 * no concerned options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using Xamarin.Forms;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Views
{
    /// <summary>
    /// Lets the buyer choose the value of a custom option described by a descriptor: the first
    /// concerned custom option is offered, and its value is given to the other concerned ones.
    /// </summary>
    public class EvletroTicketingCustomOptionDescriptorView : ContentView
    {
        public class EvletroTicketingDescriptorEventArgs : EventArgs
        {
            public EvletroTicketingCustomOption CustomOption { get; set; }
            public string CustomOptionValue { get; set; }
            /// <summary>
            /// This holds every concerned option except the first, each mapped to the chosen value.
            /// </summary>
            public Dictionary<EvletroTicketingCustomOption, string> DescribingCustomOptions { get; set; }
        }

        private readonly EvletroTicketingDescriptor _descriptor;
        private readonly EvletroTicketingProductData _productData;
        private readonly Picker _picker = new Picker();

        public event EventHandler<EvletroTicketingDescriptorEventArgs> OnDescriptorCustomOptionFound;

        public EvletroTicketingCustomOptionDescriptorView(EvletroTicketingDescriptor descriptor, EvletroTicketingProductData productData)
        {
            _descriptor = descriptor;
            _productData = productData;
        }

        public void Init()
        {
            EvletroTicketingCustomOption option = _descriptor.ConcernedCustomOptions.FirstOrDefault();
            if (option == null)
            {
                return;
            }
            _picker.ItemsSource = option.Values;
            // The handler is attached before the preset is selected, so a preset also raises the
            // event.
            _picker.SelectedIndexChanged += (sender, e) =>
            {
                // SelectedIndex is -1 when the selection is cleared, and no event is raised then.
                if (_picker.SelectedIndex < 0)
                {
                    return;
                }
                string value = option.Values[_picker.SelectedIndex];
                // For example, concerned options A, B and C with value "2" give CustomOption A,
                // value "2", and {B: "2", C: "2"}; a repeated option would make ToDictionary
                // throw.
                OnDescriptorCustomOptionFound?.Invoke(this, new EvletroTicketingDescriptorEventArgs
                {
                    CustomOption = option,
                    CustomOptionValue = value,
                    DescribingCustomOptions = _descriptor.ConcernedCustomOptions.Skip(1).ToDictionary(co => co, co => value)
                });
            };
            Content = _picker;

            // A preset counts only if it is one of the option's values; otherwise the picker stays
            // enabled with nothing selected.
            if (_productData != null && _productData.CustomOptions.TryGetValue(option, out string preset) && option.Values.Contains(preset))
            {
                // The lock is set before the selection, so the preset is applied even when the
                // user cannot change it.
                _picker.IsEnabled = _productData.ValueChangeAllowed;
                _picker.SelectedIndex = option.Values.IndexOf(preset);
            }
        }
    }
}
