/*
 * The Laplacian of Gaussian of IIRFilter2d along both axes: the sum of the second derivative along
 * X of the image smoothed along Y and the second derivative along Y of the image smoothed along X
 * (running the line filter along X and then along Y would multiply the two derivatives, which is
 * zero wherever the image does not change along one axis). The cross smoothing is the recursive
 * smoothing with the same poles b1, b2, run forwards and backwards with unit gain.
 */
using System;

namespace Zenlelio.Micro.Processing
{
    public partial class IIRFilter2d
    {
        private double[] LaplacianOfGaussian(double[] image, int width, int height)
        {
            double[] alongX = (double[])image.Clone();
            FilterLines(alongX, width, height, true, this.FilterLine);
            FilterLines(alongX, width, height, false, this.CrossSmooth);

            double[] alongY = (double[])image.Clone();
            FilterLines(alongY, width, height, true, this.CrossSmooth);
            FilterLines(alongY, width, height, false, this.FilterLine);

            for (int i = 0; i < image.Length; i++)
            {
                alongX[i] += alongY[i];
            }

            return alongX;
        }

        private double[] CrossSmooth(double[] x)
        {
            int n = x.Length;
            double b1 = this.coefficients[0], b2 = this.coefficients[1], a = 1 - b1 - b2;
            var result = new double[n];
            double y1 = n > 0 ? x[0] : 0, y2 = y1;
            for (int i = 0; i < n; i++)
            {
                double y = a * x[i] + b1 * y1 + b2 * y2;
                y2 = y1;
                y1 = y;
                result[i] = y;
            }

            y1 = n > 0 ? result[n - 1] : 0;
            y2 = y1;
            for (int i = n - 1; i >= 0; i--)
            {
                double y = a * result[i] + b1 * y1 + b2 * y2;
                y2 = y1;
                y1 = y;
                result[i] = y;
            }

            return result;
        }

        private static void FilterLines(double[] image, int width, int height, bool rows, Func<double[], double[]> filter)
        {
            int lines = rows ? height : width, length = rows ? width : height;
            var line = new double[length];
            for (int l = 0; l < lines; l++)
            {
                for (int i = 0; i < length; i++)
                    line[i] = rows ? image[l * width + i] : image[i * width + l];
                double[] filtered = filter(line);
                for (int i = 0; i < length; i++)
                {
                    if (rows) image[l * width + i] = filtered[i];
                    else image[i * width + l] = filtered[i];
                }
            }
        }
    }
}
