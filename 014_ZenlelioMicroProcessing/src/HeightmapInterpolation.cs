/*
 * Wraps the HeightmapInterpolation2d primitive as a tiled pipeline function that reads two input
 * images and writes two Float32 output images. The base class dispatches the work by
 * dimensionality and tiles the image. For each 2D tile, Execute2d sizes both outputs to the tile,
 * reports progress, copies BadContrastThreshold into a fresh primitive and runs it. If any tile's
 * primitive reports MorePixelsForInterpolation, a shared flag is set. PreExecuteOverride clears
 * that flag before each run, so the property only describes the most recent execution.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Interpolates inhomogeneous/bad contrasts of a heightmap.
    /// </summary>
    [Function("HeightmapInterpolation",
        "Interpolates pixel in heightmap which have bad contrast.")]
    public class HeightmapInterpolation : ImageProcessingFunction
    {
        public HeightmapInterpolation()
        {
            // Two input slots and two output slots are created here. Input, Input2, Output and
            // Output2 index into them by position, so their count and order must stay in step with
            // those properties.
            InputImages.Clear();
            InputImages.Add(new ImageDocument());
            InputImages.Add(new ImageDocument());
            OutputImages.Clear();
            OutputImages.Add(new ImageDocument());
            OutputImages.Add(new ImageDocument());
            morePixelsForInterpolation = false;

            // Default configuration
            TileMode = Image2dTileMode.GlobalPadding;
            UseTiling = true;
            CanRoiProcessing = true;
        }

        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public IImage Input
        {
            get { return InputImages[0]; }
            set { InputImages[0] = value; }
        }

        [FunctionProperty(FunctionPropertyCategories.InputImage)]
        public IImage Input2
        {
            get { return InputImages[1]; }
            set { InputImages[1] = value; }
        }

        [FunctionProperty(FunctionPropertyCategories.InputImage)]
        public IImage Output
        {
            get { return OutputImages[0]; }
            set { OutputImages[0] = value; }
        }

        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public IImage Output2
        {
            get { return OutputImages[1]; }
            set { OutputImages[1] = value; }
        }

        /// <summary>
        /// Execute2d only ever sets this to true and never back to false, so one tile needing more
        /// pixels is enough for the whole run to report it.
        /// </summary>
        public bool MorePixelsForInterpolation
        {
            get { return morePixelsForInterpolation; }
        }

        private bool morePixelsForInterpolation;

        /// <summary>
        /// Passed unchanged to every tile's primitive in Execute2d; no range check is made here.
        /// </summary>
        public double BadContrastThreshold { get; set; }

        /// <summary>
        /// Determines whether the specified pixelType is supported by the ImageProcessingFunction.
        /// </summary>
        /// <param name="pixelType">A member of the PixelType enumeration.</param>
        /// <returns>
        ///   <c>true</c> if the specified pixel type is supported; otherwise, <c>false</c>.
        /// </returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Pixel-type support is answered by a HeightContrastMerging2d instance, not by the
            // HeightmapInterpolation2d primitive that Execute2d actually runs.
            return new HeightContrastMerging2d().SupportsInputPixelType(pixelType);
        }

        /// <summary>
        /// Returns the maximum border of all supplied conventional processing primitives.
        /// </summary>
        protected override Image2dBorder GetBorder2d()
        {
            // The border comes from a temporary primitive instance, so it always matches what the
            // primitive declares for itself.
            return new HeightmapInterpolation2d().GetBorder2d();
        }

        protected override void PreExecuteOverride()
        {
            // Reset at the start of each run, so a true value left by a previous execution does
            // not carry over.
            morePixelsForInterpolation = false;

            base.PreExecuteOverride();
        }

        protected override void InitializeOutputImageDocumentOverride(ImageDocument referenceImageDocument, ImageDocument outputImageDocument)
        {
            // Every output document is Float32 with the reference document's bounds, whatever the
            // input pixel type.
            outputImageDocument.Initialize(PixelType.Gray32Float, referenceImageDocument.Bounds);
        }

        protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // Stacks with more than two dimensions go to the 3D path and plain images go to the 2D
            // path. If no valid accessor is found, or it has fewer than two dimensions, nothing is
            // processed.
            ImageAccessor sampleImageAccessor = FindValidImageAccessor(inputImageAccessorArray, outputImageAccessorArray);

            if (sampleImageAccessor != null)
            {
                if (sampleImageAccessor.Bounds.Dimensionality > 2)
                {
                    ExecuteImageAccessor3dArray(inputImageAccessorArray, outputImageAccessorArray);
                }
                else if (sampleImageAccessor.Bounds.Dimensionality == 2)
                {
                    ExecuteImageAccessor2dArray(inputImageAccessorArray, outputImageAccessorArray);
                }
            }
        }

        protected override void ExecuteImageAccessor2dArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            base.ExecuteImageAccessor2dArray(inputImageAccessorArray, outputImageAccessorArray);
        }

        protected override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
        {
            // Both output tiles are sized to OutputRect with no border. For example, a 256×256
            // output rect yields two 256×256 Float32 tiles, however much padding the input tiles
            // carry.
            outputs2d[0].Initialize(tileContext.OutputRect.Width, tileContext.OutputRect.Height, PixelType.Gray32Float, Image2dBorder.Empty);
            outputs2d[1].Initialize(tileContext.OutputRect.Width, tileContext.OutputRect.Height, PixelType.Gray32Float, Image2dBorder.Empty);

            // A new primitive per tile keeps per-tile results, such as MorePixelsForInterpolation,
            // separate until they are folded into the shared field below.
            HeightmapInterpolation2d primitive = new HeightmapInterpolation2d();
            ExecuteSite.SetProgress(CurrentLoopIndex, TotalLoopCount, "Interpolation");
            primitive.ExecuteSite = ExecuteSite;            
            primitive.BadContrastThreshold = BadContrastThreshold;
            primitive.Execute(inputs2d[0], inputs2d[1], outputs2d[0], outputs2d[1]);

            // Only true is ever written, so the final value does not depend on the order in which
            // tiles finish.
            if (primitive.MorePixelsForInterpolation)
            {
                morePixelsForInterpolation = true;
            }
        }
    }
}
