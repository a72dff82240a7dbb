using System;
using System.Collections.Generic;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Data
{
    /// <summary>
    /// One purchasable variant of a parent product, picked by the values of its configurable
    /// options (e.g. zone "A", passenger "adult").
    /// </summary>
    public class EvletroTicketingChildProduct : AbstractEvletroTicketingProduct
    {
        /// <summary>
        /// Configurable option key to this variant's choice (key, label and value).
        /// </summary>
        public Dictionary<string, EvletroTicketingConfigurableOption> ConfigurableOptions { get; private set; }

        /// <summary>
        /// Custom options whose value is described by a descriptor, e.g. a zone option filled in
        /// from the chosen stops.
        /// </summary>
        public Dictionary<EvletroTicketingCustomOption, EvletroTicketingDescriptor> CustomOptionDescriptors { get; private set; }

        public EvletroTicketingParentProduct ParentProduct { get; internal set; }

        public int NumCredits { get; private set; }

        public int ValidityMinutes { get; private set; }

        /// <summary>
        /// Validity on Saturdays, Sundays and holidays; 0 = as on other days.
        /// </summary>
        public int ValidityMinutesWeekend { get; private set; }

        /// <summary>
        /// Time of day ("HH:mm") the ticket is always valid from, whenever it is bought; null when
        /// it is valid from the chosen time. The weekend one holds on Saturdays, Sundays and holidays.
        /// </summary>
        public string FixedValidFrom { get; internal set; }

        public string FixedValidFromWeekend { get; internal set; }

        public bool IsFakeCatalogProduct
        {
            get { return ParentProduct != null && ParentProduct.IsFakeCatalogProduct; }
        }

        public EvletroTicketingChildProduct(string sku, string efaId, string name, string shortDescription, string description,
            float price, bool onlyFromJourneyPlanner,
            List<EvletroTicketingCustomOption> optionalCustomOptions, List<EvletroTicketingCustomOption> requiredCustomOptions,
            EvletroTicketingCreditProductInfo creditProductInfo,
            DateTime? productValidFrom, DateTime? productValidUntil, string validityFormat, TicketValidityPeriod validityPeriod,
            Dictionary<string, EvletroTicketingConfigurableOption> configurableOptions, Dictionary<EvletroTicketingCustomOption, EvletroTicketingDescriptor> customOptionDescriptors,
            int numCredits, int validityMinutes, int validityMinutesWeekend)
            : base(sku, efaId, name, shortDescription, description, price, onlyFromJourneyPlanner, optionalCustomOptions, requiredCustomOptions,
                  creditProductInfo, productValidFrom, productValidUntil, validityFormat, validityPeriod)
        {
            ConfigurableOptions = configurableOptions ?? new Dictionary<string, EvletroTicketingConfigurableOption>();
            CustomOptionDescriptors = customOptionDescriptors ?? new Dictionary<EvletroTicketingCustomOption, EvletroTicketingDescriptor>();
            NumCredits = numCredits;
            ValidityMinutes = validityMinutes;
            ValidityMinutesWeekend = validityMinutesWeekend;
        }
    }
}
