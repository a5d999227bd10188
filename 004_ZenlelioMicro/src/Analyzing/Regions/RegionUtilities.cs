/*
 * Merges overlapping or touching runs in place, for three run types. Each overload walks the array
 * once, copying each run down to the write position and absorbing following runs into it while
 * they overlap. This only works if the input is already ordered by row and then by start, because
 * only neighbours are compared. The Chord and ChordAbs overloads return a shortened array, and the
 * Chord1d overload returns the new count and leaves the tail of the array unchanged.
 */
#region Using directives
#endregion

namespace Zenlelio.Micro.Analyzing.Regions
{
    internal static class RegionUtilities
    {
        /// <summary>
        /// Remove empty and overlapping chords.
        /// </summary>
        internal static Chord[] SqueezeChords(Chord[] chords, int chordCount)
        {
            if (chords == null) return null;

            // Input and output are the same array, so the compaction overwrites earlier slots.
            // This works because the write index ix never passes the read index jx.
            Chord[] chIn = chords;
            Chord[] chOut = chords;
            int ix = 0;
            int jx = 0;
            while (chordCount-- > 0)
            {
                chOut[ix] = chIn[jx++];
                for (; chordCount > 0; jx++, chordCount--)
                {
                    if (chOut[ix].Y != chIn[jx].Y) break;
                    // A run ends at X + Length (exclusive), so a run starting exactly at that end
                    // is merged. Example: (y=3, x=2, len=4) and (y=3, x=6, len=2) become (y=3,
                    // x=2, len=6).
                    if ((chOut[ix].X + chOut[ix].Length) < (chIn[jx].X)) break;

                    // overlap
                    if ((chOut[ix].X + chOut[ix].Length) < (chIn[jx].X + chIn[jx].Length))
                    {
                        // The merged run only grows; a run lying fully inside the current one
                        // changes nothing.
                        chOut[ix].Length = (chIn[jx].X + chIn[jx].Length) - chOut[ix].X;
                    }
                }
                ix++;
            }
            // When any runs were merged, a new array holding only the first ix results is
            // returned. Otherwise the caller gets back the same array, at its full length.
            if (jx != ix)
            {
                Chord[] n = new Chord[ix];
                for (int i = 0; i < ix; i++)
                {
                    n[i] = chords[i];
                }
                chords = n;
            }
            return chords;
        }
        /// <summary>
        /// Remove empty and overlapping chords.
        /// </summary>
        internal static ChordAbs[] SqueezeChords(ChordAbs[] chords, int chordCount)
        {
            if (chords == null) return null;

            ChordAbs[] chIn = chords;
            ChordAbs[] cmOut = chords;
            int ix = 0;
            int jx = 0;
            while (chordCount-- > 0)
            {
                cmOut[ix] = chIn[jx++];
                for (; chordCount > 0; jx++, chordCount--)
                {
                    if (cmOut[ix].Y != chIn[jx].Y) break;
                    // XEnd is compared directly here, so a run whose XStart equals the current
                    // XEnd is merged into it.
                    if (cmOut[ix].XEnd < chIn[jx].XStart) break;

                    // overlapped.
                    if (cmOut[ix].XEnd < chIn[jx].XEnd)
                    {
                        cmOut[ix].XEnd = chIn[jx].XEnd;
                    }
                }
                ix++;
            }
            if (jx != ix)
            {
                ChordAbs[] n = new ChordAbs[ix];
                for (int i = 0; i < ix; i++)
                {
                    n[i] = chords[i];
                }
                chords = n;
            }
            return chords;
        }
        /// <summary>
        /// Handles a single row, so there is no Y check. The caller must store the returned count,
        /// because runs past that count are left over and stale.
        /// </summary>
        internal static int SqueezeChords(Chord1d[] chords, int chordCount)
        {
            if (chords == null) return 0;

            Chord1d[] chIn = chords;
            Chord1d[] cmOut = chords;
            int ix = 0;
            int jx = 0;
            while (chordCount-- > 0)
            {
                cmOut[ix] = chIn[jx++];
                for (; chordCount > 0; jx++, chordCount--)
                {
                    // Example: (2,5), (4,9), (10,12) squeeze to (2,9), (10,12) and the method
                    // returns 2.
                    if (cmOut[ix].End < chIn[jx].Start) break;

                    // overlapped.
                    if (cmOut[ix].End < chIn[jx].End)
                    {
                        cmOut[ix].End = chIn[jx].End;
                    }
                }
                ix++;
            }
            return ix;
        }
    }
}
