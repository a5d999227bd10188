/*
 * Holds an ordered pair of grid cells, first then second, with value equality, a matching hash and
 * an ordering, so pairs can serve as keys and be sorted.
 */
using System;
using System.Linq;

namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
    /// A RowColPair is a pair of two RowCol elements. This is being used
    /// to express the relation between two neighbouring tiles. Using
    /// this pair, we can now express the relation between the first tile (?)
    /// and the second tile (?), as the the First component refers to the
    /// first tile. For instance, RowColPair(RowCol(0,0), RowCol(1,0)) says
    /// that the tile in the first row and first column (i.e. row=0, col=0)
    /// has got a bottom neigbhour in the second row (row=1) but the same column,
    /// i.e. col = 0.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("(R:{RowFirst}/C:{ColumnFirst} - R:{RowSecond}/C:{ColumnSecond})")]
    public struct RowColPair : IComparable<RowColPair>
    {
        private RowCol rcA;
        private RowCol rcB;

        public RowColPair(RowCol a, RowCol b)
        {
            this.rcA = a;
            this.rcB = b;
        }


        public RowCol First
        {
            get { return rcA; }
        }


        public RowCol Second
        {
            get { return rcB; }
        }


        public int RowFirst
        {
            get { return rcA.Row; }
        }

        public int ColumnFirst
        {
            get { return rcA.Column; }
        }

        public int RowSecond
        {
            get { return rcB.Row; }
        }

        public int ColumnSecond
        {
            get { return rcB.Column; }
        }


        public override bool Equals(object obj)
        {
            if (!(obj is RowColPair)) return false;

            RowColPair o = (RowColPair)obj;

            // Order matters: a pair (a,b) is not equal to (b,a).
            return (o.First == this.First) && (o.Second == this.Second);
        }

        public override int GetHashCode()
        {
            // XOR gives (a,b) and (b,a) the same hash, and a pair of one cell with itself hashes
            // to 0; equal pairs still always share a hash.
            return First.GetHashCode() ^ Second.GetHashCode();
        }


        public int CompareTo(RowColPair other)
        {
            // Sorts by First, falling back to Second only on a tie, each using RowCol's own
            // CompareTo.
            int first = First.CompareTo(other.First);

            if (first != 0) return first;

            return Second.CompareTo(other.Second);
        }
    };
}
