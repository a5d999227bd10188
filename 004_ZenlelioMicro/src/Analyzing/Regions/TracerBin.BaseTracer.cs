/*
 * Traces region contours in binary input by scanning pairs of neighbouring lines. Every public
 * Trace overload turns its input into a chord source that yields one line at a time: a mask image,
 * one or three thresholded images, region chords or a chord harp. It then hands that source to the
 * private Trace. That method walks the boundary x positions of the current and the previous line
 * in merged order. A small state code records whether the scan is inside a run on either line and
 * picks one of the Code methods, which start, extend or join arcs in a ring of pearls anchored at
 * CurPearl. OutRegionCB files each output pearl as a child of CurrentID.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Analyzing.Regions
{
    /// <summary>
    /// Generic over the pearl type, so a subclass can carry extra data on every arc end while
    /// reusing the same state machine.
    /// </summary>
    internal class TracerBinBase<TPearl> : Tracer<TPearl> where TPearl : TracerPearl, new()
    {
        /// <summary>
        /// Converts the accessor to a Gray8 Image2d, then traces it through the single-image
        /// overload.
        /// </summary>
        public override int Trace(ImageAccessor maskImage)
        {
            Image2d image2d = new Image2d();
            image2d.InitializeFrom(maskImage, System.Windows.Int32Rect.Empty, Image2dBorder.Empty, Image2dInitializeModes.CopyContent, PixelType.Gray8);
            return Trace(image2d);
        }

        public override int Trace(Image2d image)
        {
            image.BeginAccess();
            BinChorderFromImageLine binChorderBase = new BinChorderFromImageLine();
            // Initialize receives the low and high thresholds and MeasureFrame; if it fails, 1 is
            // returned at once and no tracing takes place.
            if (!binChorderBase.Initialize(image, ThresholdLow, ThresholdHigh, MeasureFrame))
            {
                image.EndAccess();
                return (1);
            }

            int result = Trace(binChorderBase);
            image.EndAccess();
            return (result);
        }

        /// <summary>
        /// Three-channel variant: each image gets its own low/high threshold pair
        /// (ThresholdLow/High, ...2, ...3) in the chorder, and the result codes match the
        /// single-image overload.
        /// </summary>
        public override int Trace(Image2d image1, Image2d image2, Image2d image3)
        {
            image1.BeginAccess();
            image2.BeginAccess();
            image3.BeginAccess();
            BinChorderFromImageLine3 binChorderBase = new BinChorderFromImageLine3();
            if (!binChorderBase.Initialize(image1, image2, image3, ThresholdLow, ThresholdLow2, ThresholdLow3, ThresholdHigh, ThresholdHigh2, ThresholdHigh3, MeasureFrame))
            {
                image1.EndAccess();
                image2.EndAccess();
                image3.EndAccess();
                return (1);
            }

            int result = Trace(binChorderBase);
            image1.EndAccess();
            image2.EndAccess();
            image3.EndAccess();
            return (result);
        }

        /// <summary>
        /// Region and chord inputs need no image access; they are wrapped as chord sources
        /// directly.
        /// </summary>
        public override int Trace(Regions2d regions)
        {
            BinChorderFromChordArray binChorderBase = new BinChorderFromChordArray(regions);
            return (Trace(binChorderBase));
        }

        public override int Trace(Chord[] chords)
        {
            BinChorderFromChordArray binChorderBase = new BinChorderFromChordArray(chords);
            return (Trace(binChorderBase));
        }

        public override int Trace(ChordHarp chordharp)
        {
            BinChorderFromChordHarp binChorderBase = new BinChorderFromChordHarp(chordharp);
            return (Trace(binChorderBase));
        }

        /// <summary>
        /// Files the current pearl as a child of the region identified by CurrentID.
        /// </summary>
        protected override void OutRegionCB()
        {
            AddChild(CurrentID, CurPearl);
        }

        /// <summary>
        /// The Code methods are the transitions of the scan state machine in Trace. Each one
        /// handles one boundary at CurrentStartX and returns a code for the state that follows it.
        /// Curxl holds the x where the pending stretch began, so CurrentStartX - Curxl is its
        /// length in pixels. Code1: a current-line run opens with no previous-line run above it, so
        /// a new arc starts with a south crack and Curxl marks its start.
        /// </summary>
        protected int Code1()
        {
            CreateArc(CrackCode.S);
            CurPearl = ((TPearl)(CurPearl.Next));
            Curxl = CurrentStartX;
            return 1;
        }

        /// <summary>
        /// A current-line run closes with no previous-line run above it. The arc is extended once
        /// per pixel of the run; for example, a run from x=3 to x=7 gives four ExtendArcTL calls.
        /// </summary>
        protected int Code2()
        {
            CurPearl = ((TPearl)(CurPearl.Next));
            int n = CurrentStartX - Curxl;
            while ((n--) != 0)
            {
                ExtendArcTL(CurPearl);
            }

            return 2;
        }

        /// <summary>
        /// A previous-line run opens with no current-line run below it. The next arc gets one right
        /// step, and Curxl marks the start of the uncovered stretch.
        /// </summary>
        protected int Code4()
        {
            ExtendArcHR(CurPearl.Next);
            Curxl = CurrentStartX;
            return 4;
        }

        /// <summary>
        /// Runs open at the same x on both lines: a single ExtendArcHD step, and Curxl is left
        /// unchanged.
        /// </summary>
        protected int Code5()
        {
            CurPearl = ((TPearl)(CurPearl.Next));
            ExtendArcHD(CurPearl);
            return 5;
        }

        /// <summary>
        /// 4-connectivity case where a current-line run ends exactly where a previous-line run
        /// starts, so the two runs touch only at a corner. The finished run is added with TL steps
        /// and the next arc gets one HR step; no arcs are joined.
        /// </summary>
        protected int Code6_4()
        {
            CurPearl = ((TPearl)(CurPearl.Next));
            int n = CurrentStartX - Curxl;
            while ((n--) != 0)
            {
                ExtendArcTL(CurPearl);
            }

            ExtendArcHR(CurPearl.Next);
            Curxl = CurrentStartX;
            return (6);
        }

        /// <summary>
        /// 8-connectivity version of the same boundary. After the TL steps, the two arc ends are
        /// joined as a Hole with ConcatArc, and a new east arc starts at this x.
        /// </summary>
        protected int Code6_8()
        {
            TracerPearl tp = CurPearl.Next;
            int n = CurrentStartX - Curxl;
            while ((n--) != 0)
            {
                ExtendArcTL(tp);
            }

            ConcatArc(ContourType.Hole, CurPearl);
            CreateArc(CrackCode.E);
            CurPearl = ((TPearl)(CurPearl.Next));
            Curxl = CurrentStartX;
            return (6);
        }

        /// <summary>
        /// A previous-line run opens while a current-line run is open. The current stretch since
        /// Curxl is added with TL steps, then the arcs are joined as a Hole.
        /// </summary>
        protected int Code7()
        {
            TracerPearl tp = CurPearl.Next;
            int n = CurrentStartX - Curxl;
            while ((n--) != 0)
            {
                ExtendArcTL(tp);
            }

            ConcatArc(ContourType.Hole, CurPearl);
            return (7);
        }

        /// <summary>
        /// A previous-line run closes with no current-line run below it. The `n = n - 1` loop runs
        /// n-1 times, one fewer than the `n--` loops (a 4-pixel stretch gives 3 HR calls). One TU
        /// step follows, then the arcs are joined as an Object.
        /// </summary>
        protected int Code8()
        {
            TracerPearl tp = CurPearl.Next;
            int n = (CurrentStartX - Curxl);
            while (((n = n - 1)) != 0)
            {
                ExtendArcHR(tp);
            }

            ExtendArcTU(tp.Next);
            ConcatArc(ContourType.Object, CurPearl);
            return (8);
        }

        /// <summary>
        /// 4-connectivity case where a previous-line run ends where a current-line run begins. The
        /// object arcs are closed as in Code8, then a new south arc opens for the current run.
        /// </summary>
        protected int Code9_4()
        {
            TracerPearl tp = CurPearl.Next;
            int n = (CurrentStartX - Curxl);
            while (((n = n - 1)) != 0)
            {
                ExtendArcHR(tp);
            }

            ExtendArcTU(tp.Next);
            ConcatArc(ContourType.Object, CurPearl);
            CreateArc(CrackCode.S);
            CurPearl = ((TPearl)(CurPearl.Next));
            Curxl = CurrentStartX;
            return (9);
        }

        /// <summary>
        /// 8-connectivity version of the same boundary. Nothing is joined: the arcs get n-1 HR
        /// steps and one HD step, and the next pearl gets one TU step.
        /// </summary>
        protected int Code9_8()
        {
            CurPearl = ((TPearl)(CurPearl.Next));
            int n = (CurrentStartX - Curxl);
            while (((n = n - 1)) != 0)
            {
                ExtendArcHR(CurPearl);
            }

            ExtendArcHD(CurPearl);
            ExtendArcTU(CurPearl.Next);
            Curxl = CurrentStartX;
            return (9);
        }

        /// <summary>
        /// Runs close at the same x on both lines: a single ExtendArcTU on the next arc.
        /// </summary>
        protected int Code10()
        {
            CurPearl = ((TPearl)(CurPearl.Next));
            ExtendArcTU(CurPearl);
            return 10;
        }

        /// <summary>
        /// A previous-line run closes inside an open current-line run. The next arc gets one TU
        /// step, and Curxl restarts here for the rest of the current run.
        /// </summary>
        protected int Code11()
        {
            ExtendArcTU(CurPearl.Next);
            Curxl = CurrentStartX;
            return (11);
        }

        /// <summary>
        /// A current-line run opens inside a previous-line run. The uncovered previous-line stretch
        /// is added with n-1 HR steps and one HD step.
        /// </summary>
        protected int Code13()
        {
            CurPearl = ((TPearl)(CurPearl.Next));
            int n = (CurrentStartX - Curxl);
            while (((n = n - 1)) != 0)
            {
                ExtendArcHR(CurPearl);
            }

            ExtendArcHD(CurPearl);
            return 13;
        }

        /// <summary>
        /// A current-line run closes inside a previous-line run. A new east arc starts, and Curxl
        /// marks where the uncovered previous-line stretch begins.
        /// </summary>
        protected int Code14()
        {
            CreateArc(CrackCode.E);
            CurPearl = ((TPearl)(CurPearl.Next));
            Curxl = CurrentStartX;
            return 14;
        }

        /// <summary>
        /// Two buffers hold the boundary lists of the previous and the current line; they are
        /// swapped after each line rather than reallocated. Each advance reads the entry at the
        /// next index, which can be the index equal to the chord count. Every chord source must
        /// therefore leave a terminating entry there whose X is not below any boundary still
        /// pending on the other line.
        /// </summary>
        private int Trace(IBinChorderBase line2Chorder)
        {
            int bufferLength = line2Chorder.ChordBufferLength;
            ChordBin[] chordsPrevLine = new ChordBin[bufferLength];
            ChordBin[] chordsCurLine = new ChordBin[bufferLength];
            int chordsPrevLineCount = 0;
            // Starts at int.MaxValue, so on the first line every current-line boundary is smaller
            // and is handled as if the previous line were empty.
            int xro = int.MaxValue;
            int iChord, iChordPrevLine;
            int curCode;
            // The ring starts as one pearl pointing to itself. CurPearl steps from this anchor at
            // every line, and the anchor must be alone again at the end.
            CurPearl = GetPearl();
            CurPearl.Next = CurPearl;
            while (!line2Chorder.IsEnd)
            {
                int startY;
                int curChordCount = line2Chorder.NextChords(chordsCurLine, out startY);
                CurrentStartY = startY;
                // xli and xro always hold the next unhandled boundary of each line. The smaller
                // one is processed first; equal values take the combined branch.
                int xli = chordsCurLine[0].X;
                iChord = 0;
                iChordPrevLine = 0;
                // Each line restarts in state 0, outside runs on both lines.
                Curxl = 0;
                curCode = 0;
                CurPearl = ((TPearl)(CurPearl.Next));
                // The two loops differ only in the tie case from states 1/9/11 and 4/6/14. There,
                // 8-connectivity calls Code6_8/Code9_8 and 4-connectivity calls Code6_4/Code9_4.
                if (Connectivity8)
                    while ((iChord < curChordCount) || (iChordPrevLine < chordsPrevLineCount))
                    {
                        if (xro > xli)
                        {
                            CurrentStartX = xli;
                            // The codes fall into four states: 0/2/8/10 is outside both lines'
                            // runs, 1/9/11 is inside a current-line run only, 4/6/14 is inside a
                            // previous-line run only, and 5/7/13 is inside both. Each Code method
                            // returns a code of the state it leads to. For example, from 0 a
                            // current-line boundary calls Code1 (state 1), and the next one calls
                            // Code2 (state 2, outside again).
                            switch (curCode)
                            {
                                case 0:
                                case 2:
                                case 8:
                                case 10:
                                    curCode = Code1();
                                    break;
                                case 1:
                                case 9:
                                case 11:
                                    curCode = Code2();
                                    break;
                                case 4:
                                case 6:
                                case 14:
                                    curCode = Code13();
                                    break;
                                case 5:
                                case 7:
                                case 13:
                                    curCode = Code14();
                                    break;
                            }
                            xli = chordsCurLine[++iChord].X;
                        }
                        else if (xro < xli)
                        {
                            CurrentStartX = xro;
                            switch (curCode)
                            {
                                case 0:
                                case 2:
                                case 8:
                                case 10:
                                    curCode = Code4();
                                    break;
                                case 1:
                                case 9:
                                case 11:
                                    curCode = Code7();
                                    break;
                                case 4:
                                case 6:
                                case 14:
                                    curCode = Code8();
                                    break;
                                case 5:
                                case 7:
                                case 13:
                                    curCode = Code11();
                                    break;
                            }

                            xro = chordsPrevLine[++iChordPrevLine].X;
                        }
                        else
                        {
                            CurrentStartX = xli;
                            switch (curCode)
                            {
                                case 0:
                                case 2:
                                case 8:
                                case 10:
                                    curCode = Code5();
                                    break;
                                case 1:
                                case 9:
                                case 11:
                                    curCode = Code6_8();
                                    break;
                                case 4:
                                case 6:
                                case 14:
                                    curCode = Code9_8();
                                    break;
                                case 5:
                                case 7:
                                case 13:
                                    curCode = Code10();
                                    break;
                            }

                            xli = chordsCurLine[++iChord].X;
                            xro = chordsPrevLine[++iChordPrevLine].X;
                        }
                    }
                else
                    while ((iChord < curChordCount) || (iChordPrevLine < chordsPrevLineCount))
                    {
                        if (xro > xli)
                        {
                            CurrentStartX = xli;
                            switch (curCode)
                            {
                                case 0:
                                case 2:
                                case 8:
                                case 10:
                                    curCode = Code1();
                                    break;
                                case 1:
                                case 9:
                                case 11:
                                    curCode = Code2();
                                    break;
                                case 4:
                                case 6:
                                case 14:
                                    curCode = Code13();
                                    break;
                                case 5:
                                case 7:
                                case 13:
                                    curCode = Code14();
                                    break;
                            }
                            xli = chordsCurLine[++iChord].X;
                        }
                        else if (xro < xli)
                        {
                            CurrentStartX = xro;
                            switch (curCode)
                            {
                                case 0:
                                case 2:
                                case 8:
                                case 10:
                                    curCode = Code4();
                                    break;
                                case 1:
                                case 9:
                                case 11:
                                    curCode = Code7();
                                    break;
                                case 4:
                                case 6:
                                case 14:
                                    curCode = Code8();
                                    break;
                                case 5:
                                case 7:
                                case 13:
                                    curCode = Code11();
                                    break;
                            }

                            xro = chordsPrevLine[++iChordPrevLine].X;
                        }
                        else
                        {
                            CurrentStartX = xli;
                            switch (curCode)
                            {
                                case 0:
                                case 2:
                                case 8:
                                case 10:
                                    curCode = Code5();
                                    break;
                                case 1:
                                case 9:
                                case 11:
                                    curCode = Code6_4();
                                    break;
                                case 4:
                                case 6:
                                case 14:
                                    curCode = Code9_4();
                                    break;
                                case 5:
                                case 7:
                                case 13:
                                    curCode = Code10();
                                    break;
                            }

                            xli = chordsCurLine[++iChord].X;
                            xro = chordsPrevLine[++iChordPrevLine].X;
                        }
                    }
                // Before the swap, xro is primed with the first boundary of the line that becomes
                // the previous line.
                xro = chordsCurLine[0].X;
                {
                    ChordBin[] tmp = chordsPrevLine;
                    chordsPrevLine = chordsCurLine;
                    chordsCurLine = tmp;
                }
                chordsPrevLineCount = curChordCount;
            }
            // Arcs left in the ring after the last line mean some contours stayed open. In that
            // case 1 is returned, without OutBackground and without returning the anchor pearl.
            if (CurPearl.Next != CurPearl)
            {
                return (1);
            }

            // The background contour is emitted only on request, after all regions.
            if (TraceBackground)
            {
                OutBackground();
            }

            // On success, the anchor pearl goes back to the pool.
            PutPearl(CurPearl);
            return 0;
        }
    }

    /// <summary>
    /// Concrete binary tracer using plain TracerPearl nodes.
    /// </summary>
    internal class TracerBinInternal : TracerBinBase<TracerPearl>
    {
    }
}
