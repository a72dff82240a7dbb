/*
 * Pairs one configurable option with the custom options whose values decide it. The list is
 * wrapped, not copied: changes made through this object are blocked, but later changes to the
 * passed list still show, and a null list throws ArgumentNullException when the object is built.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Data
{
    /// <summary>
    /// Describes a configurable option by the custom options that determine its value.
    /// </summary>
    public class EvletroTicketingDescriptor : IEvletroTicketingDescriptor
    {
        public EvletroTicketingConfigurableOption ConcernedConfigurableOption { get; private set; }

        public ReadOnlyCollection<EvletroTicketingCustomOption> ConcernedCustomOptions { get; private set; }

        public EvletroTicketingDescriptor(EvletroTicketingConfigurableOption concernedConfigurableOption, List<EvletroTicketingCustomOption> concernedCustomOptions)
        {
            ConcernedConfigurableOption = concernedConfigurableOption;
            ConcernedCustomOptions = new ReadOnlyCollection<EvletroTicketingCustomOption>(concernedCustomOptions);
        }
    }
}
