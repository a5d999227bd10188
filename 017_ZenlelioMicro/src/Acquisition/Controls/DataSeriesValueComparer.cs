/*
 * Orders boxed values: two doubles compare numerically, and any other pair compares by
 * GetHashCode.
 */
using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Acquisition.Controls
{
    class DataSeriesValueComparer : IComparer<Object>
    {
        public int Compare(object x, object y)
        {
            if ((x is double) && (y is double))
            {
                double value = (double)x;
                return value.CompareTo((double)y);
            }
            // A null argument throws here, and an int paired with a double also falls through to
            // the hash codes.
            return x.GetHashCode().CompareTo(y.GetHashCode());
        }
    }
}
