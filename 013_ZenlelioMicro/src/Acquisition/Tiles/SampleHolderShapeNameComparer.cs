/*
 * Orders sample holder shapes by name as a person reads them: letters alphabetically, numbers by
 * value ("A2" before "A10"), then by row and column.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Zenlelio.Micro.Acquisition
{
    public class SampleHolderShapeNameComparer : IComparer<SampleHolderShape>
    {
        /// <summary>
        /// Splits a name into runs of digits and of other characters, so "A10" gives "A" and "10",
        /// which are then compared run by run.
        /// </summary>
        private static readonly Regex Parts = new Regex(@"\d+|\D+");

        public int Compare(SampleHolderShape x, SampleHolderShape y)
        {
            if (ReferenceEquals(x, y))
            {
                return 0;
            }

            // A null shape sorts before any shape.
            if (x == null || y == null)
            {
                return x == null ? -1 : 1;
            }

            int result = CompareNames(x.Name ?? string.Empty, y.Name ?? string.Empty);
            if (result == 0)
            {
                // Shapes with equal names fall back to row, then column.
                result = x.RowIndex.CompareTo(y.RowIndex);
            }

            return result != 0 ? result : x.ColumnIndex.CompareTo(y.ColumnIndex);
        }

        private static int CompareNames(string x, string y)
        {
            MatchCollection xParts = Parts.Matches(x);
            MatchCollection yParts = Parts.Matches(y);
            for (int i = 0; i < Math.Min(xParts.Count, yParts.Count); i++)
            {
                string a = xParts[i].Value;
                string b = yParts[i].Value;
                int result;
                if (char.IsDigit(a[0]) && char.IsDigit(b[0]))
                {
                    // Digit runs are compared by value without parsing, so long numbers cannot
                    // overflow: leading zeros are dropped, and a shorter run is smaller ("2"
                    // before "10"). Runs of equal length compare character by character, so "007"
                    // equals "7".
                    result = a.TrimStart('0').Length.CompareTo(b.TrimStart('0').Length);
                    if (result == 0)
                    {
                        result = string.CompareOrdinal(a.TrimStart('0'), b.TrimStart('0'));
                    }
                }
                else
                {
                    // A digit run against text, or text against text, compares as strings in the
                    // current culture, ignoring case.
                    result = string.Compare(a, b, StringComparison.CurrentCultureIgnoreCase);
                }

                if (result != 0)
                {
                    return result;
                }
            }

            // When every shared run is equal, the name with fewer runs comes first, e.g. "A"
            // before "A1", and an empty name before any other.
            return xParts.Count.CompareTo(yParts.Count);
        }
    }
}
