/*
 * Carries a dash pattern for a line: a phase and an interval array, stored as they are given with
 * no checks.
 */
namespace Com.Evletro.Common.Efa.Views.Geometry
{
    public class EvletroDashedLineProperties
    {
        public float Phase { get; set; }
        public float[] Interval { get; set; }

        public EvletroDashedLineProperties(float phase, float[] interval)
        {
            Phase = phase;
            Interval = interval;
        }
    }
}
