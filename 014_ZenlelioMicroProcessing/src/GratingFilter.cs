/*
 * Suppresses the narrow frequency components left by a grating by filtering each 2D frame in the
 * Fourier domain through a GratingFilter2d primitive. The settings are rotation, period, filter
 * size and which components to filter. The filter array is built for padded, FFT-friendly bounds
 * that are cached per frame size and reset when FilterSize changes. Every step that needs the
 * primitive builds a new GratingFilter2d from the current margin, tiling dimension, processing
 * kind and filter array, so those fields must be set before tiles run. During ExecuteCore a
 * FunctionComposer is held, and GetProgressInfo passes its progress through that composer.
 */
using System;
using System.Linq;
using CyriTix;
using System.Windows;
using Zenlelio.Micro.Processing.Primitives;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// This function provides effectively a bandstop to suppress residual single frequency components.
    /// </summary>
    [Micro.Reflection.Function("GratingFilter", Description = 
        "This function provides effectively a bandstop to suppress residual single frequency components.")]
    public class GratingFilter : ImageProcessingFunction1In1Out
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GratingFilter"/> class.
        /// </summary>
        public GratingFilter()
            : base()
        {
            ImageAccessorSplitMode = ImageSubsetSplitMode.ResolutionValue;

            // The function may write its result into the input buffer instead of a separate
            // output.
            CanProcessInplace = true;

            // FilterComponents gets metadata without a range. The numeric properties get ranges
            // with step sizes; for example, rotation runs from -90 to 90 in steps of 0.1.
            Metadata.Add(new FunctionPropertyMetadata("FilterComponents"));
            Metadata.Add(new FunctionPropertyMetadata("GratingRotation", new RangeMetadata(-90, 90, 0.1), 0.0));
            Metadata.Add(new FunctionPropertyMetadata("GratingPeriod", new RangeMetadata(10, 100, 0.001), 16.0));
            Metadata.Add(new FunctionPropertyMetadata("FilterSize", new RangeMetadata(0, 50, 0.1), 20.0));

            FilterComponents = FourierFilterComponents.Y;
            GratingRotation = 0.0;
            GratingPeriod = 22.0;
            // The backing field is set directly, so construction does not go through the setter's
            // cache reset.
            filterSize = 20.0;
        }


        /// <summary>
        /// Gets and sets the <see cref="FilterComponents"/> property.
        /// </summary>
        [FunctionProperty]
        public FourierFilterComponents FilterComponents { get; set; }

        /// <summary>
        /// Gets and sets the <see cref="GratingRotation"/> property.
        /// </summary>
        [FunctionProperty]
        public double GratingRotation { get; set;}

        /// <summary>
        /// Gets and sets the <see cref="GratingPeriod"/> property.
        /// </summary>
        [FunctionProperty]
        public double GratingPeriod { get; set; }


        /// <summary>
        /// Gets and sets the <see cref="FilterSize"/> property.
        /// </summary>
        [FunctionProperty]
        public double FilterSize 
        {
            get
            {
                return filterSize;
            }
            set
            {
                // Only a real change resets the cache. Both cached bounds are cleared because
                // GetAdaptedBounds recomputes only when lastSubsetBounds is null or differs, and
                // the padding it computes depends on the filter size.
                if (filterSize != value)
                {
                    filterSize = value;
                    // must delete to force recalculation
                    cachedAdaptedBounds = null;
                    lastSubsetBounds = null;
                }
            }
        }


        /// <summary>
        /// Check that the specified pixel type can be handled.
        /// </summary>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <returns><code>true</code> if the given pixel type can be handled, <code>false</code> otherwise.</returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // A temporary primitive is built just to answer this, so the supported types are
            // exactly those of GratingFilter2d.
            return Get2dPrimitive().SupportsInputPixelType(pixelType);
        }

        /// <summary>
        /// Overwritten function, that is aware of active <see cref="Zenlelio.Micro.Processing.ImageProcessingFunction.FunctionComposer"/> instance,
        /// that is executed before calling default base class function.
        /// </summary>
        /// <returns></returns>
        public override ProgressInfo GetProgressInfo()
        {
            // The field is read once into a local, so the null check and the call use the same
            // instance even if ExecuteCore clears the field in between.
            FunctionComposer c = this.composer;
            ProgressInfo baseInfo = base.GetProgressInfo();
            if (c != null)
            {
                return c.GetProgressInfo(baseInfo);
            }
            return baseInfo;
        }

        protected override void PreExecuteOverride()
        {
            base.ProcessingDimension = ImageDimension.None;

            base.PreExecuteOverride();
        }


        /// <summary>
        /// Execute the function (either in the same thread as the caller, or in parallel together with a finishing callback, or asynchronously).
        /// </summary>
        protected override void ExecuteCore()
        {
            // The composer exists only for this run. The finally block clears it even when an
            // exception occurs, so GetProgressInfo falls back to the base info afterwards.
            this.composer = new FunctionComposer(this);

            try
            {
                base.ExecuteCore();
            }
            finally
            {
                this.composer = null;
            }
        }


        /// <summary>
        /// Retrieves the function subset image accessors.
        /// </summary>
        /// <param name="splitMode">The split mode.</param>
        /// <returns>
        /// <see cref="CyriTix.ImageAccessorCollection"/>.
        /// </returns>
        protected override ImageAccessorCollection[] GetInputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
        {
            // The requested split mode is ignored here and in the output override: inputs and
            // outputs are always split naturally.
            return base.GetInputSubsetImageAccessors(ImageSubsetSplitMode.Natural);
        }

        /// <summary>
        /// Retrieves the function subset image accessors.
        /// </summary>
        /// <param name="splitMode">The split mode.</param>
        /// <returns>
        /// <see cref="CyriTix.ImageAccessorCollection"/>
        /// </returns>
        protected override ImageAccessorCollection[] GetOutputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
        {
            return base.GetOutputSubsetImageAccessors(ImageSubsetSplitMode.Natural);
        }

        /// <summary>
        /// pre-execute on each inputTile / outputTile combination
        /// </summary>
        /// <exception cref="System.OutOfMemoryException">Thrown if not enough memory can be allocated for planning FFTW transform.</exception>
        protected override void PreExecute2d(TileContext tileContext)
        {
            // The primitive adjusts the tile context first, so the base pre-execution works with
            // the primitive's version of it.
            Get2dPrimitive().TransformTileContext(tileContext);

            base.PreExecute2d(tileContext);
        }

        /// <summary>
        /// Override to implement the actual 2d image processing.
        /// </summary>
        /// <param name="inputs2d">The 2d input array.</param>
        /// <param name="outputs2d">The 2d output array.</param>
        /// <exception cref="System.OutOfMemoryException">Thrown if not enough memory can be allocated for performing FFTW transform.</exception>
        protected override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
        {
            var primitive = Get2dPrimitive();

            // The output tile takes its size from the tile context's output rectangle, gets the
            // primitive's output margin and uses the pixel type held in currentPixelType.
            outputs2d[0].Initialize(tileContext.OutputRect.Width, tileContext.OutputRect.Height, this.currentPixelType, primitive.OutputMargin);

            // The tile context and ExecuteSite are attached only for this call. The primitive is
            // local, so none of this setup outlives Execute2d.
            primitive.TileContext = tileContext;
            primitive.ExecuteSite = this.ExecuteSite;
            primitive.Execute(inputs2d[0], outputs2d[0]);
            primitive.ExecuteSite = null;
        }
        /// <summary>
        /// retrieve the combined reference rectangle for image commonRectangle for image tiles that use different processing grids.
        /// </summary>
        protected override Int32Rect GetTilingReference2d(Int32Rect inputBoundingRectangle, Int32Rect outputBoundingRectangle)
        {
            // For a half-complex forward transform the output grid is the tiling reference; for
            // every other kind the input grid is used.
            if (this.currentProcessingKind == FourierTransformMode.HalfComplexForward)
            {
                return outputBoundingRectangle;
            }
            return inputBoundingRectangle;
        }

        /// <summary>
        /// Gets the border that is applied temporarily.
        /// </summary>
        /// <returns></returns>
        protected override Image2dBorder GetBorder2d()
        {
            return Get2dPrimitive().GetBorder2d();
        }

        /// <summary>
        /// Each call returns a new instance whose settings are read from the fields at call time.
        /// Changes to margin, filterArray or the current* fields therefore affect only primitives
        /// created later.
        /// </summary>
        private GratingFilter2d Get2dPrimitive()
        {
            var margin = this.margin;
            return new GratingFilter2d(margin.BorderSlice)
            {
                ProcessingDimension = ProcessingDimensions.FrameSlice,
                TilingDimension = this.currentTilingDimension,
                ProcessingKind = this.currentProcessingKind,
                Normalization = FTNormalization.ByFrameSize,
                FilterArray = this.filterArray,
                FilterComponents = this.FilterComponents
            };
        }

        /// <summary>
        /// Pads X and Y to the adapted size, splitting the extra evenly and putting the odd pixel
        /// on the far side. Example: width 500 adapted to 540 gives Left 20 and Right 20, while
        /// width 501 gives Left 19 and Right 20. Math.Max keeps every margin non-negative, and the
        /// padding is filled by mirroring.
        /// </summary>
        private void SetMarginsGetFilter(SubsetBounds bounds)
        {
            var adaptedBounds = GetAdaptedBounds(bounds);

            // define margins in order to get FFT-friendly dimensions
            margin.Left = Math.Max(0, (adaptedBounds.SizeX - bounds.SizeX) / 2);
            margin.Right = Math.Max(0, adaptedBounds.SizeX - bounds.SizeX - margin.Left);
            margin.Top = Math.Max(0, (adaptedBounds.SizeY - bounds.SizeY) / 2);
            margin.Bottom = Math.Max(0, adaptedBounds.SizeY - bounds.SizeY - margin.Top);
            margin.Front = Math.Max(0, (adaptedBounds.SizeZ - bounds.SizeZ) / 2);
            margin.Back = Math.Max(0, adaptedBounds.SizeZ - bounds.SizeZ - margin.Front);
            margin.Mode = BorderMode.Reflect;

            // The filter array is computed for the adapted bounds, so it matches the padded frame
            // rather than the original one.
            this.filterArray = GratingFilter2d.GetFilterArray(adaptedBounds, this.GratingRotation, 
                this.filterSize, this.GratingPeriod, this.FilterComponents);
        }

        // in order to get FFT-friendly dimensions, need to adapt bounds before margins are created...
        private SubsetBounds GetAdaptedBounds(SubsetBounds inputBounds)
        {
            // Only the X and Y sizes form the cache key, so frames of equal size reuse the same
            // adapted bounds.
            var requestedBounds = new SubsetBounds(inputBounds.SizeX, inputBounds.SizeY);
            if (this.lastSubsetBounds == null || (!this.lastSubsetBounds.Matches(requestedBounds)))
            {
                this.lastSubsetBounds = requestedBounds.Clone();
                this.cachedAdaptedBounds = requestedBounds.Clone();

                // filterSize indicates the number of pixels where each structure is affected...
                int margin = (int)(Math.Max(0, this.filterSize) + 0.5);

                // The margin is filterSize rounded to nearest, so 20.4 gives 20 and 20.5 gives 21.
                // With 20, a 500×400 frame asks for 540×440 before each side is rounded up to a
                // faster transform length.
                int oversizedWidth = requestedBounds.SizeX + 2 * margin;
                int oversizedHeight = requestedBounds.SizeY + 2 * margin;
                // Width is rounded for a general complex forward transform and height for a
                // half-complex backward transform, so the two may round differently.
                cachedAdaptedBounds.SizeX = FFTHelpers.GetFasterTransformLength(oversizedWidth, FourierTransformMode.GeneralComplexForward);
                cachedAdaptedBounds.SizeY = FFTHelpers.GetFasterTransformLength(oversizedHeight, FourierTransformMode.HalfComplexBackward);
            }

            // The cached instance itself is returned, not a copy, so a caller that changed it
            // would change the cache.
            return this.cachedAdaptedBounds;
        }

        /// <summary>
        /// Holds a value only while ExecuteCore runs; GetProgressInfo reads it.
        /// </summary>
        FunctionComposer composer;
        double globalWeights;

        ProcessingDimensions currentTilingDimension;
        Image3dBorder margin;
        FourierTransformMode currentProcessingKind;
        double filterSize;
        PixelType currentPixelType;
        float[][] filterArray;

        /// <summary>
        /// This pair forms a cache: lastSubsetBounds is the key and cachedAdaptedBounds the padded
        /// result. FilterSize clears both.
        /// </summary>
        SubsetBounds cachedAdaptedBounds;
        SubsetBounds lastSubsetBounds;
    }
}
