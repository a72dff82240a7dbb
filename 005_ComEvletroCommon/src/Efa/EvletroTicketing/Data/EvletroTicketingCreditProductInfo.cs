namespace Com.Evletro.Common.Efa.EvletroTicketing.Data
{
    /// <summary>
    /// For products paid with credits: the product that charges the credits and how many it adds.
    /// </summary>
    public class EvletroTicketingCreditProductInfo
    {
        public string ChargeSKU { get; private set; }

        public int NumberOfCreditsToAdd { get; private set; }

        public EvletroTicketingCreditProductInfo(string chargeSKU, int numberOfCreditsToAdd)
        {
            ChargeSKU = chargeSKU;
            NumberOfCreditsToAdd = numberOfCreditsToAdd;
        }
    }
}
