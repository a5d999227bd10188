/*
 * Wraps a 2D height-map merge as a tiled image function with three input slots and one Gray32Float
 * output. The base class splits the images into tiles and calls Execute2d for each one. Execute2d
 * creates a new HeightContrastMerging2d for the tile, passes it the stored limits and writes into
 * an output tile sized to that tile's output rectangle. ExecuteImageAccessorArray only picks the
 * 2D or 3D path from the dimensionality of the first valid accessor.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    [Function("HeightContrastMerging", "Merges two height maps with help of contrast map.")]
    public class HeightContrastMerging : ImageProcessingFunction
    {
        private float minimumValue;
        private float maximumValue;

        /// <summary>
        /// Sets up exactly three input slots and one output slot, which the Input, Input2, Input3
        /// and Output properties index by position.
        /// </summary>
        public HeightContrastMerging()
        {
            InputImages.Clear();
            InputImages.Add(new ImageDocument());
            InputImages.Add(new ImageDocument());
            InputImages.Add(new ImageDocument());

            OutputImages.Clear();
            OutputImages.Add(new ImageDocument());

            // The limits stay NaN unless their setters are called, and are passed unchanged to
            // every tile's merger.
            minimumValue = float.NaN;
            maximumValue = float.NaN;

            // Border tiling with an empty border means tiles need no neighbouring pixels and can
            // be computed independently.
            TileMode = Image2dTileMode.BorderTile;
            UseTiling = true;
            
            CanRoiProcessing = true;
        }

        /// <summary>First input image.</summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public IImage Input
        {
            get => InputImages[0];

            set => InputImages[0] = value;
        }

        /// <summary>Second input image.</summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public IImage Input2
        {
            get => InputImages[1];

            set => InputImages[1] = value;
        }

        /// <summary>Third input image.</summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public IImage Input3
        {
            get => InputImages[2];

            set => InputImages[2] = value;
        }

        /// <summary>Output 2d image.</summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public IImage Output
        {
            get => OutputImages[0];

            set => OutputImages[0] = value;
        }

        public float MinimumValue
        {
            set => minimumValue = value;
        }

        public float MaximumValue
        {
            set => maximumValue = value;
        }
        
        /// <summary>
        /// Pixel type support is delegated to a new 2D merger, so both classes accept the same
        /// types.
        /// </summary>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return new HeightContrastMerging2d().SupportsInputPixelType(pixelType);
        }

        protected override Image2dBorder GetBorder2d()
        {
            return Image2dBorder.Empty;
        }

        protected override void InitializeOutputImageDocumentOverride(ImageDocument referenceImageDocument, ImageDocument outputImageDocument)
        {
            // The output is always Gray32Float, whatever the input pixel type, with the reference
            // document's bounds.
            outputImageDocument.Initialize(PixelType.Gray32Float, referenceImageDocument.Bounds);
        }

        protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // With no valid accessor nothing runs, and a dimensionality below 2 also matches
            // neither branch.
            var prototypeImageProcessingSite = FindValidImageAccessor(inputImageAccessorArray, outputImageAccessorArray);
            if (prototypeImageProcessingSite == null)
            {
                return;
            }

            if (prototypeImageProcessingSite.Bounds.Dimensionality > 2)
            {
                ExecuteImageAccessor3dArray(inputImageAccessorArray, outputImageAccessorArray);
            }
            else if (prototypeImageProcessingSite.Bounds.Dimensionality == 2)
            {
                ExecuteImageAccessor2dArray(inputImageAccessorArray, outputImageAccessorArray);
            }
        }

        protected override void ExecuteImageAccessor2dArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            base.ExecuteImageAccessor2dArray(inputImageAccessorArray, outputImageAccessorArray);
        }

        protected override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
        {
            // The output tile is re-created with the size of this tile's output rectangle before
            // the merger writes to it.
            outputs2d[0].Initialize(tileContext.OutputRect.Width, tileContext.OutputRect.Height, PixelType.Gray32Float, Image2dBorder.Empty);

            var render = new HeightContrastMerging2d();
            
            // Progress is reported per tile from the base class's loop index and total.
            ExecuteSite.SetProgress(CurrentLoopIndex, TotalLoopCount, "HeightMap Merging");

            render.MinimumValue = minimumValue;
            render.MaximumValue = maximumValue;

            render.ExecuteSite = ExecuteSite;
            render.Execute(inputs2d[0], inputs2d[1], inputs2d[2], outputs2d[0]);
        }
    }
}
