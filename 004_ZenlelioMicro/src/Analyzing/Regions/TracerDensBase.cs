/*
 * Traces binary contours like TracerBinBase while collecting intensity features for each region.
 * Every arc pearl carries a ChordFeat. When ConcatArc merges two chains, their features and
 * children move to the ends that remain. When it closes a contour, the features are gathered
 * before OutRegion runs. OutRegionCB then keeps the closed region's features in curFeat, so the
 * GetSum, GetMin and GetMax accessors can read them from inside the callback. Line2Chords1Dens
 * builds each line's chords from a mask line and a density line, limited to the segments listed in
 * frameChords.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Analyzing.Regions
{
    internal partial class TracerDensBase<TChordDens> : TracerBinBase<TracerPearlDens> where TChordDens : ChordDens, new()
    {
        /// <summary>
        /// These overloads do nothing and return 0, the same code a successful binary trace
        /// returns.
        /// </summary>
        public override int Trace(Chord[] chords)
        {
            return (0);
        }

        public override int Trace(Regions2d regions)
        {
            return (0);
        }

        public override int Trace(ChordHarp chordharp)
        {
            return (0);
        }

        public override int Trace(ImageAccessor maskImage)
        {
            return (Trace1<TChordDens>(maskImage));
        }

        /// <summary>
        /// Image access is held open for the whole Trace1 scan.
        /// </summary>
        public override int Trace(Image2d image)
        {
            image.BeginAccess();
            int result = Trace1<TChordDens>(image);
            image.EndAccess();
            return (result);
        }

        /// <summary>
        /// Each accessor reads curFeat, which OutRegionCB sets, so it reports the region just
        /// output. Before the first OutRegionCB, curFeat is null and the call throws
        /// NullReferenceException.
        /// </summary>
        public override void GetSum0(out long val)
        {
            curFeat.GetSum0(out val);
        }

        public override void GetSum1(out long val)
        {
            curFeat.GetSum1(out val);
        }

        public override void GetSum2(out long val)
        {
            curFeat.GetSum2(out val);
        }

        public override void GetMin(out ushort val)
        {
            curFeat.GetMin(out val);
        }

        public override void GetMax(out ushort val)
        {
            curFeat.GetMax(out val);
        }

        /// <summary>
        /// Per-channel (R, G, B) overloads, read from the same curFeat.
        /// </summary>
        public override void GetSum1(out long valR, out long valG, out long valB)
        {
            curFeat.GetSum1(out valR, out valG, out valB);
        }

        public override void GetSum2(out long valR, out long valG, out long valB)
        {
            curFeat.GetSum2(out valR, out valG, out valB);
        }

        public override void GetMin(out ushort valR, out ushort valG, out ushort valB)
        {
            curFeat.GetMin(out valR, out valG, out valB);
        }

        public override void GetMax(out ushort valR, out ushort valG, out ushort valB)
        {
            curFeat.GetMax(out valR, out valG, out valB);
        }

        /// <summary>
        /// Features come from the pearl following CurOutRegionPearl, while the child is filed with
        /// CurPearl.
        /// </summary>
        protected override void OutRegionCB()
        {
            curFeat = ((TracerPearlDens)(CurOutRegionPearl.Next)).Feat;
            AddChild(CurrentID, CurPearl);
        }

        /// <summary>
        /// pearl.Next and its successor are the two arc ends being joined.
        /// </summary>
        protected override void ConcatArc(ContourType type, TracerPearl pearl)
        {
            TracerPearl p1 = pearl.Next;
            TracerPearl p2 = p1.Next;
            // Ends that are each other's complement bound the same chain, so joining them closes a
            // contour. p2's features go into CurPearl's set, its children go to pearl, and the
            // region is output with the given type.
            if (p1.Compl == p2)
            {
                AppendValues(ref ((TracerPearlDens)(CurPearl)).Feat, ref ((TracerPearlDens)(p2)).Feat);
                PassChildren(p2, pearl);
                OutRegion(type, pearl);
            }
            else
            {
                // Otherwise two different chains merge: their far ends hp1 and hp2 become each
                // other's complement, so the merged chain's ends point at each other again.
                TracerPearlDens hp1 = (TracerPearlDens)(p1.Compl);
                TracerPearlDens hp2 = (TracerPearlDens)(p2.Compl);
                hp1.Compl = hp2;
                hp2.Compl = hp1;
                // An Object join attaches p2's crack list after p1's head; a Hole join attaches
                // p1's list after p2's head.
                if (type == ContourType.Object)
                {
                    p1.Cracks.next = p2.Cracks;
                }
                else
                {

                    p2.Cracks.next = p1.Cracks;
                }

                // p1's features and children go to hp2, the far end of p2's chain, and p2's go to
                // hp1. This keeps them after p1 and p2 are removed.
                AppendValues(ref hp2.Feat, ref ((TracerPearlDens)(p1)).Feat);
                PassChildren(p1, hp2);
                AppendValues(ref hp1.Feat, ref ((TracerPearlDens)(p2)).Feat);
                PassChildren(p2, hp1);
            }
            // In both cases the two ends are unlinked from the ring and returned to the pool.
            pearl.Next = p2.Next;
            PutPearl(p1);
            PutPearl(p2);
        }

        /// <summary>
        /// Both overloads skip the merge when the target has no feature object; TracerPearlDens
        /// always creates one in its constructor.
        /// </summary>
        private static void AppendValues(ref ChordFeat dst, ref ChordFeat src)
        {
            if (dst != null)
            {
                dst.AppendValues(ref src);
            }

        }

        private static void AppendValues(ref ChordFeat dst, ref ChordDens src)
        {
            if (dst != null)
            {
                dst.AppendValues(ref src);
            }

        }

        /// <summary>
        /// Turns one mask line into boundary entries with density statistics. frameChords is a flat
        /// list of (y, left, right) triples. Every triple for this y is processed, and
        /// curFrameChordIndex advances by 3 each time, so the next line continues where this one
        /// stopped. Slot 0 is a start entry. Each change between zero and non-zero mask pixels in
        /// [left, right) opens an entry with X at that pixel. Empty slots are created on demand, so
        /// the array can be reused across lines.
        /// </summary>
        private static unsafe int Line2Chords1Dens<TChordDens1>(byte * lineMask, byte * lineDens, int y, ref int[] frameChords, int frameChordCount, ref int curFrameChordIndex, ref TChordDens1[] chords, int minArea) where TChordDens1 : ChordDens, new()
        {
            int nch = 0, i, widthRight;
            if (chords[nch] == null)
            {
                chords[nch] = System.Activator.CreateInstance<TChordDens1>();
            }

            chords[nch].Init();
            // With minArea above 1, every pixel's density is added to the current entry, set or
            // not. Otherwise only set pixels are added, and only entries that start a set run are
            // reset.
            bool isCalc = minArea > 1;
            while ((curFrameChordIndex < (frameChordCount))
                        && (y == frameChords[curFrameChordIndex]))
            {
                int leftCh = frameChords[curFrameChordIndex + 1];
                widthRight = frameChords[curFrameChordIndex + 2];
                curFrameChordIndex += (3);
                // Each segment starts outside a run, so a set pixel at left always opens an entry.
                bool prevChordIsWhite = false, isWhite = false;
                if (isCalc)
                {
                    i = leftCh;
                    for (; i < widthRight; i++)
                    {
                        isWhite = lineMask[i] != 0;
                        if (isWhite != prevChordIsWhite)
                        {
                            nch++;
                            if (chords[nch] == null)
                            {
                                chords[nch] = System.Activator.CreateInstance<TChordDens1>();
                            }

                            chords[nch].X = i;
                            chords[nch].Init();
                            prevChordIsWhite = isWhite;
                        }
                        chords[nch].Inc(lineDens[i]);
                    }
                }
                else
                {
                    i = leftCh;
                    for (; i < widthRight; i++)
                    {
                        isWhite = lineMask[i] != 0;
                        if (isWhite != prevChordIsWhite)
                        {
                            nch++;
                            if (chords[nch] == null)
                            {
                                chords[nch] = System.Activator.CreateInstance<TChordDens1>();
                            }

                            chords[nch].X = i;
                            if (isWhite)
                            {
                                chords[nch].Init();
                            }

                            prevChordIsWhite = isWhite;
                        }
                        if (isWhite)
                        {
                            if (chords[nch] == null)
                            {
                                chords[nch] = System.Activator.CreateInstance<TChordDens1>();
                            }

                            chords[nch].Inc(lineDens[i]);
                        }
                    }
                }
                // A segment that ends on a set pixel gets a closing entry at right; i equals right
                // here.
                if (isWhite)
                {
                    nch++;
                    if (chords[nch] == null)
                    {
                        chords[nch] = System.Activator.CreateInstance<TChordDens1>();
                    }

                    chords[nch].X = i;
                    chords[nch].Init();
                }
            }
            // A sentinel with X = int.MaxValue follows the last entry, and the return value counts
            // the boundary entries in slots 1 up to it. For example, mask 0 0 1 1 1 0 over [0,6)
            // fills slots 1 and 2 with X=2 and X=5, puts the sentinel in slot 3 and returns 2.
            nch++;
            if (chords[nch] == null)
            {
                chords[nch] = System.Activator.CreateInstance<TChordDens1>();
            }

            chords[nch].X = int.MaxValue;
            return (nch - 1);
        }

        /// <summary>
        /// Treats the whole line as one segment [0, width) and uses it as both mask and density.
        /// With minArea 0, only set pixels are summed. curFrameChordIndex is reset so that the
        /// single triple is read.
        /// </summary>
        private unsafe int Line2Chords<TChordDens1>(byte * line, int y, int width, ref TChordDens1[] chords) where TChordDens1 : ChordDens, new()
        {
            int[] frameChords = new int[] {y, 0, width};
            curFrameChordIndex = 0;
            return (Line2Chords1Dens<TChordDens1>(line, line, y, ref frameChords, 1, ref curFrameChordIndex, ref chords, 0));
        }

        /// <summary>
        /// Converts the accessor to a Gray8 Image2d before tracing it.
        /// </summary>
        private int Trace1<TChordDens1>(ImageAccessor maskImage) where TChordDens1 : ChordDens, new()
        {
            Image2d image2d = new Image2d();
            image2d.InitializeFrom(maskImage, System.Windows.Int32Rect.Empty, Image2dBorder.Empty, Image2dInitializeModes.CopyContent, PixelType.Gray8);
            return (Trace1<TChordDens1>(image2d));
        }

        private ChordDens curChord;
        /// <summary>
        /// Feature set of the region last passed to OutRegionCB.
        /// </summary>
        private ChordFeat curFeat;
        /// <summary>
        /// Read position in frameChords, kept between calls to Line2Chords1Dens.
        /// </summary>
        private int curFrameChordIndex;
    }
}
