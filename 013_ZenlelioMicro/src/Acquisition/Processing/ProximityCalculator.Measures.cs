/*
 * The two scores that MeasureProximityLeftRight and MeasureProximityTopBottom compute for each
 * shift, over a window of width x height Gray8 pixels of source and template (standard
 * definitions, normalized like the RoiOnly paths' IPP "_Norm" scores so that windows of different
 * size compare): the normalized cross correlation sum(s*t) / sqrt(sum(s*s) * sum(t*t)), best at its
 * maximum, and the normalized squared Euclidean distance sum((s-t)^2) / sqrt(sum(s*s) * sum(t*t)),
 * best at its minimum. Windows without signal score 0 (correlation) or their plain distance.
 */
using System;

namespace Zenlelio.Micro.Acquisition.Processing
{
    public static partial class ProximityCalculator
    {
        private static unsafe float CrossCorr(int width, int height, IntPtr source, int strideSource, IntPtr template, int strideTemplate)
        {
            double sourceSquares, templateSquares, products, differences;
            SumWindow(width, height, source, strideSource, template, strideTemplate, out sourceSquares, out templateSquares, out products, out differences);
            double norm = Math.Sqrt(sourceSquares * templateSquares);
            return norm > 0 ? (float)(products / norm) : 0f;
        }

        private static unsafe float Euclidean(int width, int height, IntPtr source, int strideSource, IntPtr template, int strideTemplate)
        {
            double sourceSquares, templateSquares, products, differences;
            SumWindow(width, height, source, strideSource, template, strideTemplate, out sourceSquares, out templateSquares, out products, out differences);
            double norm = Math.Sqrt(sourceSquares * templateSquares);
            return norm > 0 ? (float)(differences / norm) : (float)differences;
        }

        private static unsafe void SumWindow(int width, int height, IntPtr source, int strideSource, IntPtr template, int strideTemplate,
            out double sourceSquares, out double templateSquares, out double products, out double differences)
        {
            sourceSquares = templateSquares = products = differences = 0;
            for (int y = 0; y < height; y++)
            {
                byte* s = (byte*)source + (y * strideSource);
                byte* t = (byte*)template + (y * strideTemplate);
                for (int x = 0; x < width; x++)
                {
                    double sv = s[x];
                    double tv = t[x];
                    sourceSquares += sv * sv;
                    templateSquares += tv * tv;
                    products += sv * tv;
                    differences += (sv - tv) * (sv - tv);
                }
            }
        }
    }
}
