
namespace Com.Evletro.Common.Efa.EvletroTicketing.Data
{
    public interface IEvletroTicketingDescriptor
    {
        /** Retrieves the {@link EvletroTicketingConfigurableOption} this {@link EvletroTicketingDescriptor} describes. */
        EvletroTicketingConfigurableOption ConcernedConfigurableOption { get; }
    }

    /** Types of a {@link EvletroTicketingCustomOptions}. */
    public enum EvletroTicketingCustomOptionType
    {
        /// <summary>
        /// Selects the kind of input used to fill a custom ticketing option.
        /// </summary>
        Freetext, SingleSelect, MultiSelect, Date, Time, DateTime
    }
}
