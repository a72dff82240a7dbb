using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Data
{
    /// <summary>
    /// What parent and child products of the ticket shop share: identity, texts, price, the
    /// custom options a buyer fills in, credit data and the period the product is sold in.
    /// </summary>
    public abstract class AbstractEvletroTicketingProduct
    {
        /// <summary>
        /// How long a bought ticket is valid.
        /// </summary>
        public enum TicketValidityPeriod
        {
            Unknown,
            Minutes,
            Day,
            Week,
            Month,
            Year
        }

        /// <summary>
        /// The bounds within which the buyer may choose the start of validity.
        /// </summary>
        public class UserValiditySettingLimit
        {
            public int MaxDaysInFuture { get; private set; }

            public UserValiditySettingLimit(int maxDaysInFuture)
            {
                MaxDaysInFuture = maxDaysInFuture;
            }
        }

        public string SKU { get; private set; }
        public string EfaId { get; private set; }
        public string Name { get; private set; }
        public string ShortDescription { get; private set; }
        public string Description { get; private set; }
        public float Price { get; private set; }
        public bool IsOnlyFromJourneyPlanner { get; private set; }
        public ReadOnlyCollection<EvletroTicketingCustomOption> OptionalCustomOptions { get; private set; }
        public ReadOnlyCollection<EvletroTicketingCustomOption> RequiredCustomOptions { get; private set; }
        public EvletroTicketingCreditProductInfo CreditProductInfo { get; private set; }
        public DateTime? ProductValidFrom { get; private set; }
        public DateTime? ProductValidUntil { get; private set; }
        public string ValidityFormat { get; private set; }
        public TicketValidityPeriod ValidityPeriod { get; private set; }

        protected AbstractEvletroTicketingProduct(string sku, string efaId, string name, string shortDescription, string description,
            float price, bool onlyFromJourneyPlanner,
            List<EvletroTicketingCustomOption> optionalCustomOptions, List<EvletroTicketingCustomOption> requiredCustomOptions,
            EvletroTicketingCreditProductInfo creditProductInfo,
            DateTime? productValidFrom, DateTime? productValidUntil, string validityFormat, TicketValidityPeriod validityPeriod)
        {
            SKU = sku;
            EfaId = efaId;
            Name = name;
            ShortDescription = shortDescription;
            Description = description;
            Price = price;
            IsOnlyFromJourneyPlanner = onlyFromJourneyPlanner;
            OptionalCustomOptions = new ReadOnlyCollection<EvletroTicketingCustomOption>(optionalCustomOptions ?? new List<EvletroTicketingCustomOption>());
            RequiredCustomOptions = new ReadOnlyCollection<EvletroTicketingCustomOption>(requiredCustomOptions ?? new List<EvletroTicketingCustomOption>());
            CreditProductInfo = creditProductInfo;
            ProductValidFrom = productValidFrom;
            ProductValidUntil = productValidUntil;
            ValidityFormat = validityFormat;
            ValidityPeriod = validityPeriod;
        }

        /// <summary>
        /// The required or optional custom option of that name; null when there is none.
        /// </summary>
        public EvletroTicketingCustomOption GetCustomOption(string name)
        {
            return RequiredCustomOptions.Concat(OptionalCustomOptions).FirstOrDefault(co => co.Name.Equals(name));
        }

        public bool HasCustomOption(string name)
        {
            return GetCustomOption(name) != null;
        }

        /// <summary>
        /// True when the product is sold on the date; an open bound does not restrict.
        /// </summary>
        public bool IsAvailableOnDate(DateTime date)
        {
            return (ProductValidFrom == null || ProductValidFrom.Value.Date <= date.Date)
                && (ProductValidUntil == null || ProductValidUntil.Value.Date >= date.Date);
        }
    }
}
