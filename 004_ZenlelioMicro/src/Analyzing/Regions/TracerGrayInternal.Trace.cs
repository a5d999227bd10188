/*
 * The line scan of the grey-level tracer. Each row is cut into runs of one level (Line2Chords);
 * the rows are read one after the other, with a border row (the level of the outside) above the
 * first and after the last. The boundaries of the previous and the current row are merged by x.
 * At a boundary x, A and B are the levels above left and right of x, C and D those below; a
 * vertical crack runs above x when A != B, below x when C != D, and a horizontal crack runs left
 * of x when A != C and right of it when B != D. Each case has its transition:
 *   only a boundary below:  A == C: Code14 (D starts under A);  A != C: Code13 when D == A
 *                           (the crack above C turns down), else Code12 (C ends under the crack);
 *   only a boundary above:  A == C: Code11 (the crack above turns right along B's bottom);
 *                           A != C: Code7 when B == C (A's corner closes and C joins B), else
 *                           Code3 (the region above the crack changes from A to B);
 *   a boundary above and below: by (A != C, B != D): (no, no) Code4, (no, yes) Code10,
 *                           (yes, no) Code5, (yes, yes) Code1.
 * The transitions that join arcs close A's corner, so gray8 holds A for the region they report.
 */
using CyriTix.Primitives;

namespace Zenlelio.Micro.Analyzing.Regions
{
    internal partial class TracerGrayInternal
    {
        public override unsafe int Trace(Image2d image)
        {
            int width = image.Width;
            int height = image.Height;
            ChordGray[] chordsPrevLine = new ChordGray[width + 2];
            ChordGray[] chordsCurLine = new ChordGray[width + 2];
            chordsPrevLine[0].X = int.MaxValue;
            chordsPrevLine[0].Gray = traceBorder;
            int chordsPrevLineCount = 0;

            image.BeginAccess();
            try
            {
                byte* buffer = (byte*)image.GetDataBufferAtOffset();
                int stride = image.Stride;

                CurPearl = GetPearl();
                CurPearl.Next = CurPearl;
                for (int y = 0; y <= height; y++)
                {
                    CurrentStartY = y;
                    int curChordCount = Line2Chords(y < height ? buffer + (long)y * stride : null, width, height, ref chordsCurLine);

                    int iChord = 0;
                    int iChordPrevLine = 0;
                    int xli = chordsCurLine[0].X;
                    int xro = chordsPrevLine[0].X;
                    // Levels left of the next boundary, above and below; the outside left of x = 0.
                    int grayA = traceBorder;
                    int grayC = traceBorder;
                    Curxl = 0;
                    curxl2 = 0;
                    CurPearl = CurPearl.Next;
                    while ((iChord < curChordCount) || (iChordPrevLine < chordsPrevLineCount))
                    {
                        bool above = xro <= xli;
                        bool below = xli <= xro;
                        int grayB = above ? chordsPrevLine[iChordPrevLine].Gray : grayA;
                        int grayD = below ? chordsCurLine[iChord].Gray : grayC;
                        CurrentStartX = above ? xro : xli;
                        bool crackLeft = grayA != grayC;
                        bool crackRight = grayB != grayD;
                        gray8 = grayA;
                        if (above && below)
                        {
                            if (crackLeft)
                            {
                                if (crackRight)
                                {
                                    Code1();
                                }
                                else
                                {
                                    Code5();
                                }
                            }
                            else if (crackRight)
                            {
                                Code10();
                            }
                            else
                            {
                                Code4();
                            }
                        }
                        else if (below)
                        {
                            if (!crackLeft)
                            {
                                Code14();
                            }
                            else if (grayD == grayA)
                            {
                                Code13();
                            }
                            else
                            {
                                Code12();
                            }
                        }
                        else
                        {
                            if (!crackLeft)
                            {
                                Code11();
                            }
                            else if (grayB == grayC)
                            {
                                Code7();
                            }
                            else
                            {
                                Code3();
                            }
                        }

                        grayA = grayB;
                        grayC = grayD;
                        if (above)
                        {
                            xro = chordsPrevLine[++iChordPrevLine].X;
                        }

                        if (below)
                        {
                            xli = chordsCurLine[++iChord].X;
                        }
                    }

                    ChordGray[] tmp = chordsPrevLine;
                    chordsPrevLine = chordsCurLine;
                    chordsCurLine = tmp;
                    chordsPrevLineCount = curChordCount;
                }
            }
            finally
            {
                image.EndAccess();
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
    }
}
