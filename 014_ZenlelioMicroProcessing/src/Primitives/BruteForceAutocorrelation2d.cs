/*
 * Computes the autocorrelation of a Gray32Float image for shifts from zero up to MaxTranslation
 * and writes it to a square Gray32Float output of that size. Execute validates sizes, optionally
 * removes the mean in place, then locks both images for ExecuteUnsafe. The SumProduct helpers sum
 * the products of the image with a copy shifted by tx and ty, row by row in parallel.
 * InitializeOutputImage sizes an output image exactly as CheckPreconditions requires.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using System;
    using System.Linq;

    using Zenlelio.Micro.Diagnostics;
    using CyriTix;
    using CyriTix.Primitives;

    /// <summary>
    /// Calculates the brute force autocorrelation function for the 2D supported format Gray32F.
    /// </summary>  
    public partial class BruteForceAutocorrelation2d : ImageProcessingPrimitive2d
    {
        /// <summary>
        /// Maximum translation of the input.
        /// </summary>
        private int maxTranslation;

        /// <summary>
        /// Gets or sets the input image. 
        /// </summary>
        public Image2d Input { get; set; }

        /// <summary>
        /// Gets or sets the max translation (width and height of the output).
        /// </summary>
        public int MaxTranslation
        {
            get
            {
                return this.maxTranslation;
            }

            set
            {
                // Zero and negative translations are rejected, so 1 is the smallest accepted
                // value.
                if (value < 1)
                {
                    throw new ArgumentOutOfRangeException("value", "Must be greater than one.");
                }

                this.maxTranslation = value;
            }
        }

        /// <summary>
        /// Gets or sets the output image.
        /// </summary>
        public Image2d Output { get; set; }

        /// <summary>
        /// Gets or sets whether to subtract the mean of the image.
        /// </summary>
        public bool SubtractMean { get; set; }

        /// <summary>
        /// Main execute method.
        /// </summary>
        public override void Execute()
        {
            var outp = this.Output;
            var inp = this.Input;

            // Validation happens before the optional mean subtraction, so a rejected call leaves
            // the input image unchanged.
            this.CheckPreconditions(outp, inp);

            if (this.SubtractMean)
            {
                // The mean is removed from Input itself, so the caller's image stays offset by
                // -mean after Execute returns.
                SubtractMeanImpl(inp);
            }

            using (new ImageDataLock(outp, inp))
            {
                this.ExecuteUnsafe(inp, outp);
            }
        }

        /// <summary>
        /// Initializes an output image.
        /// </summary>
        /// <param name="output">The output-<see cref="Image2d"/>.</param>
        public void InitializeOutputImage(Image2d output)
        {
            // Using an empty border makes the width and height exactly MaxTranslation, which is
            // what CheckPreconditions compares against.
            output.Initialize(this.MaxTranslation, this.MaxTranslation, PixelType.Gray32Float, Image2dBorder.Empty);
        }

        /// <summary>
        /// Returns whether the given pixel type is supported as an input to this primitive.
        /// </summary>
        /// <param name="pixelType">The pixel type to check.</param>
        /// <returns>True if the pixel type is supported as input, otherwise false.</returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return pixelType == PixelType.Gray32Float;
        }

        /// <summary>
        /// Subtracts the images mean from all pixel.
        /// </summary>
        /// <param name="image">The image.</param>
        private static void SubtractMeanImpl(Image2d image)
        {
            var mean = image.ParallelMean();
            // Adding the negated mean to every pixel makes the image average zero.
            image.ParallelAdd((float)(-mean));
        }

        /// <summary>
        /// Sums the product of the corresponding pixel of both images.
        /// </summary>
        /// <param name="inp0">The first image.</param>
        /// <param name="tx">The translation in x for <paramref name="inp0"/>.</param>
        /// <param name="ty">The translation in y for <paramref name="inp0"/>.</param>
        /// <param name="width">The number of pixel to use.</param>
        /// <param name="height">The number of pixel to use.</param>
        /// <returns>The sum of the product.</returns>
        private static unsafe float SumProduct(float** inp0, int tx, int ty, int width, int height)
        {
            // Row y is paired with row y + ty, so the caller must keep height + ty within the
            // image's rows. PLINQ sums the per-row results in no fixed order, so the float total
            // can vary in its last bits between runs.
            return Enumerable.Range(0, height).AsParallel().Select(y => SumProduct(inp0[y], inp0[y + ty], tx, width)).Sum();
        }

        /// <summary>
        /// Returns the sum of the scalar products.
        /// </summary>
        /// <param name="inp0">The scan line of the first image.</param>
        /// <param name="inp1">The scan line of the second image.</param>
        /// <param name="tx">The translation in x.</param>
        /// <param name="width">The number of pixels to use.</param>
        /// <returns>The sum of the scalar products of all pixel.</returns>
        private static unsafe float SumProduct(float* inp0, float* inp1, int tx, int width)
        {
            float result = 0;

            int x0 = 0;
            int x1 = tx;
            // Pixel x0 is paired with pixel x0 + tx, so reads reach index width - 1 + tx. For
            // example, tx 2 and width 3 pair 0 with 2, 1 with 3 and 2 with 4.
            while (x0 < width)
            {
                result += inp0[x0] * inp1[x1];

                x0++;
                x1++;
            }

            return result;
        }

        /// <summary>
        /// Checks whether input- and output parameters are usable/valid.
        /// </summary>
        /// <param name="out1">The output.</param>
        /// <param name="inp">The input..</param>
        private void CheckPreconditions(Image2d out1, Image2d inp)
        {
            if (inp == null)
            {
                throw ProcessingExceptionHelper.MissingInput(this.ToString());
            }

            // Both input dimensions must strictly exceed twice MaxTranslation. For example,
            // MaxTranslation 16 needs width and height of at least 33.
            var correlationOverlap = 2 * this.MaxTranslation;
            if (inp.Width <= correlationOverlap)
            {
                throw ProcessingExceptionHelper.WrongInputSize(this.ToString(), ImageDimension.X, inp.Width, ">" + correlationOverlap);
            }

            if (inp.Height <= correlationOverlap)
            {
                throw ProcessingExceptionHelper.WrongInputSize(this.ToString(), ImageDimension.Y, inp.Height, ">" + correlationOverlap);
            }

            // The output is checked only after the input passes, so an input problem is reported
            // first when both are wrong.
            if (out1 == null)
            {
                throw ProcessingExceptionHelper.MissingOutput(this.ToString());
            }

            if (out1.Width != this.MaxTranslation)
            {
                throw ProcessingExceptionHelper.WrongOutputSize(this.ToString(), ImageDimension.X, out1.Width, this.MaxTranslation);
            }

            if (out1.Height != this.MaxTranslation)
            {
                throw ProcessingExceptionHelper.WrongOutputSize(this.ToString(), ImageDimension.Y, out1.Height, this.MaxTranslation);
            }
        }       
    }
}
