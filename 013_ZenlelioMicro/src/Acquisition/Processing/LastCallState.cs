/*
 * Holds the highest row number ever reported across threads, starting at int.MinValue. Updates go
 * through a compare-and-swap retry loop, so the stored value can only increase.
 */
using System.Threading;

namespace Zenlelio.Micro.Acquisition.Processing
{
    internal class LastCallState
    {
        private int lastCallRow = int.MinValue;

        public int RowNumberWhichIsOverdue
        {
            get { return Thread.VolatileRead(ref lastCallRow); }
        }

        public void SetLastCallRow(int row)
        {
            int original;
            do
            {
                original = Thread.VolatileRead(ref lastCallRow);
                // Rows at or below the stored value are ignored, so stale or duplicate reports
                // never move the value backwards.
                if (row <= original)
                    return;
            } while (Interlocked.CompareExchange(ref this.lastCallRow, row, original) != original);
        }
    }
}
