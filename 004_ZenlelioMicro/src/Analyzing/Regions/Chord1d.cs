/*
 * Defines the run types used by the per-row builders: a start–end run, the same run carrying a
 * region id, and a run with a row and an absolute end. Runs are half-open in practice: an end
 * equals start plus length, and areas are computed as End − Start. Merge folds a new range into a
 * run and reports whether it touched the run; because these are structs, callers must write the
 * changed copy back into their array. The keys pack one field into the upper 32 bits so that
 * sorting by key orders runs by that field first.
 */
#region Using directives

using System.Diagnostics;
using Zenlelio.Micro.Analyzing.Interfaces;
#endregion

namespace Zenlelio.Micro.Analyzing.Regions
{
    [DebuggerDisplay("{GetDebugText()}")]
    internal struct Chord1d : IKey
    {
        int _start;
        int _end;
        /// <summary>
        /// Constructor
        /// </summary>
        public Chord1d(int start, int end)
        {
            _start = start;
            _end = end;
        }
        /// <summary>
        /// start pos.
        /// </summary>
        public int Start { get { return _start; } set { _start = value; } }
        /// <summary>
        /// end pos.
        /// </summary>
        public int End { get { return _end; } set { _end = value; } }

        #region IKey Members

        public long Key
        {
            // Orders runs by start and then by end, for non-negative end values.
            get { return ((long)_start << 32) + _end; }
        }
        #endregion

        /// <summary>
        /// Returns false only when [xs, xe] lies entirely left or right of the run. Otherwise the
        /// run grows to cover the union. Touching counts as overlap: (2,5).Merge(5,8) gives (2,8),
        /// (4,6).Merge(1,4) gives (1,6), and (4,6).Merge(1,3) returns false.
        /// </summary>
        public bool Merge(int xs, int xe)
        {
            if (this.Start <= xs)
            {
                if (this.End < xs) return false;
                if (this.End < xe)
                {
                    this.End = xe;
                    return true;
                }
            }
            else
            {
                // Start > xs
                if (this.Start > xe) return false;
                if (this.End < xs)
                {
                    return true;
                }
                // overlapping
                this.Start = xs;
                if (this.End < xe)
                {
                    this.End = xe;
                    return true;
                }
            }
            // Reached when the new range lies fully inside the run, which is still reported as a
            // merge.
            return true;
        }
        #region IDebug Members

        internal string GetDebugText()
        {
            return string.Format("Chord1d: {0} -> {1}", this.Start, this.End);
        }
        #endregion
    }
    /// <summary>
    /// Holds the same start and end as Chord1d plus the id of the region the run came from; the id
    /// does not take part in the key or in Merge.
    /// </summary>
    [DebuggerDisplay("{GetDebugText()}")]
    internal struct Chord1dLabel : IKey
    {
        int _start;
        int _end;
        int _id;
        /// <summary>
        /// Constructor
        /// </summary>
        public Chord1dLabel(int start, int end, int id)
        {
            _start = start;
            _end = end;
            _id = id;
        }
        /// <summary>
        /// start pos.
        /// </summary>
        public int Start { get { return _start; } set { _start = value; } }
        /// <summary>
        /// end pos.
        /// </summary>
        public int End { get { return _end; } set { _end = value; } }
        /// <summary>
        /// Id of which this chord belongs to.
        /// </summary>
        public int ID { get { return _id; } set { _id = value; } }
        #region IKey Members

        /// <summary>
        /// Key value to accellerate comparison speed.
        /// </summary>
        public long Key
        {
            get { return ((long)_start << 32) + _end; }
        }
        #endregion

        /// <summary>
        /// Merge chord is possible when returned true. Chord1dLabel Data will be changed.
        /// </summary>
        public bool Merge(int xs, int xe)
        {
            if (this.Start <= xs)
            {
                if (this.End < xs) return false;
                if (this.End < xe)
                {
                    this.End = xe;
                    return true;
                }
            }
            else
            {
                // Start > xs
                if (this.Start > xe) return false;
                if (this.End < xs)
                {
                    return true;
                }
                // overlapping
                this.Start = xs;
                if (this.End < xe)
                {
                    this.End = xe;
                    return true;
                }
            }
            return true;
        }
        #region IDebug Members

        internal string GetDebugText()
        {
            return string.Format("Chord1d: {0} -> {1}", this.Start, this.End);
        }
        #endregion
    }
    /// <summary>
    /// Absolute Chord. Class for VectorComparisons.
    /// </summary>
    internal struct ChordAbs : IKey
    {
        int _y;
        int _xstart;
        int _xend;

        public ChordAbs(int y, int xstart, int xend)
        {
            _xstart = xstart;
            _xend = xend;
            _y = y;
        }
        /// <summary>
        /// Line pos.
        /// </summary>
        public int Y { get { return _y; } set { _y = value; } }
        /// <summary>
        /// Starting X position.
        /// </summary>
        public int XStart { get { return _xstart; } set { _xstart = value; } }
        /// <summary>
        /// End position in X.
        /// </summary>
        public int XEnd { get { return _xend; } set { _xend = value; } }

        #region IKey Members

        /// <summary>
        /// Key.
        /// </summary>
        public long Key
        {
            // Uses the same packing as Chord.Key, so ChordAbs and Chord arrays sort in the same
            // row-then-start order.
            get { return ((long)this.Y << 32) + this.XStart; }
        }

        #endregion

        /// <summary>
        /// Copy data drom ch to this.
        /// </summary>
        public void Set(Chord ch)
        {
            Y = ch.Y;
            XStart = ch.X;
            XEnd = ch.X + ch.Length;
        }
        /// <summary>
        /// Store parameters into this.
        /// </summary>
        public void Set(int y, int xstart, int xend)
        {
            XStart = xstart;
            XEnd = xend;
            Y = y;
        }

        public override string ToString()
        {
            return string.Format("y={0}  x={1}-{2}", Y, XStart, XEnd);
        }
    }
}
