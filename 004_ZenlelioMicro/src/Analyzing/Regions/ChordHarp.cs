/*
 * Holds a region as fixed-capacity arrays of start–end runs, one array per image row, and builds,
 * dilates and reads back such regions. Runs are added from a region, from absolute runs or one at
 * a time with merging, and StartY and EndY track the span of rows filled. Sort orders and squeezes
 * each row in that span. MorphUnion writes the sum of two harps' runs into this one, producing a
 * dilated region. The result is copied back into a region or read row by row through the indexer
 * and GetCount.
 */
using System;

namespace Zenlelio.Micro.Analyzing.Regions
{
    /// <summary>
    /// Chord Class.
    /// </summary>
    internal class ChordHarp
    {
        /// <summary>
        /// Number of valid runs in each row; entries beyond it in that row are unused.
        /// </summary>
        int[] counts;
        /// <summary>
        /// One array per row, height + 1 rows, each with chordXAllocCount slots; a row never holds
        /// more runs than that.
        /// </summary>
        Chord1d[][] chords;
        int width;
        int height;
        /// <summary>
        /// Lowest row filled so far, starting at height so that the first run lowers it.
        /// </summary>
        int startY;
        /// <summary>
        /// Highest row filled so far; EndY reports one past it.
        /// </summary>
        int endY;
        int ofsY;
        int chordXAllocCount;


        /// <summary>
        /// startY begins above endY, so the row span is empty until runs are set.
        /// </summary>
        public ChordHarp(int width, int height, int chordXAllocCount)
        {
            this.chordXAllocCount = chordXAllocCount;
            startY = height;
            endY = 0;
            Init(width, height, chordXAllocCount);
        }
        /// <summary>
        /// Constructor
        /// </summary>

        public ChordHarp(int width, int height)
            : this(width, height, width / 2) 
        {
        }
        /// <summary>
        /// Copy CHord from Region2d.
        /// </summary>
        public void SetChords(Region2d reg, System.Windows.Int32Rect clipRect)
        {
            // The clip rectangle is half-open: x in [X, X + Width) and y in [Y, Y + Height).
            int cx1 = clipRect.X;
            int cx2 = cx1 + clipRect.Width;
            int cy1 = clipRect.Y;
            int cy2 = cy1 + clipRect.Height;
            if (this.chords == null)
            {
                return;
            }
            Chord[] chords = reg.GetChords();
            int imax = reg.GetChords().Length;
            for (int ix = 0; ix < imax; ix++)
            {
                int y = chords[ix].Y;
                // Rows outside the clip are skipped, but the row index is otherwise used as is, so
                // it must not exceed the harp's height.
                if (y < cy1 || cy2 <= y)
                {
                    continue;
                }
                // The row span grows even when the x clip later removes the run.
                if (startY > y) startY = y;
                if (endY < y) endY = y;
                // clip x
                int x1 = chords[ix].X;
                int x2 = x1 + chords[ix].Length;
                // The run is stored with the x range that Common.Intersect leaves in x1 and x2,
                // and only when it returns true.
                bool ret = Common.Intersect(ref x1, ref x2, cx1, cx2);
                // Runs beyond a row's capacity are dropped without notice.
                if (ret && counts[y] < this.chordXAllocCount) 
                {
                    this.chords[y][counts[y]++] = new Chord1d(x1, x2);
                }
            }
        }
        /// <summary>
        /// Copy CHord from Region2d.
        /// </summary>
        public void SetChords(Region2d reg, int width, int height)
        {
            if (this.chords == null)
            {
                return;
            }
            Chord[] chords = reg.GetChords();
            int imax = reg.GetChords().Length;
            for (int ix = 0; ix < imax; ix++)
            {
                int y = chords[ix].Y;
                // Same as the clip-rectangle version with the clip set to the whole width × height
                // area.
                if (y < 0 || height <= y)
                {
                    continue;
                }
                if (startY > y) startY = y;
                if (endY < y) endY = y;
                // clip x
                int x1 = chords[ix].X;
                int x2 = x1 + chords[ix].Length;
                bool ret = Common.Intersect(ref x1, ref x2, 0, width);
                if (ret && counts[y] < this.chordXAllocCount) 
                {
                    this.chords[y][counts[y]++] = new Chord1d(x1, x2);
                }
            }
        }
        /// <summary>
        /// No range check is made on Y, so every Y must lie in 0..height. XEnd is stored directly
        /// as the run's end.
        /// </summary>
        public void SetChords(ChordAbs[] ch, int count) 
        {
            if (this.chords == null)
            {
                return;
            }
            for (int i1 = 0; i1 < count; i1++)
            {
                int y = ch[i1].Y;
                if (startY > y) startY = y;
                if (endY < y) endY = y;
                int x1 = ch[i1].XStart;
                int x2 = ch[i1].XEnd;
                if (counts[y] < this.chordXAllocCount)  
                {
                    this.chords[y][counts[y]++] = new Chord1d(x1, x2);
                }
            }
        }
        public void Squeeze()
        {
            for (int ix = 0; ix < height; ix++)
            {
                Counts[ix] = RegionUtilities.SqueezeChords(Chords[ix], Counts[ix]);
            }
        }
        /// <summary>
        /// Returns 0, and adds nothing, when the row is outside the harp or already full. Otherwise
        /// it returns the row's new count.
        /// </summary>
        public int AddChord(int y, int xs, int xe)
        {
            if (y < 0) return 0;
            if (counts.Length <= y) return 0;
            if (chordXAllocCount <= counts[y]) return 0;
            int count = counts[y];
            bool isExist = false;
            // The range is merged into every run it touches, so it can widen several runs that
            // then overlap. Example: row (0,2), (5,7) plus (1,6) becomes (0,6), (1,7), which Sort
            // later squeezes to (0,7). StartY and EndY are not changed here.
            for (int ix = 0; ix < count; ix++)
            {
                Chord1d ch = chords[y][ix];
                bool ret = ch.Merge(xs, xe);
                // Merge changes a copy of the struct, so the copy is stored back into the row.
                chords[y][ix] = ch;
                if (ret) isExist = true;
            }
            if (!isExist)
            {
                chords[y][count] = new Chord1d(xs, xe);
                counts[y]++;

            }
            return counts[y];
        }
        /// <summary>
        /// Adds the range, widened by one on the right, to rows y − 1 and y.
        /// </summary>
        internal void AddChord2(int y, int xs, int xe)
        {
            AddChord(y - 1, xs, xe + 1);
            AddChord(y, xs, xe + 1);
        }
        /// <summary>
        /// Adds the range widened by one on each side to rows y − 1, y and y + 1. Example: xs=4,
        /// xe=6 adds (3,7) to three rows.
        /// </summary>
        internal void AddChord3(int y, int xs, int xe)
        {
            AddChord(y - 1, xs - 1, xe + 1);
            AddChord(y, xs - 1, xe + 1);
            AddChord(y + 1, xs - 1, xe + 1);
        }

        /// <summary>
        /// For every run in src1 and every row of src2, appends the sums of their starts and ends
        /// to the matching row of this harp, then sorts and squeezes that row. Example: a src1 run
        /// (10,14) on row 5 and a src2 run (-1,1) on row iy2 with OfsY 1 append (9,15) to row 4 +
        /// iy2. No capacity check is made, so each target row needs room for its current count plus
        /// src2's count on that row.
        /// </summary>
        public void MorphUnion(ChordHarp src1, ChordHarp src2)
        {
            int ofsY = src2.OfsY;
            for (int iy1 = src1.StartY; iy1 < src1.EndY; iy1++)
            {
                Chord1d[] ch1 = src1.Chords[iy1];
                for (int ix1 = 0; ix1 < src1.Counts[iy1]; ix1++)
                {
                    int start = ch1[ix1].Start;
                    int end = ch1[ix1].End;
                    for (int iy2 = src2.StartY; iy2 < src2.EndY; iy2++)
                    {
                        // OfsY shifts the src2 rows so that row OfsY of src2 lands on the src1 row
                        // itself.
                        int newy = iy1 - ofsY + iy2;
                        Chord1d[] dst = Chords[newy];
                        Chord1d[] ch2 = src2.Chords[iy2];
                        int count2 = src2.Counts[iy2];
                        int jx0 = Counts[newy];
                        for (int ix2 = 0; ix2 < count2; ix2++, jx0++)
                        {
                            dst[jx0].Start = start + ch2[ix2].Start;
                            dst[jx0].End = end + ch2[ix2].End;
                        }
                        // SqueezeChords only merges neighbours, so the appended runs are sorted
                        // together with the existing ones first.
                        Heapsort<Chord1d>.Sort(dst, jx0);
                        Counts[newy] = 
                        RegionUtilities.SqueezeChords(dst, jx0);
                    }
                }
            }
            // The row span is set from the sources and not from the rows actually written.
            startY = src1.StartY - src2.OfsY;
            endY = src1.EndY - src2.OfsY + src2.EndY;
        }
        public void Sort()
        {
            // Only rows in the filled span are processed, and negative rows are skipped. The
            // squeezed count is stored back so that stale runs past it are ignored.
            for (int y = this.StartY; y < this.EndY; y++)
            {
                if (y >= 0 && chords[y] != null)
                {
                    Heapsort<Chord1d>.Sort(chords[y], counts[y]);
                    counts[y] = RegionUtilities.SqueezeChords(chords[y], counts[y]);
                }
            }
        }
        /// <summary>
        /// Count of data in y-th line.
        /// </summary>
        private int[] Counts { get { return counts; } }
        /// <summary>
        /// Chord array.
        /// </summary>
        private Chord1d[][] Chords { get { return chords; } }

        /// <summary>
        /// Returns 0 for negative rows and for rows at or past EndY, even if they hold runs.
        /// </summary>
        public int GetCount(int i)
        {
            if (i >= EndY) return 0;
            if (i < 0) return 0;
            return counts[i];
        }
        /// <summary>
        /// Indexer
        /// </summary>
        public Chord1d[] this[int i]
        {
            // Returns null outside 0..EndY − 1; otherwise it returns the whole row array, whose
            // valid length is GetCount(i).
            get
            {
                if (i >= EndY) return null;
                if (i < 0) return null;
                return chords[i];
            }
        }
        /// <summary>
        /// 起点となる行番号を返す。
        /// </summary>
        public int StartY { get { return startY; } set { startY = value; } }
        /// <summary>
        /// 終点となる行番号を返す。
        /// </summary>
        public int EndY { get { return endY + 1; } set { endY = value + 1; } }
        /// <summary>
        /// 1行の幅を返す。
        /// </summary>
        public int Width { get { return width; } }

        public int OfsY
        {
            get { return ofsY; }
            set { ofsY = value; }
        }
        /// <summary>
        /// Initializer.
        /// </summary>
        void Init(int width, int height, int chordXAllocCount)
        {
            // A negative height produces an empty harp with a single zero-capacity row set.
            if (height < 0)
            {
                width = 0;
                height = 0;
            }
            this.width = width;
            this.height = height;
            // One extra row is allocated beyond height.
            this.counts = new int[this.height + 1];
            this.chords = new Chord1d[this.height + 1][];
            for (int iy = 0; iy < this.height + 1; iy++)
            {
                this.chords[iy] = new Chord1d[chordXAllocCount];
            }
        }
        /// <summary>
        /// Covers rows 0..height − 1, ignoring StartY and EndY, and emits runs in row order and in
        /// each row's stored order. The extra row at index height is not copied.
        /// </summary>
        internal void SetChordsToRegion(Region2d reg)
        {
            int n = 0;
            int iy;
            int ix;
            for (iy = 0; iy < height; iy++)
            {
                for (ix = 0; ix < Counts[iy]; ix++)
                {
                    n++;
                }
            }
            int jx = 0;
            Chord[] chords = new Chord[n];
            for (iy = 0; iy < height; iy++)
            {
                Chord1d[] row = Chords[iy];
                for (ix = 0; ix < Counts[iy]; ix++)
                {
                    Chord1d c1d = row[ix];
                    chords[jx].Y = iy;
                    chords[jx].X = c1d.Start;
                    // Converts the end back to a length. Example: (3,7) becomes X 3, Length 4.
                    chords[jx].Length = (c1d.End - c1d.Start);
                    jx++;
                }
            }
            reg.SetChords(chords);
        }


        /// <summary>
        /// Sums End − Start over the valid runs of rows 0..height − 1. Overlapping runs that have
        /// not been squeezed are counted twice.
        /// </summary>
        public double GetArea()
        {
            double area = 0.0;
            for (int iy = 0; iy < height; iy++)
            {
                Chord1d[] row = Chords[iy];
                int imax = Counts[iy];
                for (int ix = 0; ix < imax; ix++)
                {
                    Chord1d c1d = row[ix];
                    area += c1d.End - c1d.Start;
                }
            }
            return area;
        }
    }
}
