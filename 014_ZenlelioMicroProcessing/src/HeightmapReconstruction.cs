/*
 * Wraps HeightmapReconstruction2d as a tiled pipeline function that takes two input images and
 * writes one Float32 output. The base class dispatches by dimensionality and tiles the image. Each
 * Execute2d call sizes the output tile, reports progress and runs a new primitive on the two input
 * tiles. Unlike HeightmapInterpolation, it declares an empty border and sets no threshold on the
 * primitive.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Interpolates inhomogeneous/bad contrasts of a heightmap.
    /// </summary>
    [Function("HeightmapReconstruction",
        "Function for replacing pixels with bad contrast by interpolated pixels from lower resolution image.")]
    public class HeightmapReconstruction : ImageProcessingFunction
    {
        public HeightmapReconstruction()
        {
            // Input and Input2 map to slots 0 and 1, and Execute2d passes them to the primitive in
            // that order, so the slot order must not change.
            InputImages.Clear();
            InputImages.Add(new ImageDocument());
            InputImages.Add(new ImageDocument());
            OutputImages.Clear();
            OutputImages.Add(new ImageDocument());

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

        /// <summary>
        /// Determines whether the specified pixelType is supported by the ImageProcessingFunction.
        /// </summary>
        /// <param name="pixelType">A member of the PixelType enumeration.</param>
        /// <returns>
        ///   <c>true</c> if the specified pixel type is supported; otherwise, <c>false</c>.
        /// </returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Pixel-type support is answered by a HeightContrastMerging2d instance rather than by
            // the HeightmapReconstruction2d primitive that Execute2d runs.
            return new HeightContrastMerging2d().SupportsInputPixelType(pixelType);
        }

        /// <summary>
        /// Returns the maximum border of all supplied conventional processing primitives.
        /// </summary>
        protected override Image2dBorder GetBorder2d()
        {
            // No border is requested, so the tiling adds no surrounding pixels around each tile
            // for this function.
            return Image2dBorder.Empty;
        }

        protected override void InitializeOutputImageDocumentOverride(ImageDocument referenceImageDocument, ImageDocument outputImageDocument)
        {
            // The single output document is always Float32 with the reference document's bounds.
            outputImageDocument.Initialize(PixelType.Gray32Float, referenceImageDocument.Bounds);
        }

        protected override void PostExecuteOverride()
        {
            base.PostExecuteOverride();
        }

        protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // Inputs with more than two dimensions take the 3D path and 2D images take the 2D
            // path. If no valid accessor exists, or it has fewer than two dimensions, the call
            // does nothing.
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
            // The output tile matches OutputRect exactly and has no border. For example, a 512×512
            // rect gives a 512×512 Float32 tile.
            outputs2d[0].Initialize(tileContext.OutputRect.Width, tileContext.OutputRect.Height, PixelType.Gray32Float, Image2dBorder.Empty);
            
            HeightmapReconstruction2d primitive = new HeightmapReconstruction2d();
            // Progress is reported with the base's loop index and total before the primitive runs,
            // and the same site is handed on so the primitive can report through it too.
            ExecuteSite.SetProgress(CurrentLoopIndex, TotalLoopCount, "Reconstruction");
            primitive.ExecuteSite = ExecuteSite;
            // The first input tile is passed first and the second input tile second, followed by
            // the freshly initialized output tile.
            primitive.Execute(inputs2d[0], inputs2d[1], outputs2d[0]);
        }
    }
}
