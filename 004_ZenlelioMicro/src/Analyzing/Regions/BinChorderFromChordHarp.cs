/*
 * Feeds the rows of a ChordHarp to a row scanner in the same boundary-value form as the run-array
 * version. Reading starts at row 0, not at StartY, and moves down one row per call. Rows without
 * runs, and rows at or past EndY, yield only the int.MaxValue terminator.
 */
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.Regions
{
    internal class BinChorderFromChordHarp : IBinChorderBase
    {
        int cury2;
        /// <summary>
        /// BinChorder Constructor.
        /// </summary>
        public BinChorderFromChordHarp(ChordHarp chordharp)
        {
            cury2 = 0;
            this.chordharp = chordharp;
        }
        ChordHarp chordharp;
        public int ChordBufferLength
        {
            get
            {
                // With the default capacity of Width / 2 runs per row, a full row writes at most
                // Width boundary values plus the terminator.
                return chordharp.Width + 1;
            }
        }
        public bool IsEnd
        {
            // Stays false at EndY itself, so one extra empty row is returned after the last filled
            // row.
            get { return cury2 > chordharp.EndY; }
        }

        public int NextChords(ChordBin[] chords, out int cury)
        {
            cury = cury2;
            int ix = 0;
            if (cury < chordharp.EndY)
            {
                Chord1d[] ch1d = chordharp[cury];
                int count1d = chordharp.GetCount(cury);
                // Only the harp's valid count is read, so stale entries past it in the row array
                // are not emitted.
                for (int jx = 0; jx < count1d; jx++)
                {
                    chords[ix++].X = ch1d[jx].Start;
                    chords[ix++].X = ch1d[jx].End;
                }
            }
            chords[ix].X = int.MaxValue;
            cury2++;
            return ix;

        }
    }
}
