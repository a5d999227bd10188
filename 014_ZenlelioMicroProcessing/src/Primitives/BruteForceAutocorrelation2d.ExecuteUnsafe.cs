/*
 * The computing half of BruteForceAutocorrelation2d: the (unnormalized) autocorrelation
 * R(tx, ty) = sum over x, y of I(x, y) * I(x + tx, y + ty) for 0 <= tx, ty < MaxTranslation, each
 * summed over the Width - MaxTranslation by Height - MaxTranslation pixels that stay inside the
 * image for every shift, written to output pixel (tx, ty).
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using CyriTix.Primitives;

    public partial class BruteForceAutocorrelation2d
    {
        private unsafe void ExecuteUnsafe(Image2d inp, Image2d outp)
        {
            float** inLines = (float**)inp.Data.dataLines;
            float** outLines = (float**)outp.Data.dataLines;
            int width = inp.Width - this.maxTranslation;
            int height = inp.Height - this.maxTranslation;
            for (int ty = 0; ty < this.maxTranslation; ty++)
            {
                for (int tx = 0; tx < this.maxTranslation; tx++)
                {
                    outLines[ty][tx] = SumProduct(inLines, tx, ty, width, height);
                }
            }
        }
    }
}
