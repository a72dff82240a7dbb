
/*
 * Three values, List, Journeyplanner and Historical, numbered 0 to 2 by default.
 */
namespace Com.Evletro.Common.Efa.EvletroTicketing
{
    public enum PurchasedFromValues
    {
        List, Journeyplanner, Historical
    }
}
