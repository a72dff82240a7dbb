using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;

namespace Com.Evletro.Common.Comparers
{
    /// <summary>
    /// Orders lines as people read them: by mode, then by number with digit runs compared as
    /// numbers ("2" before "10", "S1" before "S12"), then by name; with CompareDirection also by
    /// direction, so both directions of a line stay apart (e.g. in a sorted set).
    /// </summary>
    public class NaturalOrderComparerForLines : IComparer<Line>
    {
        public bool CompareDirection { get; set; }

        public int Compare(Line x, Line y)
        {
            if (ReferenceEquals(x, y)) return 0;
            if (x == null) return -1;
            if (y == null) return 1;

            int result = x.MotTypeOrCode.CompareTo(y.MotTypeOrCode);
            if (result == 0)
            {
                result = CompareNatural(x.Number ?? x.Name, y.Number ?? y.Name);
            }
            if (result == 0)
            {
                result = CompareNatural(x.Name, y.Name);
            }
            if (result == 0 && CompareDirection)
            {
                result = string.Compare(x.Direction ?? x.DestinationText, y.Direction ?? y.DestinationText, StringComparison.Ordinal);
            }
            return result;
        }

        /// <summary>
        /// Compares digit runs by value and everything else case-insensitively.
        /// </summary>
        public static int CompareNatural(string a, string b)
        {
            if (a == null || b == null)
            {
                return a == null ? (b == null ? 0 : -1) : 1;
            }
            int i = 0, j = 0;
            while (i < a.Length && j < b.Length)
            {
                if (char.IsDigit(a[i]) && char.IsDigit(b[j]))
                {
                    int startA = i, startB = j;
                    while (i < a.Length && char.IsDigit(a[i])) i++;
                    while (j < b.Length && char.IsDigit(b[j])) j++;
                    string numberA = a.Substring(startA, i - startA).TrimStart('0');
                    string numberB = b.Substring(startB, j - startB).TrimStart('0');
                    int result = numberA.Length != numberB.Length ? numberA.Length.CompareTo(numberB.Length) : string.CompareOrdinal(numberA, numberB);
                    if (result != 0) return result;
                }
                else
                {
                    int result = char.ToUpperInvariant(a[i]).CompareTo(char.ToUpperInvariant(b[j]));
                    if (result != 0) return result;
                    i++;
                    j++;
                }
            }
            return (a.Length - i).CompareTo(b.Length - j);
        }
    }
}
