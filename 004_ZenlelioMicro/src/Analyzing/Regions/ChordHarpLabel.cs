/*
 * Collects the runs of several regions into per-row lists, tagging each run with its region's id.
 * Rows are created only when a run lands on them. Runs are appended as given, without x clipping
 * or merging, so runs from different regions can overlap within a row.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.Analyzing.Regions
{
    internal class ChordHarpLabel
    {
        /// <summary>
        /// Chord1dの配列の配列。
        /// </summary>
        List<Chord1dLabel>[] chords;

        public ChordHarpLabel(int height)
        {
            // Every row list starts as null.
            chords = new List<Chord1dLabel>[height];
        }
        public int Height
        {
            get
            {
                return chords.Length;
            }
        }
        /// <summary>
        /// Copy CHord from Region2d.
        /// </summary>
        public void SetChords(Region2d reg)
        {
            if (this.chords == null)
            {
                return;
            }
            // Runs on rows outside 0..Height − 1 are skipped.
            int height = this.Height;
            int id = reg.ID;
            Chord[] chords = reg.GetChords();
            int imax = reg.GetChords().Length;
            for (int ix = 0; ix < imax; ix++)
            {
                int y = chords[ix].Y;
                if (y < 0 || height <= y)
                {
                    continue;
                }
                int x1 = chords[ix].X;
                int x2 = x1 + chords[ix].Length;
                if (this.chords[y] == null)
                {
                    this.chords[y] = new List<Chord1dLabel>();
                }
                this.chords[y].Add(new Chord1dLabel(x1, x2, id));
            }
        }
        public void Squeeze()
        {
        }
        public void Sort()
        {
            int imax = this.Height;
            for (int iy = 0; iy < imax; iy++)
            {
                List<Chord1dLabel> row = chords[iy];
                if (row == null)
                    continue;
            }
        }
        /// <summary>
        /// Indexer
        /// </summary>
        public List<Chord1dLabel> this[int i]
        {
            // Returns null for rows outside the range and for rows that never received a run.
            get
            {
                if (i >= Height) return null;
                if (i < 0) return null;
                return chords[i];
            }
        }
    }
}
