/*
 * Measures a region's outline in several ways and caches each result until it is marked invalid.
 * Packed crack chains from Region and its child regions are decoded two codes at a time into three
 * counters. The count covers either the whole chain or only the stretch where the traced position
 * lies inside ImageAnalysisSetting.MeasureFrame. Polygon vertices give summed or per-segment
 * lengths, vertex and direction angles, and polar radii around a centre, and PolygonSample turns a
 * polygon into equidistant points with orientation codes that the ProfilePoints helpers expand
 * into grids of pixel positions. Every Update method tests a SaveBits flag, recomputes its fields
 * only when IsValueUnvalid reports the flag, and then sets it, so feature getters must go through
 * their Update call; the sampling setters call ResetFeatures.
 */
#pragma warning disable 1591
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Xml.Linq;
using System.Xml.Serialization;
using Zenlelio.Micro;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Scripting;

namespace Zenlelio.Micro.Analyzing.Measurement
{
    /// <summary>
    /// 2-dimensional geometric measurement features
    /// </summary>
    public partial class Measure2dGeometric : Measure2dBase
    {
        //-----------------------------------------------------------------------------
        // internal methods
        //-----------------------------------------------------------------------------

        //-----------------------------------------------------------------------------
        // Perimeter
        //-----------------------------------------------------------------------------
        private static void PerimeterCrofton(out int perimx1, out int perimxy1, out int perimy1, ushort[] cracks, int ncracks)
        {
            // Decodes the packed crack chain and counts code pairs into three totals. Each 16-bit
            // word of cracks carries eight 2-bit crack codes, lowest bits first. The low four bits
            // of packedCrack form a window over one code and the next, so the switch sees values 0
            // to 15, and each shift by two moves the window one code ahead. Pair values not listed
            // in the switch add nothing.
            int perhorcr1 = 0;
            int perhorcrandicrack1 = 0;
            int perhorcr2 = 0;

            // A null array or a non-positive count yields three zeros without reading cracks.
            if(cracks == null || ncracks < 1)
            {
                perimx1 = perimy1 = perimxy1 = 0;
                return;
            }

            // Splits the count into full words and a tail. When the count is an exact multiple of
            // eight, the last word is treated as a tail of eight codes. Example: ncracks 16 gives
            // nbInvalidPixels 1 and remainder 8, while ncracks 10 gives 1 and 2.
            long nbInvalidPixels = (ncracks / 8);
            int remainder = ncracks % 8;

            if(remainder == 0)
            {
                nbInvalidPixels--;
                remainder = 8;
            }

            int cursor = 0;
            // Only the first word is loaded here; tmpPackedCrack keeps a copy for the branch that
            // ORs it in above the last codes.
            uint packedCrack = cracks[cursor++];
            uint tmpPackedCrack = packedCrack;
            int nBitsRead;

            while(nbInvalidPixels-- >= 0)
            {
                // When the counter is still non-negative after the post-decrement, the next word
                // is ORed into bits 16 to 31, so the 4-bit window can run across the word
                // boundary.
                if(nbInvalidPixels >= 0)
                {
                    packedCrack |= (uint)cracks[cursor++] << 16;
                    nBitsRead = 8;
                }
                else
                {
                    // In this branch the saved first word is shifted past the remaining codes, so
                    // windows near the end take their upper code from the start of the chain, and
                    // only remainder codes are stepped.
                    packedCrack |= tmpPackedCrack << (2 * remainder);
                    nBitsRead = remainder;
                }

                while(nBitsRead-- != 0)
                {
                    uint chaincode = (packedCrack) & 0x0000000F;

                    switch(chaincode)
                    {
                        case (0):
                        case (3):
                            {
                                perhorcrandicrack1++;
                                break;
                            }
                        case (8):
                        case (9):
                            {
                                perhorcr1++;
                                break;
                            }
                        case (10):
                        case (11):
                            {
                                perhorcrandicrack1++;
                                perhorcr1++;
                                break;
                            }
                        case (12):
                        case (14):
                            {
                                perhorcr2++;
                                perhorcrandicrack1++;
                                break;
                            }
                        case (13):
                            {
                                perhorcr2++;
                                break;
                            }
                        case (15):
                            {
                                perhorcr2++;
                                perhorcrandicrack1 += 2;
                                break;
                            }
                    } // switch packedCrack & x0F

                    packedCrack >>= 2;
                } // while bits
            } // while cursor

            // The out parameters are declared in x, xy, y order, while the counters map perhorcr1
            // to x, perhorcr2 to y and perhorcrandicrack1 to xy; callers pass their fields in the
            // same x, xy, y order.
            perimx1 = perhorcr1;
            perimy1 = perhorcr2;
            perimxy1 = perhorcrandicrack1;
        }

        /// <summary>
        /// Uses the same pair table as PerimeterCrofton, but also walks a position along the chain
        /// relative to the frame's top-left corner and counts a pair only while that position lies
        /// strictly inside the frame. startX and startY are the chain's start in image coordinates,
        /// and the callers truncate the frame values to int.
        /// </summary>
        private static void PerimeterCroftonFrame(out int perimx1, out int perimxy1, out int perimy1, ushort[] cracks, int ncracks,
            int startX, int startY, int frameLeft, int frameTop, int frameWidth, int frameHeight)
        {
            if(cracks == null || ncracks < 1)
            {
                perimx1 = perimy1 = perimxy1 = 0;
                return;
            }

            int perhorcr1 = 0;
            int perhorcrandicrack1 = 0;
            int perhorcr2 = 0;

            long nbInvalidPixels = (ncracks / 8);
            int remainder = ncracks % 8;

            if(remainder == 0)
            {
                nbInvalidPixels--;
                remainder = 8;
            }

            int indx = 0;
            uint packedCrack = cracks[indx++];
            uint tmpPackedCrack = packedCrack;
            int nBits;

            int x = startX - frameLeft;

            // Before any move is applied, the start is shifted one row up when the first crack
            // code is 1, and always one column left by the x-- below.
            if((packedCrack & 0x00000003) == 1)
            {
                startY--;
            }

            int yr = startY - frameTop;

            x--;

            while(nbInvalidPixels-- >= 0)
            {
                if(nbInvalidPixels >= 0)
                {
                    packedCrack |= (uint)cracks[indx++] << 16;
                    nBits = 8;
                }
                else
                {
                    packedCrack |= tmpPackedCrack << (2 * remainder);
                    nBits = remainder;
                }

                while(nBits-- != 0)
                {
                    uint chaincode = (packedCrack) & 0x0000000F;

                    // The pair value moves the position before the inside test. For example, 0
                    // steps one column right, 5 one row up, 10 one column left and 15 one row
                    // down, while 1, 6, 11 and 12 step diagonally; other values leave the position
                    // unchanged.
                    switch(chaincode)
                    {
                        case (0):
                            x++;
                            break;
                        case (1):
                            {
                                x++;
                                yr--;
                                break;
                            }
                        case (5):
                            {
                                yr--;
                                break;
                            }
                        case (6):
                            {
                                x--;
                                yr--;
                                break;
                            }
                        case (10):
                            {
                                x--;
                                break;
                            }
                        case (11):
                            {
                                x--;
                                yr++;
                                break;
                            }
                        case (15):
                            {
                                yr++;
                                break;
                            }
                        case (12):
                            {
                                x++;
                                yr++;
                                break;
                            }
                    } // switch(packedCrack & x0F)

                    // The strict comparisons exclude the frame's first row and column as well as
                    // positions at or beyond width and height. Example: with frameWidth 100, x
                    // must be 1 to 99 for the pair to count.
                    if(0 < x && x < frameWidth
                        && 0 < yr && yr < frameHeight)
                    {
                        // The mask keeps the chaincode's own 0 to 15 range, so this switch counts
                        // exactly as the whole-chain version does.
                        switch(chaincode & 0x0000000F) // packedCrack & 0x0000000F
                        {
                            case (0):
                            case (3):
                                {
                                    perhorcrandicrack1++;
                                    break;
                                }
                            case (8):
                            case (9):
                                {
                                    perhorcr1++;
                                    break;
                                }
                            case (10):
                            case (11):
                                {
                                    perhorcr1++;
                                    perhorcrandicrack1++;
                                    break;
                                }
                            case (13):
                                {
                                    perhorcr2++;
                                    break;
                                }
                            case (15):
                                {
                                    perhorcr2++;
                                    perhorcrandicrack1 += 2;
                                    break;
                                }
                            case (12):
                            case (14):
                                {
                                    perhorcr2++;
                                    perhorcrandicrack1++;
                                    break;
                                }
                        } // switch(packedCrack & x0F)
                    } // if inimage

                    packedCrack >>= 2;
                } // while bits
            } // while cursor

            perimx1 = perhorcr1;
            perimy1 = perhorcr2;
            perimxy1 = perhorcrandicrack1;
        }

        /// <summary>
        /// Sums the counts of Region's own chain and of each child region Region[i] into perimx1,
        /// perimxy1 and perimy1. The first call assigns through out, so the fields are overwritten
        /// rather than added to before the child loop accumulates.
        /// </summary>
        private void UpdatePerimeter()
        {
            if(IsValueUnvalid(SaveBits.Perim))
            {
                Perimeter(out perimx1, out perimxy1, out perimy1, Region.GetCracksPacked(), Region.CrackCount);
                for(int n = Region.Count, i = 0; i < n; i++)
                {
                    Region2d region2d = Region[i];
                    int perimx, perimxy, perimy;
                    Perimeter(out perimx, out perimxy, out perimy, region2d.GetCracksPacked(), region2d.CrackCount);
                    perimx1 += perimx;
                    perimxy1 += perimxy;
                    perimy1 += perimy;
                }
                SetValueValid(SaveBits.Perim);
            }
        }

        /// <summary>
        /// Unlike UpdatePerimeter, this counts only Region's own chain and ignores child regions,
        /// storing the result in its own fields under its own flag.
        /// </summary>
        private void UpdatePerimeterF()
        {
            if(IsValueUnvalid(SaveBits.PerimF))
            {
                Perimeter(out perimxf1, out perimxyf1, out perimyf1, Region.GetCracksPacked(), Region.CrackCount);
                SetValueValid(SaveBits.PerimF);
            }
        }

        /// <summary>
        /// The measure frame's rectangle values are cast to int, which truncates fractional edges
        /// toward zero.
        /// </summary>
        private void UpdatePerimeterFrameF()
        {
            if(IsValueUnvalid(SaveBits.PerimFrameF))
            {
                PerimeterFrame(out perimframexf1, out perimframexyf1, out perimframeyf1, Region.GetCracksPacked(), Region.CrackCount,
                    Region.StartX, Region.StartY, (int)ImageAnalysisSetting.MeasureFrame.Left, (int)ImageAnalysisSetting.MeasureFrame.Top,
                    (int)ImageAnalysisSetting.MeasureFrame.Width, (int)ImageAnalysisSetting.MeasureFrame.Height);
                SetValueValid(SaveBits.PerimFrameF);
            }
        }

        /// <summary>
        /// Crofton counterpart of UpdatePerimeter: the main chain's counts are written first, and
        /// each child region's counts are then added to them.
        /// </summary>
        private void UpdatePerimeterCrofton()
        {
            if(IsValueUnvalid(SaveBits.PerimCroft))
            {
                PerimeterCrofton(out perimcroftx1, out perimcroftxy1, out perimcrofty1, Region.GetCracksPacked(), Region.CrackCount);
                for(int n = Region.Count, i = 0; i < n; i++)
                {
                    Region2d region2d = Region[i];
                    int perimcroftx, perimcroftxy, perimcrofty;
                    PerimeterCrofton(out perimcroftx, out perimcroftxy, out perimcrofty, region2d.GetCracksPacked(), region2d.CrackCount);
                    perimcroftx1 += perimcroftx;
                    perimcroftxy1 += perimcroftxy;
                    perimcrofty1 += perimcrofty;
                }
                SetValueValid(SaveBits.PerimCroft);
            }
        }

        private void UpdatePerimeterCroftonF()
        {
            if(IsValueUnvalid(SaveBits.PerimCroftF))
            {
                PerimeterCrofton(out perimcroftxf1, out perimcroftxyf1, out perimcroftyf1, Region.GetCracksPacked(), Region.CrackCount);
                SetValueValid(SaveBits.PerimCroftF);
            }
        }

        /// <summary>
        /// Counts through PerimeterCroftonFrame with the same truncated frame values as
        /// UpdatePerimeterFrameF, cached under its own PerimCroftFrameF flag.
        /// </summary>
        private void UpdatePerimeterCroftonFrameF()
        {
            if(IsValueUnvalid(SaveBits.PerimCroftFrameF))
            {
                PerimeterCroftonFrame(out perimcroftframexf1, out perimcroftframexyf1, out perimcroftframeyf1,
                    Region.GetCracksPacked(), Region.CrackCount, Region.StartX, Region.StartY, (int)ImageAnalysisSetting.MeasureFrame.Left,
                    (int)ImageAnalysisSetting.MeasureFrame.Top, (int)ImageAnalysisSetting.MeasureFrame.Width,
                    (int)ImageAnalysisSetting.MeasureFrame.Height);
                SetValueValid(SaveBits.PerimCroftFrameF);
            }
        }

        /// <summary>
        /// Polygon length in opposite orientation
        /// </summary>
        [Feature(FeatureGroup.Size, FeatureHierarchy.Polygon, MeasureUnitType.GeomUnit, true)]
        public double PerimeterP()
        {
            // Reads perim only after UpdatePerimeterP, which sums the scaled polygon lengths of
            // Region and its child regions.
            UpdatePerimeterP();
            return perim;
        }

        /// <summary>
        /// Polygon length in negative orientation
        /// </summary>
        [Feature(FeatureGroup.Size, FeatureHierarchy.Polygon, MeasureUnitType.GeomUnit, true)]
        public double PerimeterPF()
        {
            // UpdatePerimeterPF measures only Region's own polygon, with ScaleX and ScaleY, into
            // perimf.
            UpdatePerimeterPF();
            return perimf;
        }

        /// <summary>
        /// Polygon length in opposite orientation
        /// </summary>
        [Feature(FeatureGroup.Size, FeatureHierarchy.Polygon, MeasureUnitType.Pixel, true)]
        public double PerimeterP1()
        {
            // Pixel variant: UpdatePerimeterP1 fills perim with unscaled lengths under the PerimP1
            // flag.
            UpdatePerimeterP1();
            return perim;
        }

        /// <summary>
        /// Polygon length in negative orientation
        /// </summary>
        [Feature(FeatureGroup.Size, FeatureHierarchy.Polygon, MeasureUnitType.Pixel, true)]
        public double PerimeterPF1()
        {
            UpdatePerimeterPF1();
            return perimf;
        }

        /// <summary>
        /// Polygon lengths
        /// </summary>
        public double[] GetPolygonLengths()
        {
            // Scale factors of 1 give segment lengths in pixels; the result has one entry per
            // vertex, as built by PolygonLengths.
            Point32[] poly = Region.GetPolygonPoint32();
            return PolygonLengths(poly, poly.Length, 1, 1);
        }

        /// <summary>
        /// Polygon angles
        /// </summary>
        public double[] GetPolygonAngles()
        {
            // Returns one angle in degrees per vertex, computed by PolygonAngles from the integer
            // polygon.
            Point32[] poly = Region.GetPolygonPoint32();
            return PolygonAngles(poly, poly.Length);
        }

        /// <summary>
        /// Polygon angles in respect to the positive x-axis
        /// </summary>
        public double[] GetPolygonAnglesX()
        {
            // Uses the double-precision polygon; each entry is a segment direction in degrees from
            // 0 to 180.
            Point[] poly = Region.GetPolygon();
            return PolygonAnglesX(poly, poly.Length);
        }

        /// <summary>
        /// Sums the lengths of npoly-1 consecutive segments and adds no closing segment, so a
        /// closed outline has to repeat its first vertex at the end. Example: (0,0), (3,4), (3,0)
        /// gives 5 + 4 = 9. Null input or fewer than two points give 0.
        /// </summary>
        internal static void PolygonLength(out double plength, Point32[] poly, int npoly)
        {
            if(poly == null || npoly < 2)
            {
                plength = 0;
                return;
            }
            double perim = 0;
            int polyIndex = 0;

            double x_prec = poly[polyIndex].X;
            double y_prec = poly[polyIndex++].Y;
            while(--npoly != 0)
            {
                double x_curr = poly[polyIndex].X;
                double y_curr = poly[polyIndex++].Y;
                double x_rel = x_curr - x_prec;
                double y_rel = y_curr - y_prec;
                perim = perim + Math.Sqrt(x_rel * x_rel + y_rel * y_rel);

                x_prec = x_curr;
                y_prec = y_curr;
            }

            plength = perim;
        }

        /// <summary>
        /// Same as the Point32 overload, but for double-precision points; PolygonSample uses it for
        /// the whole-outline length.
        /// </summary>
        private static void PolygonLength(out double plength, Point[] poly, int npoly)
        {
            if(poly == null || npoly < 2)
            {
                plength = 0;
                return;
            }
            double perim = 0;
            int polyIndex = 0;

            double x_prec = poly[polyIndex].X;
            double y_prec = poly[polyIndex++].Y;
            while(--npoly != 0)
            {
                double x_curr = poly[polyIndex].X;
                double y_curr = poly[polyIndex++].Y;
                double x_rel = x_curr - x_prec;
                double y_rel = y_curr - y_prec;
                perim = perim + Math.Sqrt(x_rel * x_rel + y_rel * y_rel);

                x_prec = x_curr;
                y_prec = y_curr;
            }

            plength = perim;
        }

        /// <summary>
        /// Scales each coordinate difference before the square root, so lengths come out in
        /// calibrated units. Example: with scaleX 2 and scaleY 1, the segment (0,0) to (3,4) gives
        /// sqrt(36 + 16), about 7.21. The unit-scale branch skips the multiplications and gives the
        /// same sum.
        /// </summary>
        private static void PolygonLength(out double plength, Point[] poly, int npoly, double scaleX, double scaleY)
        {
            if(poly == null || npoly < 2)
            {
                plength = 0;
                return;
            }
            double perim = 0;
            int polyIndex = 0;

            double x_prec = poly[polyIndex].X;
            double y_prec = poly[polyIndex++].Y;
            if(scaleX == 1 && scaleY == 1)
            {
                while(--npoly != 0)
                {
                    double x_curr = poly[polyIndex].X;
                    double y_curr = poly[polyIndex++].Y;
                    double x_rel = x_curr - x_prec;
                    double y_rel = y_curr - y_prec;
                    perim = perim + Math.Sqrt(x_rel * x_rel + y_rel * y_rel);

                    x_prec = x_curr;
                    y_prec = y_curr;
                }
            }
            else
            {
                while(--npoly != 0)
                {
                    double x_curr = poly[polyIndex].X;
                    double y_curr = poly[polyIndex++].Y;
                    double x_rel = scaleX * (x_curr - x_prec);
                    double y_rel = scaleY * (y_curr - y_prec);
                    perim = perim + Math.Sqrt(x_rel * x_rel + y_rel * y_rel);

                    x_prec = x_curr;
                    y_prec = y_curr;
                }
            }

            plength = perim;
        }

        /// <summary>
        /// Point32 counterpart of the scaled overload, with the same per-axis scaling and the same
        /// result for unit scales.
        /// </summary>
        internal static void PolygonLength(out double plength, Point32[] poly, int npoly, double scaleX, double scaleY)
        {
            if(poly == null || npoly < 2)
            {
                plength = 0;
                return;
            }
            double perim = 0;
            int polyIndex = 0;

            double x_prec = poly[polyIndex].X;
            double y_prec = poly[polyIndex++].Y;
            if(scaleX == 1 && scaleY == 1)
            {
                while(--npoly != 0)
                {
                    double x_curr = poly[polyIndex].X;
                    double y_curr = poly[polyIndex++].Y;
                    double x_rel = x_curr - x_prec;
                    double y_rel = y_curr - y_prec;
                    perim = perim + Math.Sqrt(x_rel * x_rel + y_rel * y_rel);

                    x_prec = x_curr;
                    y_prec = y_curr;
                }
            }
            else
            {
                while(--npoly != 0)
                {
                    double x_curr = poly[polyIndex].X;
                    double y_curr = poly[polyIndex++].Y;
                    double x_rel = scaleX * (x_curr - x_prec);
                    double y_rel = scaleY * (y_curr - y_prec);
                    perim = perim + Math.Sqrt(x_rel * x_rel + y_rel * y_rel);

                    x_prec = x_curr;
                    y_prec = y_curr;
                }
            }

            plength = perim;
        }

        /// <summary>
        /// Returns npoly entries, where entry i is the length from vertex i to vertex i+1. The last
        /// entry repeats the first when the polygon is closed (first and last vertex equal) and is
        /// 0 otherwise. Example: the closed square (0,0), (2,0), (2,2), (0,2), (0,0) gives
        /// [2,2,2,2,2]. Fewer than two points give an empty array.
        /// </summary>
        private static double[] PolygonLengths(Point32[] poly, int npoly, double scaleX, double scaleY)
        {
            if(npoly < 2)
                return new double[0];

            bool isClosed = poly[0].X == poly[npoly - 1].X && poly[0].Y == poly[npoly - 1].Y;

            int nl = npoly - 1;
            double[] lengths = new double[nl + 1];

            #region perimeter of polygon
            int polyIndex = 0;
            int idxLengths = 0;

            double x_prec, y_prec, x_curr, y_curr, x_rel, y_rel;
            x_prec = poly[polyIndex].X;
            y_prec = poly[polyIndex++].Y;
            if(scaleX == 1 && scaleY == 1)
            {
                while(--npoly != 0)
                {
                    x_curr = poly[polyIndex].X;
                    y_curr = poly[polyIndex++].Y;
                    x_rel = x_curr - x_prec;
                    y_rel = y_curr - y_prec;
                    lengths[idxLengths++] = Math.Sqrt(x_rel * x_rel + y_rel * y_rel);

                    x_prec = x_curr;
                    y_prec = y_curr;
                }
            }
            else
            {
                while(--npoly != 0)
                {
                    x_curr = poly[polyIndex].X;
                    y_curr = poly[polyIndex++].Y;
                    x_rel = scaleX * (x_curr - x_prec);
                    y_rel = scaleY * (y_curr - y_prec);
                    lengths[idxLengths++] = Math.Sqrt(x_rel * x_rel + y_rel * y_rel);

                    x_prec = x_curr;
                    y_prec = y_curr;
                }
            }
            #endregion

            if(isClosed)
                lengths[idxLengths] = lengths[0];
            else
                lengths[idxLengths] = 0;

            return lengths;
        }

        /// <summary>
        /// Adds the first nlengths entries; nlengths must not exceed the array length, and a count
        /// of 0 gives 0.
        /// </summary>
        internal static void Sum(out double plength, double[] lengths, int nlengths)
        {
            double sum = 0;
            for(int i = 0; i < nlengths; i++)
            {
                sum += lengths[i];
            }
            plength = sum;
        }

        /// <summary>
        /// Returns one angle in degrees per vertex, between the vectors to the previous and the
        /// next vertex. The cross product divided by the product of the lengths feeds Asin, which
        /// yields -90 to 90. An obtuse turn, where the dot product is negative, is mapped to 180
        /// minus that value, so results run from -90 to 270 and are signed by the turn direction.
        /// </summary>
        private static double[] PolygonAngles(Point32[] poly, int npoly)
        {
            double[] angles = null;
            if(npoly < 1)
            {
                angles = new double[0];
                return angles;
            }

            if(npoly < 2)
            {
                angles = null;
                angles = new double[0];
                return angles;
            }

            int na = npoly - 1;
            angles = new double[na + 1];
            int idxAngles = 0;

            int polyIndex = 0;

            double x0, y0, x1, y1, x, y;
            double vx0, vy0, vx1, vy1;
            double dx0, dx1;
            double ca, aa;

            bool isClosed = poly[0].X == poly[npoly - 1].X && poly[0].Y == poly[npoly - 1].Y;

            // A closed polygon starts at vertex 0 with vertex npoly-2 as its predecessor, because
            // vertex npoly-1 repeats vertex 0; the loop then fills entries 0 to npoly-2. An open
            // polygon has no predecessor for vertex 0, so entry 0 is set to 0 and one fewer step
            // is taken, filling entries 1 to npoly-2.
            if(isClosed)
            {
                x0 = poly[npoly - 2].X;
                y0 = poly[npoly - 2].Y;
                x1 = poly[polyIndex].X;
                y1 = poly[polyIndex++].Y;
            }
            else
            {
                x0 = poly[polyIndex].X;
                y0 = poly[polyIndex++].Y;
                x1 = poly[polyIndex].X;
                y1 = poly[polyIndex++].Y;

                angles[idxAngles++] = 0;
                npoly--;
            }

            while(--npoly != 0)
            {
                x = poly[polyIndex].X;
                y = poly[polyIndex++].Y;

                vx0 = x0 - x1;
                vy0 = y0 - y1;
                vx1 = x - x1;
                vy1 = y - y1;

                // Example: on the closed square (0,0), (2,0), (2,2), (0,2), (0,0), vertex (0,0)
                // has v0 = (0,2) and v1 = (2,0), so ca = -4, the length product is 4 and the angle
                // is -90. Three collinear points give ca 0 and a negative dot product, hence 180.
                ca = vx0 * vy1 - vy0 * vx1;

                dx0 = Math.Sqrt((vx0 * vx0 + vy0 * vy0) * (vx1 * vx1 + vy1 * vy1));

                // A zero-length neighbour vector, as with repeated vertices, makes the product
                // zero; the angle is then 0, and since the dot product is also 0 it stays 0.
                if(dx0 != 0)
                {
                    dx1 = ca / dx0;
                    aa = Math.Asin(dx1) * 180.0 / Math.PI;
                }
                else
                {
                    aa = 0;
                }

                if(vx0 * vx1 + vy0 * vy1 < 0)
                    angles[idxAngles++] = 180.0 - aa;
                else
                    angles[idxAngles++] = aa;

                x0 = x1;
                y0 = y1;
                x1 = x;
                y1 = y;
            }

            // The last entry copies entry 0, matching the repeated closing vertex; for an open
            // polygon this value is 0.
            angles[idxAngles] = angles[0];

            return angles;
        }

        /// <summary>
        /// Gives each segment's direction in degrees, with y inverted because image rows grow
        /// downward, folded into 0 to 180 so that opposite directions match. Example: (0,0) to
        /// (1,1) yields atan2(-1, 1) = -45, which is stored as 135. The array has npoly entries,
        /// and the last copies the first.
        /// </summary>
        private static double[] PolygonAnglesX(Point[] poly, int npoly)
        {
            int na = npoly - 1;
            double[] angles = new double[na + 1];
            int idxAngles = 0;

            int polyIndex = 0;

            double x0 = poly[polyIndex].X;
            double y0 = poly[polyIndex++].Y;

            while(--npoly != 0)
            {
                double x = poly[polyIndex].X;
                double y = poly[polyIndex++].Y;

                double vx = x - x0;
                double vy = y0 - y;

                double angle = Math.Atan2(vy, vx) * 180d / Math.PI;
                angles[idxAngles++] = angle < 0 ? angle + 180 : angle;

                x0 = x;
                y0 = y;
            }

            angles[idxAngles] = angles[0];

            return angles;
        }

        /// <summary>
        /// Casts rays from the centre at polarCount equal angle steps and keeps, for each step, the
        /// farthest crossing with any polygon edge. radiusp holds that distance and radiuspxy the
        /// crossing point. Steps that no edge crosses keep radius -1 and the centre point. Both
        /// arrays have polarCount+1 entries.
        /// </summary>
        internal static void PolarPoints(out Point[] radiuspxy, out double[] radiusp, Point[] poly, long npoly, double centerx, double centery, long polarCount)
        {
            radiuspxy = new Point[polarCount + 1];
            radiusp = new double[polarCount + 1];

            for(long n = 0; n <= polarCount; n++)
            {
                radiusp[n] = -1;
                radiuspxy[n].X = centerx;
                radiuspxy[n].Y = centery;
            }

            if(npoly < 2)
                return;

            // n_fac converts radians to a step index, and t_fac converts a step back to radians.
            // Example: polarCount 360 gives one step per degree, so an edge spanning 10.5 to 12.2
            // degrees is cut at steps 11 and 12.
            double n_fac = polarCount / (2 * Math.PI);
            double t_fac = 1 / n_fac;

            double phi;
            double valx = poly[0].X - centerx;
            double valy = poly[0].Y - centery;           //invert y direction

            double phi1 = Math.Atan2(-valy, valx);       //atan2 [-pi,+pi]
            if(phi1 < 0)
                phi1 = phi1 + 2 * Math.PI;             //atan2 [0,2pi]

            for(long i = 1; i < npoly; i++)
            {
                double valxn = poly[i].X - centerx;
                double valyn = poly[i].Y - centery;       //invert y direction

                phi = Math.Atan2(-valyn, valxn);         //atan2 [-pi,+pi]
                if(phi < 0)
                    phi = phi + 2 * Math.PI;             //atan2 [0,2pi]

                double phin = phi;
                // The sign of the cross product tells which way the edge runs around the centre.
                // When it is negative, the two angles are swapped so the sweep always runs from
                // phi1 up to phi, while phin keeps the end angle unswapped for the next edge.
                if(valxn * valy - valx * valyn < 0)
                {
                    double temp = phi;
                    phi = phi1;
                    phi1 = temp;
                }

                // If the sweep crosses angle 0, phi is raised by 2π, so an edge from 350 to 10
                // degrees is swept from 350 to 370; the n1 % polarCount at the write folds the
                // steps back into range.
                if(phi1 > phi)
                    phi = phi + 2 * Math.PI;             //atan2 [0,2pi]

                long n1 = (long)Math.Ceiling(phi1 * n_fac);

                double iphi = n1 * t_fac;
                while(iphi < phi)
                {
                    // difx and dify form a normal to the edge. The ray point s·(cos, -sin) meets
                    // the edge line where its dot product with that normal equals the start
                    // point's, which gives slambd as the ratio below.
                    double difx = valy - valyn;
                    double dify = valxn - valx;

                    double sinx = Math.Sin(iphi);
                    double cosx = Math.Cos(iphi);

                    double isec = difx * cosx - sinx * dify;
                    double radx, rady;

                    // A ray nearly parallel to the edge, with isec close to 0, has no usable
                    // intersection, so the edge's start point is taken instead.
                    if(Math.Abs(isec) < 1e-12)
                    {
                        radx = valx;
                        rady = valy;
                    }
                    else
                    {
                        double slambd = (valx * difx + valy * dify) / isec;

                        radx = slambd * cosx;
                        rady = -slambd * sinx;
                    }
                    n1 = n1 % polarCount;
                    double rx = Math.Sqrt(radx * radx + rady * rady);
                    // Keeping the maximum per step means that, when one ray crosses a concave
                    // outline several times, the outermost crossing wins.
                    if(rx > radiusp[n1])
                    {
                        radiusp[n1] = rx;
                        radiuspxy[n1].X = radx + centerx;
                        radiuspxy[n1].Y = rady + centery;
                    }
                    n1++;
                    iphi = iphi + t_fac;
                }

                //copy second point to first point
                valx = valxn;
                // The end point becomes the start of the next edge, together with its unswapped
                // angle.
                valy = valyn;
                phi1 = phin;
            }

            // Index polarCount is never written in the loop because of the modulo; copying point 0
            // there closes the point list.
            radiuspxy[polarCount].X = radiuspxy[0].X;
            radiuspxy[polarCount].Y = radiuspxy[0].Y;
        }

        /// <summary>
        /// Scaled polygon perimeter, summed over Region and each child region.
        /// </summary>
        private void UpdatePerimeterP()
        {
            if(IsValueUnvalid(SaveBits.PerimP))
            {
                PolygonLength(out perim, Region.GetPolygon(), Region.GetPolygon().Length, ScaleX, ScaleY);
                for(int n = Region.Count, i = 0; i < n; i++)
                {
                    Region2d region2d = Region[i];
                    double perimP;
                    PolygonLength(out perimP, region2d.GetPolygon(), region2d.GetPolygon().Length, ScaleX, ScaleY);
                    perim += perimP;
                }
                SetValueValid(SaveBits.PerimP);
            }
        }

        /// <summary>
        /// The same sum without scaling, in pixels.
        /// </summary>
        private void UpdatePerimeterP1()
        {
            if(IsValueUnvalid(SaveBits.PerimP1))
            {
                PolygonLength(out perim, Region.GetPolygon(), Region.GetPolygon().Length);
                for(int n = Region.Count, i = 0; i < n; i++)
                {
                    Region2d region2d = Region[i];
                    double perimP;
                    PolygonLength(out perimP, region2d.GetPolygon(), region2d.GetPolygon().Length);
                    perim += perimP;
                }
                SetValueValid(SaveBits.PerimP1);
            }
        }

        /// <summary>
        /// Only Region's own scaled polygon is measured; child regions are not included.
        /// </summary>
        private void UpdatePerimeterPF()
        {
            if(IsValueUnvalid(SaveBits.PerimPF))
            {
                PolygonLength(out perimf, Region.GetPolygon(), Region.GetPolygon().Length, ScaleX, ScaleY);
                SetValueValid(SaveBits.PerimPF);
            }
        }

        private void UpdatePerimeterPF1()
        {
            if(IsValueUnvalid(SaveBits.PerimPF1))
            {
                PolygonLength(out perimf, Region.GetPolygon(), Region.GetPolygon().Length);
                SetValueValid(SaveBits.PerimPF1);
            }
        }

        /// <summary>
        /// Distance between polygon sample points [Pixel]
        /// </summary>
        public double PolygonSampleDelta { get { return polygonSampleDelta; } set { polygonSampleDelta = value; ResetFeatures(); } }

        /// <summary>
        /// Number of polygon sample point lines orthogonal to the contour profile
        /// </summary>
        public int PolygonSampleWidth
        {
            get { return polygonSampleWidth; }
            set
            {
                polygonSampleWidth = value;
                // Forces an odd count and raises even values by one: 4 gives 5, 5 stays 5 and 0
                // gives 1. Integer division truncates toward zero, so -2 gives -1. ResetFeatures
                // runs on every set, even when the value is unchanged.
                polygonSampleWidth = 2 * (polygonSampleWidth / 2) + 1;
                ResetFeatures();
            }
        }

        /// <summary>
        /// Distance between SampleWidth lines orthogonal to the contour profile
        /// </summary>
        public double PolygonSampleWidthDelta { get { return polygonSampleWidthDelta; } set { if(polygonSampleWidthDelta != value) { polygonSampleWidthDelta = value; ResetFeatures(); } } }

        /// <summary>
        /// Built on first use, and rebuilt whenever PolygonSampleWidth no longer matches the
        /// table's SampleWidth, so a width change takes effect at the next access.
        /// </summary>
        internal OrientationLookupTable OrientationLut
        {
            get
            {
                if(orientationLut == null)
                {
                    orientationLut = new OrientationLookupTable();
                    orientationLut.Initialize(PolygonSampleWidth);
                }

                if(PolygonSampleWidth != orientationLut.SampleWidth)
                {
                    orientationLut = new OrientationLookupTable();
                    orientationLut.Initialize(PolygonSampleWidth);
                }

                return orientationLut;
            }
        }

        /// <summary>
        /// Points from sampling contour in equidistance [Pixel]
        /// </summary>
        public Point[] GetPolygonSample()
        {
            // Returns the coords field itself after UpdatePolygonSample rather than a copy, so
            // changes a caller makes show up in the cached samples.
            UpdatePolygonSample();
            return coords;
        }

        /// <summary>
        /// Points from sampling contour in equidistance [Pixel]
        /// </summary>
        public Point[] GetPolygonSample1()
        {
            UpdatePolygonSample1();
            return coords1;
        }

        internal Point32[,] GetProfilePoints()
        {
            // Both wrappers call the overload that takes a flag, passing true here and false from
            // GetProfilePoints1.
            return GetProfilePoints(true);
        }

        internal Point32[,] GetProfilePoints1()
        {
            return GetProfilePoints(false);
        }

        internal byte[] GetPolygonSampleOrientation()
        {
            // The orientation codes line up index by index with the points of GetPolygonSample.
            UpdatePolygonSample();
            return orientations;
        }

        internal byte[] GetPolygonSampleOrientation1()
        {
            UpdatePolygonSample1();
            return orientations1;
        }

        /// <summary>
        /// Walks the polygon and places a point every sampleDelta along it, carrying leftover
        /// length across vertices so the spacing stays continuous around corners. When sampleWidth
        /// exceeds 1, each point gets an orientation code from its segment's direction; otherwise
        /// orientation stays null. coords is sized from the whole length and trimmed at the end to
        /// the number of points written.
        /// </summary>
        private static void PolygonSample(out Point[] coords, out byte[] orientation, Point[] poly, int npoly, double sampleDelta, double sampleWidth, double scaleDX, double scaleDY)
        {
            // Empty input gives empty arrays.
            if(npoly < 1)
            {
                coords = new Point[0];
                orientation = new byte[0];
                return;
            }

            // A single point, or two equal points, yields that point twice with orientation 0, and
            // this path creates an orientation array even when sampleWidth is 1 or less.
            if(npoly == 1 || (npoly == 2 && poly[0].X == poly[1].X && poly[0].Y == poly[1].Y))
            {
                coords = new Point[] { new Point(poly[0].X, poly[0].Y), new Point(poly[0].X, poly[0].Y) };
                orientation = new byte[] { 0, 0 };
                return;
            }

            // The spacing is at least one unit; smaller or negative deltas become 1.
            if(sampleDelta < 1)
                sampleDelta = 1;

            // isIso is true whenever either scale differs from 1; it selects the scaled segment
            // length and step formulas below.
            bool isIso = true;
            if(scaleDX == 1 && scaleDY == 1)
                isIso = false;

            double scaleDX2 = scaleDX * scaleDX;
            double scaleDY2 = scaleDY * scaleDY;

            // idscx and idscy are the inverse scales, left at 1 for a zero scale to avoid dividing
            // by zero; sdscx and sdscy then give one spacing in coordinate units along x or y.
            // Example: scaleDX 0.5 and delta 2 give sdscx 4.
            double idscx = 1;
            double idscy = 1;
            if(scaleDX != 0)
                idscx = 1 / scaleDX;
            if(scaleDY != 0)
                idscy = 1 / scaleDY;

            double sdscx = idscx * sampleDelta;
            double sdscy = idscy * sampleDelta;

            int polyIndex = 0;
            int coordIndex = 0;

            double polygonlength;

            if(isIso)
                PolygonLength(out polygonlength, poly, npoly);
            else
                PolygonLength(out polygonlength, poly, npoly, scaleDX, scaleDY);

            // The capacity is one more than the number of whole spacings in the total length.
            // Example: length 10 and delta 3 give 3 + 1 = 4 slots, matching samples at 0, 3, 6 and
            // 9.
            int nc = (int)(polygonlength / sampleDelta);
            nc++;

            coords = new Point[nc];
            orientation = null;
            if(sampleWidth > 1)
                orientation = new byte[nc];

            Point[] tmpcoords = coords;
            byte[] tmporient = orientation;

            double x_prec = poly[polyIndex].X;
            double y_prec = poly[polyIndex].Y;
            polyIndex++;

            bool skip = false;
            byte ochainCode = 0;

            // A two-point line parallel to an axis is filled directly by stepping from the first
            // point until all nc slots are used. Horizontal lines get code 16 and vertical ones 0,
            // the same codes the general path gives.
            if(npoly == 2)
            {
                double x_next = poly[polyIndex].X;
                double y_next = poly[polyIndex].Y;
                double x_dif = x_next - x_prec;
                double y_dif = y_next - y_prec;
                if(y_dif == 0)
                {
                    ochainCode = 16;

                    if(x_dif > 0)
                    {
                        double x = x_prec;

                        while(nc > 0)
                        {
                            tmpcoords[coordIndex].X = x;
                            tmpcoords[coordIndex].Y = y_prec;
                            if(tmporient != null)
                                tmporient[coordIndex] = ochainCode;
                            coordIndex++;
                            x += sdscx;
                            nc--;
                        }
                    }
                    else if(x_dif < 0)
                    {
                        double x = x_prec;

                        while(nc > 0)
                        {
                            tmpcoords[coordIndex].X = x;
                            tmpcoords[coordIndex].Y = y_prec;
                            if(tmporient != null)
                                tmporient[coordIndex] = ochainCode;
                            coordIndex++;
                            x -= sdscx;
                            nc--;
                        }
                    }
                    else if(x_dif == 0)
                    {
                        tmpcoords[coordIndex].X = x_prec;
                        tmpcoords[coordIndex].Y = y_prec;
                        if(tmporient != null)
                            tmporient[coordIndex] = 0;
                        coordIndex++;
                    }

                    skip = true;
                }
                else if(x_dif == 0)
                {
                    ochainCode = 0;
                    if(y_dif > 0)
                    {
                        double y = y_prec;
                        while(nc > 0)
                        {
                            tmpcoords[coordIndex].X = x_prec;
                            tmpcoords[coordIndex].Y = y;
                            if(tmporient != null)
                                tmporient[coordIndex] = ochainCode;
                            coordIndex++;
                            y += sdscy;
                            nc--;
                        }
                    }
                    else if(y_dif < 0)
                    {
                        double y = y_prec;
                        while(nc > 0)
                        {
                            tmpcoords[coordIndex].X = x_prec;
                            tmpcoords[coordIndex].Y = y;
                            if(tmporient != null)
                                tmporient[coordIndex] = ochainCode;
                            coordIndex++;
                            y -= sdscy;
                            nc--;
                        }
                    }
                    skip = true;
                }
            }

            if(!skip)
            {
                // Starting the leftover at a full spacing makes calength 0, so the first sample
                // falls on the first vertex.
                double lastsamplelength = sampleDelta;

                double x, y, xn, yn, xvect, yvect;

                byte orient = 0;
                double calength, notreatlength;
                int itrmax;
                double stepx, stepy, valx, sinx, cosx, val1;
                int orea;

                while(--npoly != 0)
                {
                    xn = poly[polyIndex].X;
                    yn = poly[polyIndex].Y;

                    polyIndex++;

                    x = x_prec;
                    y = y_prec;

                    xvect = xn - x;
                    yvect = yn - y;

                    if(isIso)
                        polygonlength = Math.Sqrt(scaleDX2 * xvect * xvect + scaleDY2 * yvect * yvect);
                    else
                        polygonlength = Math.Sqrt(xvect * xvect + yvect * yvect);

                    // Zero-length segments, such as those from repeated vertices, are skipped
                    // without changing the leftover.
                    if(Math.Abs(polygonlength) < 0.000001)
                        continue;

                    // A segment shorter than what is still needed to reach the next sample only
                    // adds to the leftover.
                    if(lastsamplelength + polygonlength < sampleDelta)
                        lastsamplelength += polygonlength;
                    else
                    {
                        // calength is the distance into this segment to its first sample, itrmax
                        // the number of samples on it, and the new leftover the distance past its
                        // last sample. Example: leftover 3, delta 3 and length 10 give calength 0
                        // and itrmax 3, plus 1 for the remainder, so samples fall at 0, 3, 6 and
                        // 9; the leftover is 1, and the next segment's first sample lies 2 into
                        // it.
                        calength = sampleDelta - lastsamplelength;
                        notreatlength = polygonlength - calength;
                        itrmax = (int)(notreatlength / sampleDelta);
                        lastsamplelength = notreatlength - itrmax * sampleDelta;
                        if(lastsamplelength != 0)
                            itrmax = itrmax + 1;

                        // Horizontal segments step along x only and get code 16; for leftward
                        // segments the start offset calength is negated together with the step.
                        if(Math.Abs(yvect) < 0.000001)
                        {
                            stepx = sdscx;
                            if(xvect < 0)
                            {
                                calength = -calength;
                                stepx = -stepx;
                            }
                            x = x + calength;
                            while(nc > 0 && itrmax > 0)
                            {
                                tmpcoords[coordIndex].X = x;
                                tmpcoords[coordIndex].Y = y;
                                x = x + stepx;
                                nc--;
                                if(tmporient != null)
                                    tmporient[coordIndex] = 16;
                                coordIndex++;
                                itrmax = itrmax - 1;
                            }
                        }
                        else if(Math.Abs(xvect) < 0.000001)
                        {
                            // Vertical segments step along y only and get code 0, again negating
                            // the offset and step for upward segments.
                            stepy = sdscy;
                            if(yvect < 0)
                            {
                                calength = -calength;
                                stepy = -stepy;
                            }

                            y = y + calength;
                            while(nc > 0 && itrmax > 0)
                            {
                                tmpcoords[coordIndex].X = x;
                                tmpcoords[coordIndex].Y = y;
                                y = y + stepy;
                                nc = nc - 1;
                                if(tmporient != null)
                                    tmporient[coordIndex] = 0;
                                coordIndex++;
                                itrmax = itrmax - 1;
                            }
                        }
                        else
                        {
                            // For a slanted segment, valx is the slope and sinx the x share of the
                            // unit direction, so cosx and val1 are the x and y offsets to the
                            // first sample. With scaling, stepx is the x advance that covers one
                            // spacing of scaled length along that slope, and stepy follows from
                            // the slope.
                            valx = yvect / xvect;
                            sinx = xvect / polygonlength;
                            cosx = calength * sinx;

                            val1 = valx * cosx;

                            if(isIso)
                            {
                                stepx = sampleDelta / Math.Sqrt(scaleDX2 + scaleDY2 * valx * valx);
                                if(xvect < 0)
                                    stepx = -stepx;
                            }
                            else
                                stepx = sampleDelta * sinx;
                            stepy = valx * stepx;

                            if(tmporient != null)
                            {
                                if(xvect < 0)
                                {
                                    xvect = -xvect;
                                    yvect = -yvect;
                                }

                                // The direction is first flipped into the right half-plane, then
                                // mapped from -90..90 degrees onto about 0.5..31.5 and rounded to
                                // a code. Example: a segment rising at 45 degrees, with y
                                // decreasing, gives 31·0.25 + 16 = 23.75, stored as 24; a flat
                                // segment would give 16, as in the horizontal branch.
                                orea = (int)Math.Round(31.0 * Math.Atan2(-yvect, xvect) / Math.PI + 16.0);
                                orient = (byte)orea;
                            }


                            x = x + cosx;
                            y = y + val1;

                            while(nc > 0 && itrmax > 0)
                            {
                                tmpcoords[coordIndex].X = x;
                                tmpcoords[coordIndex].Y = y;
                                x = x + stepx;
                                y = y + stepy;
                                nc = nc - 1;
                                if(tmporient != null)
                                    tmporient[coordIndex] = orient;

                                coordIndex++;
                                itrmax = itrmax - 1;
                            }
                        }
                    }

                    x_prec = xn;
                    y_prec = yn;
                }

                // After the last segment, the final vertex is appended when a slot remains and the
                // leftover is within 1e-6 of a full spacing. Its code copies the previous sample's
                // code, or is 0 if there is none.
                if(nc > 0 && Math.Abs(lastsamplelength - sampleDelta) < 0.000001)
                {
                    tmpcoords[coordIndex].X = x_prec;
                    tmpcoords[coordIndex].Y = y_prec;
                    if(tmporient != null)
                    {
                        if(coordIndex > 0)
                            tmporient[coordIndex] = tmporient[coordIndex - 1];
                        else
                            tmporient[coordIndex] = 0;
                    }
                    coordIndex++;
                }
            }

            // Trims coords to the samples actually written; tmpcoords still refers to the
            // untrimmed array.
            Array.Resize(ref coords, coordIndex);

            if(tmporient != null)
                Array.Resize(ref tmporient, coordIndex);
        }

        /// <summary>
        /// Fills row n of profilePoints with SampleWidth pixel positions across the contour at
        /// sample n, taking the offsets for each orientation and step j from the lookup table.
        /// profilePoints needs at least coordCount rows and SampleWidth columns, and orientations
        /// must hold one code per sample. Example: SampleWidth 5 gives j from -2 to 2, and column 2
        /// is the sample pixel plus the table's offset for j 0.
        /// </summary>
        internal static void ProfilePointsOrient(Point32[,] profilePoints, Point[] coords, int coordCount, byte[] orientations, OrientationLookupTable orientationLut)
        {
            int npoints = orientationLut.SampleWidth / 2;

            for(int n = 0; n < coordCount; n++)
            {
                int x = Common.D2Ifloor(coords[n].X);
                int y = Common.D2Ifloor(coords[n].Y);

                int orient = orientations[n];

                int idx = 0;
                for(int j = -npoints; j <= npoints; j++)
                {
                    int x1 = orientationLut.GetX(orient, j);
                    int y1 = orientationLut.GetY(orient, j);

                    int xi = x + x1;
                    int yi = y + y1;

                    profilePoints[n, idx++] = new Point32(xi, yi);
                }
            }
        }

        /// <summary>
        /// Works like ProfilePointsOrient, but takes the number of columns from the array and
        /// computes offsets from the table's sine and cosine times j·sampleWidthDelta, treating a
        /// delta of 0 as 1. Example: delta 1.5 and j -2 give k -3, so x moves by Common.D2Ifloor of
        /// -3·sin and y by that of -3·cos.
        /// </summary>
        private static void ProfilePointsOrient1(Point32[,] profilePoints, Point[] coords, int coordCount, byte[] orientations, OrientationLookupTable orientationLut, double sampleWidthDelta)
        {
            int npoints = profilePoints.GetLength(1) / 2;

            double scaleFactor = sampleWidthDelta == 0 ? 1 : sampleWidthDelta;
            for(int n = 0; n < coordCount; n++)
            {
                int x = Common.D2Ifloor(coords[n].X);
                int y = Common.D2Ifloor(coords[n].Y);

                int orient = orientations[n];

                double sin = orientationLut.GetSin(orient);
                double cos = orientationLut.GetCos(orient);

                int idx = 0;
                for(int j = -npoints; j <= npoints; j++)
                {
                    double k = scaleFactor * j;
                    int x1 = Common.D2Ifloor(k * sin);
                    int y1 = Common.D2Ifloor(k * cos);

                    int xi = x + x1;
                    int yi = y + y1;

                    profilePoints[n, idx++] = new Point32(xi, yi);
                }
            }
        }

        /// <summary>
        /// Without orientation data, only column 0 is set, to each sample's integer pixel from
        /// Common.D2Ifloor, so the profile is a single point wide.
        /// </summary>
        private static void ProfilePoints(Point32[,] profile, Point[] coords, int coordCount)
        {
            for(int n = 0; n < coordCount; n++)
            {
                int x = Common.D2Ifloor(coords[n].X);
                int y = Common.D2Ifloor(coords[n].Y);

                profile[n, 0] = new Point32(x, y);
            }
        }
    }
}
