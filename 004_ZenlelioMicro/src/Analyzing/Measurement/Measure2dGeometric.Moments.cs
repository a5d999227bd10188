/*
 * The moment stages of the geometric measurement (standard definitions). Raw moments ("...1")
 * are sums over the region's pixels in pixel units, in the layout of MomentsCentral2/3:
 * [0]=area, [1]=sum x, [2]=sum y, [3..5]=sum x^2, x y, y^2, [6..9]=sum x^3, x^2 y, x y^2, y^3.
 * The scaled stages apply the scale through ScaleMoments1/2/3, the central stages are built
 * from them, and the Hu invariants from the central moments. Polygon moments are the same
 * sums as integrals over the region's polygon (Green's theorem). Each stage is cached by its
 * SaveBits mask.
 */
using System;
using System.Windows;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.Measurement
{
    public partial class Measure2dGeometric
    {
        /// <summary>
        /// Fills moments1[0] with the area alone; when Moments1_1 is already valid, PixelMoments
        /// has written that entry, so the chord loop is skipped and only the Moments0_1 bit is set.
        /// </summary>
        private void UpdateMoments01()
        {
            if (IsValueUnvalid(SaveBits.Moments0_1))
            {
                if (IsValueUnvalid(SaveBits.Moments1_1))
                {
                    // Area is the pixel count, the sum of chord lengths; a long accumulator keeps
                    // large regions from overflowing an int sum.
                    long area = 0;
                    foreach (Chord c in Region.GetChords())
                        area += c.Length;
                    // Only entry 0 is written and Moments1_1 stays unset, so a later
                    // UpdateMoments11 still runs PixelMoments and fills entries 1 and 2.
                    moments1[0] = area;
                }
                SetValueValid(SaveBits.Moments0_1);
            }
        }

        private void UpdateMoments11()
        {
            if (IsValueUnvalid(SaveBits.Moments1_1))
            {
                // All raw stages share moments1, and each higher order rewrites the lower entries
                // with the same sums, so asking for order 2 after order 1 leaves entries 0..2
                // unchanged.
                PixelMoments(moments1, Region, 1);
                SetValueValid(SaveBits.Moments1_1);
            }
        }

        private void UpdateMoments21()
        {
            if (IsValueUnvalid(SaveBits.Moments2_1))
            {
                PixelMoments(moments1, Region, 2);
                SetValueValid(SaveBits.Moments2_1);
            }
        }

        private void UpdateMoments31()
        {
            if (IsValueUnvalid(SaveBits.Moments3_1))
            {
                PixelMoments(moments1, Region, 3);
                SetValueValid(SaveBits.Moments3_1);
            }
        }

        private void UpdateMoments1()
        {
            UpdateMoments11();
            if (IsValueUnvalid(SaveBits.Moments1))
            {
                // The scaled stage reads the raw first-order sums, so UpdateMoments11 above must
                // run first or ScaleMoments1 would read stale or zero entries.
                ScaleMoments1(moments, moments1);
                SetValueValid(SaveBits.Moments1);
            }
        }

        private void UpdateMoments2()
        {
            UpdateMoments21();
            if (IsValueUnvalid(SaveBits.Moments2))
            {
                ScaleMoments2(moments, moments1);
                SetValueValid(SaveBits.Moments2);
            }
        }

        private void UpdateMoments3()
        {
            UpdateMoments31();
            if (IsValueUnvalid(SaveBits.Moments3))
            {
                ScaleMoments3(moments, moments1);
                SetValueValid(SaveBits.Moments3);
            }
        }

        private void UpdateMoments2C1()
        {
            UpdateMoments21();
            if (IsValueUnvalid(SaveBits.Moments2C1))
            {
                // Central moments here are taken from raw pixel sums, giving pixel-unit results;
                // UpdateMoments2C does the same from the scaled moments.
                MomentsCentral2(momentsC1, moments1);
                SetValueValid(SaveBits.Moments2C1);
            }
        }

        private void UpdateMoments2C()
        {
            UpdateMoments2();
            if (IsValueUnvalid(SaveBits.Moments2C))
            {
                MomentsCentral2(momentsC, moments);
                SetValueValid(SaveBits.Moments2C);
            }
        }

        private void UpdateMomentsHu1()
        {
            // Order matters: third-order raw sums feed the central moments, and those in momentsC1
            // feed the Hu invariants in the next block.
            UpdateMoments31();
            if (IsValueUnvalid(SaveBits.Moments3C1))
            {
                MomentsCentral3(momentsC1, moments1);
                SetValueValid(SaveBits.Moments3C1);
            }
            if (IsValueUnvalid(SaveBits.MomentsHu1))
            {
                MomentsHu(momentsHu1, momentsC1);
                SetValueValid(SaveBits.MomentsHu1);
            }
        }

        private void UpdateMomentsHu()
        {
            UpdateMoments3();
            if (IsValueUnvalid(SaveBits.Moments3C))
            {
                MomentsCentral3(momentsC, moments);
                SetValueValid(SaveBits.Moments3C);
            }
            if (IsValueUnvalid(SaveBits.MomentsHu))
            {
                MomentsHu(momentsHu, momentsC);
                SetValueValid(SaveBits.MomentsHu);
            }
        }

        /// <summary>
        /// The polygon stages share one PolygonMoments pass that fills entries 0..5 of momentsPoly1
        /// together, so UpdateMomentsPoly11 only delegates here.
        /// </summary>
        private void UpdateMomentsPoly01()
        {
            if (IsValueUnvalid(SaveBits.MomentsPoly0_1))
            {
                PolygonMoments(momentsPoly1, Region.GetPolygon());
                SetValueValid(SaveBits.MomentsPoly2_1);
            }
        }

        private void UpdateMomentsPoly11()
        {
            UpdateMomentsPoly01();
        }

        private void UpdateMomentsPoly1()
        {
            UpdateMomentsPoly01();
            if (IsValueUnvalid(SaveBits.MomentsPoly1))
            {
                ScaleMoments1(momentsPoly, momentsPoly1);
                SetValueValid(SaveBits.MomentsPoly1);
            }
        }

        private void UpdateMomentsPoly2C1()
        {
            UpdateMomentsPoly01();
            if (IsValueUnvalid(SaveBits.MomentsPoly2C1))
            {
                MomentsCentral2(momentsPolyC1, momentsPoly1);
                SetValueValid(SaveBits.MomentsPoly2C1);
            }
        }

        private void UpdateMomentsPoly2C()
        {
            UpdateMomentsPoly01();
            // The scaled second-order stage is filled before the central stage because
            // MomentsCentral2 reads momentsPoly.
            if (IsValueUnvalid(SaveBits.MomentsPoly2))
            {
                ScaleMoments2(momentsPoly, momentsPoly1);
                SetValueValid(SaveBits.MomentsPoly2);
            }
            if (IsValueUnvalid(SaveBits.MomentsPoly2C))
            {
                MomentsCentral2(momentsPolyC, momentsPoly);
                SetValueValid(SaveBits.MomentsPoly2C);
            }
        }

        /// <summary>
        /// Sums of the pixel moments up to the given order (1: entries 0..2, 2: 0..5, 3: 0..9)
        /// over the pixels of the region's chords, at their pixel positions.
        /// </summary>
        internal static void PixelMoments(double[] m, Region2d region, int order)
        {
            // Entry counts follow the layout: order 1 uses 3 entries, order 2 uses 6, and any
            // other order value uses all 10.
            int count = order == 1 ? 3 : order == 2 ? 6 : 10;
            // The sums are cleared before the null check, so a region without chords yields
            // all-zero moments rather than stale values.
            Array.Clear(m, 0, count);
            Chord[] chords = region.GetChords();
            if (chords == null)
                return;
            foreach (Chord c in chords)
            {
                double y = c.Y;
                for (int i = 0; i < c.Length; i++)
                {
                    // Each pixel of a chord sits at X + i on row Y. For example, a chord with X=2,
                    // Y=5, Length=3 gives x=2,3,4, so m[0]=3, m[1]=9, m[2]=15, m[3]=29, m[4]=45,
                    // m[5]=75.
                    double x = c.X + i;
                    m[0] += 1;
                    m[1] += x;
                    m[2] += y;
                    // Lower orders stop early, so entries beyond count are neither read nor
                    // written.
                    if (order < 2)
                        continue;
                    m[3] += x * x;
                    m[4] += x * y;
                    m[5] += y * y;
                    if (order < 3)
                        continue;
                    m[6] += x * x * x;
                    m[7] += x * x * y;
                    m[8] += x * y * y;
                    m[9] += y * y * y;
                }
            }
        }

        /// <summary>
        /// Area, first and second order moments (entries 0..5) of the polygon, the area taken
        /// positive whichever way the polygon runs; a closing vertex that repeats the first one
        /// adds nothing.
        /// </summary>
        internal static void PolygonMoments(double[] m, Point[] poly)
        {
            Array.Clear(m, 0, 6);
            // With fewer than three vertices there is no enclosed area, and the cleared zeros are
            // returned.
            if (poly == null || poly.Length < 3)
                return;
            int n = poly.Length;
            for (int i = 0; i < n; i++)
            {
                Point p = poly[i];
                // The modulo pairs the last vertex with the first, closing the polygon; if the
                // last vertex already repeats the first, that edge has zero cross product and adds
                // nothing.
                Point q = poly[(i + 1) % n];
                // The cross product is twice the signed area of the triangle formed with the
                // origin; for the unit square (0,0),(1,0),(1,1),(0,1) the edges give 0,1,1,0, so
                // m[0]=1 and m[1]=0.5.
                double cross = p.X * q.Y - q.X * p.Y;
                m[0] += cross / 2;
                m[1] += (p.X + q.X) * cross / 6;
                m[2] += (p.Y + q.Y) * cross / 6;
                m[3] += (p.X * p.X + p.X * q.X + q.X * q.X) * cross / 12;
                m[4] += (p.X * q.Y + 2 * p.X * p.Y + 2 * q.X * q.Y + q.X * p.Y) * cross / 24;
                m[5] += (p.Y * p.Y + p.Y * q.Y + q.Y * q.Y) * cross / 12;
            }
            // A clockwise polygon produces a negative signed area; every entry is negated so that
            // all six sums match the counterclockwise result, and the unit square listed in
            // reverse order also gives m[0]=1.
            if (m[0] < 0)
            {
                for (int i = 0; i < 6; i++)
                    m[i] = -m[i];
            }
        }
    }
}
