/*
 * Perimeters from the crack chain of a region (standard definitions). The chain is read as pairs
 * of successive cracks (the last one paired with the first): a pair running on in x or in y
 * counts as a straight step, a turning pair as a corner that is cut diagonally, so a corner adds
 * half a pixel diagonal instead of two half cracks. The Crofton perimeter weighs the counts of
 * PerimeterCrofton by the Crofton factor pi/4. Crack codes: 0 east, 1 south, 2 west, 3 north.
 */
using System;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Measurement
{
    public partial class Measure2dGeometric
    {
        [Feature(FeatureGroup.Size, FeatureHierarchy.Geometric1, MeasureUnitType.Pixel, true)]
        public double Perimeter1()
        {
            UpdatePerimeter();
            return perimx1 + perimy1 + perimxy1 * Math.Sqrt(0.5);
        }

        [Feature(FeatureGroup.Size, FeatureHierarchy.Geometric, MeasureUnitType.GeomUnit, true)]
        public double Perimeter()
        {
            UpdatePerimeter();
            return perimx1 * ScaleX + perimy1 * ScaleY + perimxy1 * Math.Sqrt(ScaleX * ScaleX + ScaleY * ScaleY) / 2;
        }

        [Feature(FeatureGroup.Size, FeatureHierarchy.Geometric, MeasureUnitType.GeomUnit, true)]
        public double PerimeterCrofton()
        {
            UpdatePerimeterCrofton();
            return Math.PI / 4 * (perimcroftx1 * ScaleX + perimcrofty1 * ScaleY
                + perimcroftxy1 * Math.Sqrt(ScaleX * ScaleX + ScaleY * ScaleY) / 2);
        }

        /// <summary>
        /// Counts the straight steps in x and in y and the corners of the crack chain.
        /// </summary>
        private static void Perimeter(out int perimx1, out int perimxy1, out int perimy1, ushort[] cracks, int ncracks)
        {
            PerimeterFrame(out perimx1, out perimxy1, out perimy1, cracks, ncracks, 0, 0, 0, 0, -1, -1);
        }

        /// <summary>
        /// Counts as Perimeter does, but only the pairs whose joint lies strictly inside the frame
        /// (a negative frame width counts all). startX and startY are the chain's start in image
        /// coordinates.
        /// </summary>
        private static void PerimeterFrame(out int perimx1, out int perimxy1, out int perimy1, ushort[] cracks, int ncracks,
            int startX, int startY, int frameLeft, int frameTop, int frameWidth, int frameHeight)
        {
            perimx1 = perimxy1 = perimy1 = 0;
            if (cracks == null || ncracks < 1)
            {
                return;
            }

            int x = startX - frameLeft;
            int y = startY - frameTop;
            for (int i = 0; i < ncracks; i++)
            {
                int code = CrackCode(cracks, i);
                int next = CrackCode(cracks, (i + 1) % ncracks);
                switch (code)
                {
                    case 0: x++; break;
                    case 1: y++; break;
                    case 2: x--; break;
                    case 3: y--; break;
                }

                if (frameWidth >= 0 && !(0 < x && x < frameWidth && 0 < y && y < frameHeight))
                {
                    continue;
                }

                if (code != next)
                {
                    perimxy1++;
                }
                else if ((code & 1) == 0)
                {
                    perimx1++;
                }
                else
                {
                    perimy1++;
                }
            }
        }

        private static int CrackCode(ushort[] cracks, int index)
        {
            return (cracks[index / 8] >> (2 * (index % 8))) & 3;
        }
    }
}
