/*
 * The computing half of ParallelHaarGradientPower2d: the Haar gradients gx, gy of HaarGradient2d
 * (the sum of StepSize pixels from this one on minus the sum of the StepSize pixels before it,
 * along x and along y), and per pixel the gradient magnitude sqrt(gx^2 + gy^2) raised to Power,
 * lines in parallel; SumOfAbsoluteValues is the sum of the absolute output values.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using System.Threading.Tasks;
    using CyriTix;
    using CyriTix.Primitives;

    public partial class ParallelHaarGradientPower2d
    {
        private unsafe void ExecuteUnsafe(Image2d output, Image2d input)
        {
            Image2dData inData = input.Data;
            Image2dData outData = output.Data;
            System.IntPtr inLines = inData.dataLines;
            System.IntPtr outLineTable = outData.dataLines;
            int width = System.Math.Min(inData.width, outData.width);
            int height = System.Math.Min(inData.height, outData.height);
            int step = this.stepSize;
            int exponent = this.power;
            double[] lineSums = new double[height];

            Parallel.For(0, height, y =>
            {
                float** lines = (float**)inLines;
                float** outLines = (float**)outLineTable;
                float* line = lines[y];
                float* outLine = outLines[y];
                double sum = 0;
                for (int x = 0; x < width; x++)
                {
                    double gx = 0, gy = 0;
                    for (int k = 0; k < step; k++)
                    {
                        gx += line[x + k] - line[x - 1 - k];
                        gy += lines[y + k][x] - lines[y - 1 - k][x];
                    }

                    double value = pow(System.Math.Sqrt((gx * gx) + (gy * gy)), exponent);
                    outLine[x] = (float)value;
                    sum += System.Math.Abs(value);
                }

                lineSums[y] = sum;
            });

            double total = 0;
            foreach (double s in lineSums)
            {
                total += s;
            }

            this.SumOfAbsoluteValues = total;
        }
    }
}
