/*
 * Provides set operations on labelled regions stored as horizontal chords (pixel runs):
 * classifying, copying by class, dilating, subtracting, merging and filtering, plus converting
 * between regions and polygon graphics. Most geometric operations flatten regions into chord
 * arrays or a ChordHarp, add or change chords, sort them, and rebuild Region2d objects through
 * TraceRegions2d. Subtraction is one merge-style pass over two sorted ChordAbs arrays in
 * Difference1. Dilation stamps either an elliptical structuring element or a fixed small pattern
 * onto every chord. The nested Merger class groups regions by class or by an expression result and
 * rebuilds them from a chord harp or from a painted class image; operations that change a
 * collection end by calling RaiseCountChanged on it.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Zenlelio.Micro.Analyzing.Expression ;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;

using Math = System.Math;

namespace Zenlelio.Micro.Analyzing.Regions
{
	/// <summary>
	/// Operations on regions
	/// </summary>
	public static class Regions2dOperations
	{
        /// <summary>
        /// Overwrites the class of every region in the collection with the same code, so any
        /// earlier classification is lost.
        /// </summary>
        public static void Classify(Regions2d regions, int classcode)
        {
            regions.Regions.ForEach(delegate(Region2d reg)
            {
                reg.Class = classcode;
            });
        }

        /// <summary>
        /// Inherit class of gravity center closest parent
        /// </summary>
        /// <param name="minDistance">defines max distance in pixels to consider</param>
        internal static void InheritClass(Regions2d regions, double minDistance)
        {
            // For each region, scans the rest of the collection for a candidate whose class it may
            // take over; the class is copied only when the candidate lies closer than minDistance.
            regions.Regions.ForEach(delegate(Region2d reg)
            {
                int index = 0;
                double minDistanceSqr = double.MaxValue;
                for (int i = 0, icount = regions.Count; i < icount; i++)
                {
                    double distanceSqr;
                    Region2d pReg = regions[i];
                    if (pReg == reg)
                    {
                        continue;
                    }

                    // Distance is measured between the StartX/StartY points of the two regions,
                    // kept squared inside the loop and rooted once afterwards; start points (3,4)
                    // and (0,0) give 9 + 16 = 25, a distance of 5.
                    distanceSqr = (reg.StartX - pReg.StartX) * (reg.StartX - pReg.StartX) +
                                    (reg.StartY - pReg.StartY) * (reg.StartY - pReg.StartY);

                    if (distanceSqr < minDistanceSqr)
                    {
                        minDistanceSqr = distanceSqr;
                        index = i;
                    }
                }

                double distance = Math.Sqrt(minDistanceSqr);

                // The limit is strict, so with minDistance 5 a candidate at distance exactly 5
                // leaves the class unchanged.
                if (distance < minDistance)
                {
                    reg.Class = regions[index].Class;
                }
            } );
        }

        /// <summary>
        /// Copies a specific class to a new region collection
        /// </summary>
        internal static Regions2d Copy(Regions2d regions, int classcode)
        {
            // Only regions whose Class equals classcode are added to the new collection; the
            // source collection is not modified by this method.
            Regions2d regs = new Regions2d(string.Empty, 0);
            regions.Regions.ForEach(delegate(Region2d reg)
            {
                if (reg.Class == classcode)
                {
                    regs.Add(reg);
                }
            } );
            return regs;
        }
        /// <summary>
        /// Flattens all regions into one ChordAbs array holding absolute start and end columns per
        /// row, sorts it and passes it through RegionUtilities.SqueezeChords; Difference1 walks its
        /// inputs as if they are ordered by row and then by start column.
        /// </summary>
        internal static ChordAbs[]
        GetChordAbs(Regions2d regions)
        {
            // The first pass sums ChordCount over all regions so that the array is allocated once
            // at its final size.
            int i, ichords = 0;
            for (i = 0; i < regions.Count; i++)
            {
                ichords += regions[i].ChordCount;
            }
            ChordAbs[] inp1 = new ChordAbs[ichords];

            int ipos = 0;
            int
            iChordCount = regions.Count;
            for (int iChord = 0; iChord < iChordCount; iChord++)
            {
                Region2d
                reg = regions[iChord];
                Chord[]
                chords = reg.GetChords();
                if (chords != null)
                {
                    int
                    nChords = chords.Length;
                    for (int iCh = 0; iCh < nChords; iCh++)
                    {
                        // Converts the run length into an exclusive end column: a chord at X 4
                        // with Length 3 becomes XStart 4, XEnd 7, covering columns 4, 5 and 6.
                        inp1[ipos++].Set(chords[iCh].Y, chords[iCh].X, chords[iCh].X + chords[iCh].Length);
                    }
                }
            }
            // Only the first ichords entries are sorted, which is the whole array because of the
            // counting pass above.
            Heapsort<ChordAbs>.Sort(inp1, ichords);

            // The returned array is the squeezed one, so callers must use its own Length rather
            // than ichords.
            inp1 = RegionUtilities.SqueezeChords(inp1, ichords);

            return inp1;
        }
        /// <summary>
        /// Same flattening as GetChordAbs, but keeps each chord as start column plus Length instead
        /// of an end column.
        /// </summary>
        internal static Chord[]
        GetChords(Regions2d regions)
        {
            int i, ichords = 0;
            for (i = 0; i < regions.Count; i++)
            {
                ichords += regions[i].ChordCount;
            }
            Chord[] inp1 = new Chord[ichords];

            int ipos = 0;
            int
            iChordCount = regions.Count;
            for (int iChord = 0; iChord < iChordCount; iChord++)
            {
                Region2d
                reg = regions[iChord];
                Chord[]
                chords = reg.GetChords();
                if (chords != null)
                {
                    int
                    nChords = chords.Length;
                    for (int iCh = 0; iCh < nChords; iCh++)
                    {
                        inp1[ipos++].Set(chords[iCh].Y, chords[iCh].X, chords[iCh].Length);
                    }
                }
            }
            Heapsort<Chord>.Sort(inp1, ichords);

            inp1 = RegionUtilities.SqueezeChords(inp1, ichords);

            return inp1;
        }
        /// <summary>
        /// Wraps the single subtrahend region in a temporary collection so the
        /// collection-against-collection overload does the work.
        /// </summary>
        internal static Regions2d
        Difference(Regions2d regs1, Region2d reg2)
        {
            Regions2d regionsInp2 = new Regions2d(string.Empty, 0);
            regionsInp2.Add(reg2);

            return Difference(regs1, regionsInp2);
        }
        /// <summary>
        /// Wraps the single minuend region in a temporary collection and subtracts regs2 from it.
        /// </summary>
        internal static Regions2d
        Difference(Region2d reg1, Regions2d regs2)
        {
            Regions2d regionsInp1 = new Regions2d(string.Empty, 0);
            regionsInp1.Add(reg1);

            return Difference(regionsInp1, regs2);
        }
        /// <summary>
        /// Subtracts the pixels of regs2 from those of regs1: both sides are flattened to sorted
        /// ChordAbs arrays, subtracted row by row in Difference1, and the surviving chords are
        /// traced back into new regions, so one region cut in two comes back as two regions.
        /// </summary>
        internal static Regions2d
        Difference(Regions2d regs1, Regions2d regs2)
        {
            ChordAbs[]
            inp1 = GetChordAbs(regs1);

            ChordAbs[]
            inp2 = GetChordAbs(regs2);

            ChordAbs[] outp;
            int
            ich = Difference1(inp1, inp2, out outp);

            Regions2d 
            newRegionsResult = Merger.MergeHarpSortBased(outp, ich);

            return newRegionsResult;
        }
        /// <summary>
        /// Subtracts the chords of inp2 from the chords of inp1
        /// </summary>
        /// <param name="inp1">target chord list</param>
        /// <param name="inp2">chord list to differentiate from target</param>
        /// <param name="outp">result</param>
        /// <returns>number of result chords</returns>
        internal static int
        Difference1(
            ChordAbs[] inp1, 
            ChordAbs[] inp2, 
            out ChordAbs[] outp)
        {
            // Both inputs must be sorted by row and then by start column, and each chord treats
            // XEnd as exclusive.
            int size1 = inp1.Length;
            int size2 = inp2.Length;

            // An empty inp1 has nothing to subtract from, so the result is empty.
            if (   size1 == 0)
            {
                outp = new ChordAbs[0];
                return 0;
            }

            if (   size2 == 0)
            {
                outp = inp1;
                return size1;
            }

            // One subtrahend chord can split a target chord into at most two pieces, which bounds
            // the output by size1 + size2; the capacity checks below return 0 if ifill ever
            // reaches that bound.
            int sizeOut = size1 + size2;
            outp = new ChordAbs[sizeOut+1];

            int i1 = 0;
            int i2 = 0;
            int ifill = 0;

            // c1 and c2 are working copies; c1 is trimmed in place as subtrahend chords cut into
            // it, and inp1 itself is never changed.
            ChordAbs c1 = inp1[0];
            ChordAbs c2 = inp2[0];

            try
            {
                while (i2 < size2)
                {
                    // Emits every target chord that lies wholly before c2, on an earlier row or
                    // ending at or before c2 starts on the same row; chords trimmed down to zero
                    // width (XStart not below XEnd) are dropped rather than emitted.
                    while ((c1.Y < c2.Y) || ((c1.Y == c2.Y) && (c1.XEnd <= c2.XStart)))
                    {
                        // no overlap
                        if (c1.XStart < c1.XEnd)
                        {
                            if (sizeOut <= ifill)
                            {
                                return 0;
                            }
                            outp[ifill++] = c1;
                        }
                        i1++;
                        if (size1 <= i1)
                        {
                            // When inp1 runs out there is nothing left to subtract from, so the
                            // remaining inp2 chords are ignored.
                            goto finished;
                        }
                        c1 = inp1[i1];
                    }

                    // compare chord by chord

                    if (c1.Y == c2.Y)
                    {
                        // same dimension

                        if (c1.XStart < c2.XEnd)
                        {
                            // c2 starts at or before c1, so it covers the left part of c1.
                            if (c2.XStart <= c1.XStart)
                            {
                                // overlap
                                if (c2.XEnd < c1.XEnd)
                                {
                                    // c2 ends inside c1: the covered left part is cut off and the
                                    // next subtrahend chord is fetched. Example: c1 [3,10), c2
                                    // [2,5) leaves c1 as [5,10).
                                    c1.XStart = c2.XEnd;

                                    // When i2 reaches size2, c2 keeps its last value and the outer
                                    // loop ends, leaving c1 to the copy step below.
                                    i2++;
                                    if (i2 < size2)
                                    {
                                        c2 = inp2[i2];
                                    }
                                }
                                else
                                {
                                    // c2 reaches to or past the end of c1, so c1 is fully covered
                                    // and is skipped without being written out.
                                    i1++;
                                    if (size1 <= i1)
                                    {
                                        goto finished;
                                    }
                                    c1 = inp1[i1];
                                }
                            }
                            else // c1.XStart < c2.XStart
                            {
                                // c1 starts before c2 and overlaps it on the same row.
                                if (c1.XEnd <= c2.XEnd)
                                {
                                    // c2 covers the right part of c1, so c1 is cut back to
                                    // c2.XStart; on the next pass the inner loop sees c1.XEnd <=
                                    // c2.XStart and emits it. Example: c1 [2,8), c2 [5,9) emits
                                    // [2,5).
                                    c1.XEnd = c2.XStart;
                                }
                                else
                                {
                                    if (sizeOut <= ifill)
                                    {
                                        return 0;
                                    }
                                    // c2 lies strictly inside c1: the left piece is written out
                                    // now and the right piece stays in c1 for later subtrahend
                                    // chords. Example on row 5: c1 [2,10), c2 [4,6) emits [2,4)
                                    // and keeps [6,10).
                                    outp[ifill].XStart = c1.XStart;
                                    outp[ifill].XEnd = c2.XStart;
                                    outp[ifill].Y = c2.Y;
                                    ifill++;

                                    c1.XStart = c2.XEnd;

                                    i2++;
                                    if (i2 < size2)
                                    {
                                        c2 = inp2[i2];
                                    }
                                }
                            }
                        }
                        else
                        {
                            // c2 ends at or before c1 starts on the same row, so it cannot touch
                            // c1 or any later target chord and is skipped.
                            i2++;
                            if (i2 < size2)
                            {
                                c2 = inp2[i2];
                            }
                        }
                    }
                    else
                    {
                        // different dimension

                        i2++;
                        // Here c2 lies on an earlier row than c1 (the inner loop has already
                        // passed every c1 on earlier rows), so c2 cannot overlap anything left and
                        // is skipped.
                        if (i2 < size2)
                        {
                            c2 = inp2[i2];
                        }
                    }
                }

                // partially overlap the last chord
                if (i1 < size1)
                {
                    if (sizeOut <= ifill + (i1 - size1))
                    {
                        return 0;
                    }
                    // Once inp2 is exhausted, the current, possibly trimmed c1 and every later
                    // chord of inp1 pass through unchanged.
                    outp[ifill++] = c1;
                    for (int i = i1 + 1; i < size1; i++)
                    {
                        outp[ifill++] = inp1[i];
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

        // ifill counts the valid entries; outp may be longer, so callers must use this count and
        // not outp.Length.
        finished: return ifill;
        }
        /// <summary>
        /// Dilates without a practical clip limit by passing a rectangle that covers all
        /// non-negative coordinates.
        /// </summary>
        public static Region2d Dilate(Region2d reg, int size)
        {
            return Dilate(reg, size, new Int32Rect(0, 0, int.MaxValue, int.MaxValue));
        }
		/// <summary>
		/// Sizes up to 3 use the fixed patterns of DilateSmall; larger sizes stamp an elliptical
		/// structuring element onto every chord and trace the union, and only the first traced
		/// region is returned.
		/// </summary>
		public static Region2d Dilate(Region2d reg, int size, Int32Rect clipRect)
        {
            if (size <= 3)
            {
                return DilateSmall(reg, size, clipRect);
            }
            int tx = clipRect.X;
            int ty = clipRect.Y;
            int tw = clipRect.Width;
            int th = clipRect.Height;

            Regions2d regionsSE = new Regions2d();
            Region2d se = new Region2d();
            // Centres a size-by-size ellipse on the origin so its chords act as offsets; size 7
            // gives the ellipse box from (-3,-3) with width and height 7.
            se.SetEllipse(-(size / 2), -(size / 2), size, size);
            regionsSE.Add(se);
            Chord[]
            se_chords = se.GetChords();
            if (se_chords == null)
            {
                return null;
            }
            Chord[] 
            reg_chords = reg.GetChords();
            if (reg_chords == null)
            {
                return null;
            }
            int
            iChordsCount = reg_chords.Length;
            int
            jChordsCount = se_chords.Length;

            // Rows of the result run from the region's top plus the element's top offset to the
            // region's bottom plus the element's bottom offset, which sets the harp's row range.
            int top =    reg.BoundTop    + se.BoundTop;
            int bottom = reg.BoundBottom + se.BoundBottom;

            ChordHarp 
            chordHarp = new ChordHarp(32, bottom + 8);
            chordHarp.StartY = top;
            chordHarp.EndY = bottom;

            // This first harp is filled only to measure the largest value AddChord returns over
            // the region's chords; it is then replaced by a harp sized from that value.
            int maxsingletons = 0; 

            // fill with boundary chords
            for (int i = 0; i < iChordsCount; i++)
            {
                Chord regChord = reg_chords[i];


                int y = regChord.Y;
                int x = regChord.X;
                int right = x + regChord.Length;

                int asingletons = chordHarp.AddChord(y, x, right);

                if (maxsingletons < asingletons) maxsingletons = asingletons;
            }

            // The measured maximum is multiplied by the element size and increased by 3 to give
            // the per-row capacity of the second harp; a maximum of 2 with size 7 gives 17.
            maxsingletons *= size;
            maxsingletons += 3;

            chordHarp = new ChordHarp(maxsingletons, bottom + 8);
            chordHarp.StartY = top;
            chordHarp.EndY = bottom;

            // add mark chords

            for (int i = 0; i < iChordsCount; i++)
            {
                Chord regChord = reg_chords[i];

                int y = regChord.Y;
                int x = regChord.X;
                int right = x + regChord.Length;

                if (regChord.Length > 0)
                {
                    for (int j = 0; j < jChordsCount; j++)
                    {
                        Chord seChord = se_chords[j];

                        // Each element chord shifts the region chord by its row offset and widens
                        // it: the start moves by seChord.X and the end by seChord.X +
                        // seChord.Length. Example: region chord at y 10 from 20 to 30 with element
                        // chord Y -1, X -3, Length 7 gives row 9 from 17 to 34.
                        int cy = y + seChord.Y;
                        int cx = x + seChord.X;
                        int cright = right + seChord.X + seChord.Length;

                        // Rows outside ty..th are dropped, and Common.Intersect trims the column
                        // range against tx and tw, skipping the chord when it reports no overlap.
                        if ((ty <= cy) && (cy <= th))
                        {
                            if (Common.Intersect(ref cx, ref cright, tx, tw))
                            {
                                chordHarp.AddChord(cy, cx, cright);
                            }
                        }
                    }
                }
            }

            // The harp must be sorted before Chords2Regions traces it into regions.
            chordHarp.Sort();
            Regions2d regions = new Regions2d();
            TraceRegions2d.Chords2Regions(chordHarp, regions);
            if ((regions == null) || (regions.Count < 1))
            {
                return null;
            }
            // Only the first traced region is returned, so callers get a single Region2d even when
            // the stamped chords trace to several pieces.
            Region2d dilResult = regions[0];
            return dilResult;
        }

		/// <summary>
		/// Handles small sizes with the harp's built-in patterns: size 2 uses AddChord2, size 3
		/// uses AddChord3, and any other value, such as 1 or 0, adds the chords unchanged.
		/// </summary>
		internal static Region2d DilateSmall(Region2d reg, int size, Int32Rect clipRect)
        {
            int tx = clipRect.X;
            int ty = clipRect.Y;
            int tw = clipRect.Width;
            int th = clipRect.Height;

            // The harp's row range comes from the region's own bounds; no growth margin is added
            // here.
            int top    = reg.BoundTop;
            int bottom = reg.BoundBottom;

            ChordHarp 
            chordHarp = new ChordHarp(32, bottom + 8);
            chordHarp.StartY = top;
            chordHarp.EndY = bottom;

            Chord[] reg_chords = reg.GetChords();
            if (reg_chords == null)
            {
                return null;
            }
            int
            aChordsCount = reg_chords.Length;

            for (int i = 0; i < aChordsCount; i++)
            {
                Chord regChord = reg_chords[i];


                int y = regChord.Y;
                // Row and column clipping work as in Dilate: rows outside ty..th are skipped and
                // columns are trimmed by Common.Intersect.
                if ((ty <= y) && (y <= th))
                {
                    int x = regChord.X;
                    int right = x + regChord.Length;

                    if (Common.Intersect(ref x, ref right, tx, tw))
                    {
                        switch (size)
                        {
                            case 2: chordHarp.AddChord2(y, x, right); break;
                            case 3: chordHarp.AddChord3(y, x, right); break;

                            default: chordHarp.AddChord(y, x, right); break;
                        }
                    }
                }
            }

            // Sorting and squeezing the harp precede tracing.
            chordHarp.Sort();
            chordHarp.Squeeze();

            Regions2d regions = new Regions2d();
            TraceRegions2d.Chords2Regions(chordHarp, regions);
            if ((regions == null) || (regions.Count < 1))
            {
                return null;
            }
            return regions[0];
        }
        /// <summary>
        /// Rebuilds the region's chords from its polygon outline before applying the small dilation
        /// patterns; the input region is changed, since its chords and rectangle are replaced.
        /// </summary>
        internal static Region2d
        DilatePolyline(Region2d reg, int size, Int32Rect clipRect)
        {
            int 
            tx = clipRect.X;

            int 
            ty = clipRect.Y;
            
            int
            tw = clipRect.Width;
            
            int 
            th = clipRect.Height;

            Point[] 
            poly = reg.GetPolygon();

            Region2d.Polygon2Chorder 
            polychorder = new Region2d.Polygon2Chorder();

            // Polygon2Chorder scans the polygon into chords, and SetChords plus Chords2Rectangle
            // store them and refresh the bounds that Top and Height are read from next.
            polychorder.Generate(poly);
            reg.SetChords(polychorder.Chords);
            reg.Chords2Rectangle();

            // The bottom row is derived as Top + Height; the harp's row range is set from it.
            int top = reg.Top;
            int bottom = reg.Top + reg.Height;

            ChordHarp
                chordHarp = new ChordHarp(32, bottom + 8);

            chordHarp.StartY = top;
            chordHarp.EndY = bottom;

            Chord[]
            reg_chords = reg.GetChords();

            if (reg_chords == null)
            {
                return null;
            }

            int
                aChordsCount = reg_chords.Length;

            for (int i = 0; i < aChordsCount; i++)
            {
                Chord regChord = reg_chords[i];

                int y = regChord.Y;
                if ((ty <= y) && (y <= th))
                {
                    int x = regChord.X;

                    int right = x + regChord.Length;

                    if (Common.Intersect(ref x, ref right, tx, tw))
                    {
                        // Sizes 2 and 3 use the fixed patterns; any other size, including values
                        // above 3, adds the chords unchanged, as in DilateSmall.
                        switch (size)
                        {
                            case 2: chordHarp.AddChord2(y, x, right); break;
                            case 3: chordHarp.AddChord3(y, x, right); break;

                            default: chordHarp.AddChord(y, x, right); break;
                        }
                    }
                }
            }

            chordHarp.Sort();
            chordHarp.Squeeze();

            Regions2d regions = new Regions2d();
            TraceRegions2d.Chords2Regions(chordHarp, regions);
            
            if ((regions == null) || (regions.Count < 1))
            {
                return null;
            }

            Region2d dilResult = regions[0];

            return dilResult;
        }
        /// <summary>
        /// Dilatation of a regions
        /// </summary>
        public static Regions2d
        Dilate(Regions2d regions, int size)
        {
            // Clips each dilated region to the full image area given by the collection's
            // ImageWidth and ImageHeight.
            Int32Rect
            clipRect = new Int32Rect(0, 0, regions.ImageWidth, regions.ImageHeight);

            Regions2d
            dilRegions = new Regions2d();
            // The result collection gets the same image size as the input so later clipping and
            // complements use the same extent.
            dilRegions.SetImageSize(regions.ImageWidth, regions.ImageHeight);

            for (int ireg = 0; ireg < regions.Count; ireg++)
            {
                Region2d
                reg = regions[ireg];

                // Null entries are skipped, so the output may hold fewer regions than the input.
                if (reg != null)
                {
                    Region2d
                    dilRegion = Dilate(reg, size, clipRect);
                    dilRegions.Add(dilRegion);
                }
            }
            return dilRegions;
        }
        public static Regions2d
        DilatePolyline(Regions2d regions, int size)
        {
            // Same loop as Dilate over a collection, but each region goes through DilatePolyline,
            // which also rewrites the input region's chords.
            Int32Rect
            clipRect = new Int32Rect(0, 0, regions.ImageWidth, regions.ImageHeight);

            Regions2d
            dilRegions = new Regions2d();
            dilRegions.SetImageSize(regions.ImageWidth, regions.ImageHeight);

            for (int ireg = 0; ireg < regions.Count; ireg++)
            {
                Region2d
                reg = regions[ireg];

                if (reg != null)
                {
                    Region2d
                    dilRegion = DilatePolyline(reg, size, clipRect);
                    dilRegions.Add(dilRegion);
                }
            }
            return dilRegions;
        }

        /// <summary>
        /// Builds a region from the element's points and tags it with the element's ClassId.
        /// </summary>
        public static Region2d
        CreateRegionFromGraphics(Zenlelio.Micro.Graphics.GraphicElement ge)
        {
            Region2d 
            reg = new Region2d();

            InitializeRegionFromGraphics(reg, ge);

            reg.Class = ge.ClassId;
            return reg;
        }
        /// <summary>
        /// Builds a region from raw points using the same point-count and closure rules as graphic
        /// elements.
        /// </summary>
        public static Region2d
        CreateRegionFromPoints(IList<Point> points)
        {
            Region2d
            reg = new Region2d();

            Initialize(reg, points);
            return reg;
        }
        internal static Region2d
        InitializeRegionFromGraphics(Region2d reg, Zenlelio.Micro.Graphics.GraphicElement ge)
        {
            if (ge != null)
            {
                Initialize(reg, ge.GetPoints());
            }
            return reg;
        }
		/// <summary>
		/// Converts a region into a green polygon overlay whose vertices are the region's inner
		/// coordinates, with integer coordinates widened to doubles.
		/// </summary>
		private static Zenlelio.Micro.Graphics.PolygonGraphics
        CreatePolygonGraphicsFromRegion(Region2d reg)
        {

            Zenlelio.Micro.Graphics.PolygonGraphics
            pgp = new Zenlelio.Micro.Graphics.PolygonGraphics();

            pgp.FontSize = 1;
            pgp.Stroke = System.Windows.Media.Brushes.Green;
            List<Point>
            polypts = new List<Point>();
            Point
            pt;
            // pt is a struct, so each Add stores its own copy and reusing the variable across
            // iterations is harmless.
            pt = new Point();

            Point32[]
            pts = reg.GetInnerCoordinates();

            for (int i = 0, icount = pts.Length; i < icount; i++)
            {
                pt.X = pts[i].X;
                pt.Y = pts[i].Y;
               polypts.Add(pt);
            }
            pgp.Points = new ObservablePointCollection(polypts);

            return pgp;
        }
        /// <summary>
        /// Picks the region shape from the points: none leaves the region unchanged, one sets a
        /// point, and two or more give a polygon when the first and last points are equal and a
        /// polyline otherwise.
        /// </summary>
        private static void 
        Initialize(Region2d reg, IList<Point> points)
        {
            if (points != null)
            {
                // The points are copied into an array because the Region2d setters take arrays.
                Point[] pts = new Point[points.Count];
                points.CopyTo(pts, 0);

                switch (points.Count)
                {
                    case 0:
                        {
                            break;
                        }

                    case 1:
                        {
                            reg.SetPoint(pts[0].X, pts[0].Y);
                            break;
                        }

                    default:
                        {
                            // Closure is tested by exact equality: (0,0),(5,0),(5,5),(0,0) becomes
                            // a polygon, while the same path ending at (0,0.5) becomes a polyline.
                            if (points[0] == points[points.Count - 1])
                            {
                                reg.SetPolygon(pts);
                            }
                            else
                            {
                                reg.SetPolyline(pts);
                            }
                            break;
                        }
                }
            }
        }
        /// <summary>
        /// Put potential polygon graphic elements into regions
        /// </summary>
        /// <param name="ges">the graphics layer</param>
        /// <returns>Regions2d</returns>
        public static Regions2d
        CreateRegionsFromGraphics(GraphicElementCollection ges)
        {
            // Each element becomes one region in element order, with its class taken from the
            // element.
            Regions2d
            regs = new Regions2d(string.Empty, 0);

            for (int ige = 0; ige < ges.Count; ige++)
            {
                Region2d
                reg = CreateRegionFromGraphics(ges[ige]);

                if (reg != null)
                {
                    regs.Add(reg);
                }
            }
            return regs;
        }
        /// <summary>
        /// Create graphic layer for all regions
        /// </summary>
        /// <param name="regions">region collection</param>
        public static Zenlelio.Micro.Graphics.GraphicLayer
        CreateGraphicsFromRegions(Regions2d regions)
        {
            // Creates a new layer with one polygon element per region, in collection order.
            Zenlelio.Micro.Graphics.GraphicLayer
            layer = new Zenlelio.Micro.Graphics.GraphicLayer();

            GraphicElementCollection
            ges = layer.Elements;

            foreach (Region2d reg in regions.Regions)
            {
                Zenlelio.Micro.Graphics.PolygonGraphics
                element = CreatePolygonGraphicsFromRegion(reg);

                ges.Add(element);
            }
            return layer;
        }
        /// <summary>
        /// Appends one polygon element per region to an existing collection without removing what
        /// is already there.
        /// </summary>
        public static void 
        AddGraphicsFromRegions(GraphicElementCollection ges, Regions2d regions)
        {
            foreach (Region2d reg in regions.Regions)
            {
                Zenlelio.Micro.Graphics.PolygonGraphics
                element = CreatePolygonGraphicsFromRegion(reg);

                ges.Add(element);
            }
        }
        /// <summary>
        /// Returns the merged regions as a new collection; the input is left in place but its
        /// count-changed event is still raised.
        /// </summary>
        internal static Regions2d Merge(Regions2d regions)
        {
            Regions2d
                newRegions = Merger.MergeHarpSortBased(regions);

            regions.RaiseCountChanged();

            return newRegions;
        }
        /// <summary>
        /// As Merge above, but chords are limited to clipRect while filling the harp.
        /// </summary>
        internal static Regions2d Merge(Regions2d regions, Int32Rect clipRect)
        {
            Regions2d
                newRegions = Merger.MergeHarpSortBased(regions, clipRect);

            regions.RaiseCountChanged();

            return newRegions;
        }
        /// <summary>
        /// Merges regions of the same class in place through the class image; with no condition
        /// every region takes part, grouped by its Class.
        /// </summary>
        internal static void Merge(Regions2d regs, Measure2d meas)
        {
            Merger.MergeBinImageBased(regs, null, meas, null, true);
            regs.RaiseCountChanged();
        }
        /// <summary>
        /// Compiles exprCondition against the measurement into an expression processor; regions for
        /// which it yields a non-zero value are merged by that value, and the rest are kept
        /// unchanged in regs.
        /// </summary>
        internal static void Merge(Regions2d regs, Measure2d meas, string exprCondition)
        {
            string strProg = Expression.Expression.GenerateProgram(meas, exprCondition);
            IExpressionProcessor procConditionI = Expression.Expression.GetInstance(strProg);

            Merger.MergeBinImageBased(regs, null, meas, procConditionI, true);
            regs.RaiseCountChanged();
        }
        internal static void Merge(Regions2d regs, Measure2d meas, IExpressionProcessor procConditionI)
        {
            Merger.MergeBinImageBased(regs, null, meas, procConditionI, true);
            regs.RaiseCountChanged();
        }
        /// <summary>
        /// The output collection is cleared first; with inPlace true the merged result is written
        /// back into regsIn, so regsOut does not end up holding it.
        /// </summary>
        internal static void Merge(Regions2d regsIn, Regions2d regsOut, Measure2d meas)
        {
            regsOut.Clear();
            Merger.MergeBinImageBased(regsIn, regsOut, meas, null, true);

            regsOut.RaiseCountChanged();
        }
        /// <summary>
        /// With inPlace false the merged regions are appended to the cleared regsOut and regsIn is
        /// left as it was; regions whose condition is zero are not copied to regsOut.
        /// </summary>
        internal static void Merge(Regions2d regsIn, Regions2d regsOut, Measure2d meas, string exprCondition)
        {
            regsOut.Clear();
            string strProg = Expression.Expression.GenerateProgram(meas, exprCondition);
            IExpressionProcessor procConditionI = Expression.Expression.GetInstance(strProg);

            Merger.MergeBinImageBased(regsIn, regsOut, meas, procConditionI, false);
            regsOut.RaiseCountChanged();
        }
        internal static void Merge(Regions2d regsIn, Regions2d regsOut, Measure2d meas, IExpressionProcessor procConditionI)
        {
            regsOut.Clear();
            Merger.MergeBinImageBased(regsIn, regsOut, meas, procConditionI, false);

            regsOut.RaiseCountChanged();
        }
        /// <summary>
        /// Merges all regions through the harp without a condition; passing a null measurement is
        /// valid here only because the empty condition never uses it.
        /// </summary>
        internal static Regions2d Merge2(Regions2d regions)
        {
            Regions2d
                newRegions = Merger.MergeHarpSortBased(null, regions, string.Empty);

            regions.RaiseCountChanged();

            return newRegions;
        }
        /// <summary>
        /// Only regions for which exprCondition yields a non-zero value contribute chords; a null
        /// result from the merger is returned as is.
        /// </summary>
        internal static Regions2d Merge2(Regions2d regions, string exprCondition)
        {
            Regions2d
                newRegions = Merger.MergeHarpSortBased(null, regions, exprCondition);

            regions.RaiseCountChanged();

            return newRegions;
        }
        /// <summary>
        /// Adds each region of regs2 to regs1 after setting its class to rc.ID, or 0 when rc is
        /// null; a region is appended to an existing region only when ItemsAtRegion reports exactly
        /// one region of regs1 for it and Overlap finds an overlap.
        /// </summary>
        public static bool AddRegion(Regions2d regs1, Regions2d regs2, RegionClass rc, bool addInsideContent)
        {
            if ((regs1 == null) || (regs1.Count < 0))
            {
                return false;
            }
            for (int i = 0; i < regs2.Count; i++)
            {
                Region2d reg2 = regs2[i];

                if (reg2 != null)
                {
                    int newId = 0;
                    if (rc != null)
                    {
                        newId = rc.ID;
                    }
                    // The class is written onto the regs2 region itself, so regs2 is changed as
                    // well.
                    reg2.Class = newId;

                    Regions2d items = new Regions2d(string.Empty, 0);
                    regs1.ItemsAtRegion(reg2, items);

                    if (items.Count == 1)
                    {
                        Region2d reg1 = items[0];
                        Region2d overlappedRegion = regs1.Overlap(reg2, 1);

                        if (overlappedRegion == null)
                        {
                            regs1.Add(reg2);
                        }
                        else
                        {
                            // append the clip to the previous contour
                            // keep the innner part
                            reg2.ReverseCracks();

                            // reg1's cached chords and area are invalidated before the append so
                            // they are rebuilt from the new outline.
                            reg1.InvalidateChordsAndArea();
                            reg1.Append(reg2);

                            if (addInsideContent)
                            {
                                // The clone is taken from the reversed reg2 and reversed again, so
                                // the added copy has the crack order reg2 had on entry, with the
                                // same class.
                                Region2d reg3 = reg2.Clone();
                                reg3.ReverseCracks();    // reset
                                reg3.Class = newId;
                                regs1.Add(reg3);
                            }
                        }
                    }
                    else if (items.Count > 1)
                    {
                        // contour is new or involves more the one closed contour
                        regs1.Add(reg2);
                    }
                    else
                    {
                        regs1.Add(reg2);
                    }
                }
            }
            regs1.RaiseCountChanged();
            return true;
        }
        /// <summary>
        /// Subtracts regs2 from the regions of regs1 in place: regions reported by ItemsAtRegion
        /// are removed and replaced by the pieces left after subtraction, and all pieces take the
        /// class of the first removed region.
        /// </summary>
        public static bool Difference(Regions2d regs1, Regions2d regs2, bool regs2Complement)
        {
            if ((regs1 == null) || (regs1.Count < 0))
            {
                return false;
            }
            Regions2d newRegions = new Regions2d(string.Empty, 0);

            if (regs2Complement)
            {
                // In complement mode the subtrahend is a full-image rectangle with every regs2
                // region appended to it, one combined region.
                Region2d complement = new Region2d();

                complement.SetRectangle(0, 0, regs1.ImageWidth, regs1.ImageHeight);

                for (int i = 0; i < regs2.Count; i++)
                {
                    Region2d reg2 = regs2[i];

                    if (reg2 != null)
                    {
                        complement.Append(reg2);
                    }
                }
                // All hits are found with one ItemsAtRegion call against the combined complement
                // region.
                regs1.ItemsAtRegion(complement, newRegions);
                if (newRegions.Count > 0)
                {
                    int regClass = newRegions[0].Class;
                    int iChord;
                    for (iChord = 0; iChord < newRegions.Count; iChord++)
                    {
                        regs1.Remove(newRegions[iChord]);
                    }

                    // Subtraction runs on the removed regions as a group, so their chords are
                    // flattened together and pieces of different regions that touch may come back
                    // as one region.
                    Regions2d clips = Difference(newRegions, complement);
                    for (int i = 0; i < clips.Count; i++)
                    {
                        clips[i].Class = regClass;
                        regs1.Append(clips[i]);
                    }
                }
                regs1.RaiseCountChanged();
                return true;
            }
            for (int i = 0; i < regs2.Count; i++)
            {
                Region2d reg2 = regs2[i];

                if (reg2 != null)
                {

                    // Each non-null reg2 is handled separately; the hit regions are removed before
                    // their remainders are added back.
                    regs1.ItemsAtRegion(reg2, newRegions);
                    if (newRegions.Count > 0)
                    {
                        int regClass = newRegions[0].Class;
                        int iChord;
                        for (iChord = 0; iChord < newRegions.Count; iChord++)
                        {
                            regs1.Remove(newRegions[iChord]);
                        }

                        Regions2d clips = Difference(newRegions, reg2);
                        for (int i1 = 0; i1 < clips.Count; i1++)
                        {
                            clips[i1].Class = regClass;
                            regs1.Add(clips[i1]);
                        }
                    }
                }
            }
            regs1.RaiseCountChanged();
            return true;
        }
        /// <summary>
        /// Keeps in regs1 only the regions that AddItemsAtRegion collects for the regions of regs2;
        /// the collection is cleared and refilled from those items, so the other regions are
        /// dropped.
        /// </summary>
        public static bool FilterInside(Regions2d regs1, Regions2d regs2)
        {
            if ((regs1 == null) || (regs1.Count < 0))
            {
                return false;
            }
            Regions2d
                newRegions = new Regions2d(string.Empty, 0);

            for (int i = 0; i < regs2.Count; i++)
            {
                Region2d
                reg2 = regs2[i];

                if (reg2 != null)
                {
                    regs1.AddItemsAtRegion(reg2, newRegions);
                }
            }
            regs1.Clear();

            for (int i = 0; i < newRegions.Count; i++)
            {
                Region2d
                reg = newRegions[i];
                if (reg != null)
                {
                    regs1.Append(reg);
                }
            }
            regs1.RaiseCountChanged();
            return true;
        }
        /// <summary>
        /// Builds the same full-image rectangle with regs2 appended as in complement-mode
        /// Difference, then keeps only the regions of regs1 collected for that combined region.
        /// </summary>
        public static bool FilterOutside(Regions2d regs1, Regions2d regs2)
        {
            if ((regs1 == null) || (regs1.Count < 0))
            {
                return false;
            }
            Region2d complement = new Region2d();

            complement.SetRectangle(0, 0, regs1.ImageWidth, regs1.ImageHeight);

            Regions2d
            newRegions = new Regions2d(string.Empty, 0);

            for (int i = 0; i < regs2.Count; i++)
            {
                Region2d
                reg2 = regs2[i];

                if (reg2 != null)
                {
                    complement.Append(reg2);
                }
            }
            regs1.AddItemsAtRegion(complement, newRegions);

            regs1.Clear();

            for (int i = 0; i < newRegions.Count; i++)
            {
                Region2d
                reg = newRegions[i];
                if (reg != null)
                {
                    regs1.Append(reg);
                }
            }
            regs1.RaiseCountChanged();
            return true;
        }
        /// <summary>
        /// For each region of regs2, the regions of regs1 reported by ItemsAtRegion are removed and
        /// replaced by their harp union with reg2, with the class of the first hit; a reg2 with no
        /// hits is not added to regs1.
        /// </summary>
        public static bool Merge(Regions2d regs1, Regions2d regs2)
        {
            if ((regs1 == null) || (regs1.Count < 0))
            {
                return false;
            }
            for (int i = 0; i < regs2.Count; i++)
            {
                Region2d reg2 = regs2[i];

                if (reg2 != null)
                {
                    Regions2d items = new Regions2d(string.Empty, 0);
                    regs1.ItemsAtRegion(reg2, items);
                    if (items.Count > 0)
                    {
                        int regClass = items[0].Class;
                        int iChord;
                        for (iChord = 0; iChord < items.Count; iChord++)
                        {
                            regs1.Remove(items[iChord]);
                        }
                        // reg2 joins the hit regions so that Merge2 traces all of their chords
                        // together.
                        items.Add(reg2);
                        Regions2d mergeds = Merge2(items);

                        for (int i1 = 0; i1 < mergeds.Count; i1++)
                        {
                            mergeds[i1].Class = regClass;
                            regs1.Add(mergeds[i1]);
                        }
                    }
                }
            }

            regs1.RaiseCountChanged();
            return true;
        }
        /// <summary>
        /// Same single-region merge as the loop in the collection overload: hits are replaced by
        /// their union with reg2, and reg2 is ignored when nothing is hit.
        /// </summary>
        public static bool Merge(Regions2d regs1, Region2d reg2)
        {
            if ((regs1 == null) ||
                (reg2 == null) ||
                (regs1.Count < 0))
            {
                return false;
            }

            Regions2d items = new Regions2d(string.Empty, 0);
            regs1.ItemsAtRegion(reg2, items);
            if (items.Count > 0)
            {
                int regClass = items[0].Class;
                int iChord;
                for (iChord = 0; iChord < items.Count; iChord++)
                {
                    regs1.Remove(items[iChord]);
                }

                items.Add(reg2);
                Regions2d mergeds = Merge2(items);

                for (int i = 0; i < mergeds.Count; i++)
                {
                    mergeds[i].Class = regClass;
                    regs1.Add(mergeds[i]);
                }
            }

            regs1.RaiseCountChanged();
            return true;
        }

        /// <summary>
        /// defines all merge operations
        /// </summary>
        internal static class Merger
        {
            /// <summary>
            /// Holds one index into the input collection.
            /// </summary>
            private struct MergeItem
            {
                public int index;
            }
            /// <summary>
            /// Collects the input indices of the regions that share one class value; mergeItemCount
            /// is how many entries of array are used.
            /// </summary>
            private class MergeItems
            {
                public int regionClass;
                public int mergeItemCount;
                public MergeItem[]
                array;
                public MergeItems(int size, int regionClass)
                {
                    // The array is sized to the total region count, so a single class can hold
                    // every region without growing.
                    array = new MergeItem[size];
                    this.regionClass = regionClass;
                    mergeItemCount = 0;
                }
                public int this[int index]
                {
                    get { return array[index].index; }
                    set { array[index].index = value; }
                }

            }
            /// <summary>
            /// Keeps one MergeItems per class value, each created on first request.
            /// </summary>
            private class MergeItemsList : List<MergeItems>
            {
                private int regionCount;
                public MergeItemsList(int regionCount)
                {
                    this.regionCount = regionCount;
                }

                /// <summary>
                /// returns region class merge container
                /// </summary>
                public MergeItems
                Get(int regionClass)
                {
                    // A linear search by class; a class seen for the first time gets a new
                    // container appended to the list.
                    foreach (MergeItems itemi in this)
                    {
                        if (itemi.regionClass == regionClass)
                        {
                            return itemi;
                        }
                    }
                    MergeItems items = new MergeItems(regionCount, regionClass);
                    Add(items);
                    return items;
                }
            }
            /// <summary>
            /// Merges the regions, restricted to the clipping rectangle
            /// </summary>
            /// <param name="regs">the regions to compare</param>
            /// <param name="clipRect">the clipping rectangle</param>
            /// <returns>merged regions</returns>
            public static 
            Regions2d
            MergeHarpSortBased(Regions2d regs, Int32Rect clipRect)
            {
                Regions2d
                    newRegions = new Regions2d();

                if (regs == null)
                {
                    return newRegions; 
                }
                int 
                    maxsingletons = 0;

                // The harp's capacity is the sum of MaxChordCountX over all regions, so every
                // region's widest chord count fits even when all of them share rows.
                for (int i = 0; i < regs.Count; i++)
                {
                    maxsingletons += Chord.MaxChordCountX(regs[i].GetChords());
                }

                int startX, startY, extentX, extentY;
                regs.GetBoundingRectangle(out startX, out startY, out extentX, out extentY);

                // GetBoundingRectangle returns a start and an extent; adding them gives the end
                // coordinates that size the harp, for example startX 10 with extentX 40 gives 50.
                extentY += startY;
                extentX += startX;

                ChordHarp 
                    chordHarp = new ChordHarp(extentX, extentY, maxsingletons);

                for (int i = 0; i < regs.Count; i++)
                {
                    Region2d reg = regs[i];

                    // Chords are added clipped to clipRect, then sorted and traced, so every chord
                    // ends up in the harp before the output regions are built from it.
                    chordHarp.SetChords(reg, clipRect);
                }
                chordHarp.Sort();

                TraceRegions2d.Chords2Regions(chordHarp, newRegions);

                return newRegions;
            }
            public static 
            Regions2d
            MergeHarpSortBased(Regions2d regs)
            {
                Regions2d
                    newRegions = new Regions2d();

                if ((regs == null) )
                {
                    return newRegions;
                }
                int 
                maxsingletons = 0;
                    
                for (int i = 0; i < regs.Count; i++)
                {
                    maxsingletons += Chord.MaxChordCountX(regs[i].GetChords());
                }

                int startX, startY, extentX, extentY;
                regs.GetBoundingRectangle(out startX, out startY, out extentX, out extentY);

                extentY += startY;
                extentX += startX;

                ChordHarp 
                chordHarp = new ChordHarp(extentX, extentY, maxsingletons);

                for (int ireg = 0; ireg < regs.Count; ireg++)
                {
                    Region2d 
                    reg = regs[ireg];

                    // Without a clip rectangle, chords are bounded by the collection's own end
                    // coordinates.
                    chordHarp.SetChords(reg, extentX, extentY);
                }
                chordHarp.Sort();

                TraceRegions2d.Chords2Regions(chordHarp, newRegions);

                return newRegions;
            }
            /// <summary>
            /// Throws if regs is null, because GetBoundingRectangle is called without a null check;
            /// meas is only used when exprCondition is non-empty.
            /// </summary>
            internal static
            Regions2d
            MergeHarpSortBased(Zenlelio.Micro.Analyzing.Measurement.Measure2d meas, Regions2d regs, string exprCondition)
            {
                int   
                startX, startY, extentX, extentY;

                regs.GetBoundingRectangle(out startX, out startY, out extentX, out extentY);

                extentX += startX;

                extentY += startY;

                int 
                maxsingletons = 0;
                
                for (int i = 0; i < regs.Count; i++)
                {
                    maxsingletons += Chord.MaxChordCountX(regs[i].GetChords());
                }

                ChordHarp 
                chordHarp = new ChordHarp(extentX, extentY, maxsingletons);

                if (exprCondition.Length == 0)
                {
                    regs.Regions.ForEach(delegate(Region2d reg)
                    {
                        chordHarp.SetChords(reg, extentX, extentY);
                    });
                }
                else
                {
                    string
                    strProg = Expression.Expression.GenerateProgram(meas, exprCondition);

                    IExpressionProcessor 
                    procConditionI = Expression.Expression.GetInstance(strProg);

                    // If the processor cannot be initialised with the measurement, null is
                    // returned instead of an empty collection.
                    if (!procConditionI.Initialize(meas))
                    {
                        return null;
                    }
                    regs.Regions.ForEach(delegate(Region2d reg)
                    {
                        // The processor result is truncated to int, so a value such as 0.7 counts
                        // as zero and the region is left out.
                        int
                        measureValue = (int)procConditionI.Calculate(reg);

                        if (measureValue != 0)
                        {
                            chordHarp.SetChords(reg, extentX, extentY);
                        }
                    });
                }
                chordHarp.Sort();

                Regions2d
                newRegions = new Regions2d();

                TraceRegions2d.Chords2Regions(chordHarp, newRegions);

                return newRegions;
            }
            /// <summary>
            /// Traces a counted ChordAbs array, such as the output of Difference1, into regions;
            /// only the first count entries are read.
            /// </summary>
            internal static
            Regions2d
            MergeHarpSortBased(ChordAbs[] chords, int count)
            {
                Regions2d
                    newRegions = new Regions2d();

                if (count < 1)
                {
                    return newRegions;
                }

                int
                    extentX = System.Int32.MinValue;

                int
                    extentY = System.Int32.MinValue;

                // The harp is sized from the largest XEnd and the largest row plus one; chords
                // with a maximum XEnd of 12 and maximum Y of 7 give a 13 by 8 harp.
                for (int i = 0; i < count; i++)
                {
                    if (extentX < chords[i].XEnd)
                    {
                        extentX = chords[i].XEnd;
                    }
                    if (extentY < chords[i].Y)
                    {
                        extentY = chords[i].Y;
                    }
                }
                ChordHarp
                    chordHarp = new ChordHarp(extentX + 1, extentY + 1, 32);

                chordHarp.SetChords(chords, count);

                chordHarp.Sort();

                TraceRegions2d.Chords2Regions(chordHarp, newRegions);

                return newRegions;
            }
            /// <summary>
            /// Paints every region into an 8-bit image by class and splits its plateaus into new
            /// regions; the image is sized to the end coordinates of the bounding rectangle.
            /// </summary>
            internal static 
            Regions2d
            MergeLabelImageBased(Regions2d regs)
            {
                int
                startX, startY, extentX, extentY; 
                
                regs.GetBoundingRectangle(out startX, out startY, out extentX, out extentY);
                
                Image2d
                img = new Image2d(startX + extentX, startY + extentY, PixelType.Gray8, Image2dBorder.Empty);

                LabelRegions2d.LabelRegions(img, regs, DisplayRegionsModes.Class);

                Regions2d
                newRegions = new Regions2d();

                TraceRegions2d.SplitPlateaus(img, newRegions, 8);

                return newRegions;
            }
            /// <summary>
            /// Merges regions of the same class by labelling them in the class image
            /// </summary>
            /// <param name="regionsIn"></param>
            /// <param name="regionsOut"></param>
            /// <param name="meas"></param>
            /// <param name="procConditionI"></param>
            /// <param name="inPlace"></param>
            /// <returns></returns>
            internal static 
            Regions2d
            MergeBinImageBased(Regions2d regionsIn, Regions2d regionsOut, Measure2d meas, IExpressionProcessor procConditionI, bool inPlace)
            {
                // The class image is cleared to zero with Fill2d so that only regions painted
                // below are traced.
                Image2d
                img = regionsIn.GetClassImage();

                Fill2d
                fill2d = new Fill2d();
                fill2d.Output = img;
                fill2d.Red = 0;
                fill2d.Green = 0;
                fill2d.Blue = 0;
                fill2d.Execute();

                int
                size = regionsIn.Count;

                MergeItemsList
                mi = new MergeItemsList(size);

                // prevClass caches the current class container; when the class changes, the fill
                // count is written back before switching, so regions sorted by class avoid
                // repeated list searches while unsorted ones still land in the right container.
                int
                prevClass = -1;

                MergeItems
                items = null;

                int
                itemsIndex = 0;

                if (regionsOut == null)
                {
                    regionsOut = new Regions2d();
                }

                Region2d
                reg;

                if (procConditionI == null)
                {
                    for (int i = 0; i < size; i++)
                    {
                        reg = regionsIn[i];
                        int regClass = reg.Class;
                        if (prevClass != regClass)
                        {
                            if (items != null)
                            {
                                items.mergeItemCount = itemsIndex;
                            }

                            items = mi.Get(regClass);
                            itemsIndex = items.mergeItemCount;
                            prevClass = regClass;
                        }

                        // Stores the input index of the region; the running index is saved to
                        // mergeItemCount when the class changes or the loop ends.
                        items[itemsIndex++] = i;
                    }
                    if (items != null)
                    {
                        items.mergeItemCount = itemsIndex;
                    }
                }
                else
                {
                    // When the processor cannot be initialised, the input is returned unchanged.
                    if (!procConditionI.Initialize(meas))
                    {
                        return regionsIn; 
                    }
                    for (int i = 0; i < size; i++)
                    {
                        reg = regionsIn[i];
                        // Without a class-based grouping, the truncated expression result serves
                        // as the merge class, and regions with result zero take no part in
                        // merging.
                        int regClass = (int)procConditionI.Calculate(reg);
                        if (regClass != 0)
                        {
                            if (prevClass != regClass)
                            {
                                if (items != null)
                                {
                                    items.mergeItemCount = itemsIndex;
                                }

                                items = mi.Get(regClass);
                                itemsIndex = items.mergeItemCount;
                                prevClass = regClass;
                            }

                            items[itemsIndex++] = i;
                        }
                        else // append other regions to regionsOut
                        {
                            // Non-merged regions are kept only in in-place mode, where regionsOut
                            // carries them back into regionsIn.
                            if (inPlace)
                            {
                                regionsOut.Add(reg);
                            }
                        }
                    }
                    if (items != null)
                    {
                        items.mergeItemCount = itemsIndex;
                    }
                }

                Regions2d
                regionMerged = new Regions2d();

                for (int j = 0; j < mi.Count; j++)
                {
                    items = mi[j];

                    int
                    mergedItemSize = items.mergeItemCount;

                    int
                    mergeItemClass = items.regionClass;

                    int
                    regIndex;
                    for (regIndex = 0; regIndex < mergedItemSize; regIndex++)
                    {
                        // Regions of one class are painted with that class value; SplitPlateaus
                        // then traces connected areas of equal value, so overlapping or touching
                        // members come back as single regions.
                        LabelRegions2d.LabelRegion(img, regionsIn[items[regIndex]], mergeItemClass);
                    }

                    // most expensive step
                    // implies a clone of an image region
                    // reconstructs an bin image regiion
                    // scans the image for the labelled region
                    Regions2d
                    regsTemp = new Regions2d();

                    TraceRegions2d.SplitPlateaus(img, regsTemp, 0);

                    // add result
                    foreach (Region2d regt in regsTemp.Regions)
                    {
                        regionMerged.Add(regt);
                    }

                    // clear region background to 0 - the default region class after merging
                    // increases performance
                    for (regIndex = 0; regIndex < mergedItemSize; regIndex++)
                    {
                        // The painted pixels are reset to 0 after each class so the next class's
                        // trace does not see them.
                        LabelRegions2d.LabelRegion(img, regionsIn[items[regIndex]], 0f);
                    }
                }
                // In place, regionsIn is refilled with the kept non-merged regions first and the
                // merged regions after; otherwise the merged regions are appended to regionsOut,
                // which is returned.
                if (inPlace)
                {
                    regionsIn.Clear();

                    // remaining regions
                    foreach (Region2d reg2 in regionsOut.Regions)
                    {
                        regionsIn.Add(reg2);
                    }
                    // merged regions
                    foreach (Region2d newreg in regionMerged.Regions)
                    {
                        regionsIn.Add(newreg);
                    }
                }
                else
                {
                    foreach (Region2d regt in regionMerged.Regions)
                    {
                        regionsOut.Add(regt);
                    }
                    regionsIn = regionsOut;
                }
                return regionsIn;
            }

        }
	}
}
