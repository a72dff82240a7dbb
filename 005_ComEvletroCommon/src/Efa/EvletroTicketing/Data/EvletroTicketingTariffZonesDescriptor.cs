/*
 * Descriptor that ties one configurable option to the custom options it concerns, for use through
 * IEvletroTicketingDescriptor. The custom option list is wrapped read-only over the caller's list,
 * not copied, while ConcernedConfigurableOption keeps a public setter and can be replaced later.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Data
{
	public class EvletroTicketingTariffZonesDescriptor : IEvletroTicketingDescriptor
	{
		public EvletroTicketingConfigurableOption ConcernedConfigurableOption { get; set; }
		public ReadOnlyCollection<EvletroTicketingCustomOption> ConcernedCustomOptions { get { return _concernedCustomOptions; } }
		private readonly ReadOnlyCollection<EvletroTicketingCustomOption> _concernedCustomOptions;

		public EvletroTicketingTariffZonesDescriptor(EvletroTicketingConfigurableOption concernedConfigurableOption, List<EvletroTicketingCustomOption> concernedCustomOptions)
		{
			this.ConcernedConfigurableOption = concernedConfigurableOption;
			this._concernedCustomOptions = new ReadOnlyCollection<EvletroTicketingCustomOption>(concernedCustomOptions);
		}
	}

}
