/*
 * Two pickers for the start and end zone that turn a zone pair into a configurable option by way
 * of the tariff zone table. Init wires the pickers and starts the table request. When the request
 * finishes, the rows are kept only if their option value is in the offered list, and each picker
 * gets the distinct, sorted zone names from those rows. Every selection change looks up the row
 * for the current pair and, if it maps to an offered option, raises OnConfigurableOptionFound with
 * the option and the row's zones assigned in order to the concerned custom options. Product data
 * only decides whether the pickers can be changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using Com.Evletro.Common.Efa.EvletroTicketing.Database;
using Com.Evletro.Common.Efa.EvletroTicketing.Requests;
using Com.Evletro.Common.Util;
using Xamarin.Forms;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Views
{
    /// <summary>
    /// Lets the buyer choose the start and end zone of a trip; the shop's tariff zone table tells
    /// which configurable option value covers them. The concerned custom options get the zones
    /// (first the start, then the end zone).
    /// </summary>
    public class EvletroTicketingTariffZoneDescriptorView : ContentView
    {
        public class EvletroTicketingDescriptorEventArgs : EventArgs
        {
            public EvletroTicketingConfigurableOption ConfigurableOption { get; set; }
            public Dictionary<EvletroTicketingCustomOption, string> DescriptorCustomOptions { get; set; }
        }

        private readonly EvletroTicketingTariffZonesDescriptor _descriptor;
        private readonly List<EvletroTicketingConfigurableOption> _options;
        private readonly EvletroTicketingProductData _productData;
        private readonly Picker _fromPicker = new Picker();
        private readonly Picker _toPicker = new Picker();
        /// <summary>
        /// Starts empty, so a selection made before the table arrives finds no row; it is replaced
        /// as a whole when the request finishes.
        /// </summary>
        private List<TariffZoneDBItem> _zones = new List<TariffZoneDBItem>();

        public event EventHandler<EvletroTicketingDescriptorEventArgs> OnConfigurableOptionFound;

        public EvletroTicketingTariffZoneDescriptorView(EvletroTicketingTariffZonesDescriptor descriptor, List<EvletroTicketingConfigurableOption> options, EvletroTicketingProductData productData)
        {
            _descriptor = descriptor;
            _options = options;
            _productData = productData;
        }

        /// <summary>
        /// Loads the tariff zone table and offers the zones found in it.
        /// </summary>
        public void Init()
        {
            Content = new StackLayout { Children = { _fromPicker, _toPicker } };
            _fromPicker.SelectedIndexChanged += (sender, e) => Choose();
            _toPicker.SelectedIndexChanged += (sender, e) => Choose();
            // The chained assignment sets both pickers; with no product data they are editable.
            _fromPicker.IsEnabled = _toPicker.IsEnabled = _productData == null || _productData.ValueChangeAllowed;

            EvletroTicketingGetTariffZonesRequest request = new EvletroTicketingGetTariffZonesRequest();
            // The results are applied inside MainThreadHelper.InvokeOnMainThread, not directly in
            // the request callback.
            request.OnRequestFinished += (sender, e) => MainThreadHelper.InvokeOnMainThread(() =>
            {
                // A null result is treated as an empty table. For example, rows for options "A",
                // "B" and "C", with only "A" and "C" offered, keep the A and C rows.
                _zones = (request.DescriptorValues ?? new List<TariffZoneDBItem>())
                    .Where(z => _options.Any(o => o.Value == z.ConfigurableOptionValue)).ToList();
                // The two lists are built independently, so the user can pick a start and end with
                // no matching row; Choose then returns without raising anything.
                _fromPicker.ItemsSource = _zones.Select(z => z.ZoneFrom).Distinct().OrderBy(z => z).ToList();
                _toPicker.ItemsSource = _zones.Select(z => z.ZoneTo).Distinct().OrderBy(z => z).ToList();
            });
            // The request starts only after the handler is attached, so a quick finish is not
            // missed.
            request.StartRequest();
        }

        private void Choose()
        {
            // With nothing selected, SelectedItem is null, so no row with named zones matches.
            string from = _fromPicker.SelectedItem as string;
            string to = _toPicker.SelectedItem as string;
            // If the table has several rows for the same pair, the first one wins.
            TariffZoneDBItem zone = _zones.FirstOrDefault(z => z.ZoneFrom == from && z.ZoneTo == to);
            EvletroTicketingConfigurableOption option = zone == null ? null : _options.FirstOrDefault(o => o.Value == zone.ConfigurableOptionValue);
            if (option == null)
            {
                return;
            }
            Dictionary<EvletroTicketingCustomOption, string> customOptions = new Dictionary<EvletroTicketingCustomOption, string>();
            // The order here fixes which concerned option gets which zone: first the start, then
            // the end, then the via zone.
            string[] zones = { zone.ZoneFrom, zone.ZoneTo, zone.ZoneVia };
            // Bounded by both lengths. For example, two concerned options get the start and end
            // zone and the via zone is dropped; a fourth option would get nothing.
            for (int i = 0; i < _descriptor.ConcernedCustomOptions.Count && i < zones.Length; i++)
            {
                // A null zone, such as a missing via, leaves its option out of the map instead of
                // mapping it to null.
                if (zones[i] != null)
                {
                    customOptions[_descriptor.ConcernedCustomOptions[i]] = zones[i];
                }
            }
            OnConfigurableOptionFound?.Invoke(this, new EvletroTicketingDescriptorEventArgs { ConfigurableOption = option, DescriptorCustomOptions = customOptions });
        }
    }
}
