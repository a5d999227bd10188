/*
 * Builds a region as per-row lists of start–end runs and tests whether points fall inside it. Runs
 * are appended whole with Add or grown one pixel at a time with SetAndMerge, and count totals the
 * runs created. Row lists are created only when first used, and an unused row stays null. The
 * IsInside overloads scan a row's list linearly, treating each run as half-open.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.Analyzing.Regions
{
    internal class ChordListHarp
    {
        private int count;
        private List<Chord1d>[] chords;
        private int width;
        private int height;
        /// <summary>
        /// Row of the most recent SetAndMerge call that started a new run; -1 before any call. Add
        /// does not change it.
        /// </summary>
        int yprev;
        public ChordListHarp(int width, int height)
        {
            this.Width = width;
            this.Height = height;
            this.count = 0;
            chords = new List<Chord1d>[height];
            yprev = -1;
        }
        public int Width
        {
            get
            {
                return width;
            }
            set
            {
                width = value;
            }
        }
        public int Height
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
            }
        }
        public int Count
        {
            get
            {
                return count;
            }
        }
        public void Add(int y, int xs, int length)
        {
            // Calls for rows outside the list array are ignored.
            if (y < 0 || chords.Length <= y)
                return;
            List<Chord1d> row = chords[y];
            if (row == null)
                row = chords[y] = new List<Chord1d>();
            int xe = xs + length;
            Chord1d ch = new Chord1d(xs, xe);
            row.Add(ch);
            count++;
        }
        /// <summary>
        /// Runs of consecutive pixels on one row collapse into a single run, but only by extending
        /// the last run in that row. Example: (5,2), (6,2), (4,2) build (4,7), and count grows by
        /// one.
        /// </summary>
        public void SetAndMerge(int x, int y)
        {
            if (y < 0 || chords.Length <= y)
                return;
            List<Chord1d> row = chords[y];
            if (row == null) row = chords[y] = new List<Chord1d>();
            if (y == yprev)
            {
                Chord1d ch = row[row.Count - 1];
                // The new pixel is just left of the last run's start.
                if (ch.Start - 1 == x)
                {
                    ch.Start = x;
                    row[row.Count - 1] = ch;
                }
                else if (ch.End == x)
                {
                    ch.End = x + 1;
                    row[row.Count - 1] = ch;
                }
                else
                {
                    Chord1d newch = new Chord1d(x, x + 1);
                    row.Add(newch);
                    count++;
                }
            }
            else
            {
                Chord1d newch = new Chord1d(x, x + 1);
                row.Add(newch);
                count++;
                yprev = y;
            }
        }
        /// <summary>
        /// Indexer
        /// </summary>
        public List<Chord1d> this[int y]
        {
            get
            {
                if (y >= Height) return null;
                if (y < 0) return null;
                return chords[y];
            }
        }
        /// <summary>
        /// No range check is made on y, so y must lie in 0..Height − 1.
        /// </summary>
        public bool IsInside(int x, int y)
        {
            List<Chord1d> row = chords[y];
            if (row == null)
            {
                return false;
            }
            int imax = row.Count;
            for (int ix = 0; ix < imax; ix++)
            {
                Chord1d chord = row[ix];
                if (chord.Start <= x)
                {
                    if (x < row[ix].End)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns true as soon as any crack point of reg lies inside any run. Coordinates are
        /// truncated toward zero by the int cast, so 3.7 becomes 3. Points on rows at or beyond the
        /// list array are skipped.
        /// </summary>
        public bool IsInside(Region2d reg)
        {
            System.Windows.Point[] pts = reg.GetCrackPoints();
            int imax = pts.Length;
            for (int ix = 0; ix < imax; ix++)
            {
                System.Windows.Point pt = pts[ix];
                int x = (int)pt.X;
                int y = (int)pt.Y;
                if (chords.Length <= y) continue;
                List<Chord1d> row = chords[y];
                if (row != null)
                {
                    for (int jx = 0; jx < row.Count; jx++)
                    {
                        Chord1d ch1 = row[jx];
                        if (ch1.Start <= x)
                        {
                            if (x < row[jx].End)
                                return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
