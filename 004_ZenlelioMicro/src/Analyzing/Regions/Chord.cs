/*
 * Defines the basic row run with a row Y, a start X and a Length, and static statistics over
 * arrays of such runs. The end of a run is treated elsewhere as X + Length, exclusive. The sort
 * key packs Y above X so that ordering by key groups runs by row and then by start. The statistics
 * return zero for an empty array instead of failing.
 */
#region Using directives

using System;
using System.Diagnostics;
using Zenlelio.Micro.Analyzing.Interfaces;
using Zenlelio.Micro.Analyzing.Measurement;
#endregion

namespace Zenlelio.Micro.Analyzing.Regions
{
    [DebuggerDisplay("{GetDebugText()}")]
    public struct Chord   : IKey
    {
        int _y;
        int _x;
        int _length;


        /// <summary>
        /// Constructor.
        /// </summary>
        public Chord(int y, int x, int length)
        {
            _y = y;
            _x = x;
            _length = length;
        }
        /// <summary>
        /// Line No.
        /// </summary>
        public int Y
        {
            get { return _y; }
            set { _y = value; }
        }
        /// <summary>
        /// X Position.
        /// </summary>
        public int X
        {
            get { return _x; }
            set { _x = value; }
        }
        /// <summary>
        /// Length, width of the Chord.
        /// </summary>
        public int Length
        {
            get { return _length; }
            set { _length = value; }
        }

        #region IKey Members

        /// <summary>
        /// Y fills the upper 32 bits and X is added below them, so for non-negative X the key
        /// orders runs by row and then by start. Example: Y=2, X=5 gives 2·2^32 + 5. A negative X
        /// borrows from the Y part.
        /// </summary>
        public long Key
        {
            get { return ((long)this.Y << 32) + this.X; }
        }

        #endregion

        /// <summary>
        /// Set values.
        /// </summary>
        public void Set(int y, int xstart, int length)
        {
            this.Y = y;
            this.X = xstart;
            this.Length = length;
        }

        #region ChordArray Members

        /// <summary>
        /// Get mean value of chords[].Length
        /// </summary>
        public static double Mean(Chord[] chords)
        {
            int imax = chords.Length;
            if (imax == 0) return 0.0;
            Int64 lenSum = 0;
            for (int ix = 0; ix < imax; ix++)
            {
                lenSum += chords[ix].Length;
            }
            return (double)lenSum / imax;
        }
        /// <summary>
        /// Stdev of length of chord in the Chord[]
        /// </summary>
        public static double Std(Chord[] chords)
        {
            int imax = chords.Length;
            if (imax == 0) return 0.0;
            Int64 lenSum = 0;
            Int64 lenSumSquare = 0;
            int ix = 0;
            for (; ix < imax; ix++)
            {
                lenSum += chords[ix].Length;
                // One factor is widened to Int64 before multiplying, so squares of lengths above
                // 46340 do not overflow int.
                lenSumSquare += (Int64)chords[ix].Length * chords[ix].Length;
            }
            double dmean;
            double stdev;
            // The count is passed as a double together with the integer sum and sum of squares.
            // Only the standard deviation is returned, and the mean is discarded.
            Calc.MeanStd(out dmean, out stdev, imax, lenSum, lenSumSquare);
            return stdev;
        }
        /// <summary>
        /// Minimum value of length of chords[]
        /// </summary>
        public static int Min(Chord[] chords)
        {
            // Returns 0 for an empty array; otherwise the result is the smallest Length, which can
            // be negative if such runs are stored.
            int imax = chords.Length;
            if (imax == 0) return 0;
            int min = Int32.MaxValue;
            for (int ix = 0; ix < imax; ix++)
            {
                if (min > chords[ix].Length)
                {
                    min = chords[ix].Length;
                }
            }
            return min;
        }
        /// <summary>
        /// Maximum value of lentgh of chords[]
        /// </summary>
        public static int Max(Chord[] chords)
        {
            int imax = chords.Length;
            if (imax == 0) return 0;
            int max = Int32.MinValue;
            for (int ix = 0; ix < imax; ix++)
            {
                if (max < chords[ix].Length)
                {
                    max = chords[ix].Length;
                }
            }
            return max;
        }
        /// <summary>
        /// Get number of chords on y line.
        /// </summary>
        public static int MaxChordCountX(Chord[] chords)
        {
            int imax = chords.Length;
            if (imax == 0) return 0;

            int prevy = chords[0].Y;
            int count1 = 1;
            int max1 = 1;
            for (int ix = 1; ix < imax; ix++)
            {
                int y = chords[ix].Y;
                if (prevy == y)
                {
                    count1++;
                }
                else
                {
                    if (max1 < count1)
                    {
                        max1 = count1;
                    }
                    count1 = 1;
                    prevy = y;
                }
            }
            // The last row group is not closed inside the loop, so it is checked here.
            if (max1 < count1)
            {
                max1 = count1;
            }
            return max1;
        }
        /// <summary>
        /// return true if value of all members are same.
        /// </summary>
        public static bool Equals(Chord ch1, Chord ch2)
        {
            if (ch1.Y != ch2.Y) return false;
            if (ch1.X != ch2.X) return false;
            if (ch1.Length != ch2.Length) return false;
            return true;
        }

        #endregion
        #region IDebug Members

        internal string GetDebugText()
        {
            return string.Format("Chord: {0}, {1}, {2}", this.Y, this.X, this.Length);
        }
        #endregion
    }
}
