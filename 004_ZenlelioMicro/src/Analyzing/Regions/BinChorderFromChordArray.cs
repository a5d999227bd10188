/*
 * Feeds a sorted, squeezed run array to a row scanner one row at a time. Each NextChords call
 * writes the current row's runs as start and end boundary values, ends them with int.MaxValue and
 * advances the row. GetChordsInfo finds the first row, the end row and the largest run count on
 * any row. ChordBufferLength follows from that count, and each output buffer must be at least that
 * long.
 */
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.Regions
{
    internal class BinChorderFromChordArray : IBinChorderBase
    {
        private Chord[] chords;
        int chordCount;
        int chordBufferLength;
        int ichord;

        /// <summary>
        /// Row returned by the next NextChords call; it starts at the first run's row.
        /// </summary>
        int cury;
        int endY;

        public BinChorderFromChordArray(Regions2d regions)
        {
            this.chords = Regions2dOperations.GetChords(regions);
            this.Initialize(chords);
        }
        public BinChorderFromChordArray(Chord[] chordsSortedAndSqueezed)
        {
            this.Initialize(chordsSortedAndSqueezed);
        }
        public int ChordBufferLength
        {
            get
            {
                return this.chordBufferLength;
            }
        }
        /// <summary>
        /// Stays false through endY itself, so one last row with no runs is returned after the
        /// final filled row.
        /// </summary>
        public bool IsEnd
        {
            get { return cury > endY; }
        }
        /// <summary>
        /// Returns the number of boundary values written, two per run. Example: runs (x=2, len=3)
        /// and (x=8, len=1) on the current row write 2, 5, 8, 9 and then int.MaxValue, and the
        /// method returns 4.
        /// </summary>
        public int NextChords(ChordBin[] chordsOut, out int y)
        {
            y = this.cury;
            if (chordCount < 1)
            {
                chordsOut[0].X = int.MaxValue;
                cury++;
                return 0;
            }
            int count = 0;
            while (ichord < chordCount)
            {
                // Runs are consumed in array order, so they must be ordered by row and then by
                // start. A row with no runs yields only the terminator.
                if (y != this.chords[ichord].Y)
                    break;
                chordsOut[count++].X = this.chords[ichord].X;
                chordsOut[count++].X = this.chords[ichord].X + this.chords[ichord].Length;
                ichord++;
            }
            chordsOut[count].X = int.MaxValue;
            cury++;
            return count;
        }
        /// <summary>
        /// Walks one row per step from the first row, so rows without runs advance cy without
        /// consuming anything. Example: rows 3, 3, 5 give startY 3, endY 6 and a maximum of 2 runs
        /// per row.
        /// </summary>
        static void GetChordsInfo(Chord[] chordsSortedAndSqueezed, out int startY, out int endY, out int maxChordCountX)
        {
            int imax = chordsSortedAndSqueezed.Length;
            if (imax > 0)
                startY = chordsSortedAndSqueezed[0].Y;
            else
                startY = 0;
            int cm = 0;
            int cy = startY;
            int ix = 0;
            while (ix < imax)
            {
                int chordCountOnTheLine = 0;
                while (ix < imax && cy == chordsSortedAndSqueezed[ix].Y)
                {
                    ix++;
                    chordCountOnTheLine++;
                }
                if (cm < chordCountOnTheLine)
                    cm = chordCountOnTheLine;
                cy++;
            }
            endY = cy;
            maxChordCountX = cm;
        }
        void Initialize(Chord[] chordsSortedAndSqueezed)
        {
            chords = chordsSortedAndSqueezed;
            chordCount = chordsSortedAndSqueezed.Length;
            int chordCountX;
            GetChordsInfo(chordsSortedAndSqueezed, out cury, out this.endY, out chordCountX);
            // Two boundary values per run plus one slot for the int.MaxValue terminator. Example:
            // 2 runs on a row need 5 slots.
            this.chordBufferLength = chordCountX * 2 + 1;
        }
    }

}
