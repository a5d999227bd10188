/*
 * Detects local maxima or minima on Gray32Float images after optional noise smoothing. Execute
 * chooses Gaussian, difference-of-Gaussians or no smoothing. CreateGaussPrior smooths with either
 * the shared IIR Gauss2d or a separable FIR kernel, and pads with rows taken from the tile
 * context. ChangeBorder and FillBorder then turn the result into a new image with a one-pixel
 * mirrored border; when sigma is 0.45 or less, the input itself is returned instead. ExecuteOnData
 * runs the extrema kernel, either back onto its input when Execute had to create the output, or
 * into a Gray8 location map. currentBorder is shared state: while it is non-empty, GetBorder2d
 * reports it instead of computing one. TileContext must be set before any smoothing, because
 * padding and border filling read its rectangles.
 */
using System;
using System.Linq;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.DataStructures;
using Zenlelio.Micro.Processing.Numerics;
using Vector = Zenlelio.Micro.Processing.Numerics.Vector;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Smoothes an image with a gaussian filter and detects local maxima on the gray values. Uses a full tile
    /// border for smoothing. The result of the function is either the input image where pixel values are accepted
    /// or a location map. An optional location array stores the extrema is created containing the locations of
    /// the detected extrema.
    /// </summary>
    public partial class LocalExtrema2d : FilterBase2d
    {
        /// <summary>
        /// Recreated on every ExecuteOnData call when CreateLocationArray is set. Otherwise it is
        /// left untouched, so ExtremaLocations can still return the array of an earlier run.
        /// </summary>
        private ArrayContainer<Vector> points;
        /// <summary>
        /// One filter instance serves every IIR smoothing pass. Its sigmas are overwritten on each
        /// call, so the two difference-of-Gaussians passes use it one after the other.
        /// </summary>
        private Gauss2d gauss;
        /// <summary>
        /// Set by Execute when it had to create its own output image. It selects the branch in
        /// ExecuteOnData that uses the input as the kernel's destination.
        /// </summary>
        private bool hasNoOutput;
        /// <summary>
        /// The placeholder output image that Execute created itself, if any.
        /// </summary>
        private Image2d noOutputImage;
        /// <summary>
        /// Non-empty only while a pass is running with a known border. It is set by ExecuteOnData
        /// and the FIR passes, and cleared again when they finish.
        /// </summary>
        private Image2dBorder currentBorder;

		public LocalExtrema2d()
		{
			gauss = new Gauss2d(true);
			// With these defaults, a difference-of-Gaussians pass blurs with sigma 1.5 and 1.9 and
			// subtracts the two.
			Curvature = 0.000001;
            Sigma = 1.5;
			DeltaSigma = 0.4;
			// Gaussian is the default, so DeltaSigma matters only after switching to
			// DifferenceOfGaussians.
			SmoothingPrior = SmoothingPrior.Gaussian;
		}

        /// <summary>
        /// Gets or sets the smoothing operation for the input image to reduce noise prior to extinction. Setting
        /// this to none leads to no smoothing at all. Default value is Gaussian.
        /// </summary>
        public SmoothingPrior SmoothingPrior { get; set; }

        /// <summary>
        /// Gets or sets the TileContext.
        /// </summary>
        public TileContext TileContext { get; set; }

        /// <summary>
        /// Gets or sets whether extrema are detected on the local maxima or minima. Default value is maxima.
        /// </summary>
		public bool DetectMinima { get; set; }

        /// <summary>
        /// Gets or sets whether the location array is created and filled with the detection values. Default value
        /// is false.
        /// </summary>
        public bool CreateLocationArray { get; set; }

        /// <summary>
        /// Gets or sets whether the location array includes only extrema in the array or all locations where
        /// the evaluated gray input value after the smoothing pass was above or equal to the extinction curvature.
        /// </summary>
        public bool ExtremaInLocationArray { get; set; }

        /// <summary>
        /// Gets or sets the standard deviation for the mid value of a Difference Of Gaussians smoothing pass.
        /// </summary>
        public double Sigma { get; set; }

        /// <summary>
        /// Gets or sets the standard deviation for the small value of a Difference Of Gaussians smoothing pass.
        /// </summary>
        public double DeltaSigma { get; set; }

        /// <summary>
        /// Gets or sets the minima or maxima extinction curvature.
        /// </summary>
        /// <remarks>
        /// The value is compared on the floating point version of the smoothed image. Typical extinction values
        /// are inside the ]0,1] interval.
        /// </remarks>
        public double Curvature { get; set; }

        /// <summary>
        /// Gets an array of contour points or null. This array is valid only after the operator execution and only
        /// when the CreateLocationArray property is set to true. Even then create contour points can be a saved
        /// memory region in a pool to be reused again in a loop.
        /// </summary>
        public Vector[] ExtremaLocations
        {
            // Returns null until a run has created a location container.
            get { return points != null ? points.Items : null; }
        }

        /// <summary>
        /// Gets or sets whether to use an FIR kernel instead of Gauss IIR or Integral Image Filters
        /// </summary>
        public bool UseFIRFilter { get; set; }

        /// <summary>
        /// Gets or sets whether to provide the DMC (distance between minima and central pixel) after function execution
        /// </summary>
        /// <value>
        /// <c>true</c> if the DMC should be computed and provided after the function was executed, <c>false</c> otherwise.
        /// </value>
        public bool ProvideDMC { get; set; }

        /// <summary>
        /// Gets the DMC after the function was executed.
        /// </summary>
        public Vector DMC { get; private set; }

        /// <summary>
        /// A higher interface method to execute DOG smoothing and extrema detection on a complete input image
        /// resulting in a location map.
        /// </summary>
        /// <param name="inputData">The input data for the operation.</param>
        /// <param name="outputData">The output data the operation writes to. The pixel type must
        /// be gray8 or gray16.</param>
        public unsafe void ExecuteOnData(Image2dData inputData, Image2dData outputData)
        {
            // create storage for the detected extrema
            if (CreateLocationArray)
                points = new ArrayContainer<Vector>();

            // store the border settings for when needed in GetBorder
            currentBorder = inputData.border;
            try
            {

            // detect the extrema and return he location map in the output image
            if (hasNoOutput && inputData.PixelType == PixelType.Gray32Float)
            {
                // Only two combinations are accepted. A Gray32Float input is passed as both source
                // and destination when Execute created the output; otherwise a Gray32Float input
                // goes to a Gray8 output. Every other combination, Gray16 output included, throws
                // NotImplementedException. DMC is computed only in the first branch and only for
                // maxima.
                RunKernel(inputData, inputData, new KernelFloat(LocalExtrema));

                // compute the DMC if requested
                if (ProvideDMC && !DetectMinima)
                    DMC = GetDMC(inputData);
            }
            else if (outputData.PixelType == PixelType.Gray8 && inputData.PixelType == PixelType.Gray32Float)
                RunKernel(inputData, outputData, new KernelFloatByte(LocalExtrema));
            else
                throw new NotImplementedException();

            }
            finally
            {
                // Clearing the border makes GetBorder2d compute its own border again on the next
                // request.
                currentBorder = Image2dBorder.Empty;
            }
        }

        /// <summary>
        /// Executes the detection operation.
        /// </summary>
        public override void Execute()
        {
            // create image on the fly if not yet existing
            hasNoOutput = Output == null || ReferenceEquals(Output, noOutputImage);
            if (Output == null)
            {
                // A 0 x 0 Gray8 placeholder gives the data lock and Output.Data something to work
                // on. The flag then sends ExecuteOnData down the branch that writes into its
                // input.
                Output = noOutputImage = new Image2d(0, 0, PixelType.Gray8, Image2dBorder.Empty);
            }

            // lock the data for the neighborhood operator
            using (new ImageDataLock(Input, Output))
            {
                // smooth the input image if requested
                if (SmoothingPrior == SmoothingPrior.Gaussian)
                {
                    // With Sigma at 0.45 or less, CreateGaussPrior hands back Input itself rather
                    // than a new image.
                    var smoothedImage = CreateGaussPrior(Input, Sigma);
                    try
                    {
                        using (new ImageDataLock(smoothedImage))
                            ExecuteOnData(smoothedImage.Data, Output.Data);
                    }
                    finally
                    {
                        if (smoothedImage != null && !ReferenceEquals(smoothedImage, Input))
                            smoothedImage.Dispose();
                    }
                }
                else if (SmoothingPrior == SmoothingPrior.DifferenceOfGaussians)
                {
                    // the border for one pixel
                    var oneBorder = new Image2dBorder(1);

                    // create additional images for smoothing
                    var deltaSigmaImage = CreateGaussPrior(Input, Sigma + DeltaSigma);
                    // The difference is written into this image below, so the caller's input is
                    // copied rather than used when Sigma + DeltaSigma is too small to smooth.
                    if (ReferenceEquals(deltaSigmaImage, Input))
                    {
                        deltaSigmaImage = new Image2d();
                        deltaSigmaImage.InitializeFrom(Input, Image2dInitializeModes.All);
                    }
                    // deltaSigmaImage holds the wider blur (Sigma + DeltaSigma, 1.9 with the
                    // defaults) and later receives the difference. Because of this, only two
                    // smoothed images exist at the same time.
                    try
                    {
                        // inflate the input image by one pixel if the mid sigma image has a border else
                        // the output before assertion fails
                        var borderInfl = deltaSigmaImage.Border;
                        if (!borderInfl.IsEmpty)
                            deltaSigmaImage.InflateSize(oneBorder);

                        var sigmaImage = CreateGaussPrior(Input, Sigma);
                        var sigmaInflated = !sigmaImage.Border.IsEmpty;
                        try
                        {
                            // inflate the input image by one pixel if the mid sigma image has a border else
                            // the output before assertion fails
                            if (sigmaInflated)
                                sigmaImage.InflateSize(oneBorder);

                            // create the difference
                            var subOp = new DyadicArithmetic2d { Operation = DyadicArithmeticMode.Subtraction };
                            // deltaSigmaImage is both an operand and the destination, so the
                            // difference of the two blurs replaces the wider blur's pixels without
                            // a third buffer.
                            subOp.Execute(sigmaImage, deltaSigmaImage, deltaSigmaImage);
                        }
                        finally
                        {
                            // The narrower blur is released as soon as the difference has been
                            // formed.
                            if (ReferenceEquals(sigmaImage, Input))
                            {
                                if (sigmaInflated)
                                    sigmaImage.DeflateSize(oneBorder);
                            }
                            else if (sigmaImage != null)
                                sigmaImage.Dispose();
                        }

                        // now deflate to original border and processes the smoothed result to find local extrema
                        deltaSigmaImage.DeflateSize(oneBorder);
                        using (new ImageDataLock(deltaSigmaImage))
                            ExecuteOnData(deltaSigmaImage.Data, Output.Data);
                    }
                    finally
                    {
                        if (deltaSigmaImage != null)
                            deltaSigmaImage.Dispose();
                    }
                }
                else
                    ExecuteOnData(Input.Data, Output.Data);
            }
        }

        /// <summary>
        /// Returns border information for the image sizes to accommodate the needed memory locations.
        /// </summary>
        /// <returns>The 2 dimensional border.</returns>
        public override Image2dBorder GetBorder2d()
        {
            // if this functions gets only called by positive rectangle offsets then there 
            // should be no need to requeste additional border pixels
            if (!currentBorder.IsEmpty)
                return currentBorder;

            // hard code the minimum required border for neighborhood iterations
            const int nGapBorder = 1;

            // only request additional border when smoothing is activated and enough to reduce noise
            if (Sigma > 0.45 && SmoothingPrior != SmoothingPrior.None)
            {
                // Difference-of-Gaussians has to cover its wider blur, so it is sized by Sigma +
                // DeltaSigma.
                var sigmaToUse = SmoothingPrior == SmoothingPrior.Gaussian
                                     ? Sigma
                                     : SmoothingPrior == SmoothingPrior.DifferenceOfGaussians
                                           ? Sigma + DeltaSigma
                                           : 0.0;

                // get the kernel size depending on the sigma value
                var nSigma = (int)Math.Max(1, 6.0 * sigmaToUse + 1);
                // The kernel extent is 6 sigma + 1 (at least 1), and the one-pixel gap is added to
                // it. Sigma 1.5 gives (int)10.0 = 10 and a border of 11. The DoG defaults give
                // (int)12.4 = 12 and a border of 13. The IIR border below uses this size on two
                // sides and 1 + 1 = 2 on the other two.
                var borderSize = nSigma + nGapBorder;

                // if the FIR kernel is used we need a full border because
                // we do it separable on the whole image
                if (UseFIRFilter)
                    return new Image2dBorder(borderSize, BorderMode.Zero);

                // else the IIR implementation already consideres a gap
                return new Image2dBorder(1 + nGapBorder, borderSize, 1 + nGapBorder, borderSize, BorderMode.Zero);
            }

            // return border with res 1 to accommodate the neighborhood calculations
            return new Image2dBorder(nGapBorder, BorderMode.Reflect);
        }

        /// <summary>
        /// Indicates if the passed pixel type is supported and can be handled by this primitive.
        /// </summary>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <returns>True if pixeltype input is supported.</returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Only floating-point data is accepted, because the extinction curvature is compared
            // on float values.
            return pixelType == PixelType.Gray32Float;
        }

        /// <summary>
        /// Creates an image that is smoothed by a Gauss smoothing operation with either the IIR or FIR implementation.
        /// </summary>
        /// <param name="input">The image to be smoothed.</param>
        /// <param name="sigma">The standard deviation of the gauss.</param>
        /// <returns>A new image.</returns>
        protected Image2d CreateGaussPrior(Image2d input, double sigma)
        {
            // call the actual filter
            if (UseFIRFilter)
                return CreateGaussPriorFIR(input, sigma);
            return CreateGaussPriorIIR(input, sigma);
        }

        /// <summary>
        /// Creates an image that is smoothed by a Gauss smoothing operation based on the IIR Gauss.
        /// </summary>
        /// <param name="input">The image to be smoothed.</param>
        /// <param name="sigma">The standard deviation of the gauss.</param>
        /// <returns>A new image.</returns>
        protected Image2d CreateGaussPriorIIR(Image2d input, double sigma)
        {
            // only smooth the image if enough for noise reduce
            if (sigma > 0.45)
            {
                // create prior image
                Image2d smoothedImage;

                // Border for gap to neighborhood operator
                var gapBorder = new Image2dBorder(1);

                // Inflate the input image by the one pixel gap to the neighborhood processing area
                input.InflateSize(gapBorder);

                // create a border for the image to be smoothed given to the Gauss to operate on
                using (var lImage = new Image2d())
                {
                    // lImage copies input's layout and becomes the destination of the Gauss.
                    lImage.InitializeFrom(input, Image2dInitializeModes.Fast);

                    // Calculcate the amount of pixel left and right above and below the current tile
                    // boudaries that exist in the input image (needed to find out how pixels to mirror or
                    // copy from the image 
                    var borders = input.Border;
                    var tileHeight = TileContext.InputBoundingRect.Height;
                    var tileY = TileContext.InputRect.Y;
                    // lowerY counts the image rows below the tile: with a bounding height of 1000,
                    // a tile at y = 400 with height 200 leaves 400 rows. Requested rows above or
                    // below are clamped to the rows that exist, so a tile at y = 0 that asks for
                    // 11 top rows gets 0.
                    var lowerY = tileHeight - (tileY + TileContext.InputRect.Height);

                    // check if the result allows an IIR gauss which is as well padded by the gauss
                    if ((tileY - input.Border.top) < 0)
                        borders.top = tileY;
                    if ((lowerY - input.Border.bottom) < 0)
                        borders.bottom = lowerY;
                    // Only whole rows above and below are added; no columns are.
                    borders.left = borders.right = 0;
                    // Both images grow by the same amounts, so their data stays aligned row for
                    // row.
                    input.InflateSize(borders);
                    lImage.InflateSize(borders);

                    // now smooth the image with the IIR Gauss and deflate
                    gauss.SigmaX = gauss.SigmaY = sigma;
                    gauss.Dimension = ProcessingDimensions.XY;
                    // The execute site is lent to the shared Gauss for this call only and is
                    // cleared straight after it.
                    gauss.ExecuteSite = ExecuteSite;
                    using (new ImageDataLock(input, lImage))
                        gauss.ExecuteOnData(input.Data, lImage.Data);
                    gauss.ExecuteSite = null;
                    
                    // deflate everything to normal size
                    lImage.DeflateSize(borders);
                    input.DeflateSize(borders);
                    lImage.DeflateSize(gapBorder);
                    input.DeflateSize(gapBorder);

                    // copy foreground with pieces of the original image and return that one
                    smoothedImage =
                        ChangeBorder(lImage, new Image2dBorder(1, BorderMode.Reflect));
                }
                
                // return smoothed result
                return smoothedImage;
            }

            // return input because no noise smoothing needed
            return input;
        }

        /// <summary>
        /// Creates an image that is smoothed by a gauss smoothing operation based on the FIR Gauss.
        /// </summary>
        /// <param name="input">The image to be smoothed.</param>
        /// <param name="sigma">The standard deviation of the gauss.</param>
        /// <returns>A new image.</returns>
        protected unsafe Image2d CreateGaussPriorFIR(Image2d input, double sigma)
        {
            // only smooth the image if enough for noise reduce
            if (sigma > 0.45)
            {
                // Border for gap to neighborhood operator
                var gapBorder = new Image2dBorder(1);

                // Inflate the input image by the one pixel gap to the neighborhood processing area
                input.InflateSize(gapBorder);

                // the FIR kernel is normalized to sum(kernel) = 1
                var kernel = MakeGaussFIRKernel(input.Border.TotalWidth + 1, sigma);

                // The kernel above is one longer than the border's total width, measured after the
                // gap inflation.
                Image2d outputImage;
                using (var lImage = new Image2d())
                {
                    lImage.InitializeFrom(input, Image2dInitializeModes.Fast);

                    // the x-direction smoothing will only use vertical borders
                    var borderY = input.Border;
                    // Zeroing left and right keeps only the vertical border. The horizontal pass
                    // therefore also fills the rows that the vertical pass will read later.
                    borderY.right = borderY.left = 0;
                    lImage.InflateSize(borderY);
                    input.InflateSize(borderY);

                    // smooth the image with the FIR Gauss (x and y difference very small)
                    currentBorder = lImage.Border;
                    // While currentBorder holds lImage's border, GetBorder2d returns that border
                    // instead of computing one.
                    using (new ImageDataLock(input, lImage))
                    {
                        // for the x-direction we can directly set the output image because the operation overwrites
                        // the whole real data size
                        RunKernelX(input.Data, lImage.Data, new KernelFloatSeparable(FIRGaussKernel), kernel);
                    }

                    // set the input again to original size but let lImage at expansion because second convolution in two passes 
                    input.DeflateSize(borderY);
                    // lImage shrinks back to its border while its data is kept. currentBorder is
                    // then updated to match for the vertical pass, which runs in place on lImage.
                    lImage.DeflateSize(borderY);
                    currentBorder = lImage.Border;
                    using (new ImageDataLock(lImage))
                        RunKernelY(lImage.Data, new KernelFloatSeparable(FIRGaussKernel), kernel);

                    // Cleared so that later border requests are computed again.
                    currentBorder = Image2dBorder.Empty;

                    // deflate everything to normal size
                    lImage.DeflateSize(gapBorder);
                    // Both images return to the size they had before the gap inflation.
                    input.DeflateSize(gapBorder);

                    // copy foreground with pieces of the original image and return that one
                    outputImage =
                        ChangeBorder(lImage, new Image2dBorder(1, BorderMode.Reflect));
                }

                // return smoothed result
                return outputImage;
            }

            // return input because no noise smoothing needed
            return input;
        }

        /// <summary>
        /// Changes the images border.
        /// </summary>
        /// <param name="image">The image to change the border of.</param>
        /// <param name="border">The border to set for the image.</param>
        /// <returns>A new image</returns>
        private Image2d ChangeBorder(Image2d image, Image2dBorder border)
        {
            // create a dummy image
            var outputImage = new Image2d(0,0,image.PixelType,border);

            // inflate the source to the correct border to copy the same data than the output would have
            image.InflateSize(border);
            // The source is inflated by the border first, so the new image is initialized over the
            // source plus that ring. Deflating afterwards turns the ring into outputImage's
            // border.
            outputImage.InitializeFrom(image, Image2dInitializeModes.Reset);
            outputImage.DeflateSize(border);

            // actually filling of the not maintained border elements. Real estate and border could be
            // in conflict because this method fills only the real estate data not the not maintained
            // border and thus multiple instances can be generated by using the same image in different
            // border sizes.
            FillBorder(outputImage);

            // return the new image
            return outputImage;
        }

        /// <summary>
        /// Fills the border of the passed image.
        /// </summary>
        /// <param name="image">The image to fill the border around.</param>
        private void FillBorder(Image2d image)
        {
            // The border is first adjusted against the tile's input rectangle and the bounding
            // rectangle before the fill area is built.
            var border = FillBorders.StripBorder(image.Border, TileContext.InputRect, TileContext.InputBoundingRect);
            border = FillBorders.GetModifiedBorder(border, TileContext.InputRect, TileContext.InputBoundingRect);
            // rect is the tile's input rectangle grown by the border on every side. An input rect
            // at (100, 200), sized 50 x 60, with a one-pixel border becomes (99, 199), sized 52 x
            // 62.
            var rect = new Int32Rect(
                TileContext.InputRect.X - border.left,
                TileContext.InputRect.Y - border.top,
                TileContext.InputRect.Width + border.TotalWidth,
                TileContext.InputRect.Height + border.TotalHeight);
            using (new ImageDataLock(image))
                FillBorders.Execute(image.Data, rect, TileContext.InputBoundingRect);
        }

        /// <summary>
        /// Creates a normalized FIR kernel with the gauss formula applied.
        /// </summary>
        /// <param name="kernelSize">Size of the kernel.</param>
        /// <param name="sigma">The standard deviation for the gauss.</param>
        /// <returns>The new gauss kernel as float array.</returns>
        private float[] MakeGaussFIRKernel(int kernelSize, double sigma)
        {
            var kernel = new float[kernelSize];

            // build FIR kernel
            float sum = 0.0f;
            // From here on sigma holds the variance, so the exponent below is -x² / (2σ²).
            sigma *= sigma;
            // x counts down from kernelSize / 2, which centres the kernel: size 5 gives x = 2, 1,
            // 0, -1, -2.
            for (int i = 0, x = kernelSize / 2; i < kernelSize; ++i, --x)
            {
                // With sigma 1 and size 5, the raw weights are about 0.135, 0.607, 1, 0.607 and
                // 0.135, summing to 2.484. After normalization the centre weight is about 0.403.
                var value = Math.Exp(-x * x / (2.0 * sigma));
                sum += (kernel[i] = (float) value);
            }

            // normalize so that kernel sums up to one
            for (long i = 0; i < kernelSize; ++i)
                kernel[i] /= sum;

            // The weights sum to one, so smoothing keeps the mean gray level.
            return kernel;
        }
    }
}
