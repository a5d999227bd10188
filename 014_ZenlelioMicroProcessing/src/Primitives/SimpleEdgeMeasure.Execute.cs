/*
 * The computing half of SimpleEdgeMeasure: the gradient energy along x (a standard focus measure),
 * Output = sum over all pixels of d(x, y)^2, where d is the difference of the next KernelLength
 * pixels and the KernelLength pixels up to this one: for the one-tap kernel I(x + 1) - I(x), for
 * the four-tap kernel I(x + 1) + .. + I(x + 4) - (I(x - 3) + .. + I(x)). The border of
 * GetBorder2d (KernelLength - 1 left, KernelLength right) holds the pixels read outside the image.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using CyriTix.Primitives;

    public partial class SimpleEdgeMeasure
    {
        private void Execute1(Image2d input)
        {
            this.Output = this.SumSquaredDifferences(input, 1);
        }

        private void Execute4(Image2d input)
        {
            this.Output = this.SumSquaredDifferences(input, 4);
        }

        private unsafe double SumSquaredDifferences(Image2d input, int taps)
        {
            float** lines = (float**)input.Data.dataLines;
            int width = input.Width;
            int height = input.Height;
            double sum = 0;
            for (int y = 0; y < height; y++)
            {
                float* line = lines[y];
                for (int x = 0; x < width; x++)
                {
                    double difference = 0;
                    for (int k = 0; k < taps; k++)
                    {
                        difference += line[x + 1 + k] - line[x - k];
                    }

                    sum += difference * difference;
                }
            }

            return sum;
        }
    }
}
