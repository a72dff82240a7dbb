namespace Com.Evletro.Common.Efa.EvletroTicketing.Database
{
    /// <summary>
    /// One row of the tariff zone table: the configurable option value that stands for a trip
    /// from one zone to another, optionally via a third.
    /// </summary>
    public class TariffZoneDBItem
    {
        public string ConfigurableOptionValue { get; set; }

        public string ZoneFrom { get; set; }

        public string ZoneTo { get; set; }

        public string ZoneVia { get; set; }
    }
}
