/*
 * Scores focus by applying a complex, Hanning-windowed 2D FFT of Input into Output and summing the
 * values vals[x].Abs() of the coefficients near the zero-frequency corner. Coefficients within
 * InnerRadius go to InnerSum and those out to OuterRadius go to OuterSum. Execute validates the
 * radii, runs the FFT with a tile context spanning both whole images, and then CalculateSums scans
 * the top rows and, counted upward, the bottom rows of the spectrum in parallel. The two sums are
 * left in properties for the caller to compare.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using System;
    using System.Linq;
    using System.Windows;

    using CyriTix;
    using CyriTix.Primitives;

    /// <summary>
    /// Calculates a simple focus measurement function based on the integral of the outer ring of the power spectrum (without DC-component).
    /// </summary>
    public sealed class FftSharpnessMeasure2d : ImageProcessingPrimitive2d1In1Out
    {
        /// <summary>
        /// The <see cref="FFT2d"/>.
        /// </summary>               
        private readonly FFT2d fft = new FFT2d 
                                         {
                                             BlockShift = false,
                                             ProcessingDimension = ProcessingDimensions.D2D,
                                             TilingDimension = ProcessingDimensions.D2D,
                                             ProcessingKind = FourierTransformMode.Complex,
                                             Window = DftWindowMode.Hanning
                                         };

        /// <summary>
        /// Gets or sets the <see cref="InnerRadius"/>.
        /// </summary>
        public int InnerRadius { get; set; }

        /// <summary>
        /// Gets or sets the summed PowerSpectrum of the inner region ringed by <see cref="OuterRadius"/> and <see cref="InnerRadius"/>.
        /// </summary>
        public double InnerSum { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="OuterRadius"/>.
        /// </summary>
        public int OuterRadius { get; set; }

        /// <summary>
        /// Gets or sets the summed PowerSpectrum of the outer ring defined by the <see cref="OuterRadius"/> and <see cref="InnerRadius"/>.
        /// </summary>
        public double OuterSum { get; set; }

        /// <summary>
        /// The executes this instance.
        /// </summary>
        /// <exception cref="Zenlelio.Micro.Processing.ImageProcessingParameterException">OuterRadius must be greater than InnerRadius</exception>
        public override void Execute()
        {
            // Equal radii are rejected as well, so the outer ring is never defined as empty by
            // construction.
            if (this.InnerRadius >= this.OuterRadius)
            {
                throw new ImageProcessingParameterException(
                    "OuterRadius", this.ToString(), "OuterRadius must be greater than InnerRadius");
            }

            var input = this.Input;
            var output = this.Output;
            // The FFT writes the complex spectrum into Output, and CalculateSums then reads Output
            // as complex pixels.
            this.FourierTransform(output, input);
            var result = this.CalculateSums(output);

            this.InnerSum = result.InnerSum;
            this.OuterSum = result.OuterSum;
        }

        /// <summary>
        /// Checks whether output images pixel type is supported.
        /// </summary>
        /// <param name="pixelType">The output image format.</param>
        /// <returns>True, if the pixel type is supported.</returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return this.fft.SupportsInputPixelType(pixelType);
        }

        /// <summary>
        /// Sums the PowerSpectrum defined by the <see cref="OuterRadius"/> and <see cref="InnerRadius"/> within the output image of the DFT.
        /// </summary>
        /// <param name="output">The output (DFT) image.</param>
        /// <returns>The <see cref="Sums"/>.</returns>
        private Sums CalculateSums(Image2d output)
        {
            // OuterRadius must be below the output width and at most half the height. For example,
            // a 64x64 spectrum allows OuterRadius up to 32.
            if (this.OuterRadius >= output.Width || this.OuterRadius > 0.5 * output.Height)
            {
                throw new ImageProcessingOutputException(this.ToString(), "output too small.");
            }

            var ir2 = this.InnerRadius * this.InnerRadius;
            var or2 = this.OuterRadius * this.OuterRadius;
            using (new ImageDataLock(output))
            {
                var lines = output.GetDataLinesArray();
                int yBound = output.Height - 1;
                // Each half scans OuterRadius + 1 rows, capped at Height - 1. For example,
                // OuterRadius 3 on height 64 scans rows 0 to 3 with y 0 to 3 and rows 63 to 60
                // with y 0 to 3.
                var endPosition = System.Math.Min(this.OuterRadius + 1, yBound);
                var source = Enumerable.Range(0, endPosition).AsParallel();

                // A bottom row at distance y from the last row holds frequency -(y + 1), so it is
                // weighted with (y + 1) * (y + 1).
                var innerPlusOuterSums = source.Select(y => this.SumLine(lines[y], y * y, ir2, or2))
                    .Concat(source.Select(y => this.SumLine(lines[yBound - y], (y + 1) * (y + 1), ir2, or2)));

                // A default Sums starts the fold, and the + operator adds the inner and outer
                // parts separately. Parallel order can change the last bits of the double totals.
                return innerPlusOuterSums.Aggregate(new Sums(), (a, b) => a + b);
            }
        }

        /// <summary>
        /// Runs the FFT on the image.
        /// </summary>
        /// <param name="output">The output image.</param>
        /// <param name="image">The input image.</param>
        private void FourierTransform(Image2d output, Image2d image)
        {
            var inputRect = new Int32Rect(0, 0, image.Width, image.Height);
            var outputRect = new Int32Rect(0, 0, output.Width, output.Height);
            // Input and output rectangles cover the whole images, so the FFT processes everything
            // in one tile.
            this.fft.TileContext = new TileContext(inputRect)
                {
                    InputRect = inputRect,
                    InputBoundingRect = inputRect,
                    OutputRect = outputRect,
                    OutputBoundingRect = outputRect
                };
            this.fft.Execute(image, output);
        }

        /// <summary>
        /// Sums a DFT image line at the positions x between <see cref="InnerRadius"/> and <see cref="OuterRadius"/>.
        /// </summary>
        /// <param name="line">The image line.</param>
        /// <param name="yy">The y.</param>
        /// <param name="ir2">The inner radius ^ 2.</param>
        /// <param name="or2">The outer radius ^ 2.</param>
        /// <returns>The sum for this line.</returns>
        private unsafe Sums SumLine(IntPtr line, double yy, int ir2, int or2)
        {
            var vals = (Gray64ComplexFloatPixel*)line;
            var result = new Sums();
            // Only columns 0 to OuterRadius are visited, so only the non-negative x half of each
            // scanned row contributes.
            for (var x = 0; x <= this.OuterRadius; x++)
            {
                var xx = (double)x * x;
                xx += yy;
                // Squared distance x*x + y*y at or below ir2 counts as inner, and anything above
                // or2 is skipped. For example, radii 2 and 4 on row y 1 give x 0 and 1 as inner
                // (1, 2), x 2 and 3 as outer (5, 10), and x 4 as skipped (17). The point x 0, y 0
                // always falls in InnerSum.
                if (xx <= ir2)
                {
                    result.InnerSum += vals[x].Abs();
                }
                else if (xx <= or2)
                {
                    result.OuterSum += vals[x].Abs();
                }
            }

            return result;
        }

        /// <summary>
        /// Stores the inner and outer sums.
        /// </summary>
        private struct Sums
        {
            /// <summary>
            /// Adds the two parts.
            /// </summary>
            /// <param name="a">This instance.</param>
            /// <param name="b">The other instance.</param>
            /// <returns>The sum of both.</returns>
            public static Sums operator +(Sums a, Sums b)
            {
                // The inner and outer parts are added separately, so partial results can be merged
                // in any grouping.
                return new Sums { OuterSum = a.OuterSum + b.OuterSum, InnerSum = a.InnerSum + b.InnerSum };
            }

            /// <summary>
            /// Gets or sets the inner sum.
            /// </summary>
            public double InnerSum;

            /// <summary>
            /// Gets or sets the outer sum.
            /// </summary>
            public double OuterSum;
        }
    }
}
