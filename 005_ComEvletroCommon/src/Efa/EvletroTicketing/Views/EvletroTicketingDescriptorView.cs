/*
 * A picker over the configurable options that a descriptor stands for. Each choice raises
 * OnConfigurableOptionFound with the chosen option and with every concerned custom option mapped
 * to that option's value. Init fills the picker and, when the product data's child product already
 * holds an option under the descriptor's key whose value is in the list, selects it so the event
 * fires at once. In that case the picker is locked unless value changes are allowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using Xamarin.Forms;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Views
{
    /// <summary>
    /// Lets the buyer choose a configurable option value that a descriptor stands for; the
    /// chosen value is also given to the custom options the descriptor concerns.
    /// </summary>
    public class EvletroTicketingDescriptorView : ContentView
    {
        public class EvletroTicketingDescriptorEventArgs : EventArgs
        {
            public EvletroTicketingConfigurableOption ConfigurableOption { get; set; }
            public Dictionary<EvletroTicketingCustomOption, string> DescriptorCustomOptions { get; set; }
        }

        private readonly EvletroTicketingDescriptor _descriptor;
        /// <summary>
        /// Picker items are built from this list in the same order, so a picker index is also an
        /// index here.
        /// </summary>
        private readonly List<EvletroTicketingConfigurableOption> _options;
        private readonly EvletroTicketingProductData _productData;
        private readonly Picker _picker = new Picker();

        public event EventHandler<EvletroTicketingDescriptorEventArgs> OnConfigurableOptionFound;

        public EvletroTicketingDescriptorView(EvletroTicketingDescriptor descriptor, List<EvletroTicketingConfigurableOption> options, EvletroTicketingProductData productData)
        {
            _descriptor = descriptor;
            _options = options;
            _productData = productData;
        }

        /// <summary>
        /// Builds the choice; a preset product takes its value at once.
        /// </summary>
        public void Init()
        {
            // An option without a label is shown by its value.
            _picker.ItemsSource = _options.Select(o => o.Label ?? o.Value).ToList();
            // Attached before the preset selection below, so the preset also raises
            // OnConfigurableOptionFound.
            _picker.SelectedIndexChanged += (sender, e) => Choose(_picker.SelectedIndex);
            Content = _picker;

            EvletroTicketingConfigurableOption preset = null;
            // If the product data or its child product is null, the lookup is skipped and preset
            // stays null.
            _productData?.ChildProduct?.ConfigurableOptions.TryGetValue(_descriptor.ConcernedConfigurableOption.Key, out preset);
            // The match is by Value, not by reference; -1 leaves the picker enabled with nothing
            // selected.
            int index = _options.FindIndex(o => o.Value == preset?.Value);
            if (index >= 0)
            {
                _picker.IsEnabled = _productData.ValueChangeAllowed;
                _picker.SelectedIndex = index;
            }
        }

        private void Choose(int index)
        {
            // Rejects -1 from a cleared selection and any index beyond the list.
            if (index < 0 || index >= _options.Count)
            {
                return;
            }
            // Every concerned option gets the same value; a repeated option just overwrites its
            // own entry.
            Dictionary<EvletroTicketingCustomOption, string> customOptions = new Dictionary<EvletroTicketingCustomOption, string>();
            foreach (EvletroTicketingCustomOption option in _descriptor.ConcernedCustomOptions)
            {
                // For example, choosing an option with Value "2" maps each concerned custom option
                // to "2".
                customOptions[option] = _options[index].Value;
            }
            OnConfigurableOptionFound?.Invoke(this, new EvletroTicketingDescriptorEventArgs { ConfigurableOption = _options[index], DescriptorCustomOptions = customOptions });
        }
    }
}
