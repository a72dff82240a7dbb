/*
 * Orders disruption line view models by MotTypeOrCode, ascending, and only breaks ties by
 * comparing their Line values with NaturalOrderComparerForLines.
 */
using System.Collections.Generic;
using Com.Evletro.Companion.ViewModels;
using Com.Evletro.Companion.ViewModels.Disruption;

namespace Com.Evletro.Common.Comparers
{
    public class DisruptionLineViewModelComparer : IComparer<DisruptionLineViewModel>
    {
        public int Compare(DisruptionLineViewModel lhs, DisruptionLineViewModel rhs)
        {
            if (lhs.MotTypeOrCode > rhs.MotTypeOrCode)
            {
                return 1;
            }
            if (rhs.MotTypeOrCode > lhs.MotTypeOrCode)
            {
                return -1;
            }

            // A fresh comparer is built on every tie, meaning each pair with equal MotTypeOrCode.
            NaturalOrderComparerForLines ns = new NaturalOrderComparerForLines();
            return ns.Compare(lhs.Line, rhs.Line);
        }
    }
}
