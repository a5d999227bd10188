/*
 * Finds the focus of a focus map point from its sharpness curve: the samples (z, sharpness) are
 * first mapped by scale and offset (z' = z * zScale + zOffset, s' = s * sharpnessScale +
 * sharpnessOffset), the sharpest sample is taken, and the top of the parabola through it and its
 * two neighbours gives the focus, mapped back to z. A sharpest sample at either end of the range
 * gives that end (the caller rejects a focus on its limits).
 */
using System;
using System.Linq;
using Zenlelio.Micro.Components.Compounds;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    public static class FocusMapHelper
    {
        public static double FindMax(Tuple<double, double>[] dataTable, double zScale, double sharpnessScale, double zOffset, double sharpnessOffset)
        {
            if (dataTable == null || dataTable.Length == 0)
            {
                throw new AutofocusException(Localizer.Instance.GetString("AutofocusExceptions_NoSharpnessValues", "No sharpness values."));
            }

            if (zScale == 0.0)
            {
                throw new ArgumentOutOfRangeException("zScale");
            }

            Tuple<double, double>[] points = dataTable
                .Select(p => Tuple.Create(p.Item1 * zScale + zOffset, p.Item2 * sharpnessScale + sharpnessOffset))
                .OrderBy(p => p.Item1)
                .ToArray();

            int top = 0;
            for (int i = 1; i < points.Length; i++)
            {
                if (points[i].Item2 > points[top].Item2)
                {
                    top = i;
                }
            }

            double z = points[top].Item1;
            if (top > 0 && top < points.Length - 1)
            {
                double x0 = points[top - 1].Item1, y0 = points[top - 1].Item2;
                double x1 = points[top].Item1, y1 = points[top].Item2;
                double x2 = points[top + 1].Item1, y2 = points[top + 1].Item2;

                // Vertex of the parabola through the three points.
                double denominator = (x0 - x1) * (x0 - x2) * (x1 - x2);
                double a = (x2 * (y1 - y0) + x1 * (y0 - y2) + x0 * (y2 - y1)) / denominator;
                double b = (x2 * x2 * (y0 - y1) + x1 * x1 * (y2 - y0) + x0 * x0 * (y1 - y2)) / denominator;
                if (a < 0.0)
                {
                    z = -b / (2.0 * a);
                }
            }

            return (z - zOffset) / zScale;
        }
    }
}
