/*
 * The line scan of the density tracer: the same run-boundary state machine as the binary tracer
 * (TracerBinBase.Trace), fed with the density chords of Line2Chords, one row after the other and
 * an empty row after the last to close every contour. Each pearl bounds the area to its right, so
 * when a run starts on the current row, its density values (held by the entry that starts it) are
 * added to the pearl left of it; ConcatArc then carries them along as the arcs join.
 */
using CyriTix.Primitives;

namespace Zenlelio.Micro.Analyzing.Regions
{
    internal partial class TracerDensBase<TChordDens>
    {
        private unsafe int Trace1<TChordDens1>(Image2d image) where TChordDens1 : ChordDens, new()
        {
            int width = image.Width;
            int height = image.Height;
            // Slot 0 is the start entry, slots 1..count the boundaries, then the sentinel.
            TChordDens1[] chordsPrevLine = new TChordDens1[width + 3];
            TChordDens1[] chordsCurLine = new TChordDens1[width + 3];
            chordsPrevLine[1] = new TChordDens1();
            chordsPrevLine[1].X = int.MaxValue;
            int chordsPrevLineCount = 0;
            int xro = int.MaxValue;
            byte* buffer = (byte*)image.GetDataBufferAtOffset();
            int stride = image.Stride;

            CurPearl = GetPearl();
            CurPearl.Next = CurPearl;
            for (int y = 0; y <= height; y++)
            {
                int curChordCount;
                if (y < height)
                {
                    curChordCount = Line2Chords<TChordDens1>(buffer + (long)y * stride, y, width, ref chordsCurLine);
                }
                else
                {
                    if (chordsCurLine[1] == null)
                    {
                        chordsCurLine[1] = new TChordDens1();
                    }

                    chordsCurLine[1].X = int.MaxValue;
                    curChordCount = 0;
                }

                CurrentStartY = y;
                int iChord = 1;
                int iChordPrevLine = 1;
                int xli = chordsCurLine[1].X;
                Curxl = 0;
                int curCode = 0;
                CurPearl = CurPearl.Next;
                while ((iChord <= curChordCount) || (iChordPrevLine <= chordsPrevLineCount))
                {
                    if (xro > xli)
                    {
                        CurrentStartX = xli;
                        switch (curCode)
                        {
                            case 0: case 2: case 8: case 10: curCode = Code1(); break;
                            case 1: case 9: case 11: curCode = Code2(); break;
                            case 4: case 6: case 14: curCode = Code13(); break;
                            case 5: case 7: case 13: curCode = Code14(); break;
                        }

                        AddRunValues(chordsCurLine, iChord);
                        xli = chordsCurLine[++iChord].X;
                    }
                    else if (xro < xli)
                    {
                        CurrentStartX = xro;
                        switch (curCode)
                        {
                            case 0: case 2: case 8: case 10: curCode = Code4(); break;
                            case 1: case 9: case 11: curCode = Code7(); break;
                            case 4: case 6: case 14: curCode = Code8(); break;
                            case 5: case 7: case 13: curCode = Code11(); break;
                        }

                        xro = chordsPrevLine[++iChordPrevLine].X;
                    }
                    else
                    {
                        CurrentStartX = xli;
                        switch (curCode)
                        {
                            case 0: case 2: case 8: case 10: curCode = Code5(); break;
                            case 1: case 9: case 11: curCode = Connectivity8 ? Code6_8() : Code6_4(); break;
                            case 4: case 6: case 14: curCode = Connectivity8 ? Code9_8() : Code9_4(); break;
                            case 5: case 7: case 13: curCode = Code10(); break;
                        }

                        AddRunValues(chordsCurLine, iChord);
                        xli = chordsCurLine[++iChord].X;
                        xro = chordsPrevLine[++iChordPrevLine].X;
                    }
                }

                xro = chordsCurLine[1].X;
                TChordDens1[] tmp = chordsPrevLine;
                chordsPrevLine = chordsCurLine;
                chordsCurLine = tmp;
                chordsPrevLineCount = curChordCount;
            }

            if (CurPearl.Next != CurPearl)
            {
                return (1);
            }

            if (TraceBackground)
            {
                OutBackground();
            }

            PutPearl(CurPearl);
            return 0;
        }

        /// <summary>
        /// A run starts at the odd boundary entries; its values go to the pearl left of it.
        /// </summary>
        private void AddRunValues<TChordDens1>(TChordDens1[] chords, int index) where TChordDens1 : ChordDens
        {
            if ((index & 1) == 0)
            {
                return;
            }

            curChord = chords[index];
            AppendValues(ref ((TracerPearlDens)CurPearl).Feat, ref curChord);
        }
    }
}
