/*
 * Wraps a sigma filter as an image processing function with per-channel sigma and kernel sizes. It
 * runs either as one pass over the full kernel or, when IsSeparated is set, as one pass per axis.
 * PreExecuteOverride fixes the pass count, and ExecuteCore repeats the base pipeline once per
 * pass, switching tile modes to follow the axis. The pass field steers the accessor overrides, so
 * later passes read the output written by the previous one. It also sets the primitive's
 * Dimension, making each pass a one-axis filter. Progress weights are split across passes so the
 * composer reports one continuous run.
 */
using System;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Defines a sigma image processing function.
    /// </summary>
    [PreviewProvider(typeof(ImagePyramidPreviewProvider))]
    [Function("Sigma", "Performs a sigma filter.")]
    public class Sigma : MultiDimensionalIPFunction1In1Out
    {
        #region Fields

        // reset in ExecuteCore
        private FunctionComposer composer;
        /// <summary>
        /// Index of the pass being executed. The accessor overrides and Execute2d/Execute3d read it
        /// while the base pipeline runs.
        /// </summary>
        private int pass;
        /// <summary>
        /// Pass count set in PreExecuteOverride. ExecuteCore's loop runs exactly this many times,
        /// so nothing is processed if it is still 0.
        /// </summary>
        private int nPasses;
        /// <summary>
        /// Progress share per accessor collection, including the division by the pass count.
        /// </summary>
        private double globalWeights;

        #endregion

        /// <summary>
        /// Initializes a new instance of <see cref="Sigma"/>.
        /// </summary>
        public Sigma()
        {
            // Only Sigma2d is constructed with this flag; Sigma3d is built without it.
            UseCPP = true;
            IsSeparated = false;
            TileMode = Image2dTileMode.Recommended;
            BlockMode = Image3dTileMode.Recommended;

            // The separated mode is registered as an initially hidden property, with the current
            // default (false) as its value.
            Metadata.Add(new FunctionPropertyMetadata("IsSeparated", IsSeparated) { ShowAll = ShowAllMode.HiddenInitial });
            // The default sigma is 2.5. UpdateSigmaValueMetadata replaces the maximum and step
            // according to the input's pixel type.
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("SigmaValue", new RangeMetadata(1, 128, 1), 2.5, ShowAllMode.Perpetual));
            // Maxima of the kernel-size ranges are overwritten by UpdateKernelSizeMetadata once an
            // input exists.
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("KernelSize", new RangeMetadata(3, 255, 2), 3, ShowAllMode.Perpetual));
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("KernelSizeX", new RangeMetadata(1, 255, 2), 3, ShowAllMode.Perpetual));
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("KernelSizeY", new RangeMetadata(1, 255, 2), 3, ShowAllMode.Perpetual));
            MetadataAdd3rd("KernelSize3rd", new RangeMetadata(1, 255, 2), 3, true);
            Metadata["KernelSizeX"].ShowAll = ShowAllMode.HiddenPerpetual;
            Metadata["KernelSizeY"].ShowAll = ShowAllMode.HiddenPerpetual;
            Metadata["KernelSize3rd"].ShowAll = ShowAllMode.HiddenPerpetual;
            Metadata["KernelSize"].ShowAll = ShowAllMode.Initial;

            // Default split for ExecuteImageAccessorArray; a region of interest forces Tile
            // instead.
            ImageAccessorSplitMode = ImageSubsetSplitMode.SlicePane;
        }

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether to use the C++ implementation of the sigma filter.
        /// </summary>
        public bool UseCPP { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the grayscale image is separated into parts for filtering.
        /// </summary>
        [FunctionProperty]
        public bool IsSeparated { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the sigma value used in the filter.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public double SigmaValue
        {
            get { return (double)GetCurrentChannelParameterValue("SigmaValue"); }
            set { SetCurrentChannelParameterValue("SigmaValue", value); }
        }

        /// <summary>
        /// Gets or sets size of the kernel.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public int KernelSize
        {
            // The combined size has no storage of its own and reports the X size.
            get { return (int)GetCurrentChannelParameterValue("KernelSizeX"); }
            set
            {
                SetCurrentChannelParameterValue("KernelSizeX", value);
                SetCurrentChannelParameterValue("KernelSizeY", value);
                // Without a third dimension the third size is not written and keeps its old value.
                if (Dimension3rd != ThirdProcessingDimension.NotApplicable)
                {
                    SetCurrentChannelParameterValue("KernelSize3rd", value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the size of the kernel in the X direction.
        /// </summary>
        [ScalesWith(ImageDimension.X)]
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public int KernelSizeX
        {
            get { return (int)GetCurrentChannelParameterValue("KernelSizeX"); }
            set { SetCurrentChannelParameterValue("KernelSizeX", value); }
        }

        /// <summary>
        /// Gets or sets the size of the kernel in the Y direction.
        /// </summary>
        [ScalesWith(ImageDimension.Y)]
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public int KernelSizeY
        {
            get { return (int)GetCurrentChannelParameterValue("KernelSizeY"); }
            set { SetCurrentChannelParameterValue("KernelSizeY", value); }
        }

        /// <summary>
        /// Gets or sets the size of the kernel in the third direction.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public int KernelSize3rd
        {
            get { return (int)GetCurrentChannelParameterValue("KernelSize3rd"); }
            set { SetCurrentChannelParameterValue("KernelSize3rd", value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Updates the function metadata.
        /// </summary>
        public override void UpdateMetadata()
        {
            base.UpdateMetadata();

            UpdateKernelSizeMetadata();
            // Sigma limits depend on the input pixel type, so they are refreshed together with the
            // kernel limits.
            UpdateSigmaValueMetadata();
        }

        /// <summary>
        /// Indicates whether the function has multi-channel properties.
        /// </summary>
        /// <returns></returns>
        public override bool HasMultiChannelPropertiesOverride()
        {
            return true;
        }

        /// <summary>
        /// Gets the progress information.
        /// </summary>
        /// <returns>
        /// The progress information.
        /// </returns>
        public override ProgressInfo GetProgressInfo()
        {
            // A single read keeps the null check and the call on the same reference while
            // ExecuteCore may clear the field.
            var composer = this.composer;
            var info = base.GetProgressInfo();
            return composer != null ? composer.GetProgressInfo(info) : info;
        }

        #region IImageProcessingFunction Member

        protected override void PreExecuteOverride()
        {
            base.PreExecuteOverride();

            pass = 0;
            // The nested conditional gives 3 passes for separated multidimensional input, 2 for
            // separated 2D input, and 1 when not separated.
            nPasses = IsSeparated ? IsMultiDimensional ? 3 : 2 : 1;
        }


        /// <summary>
        /// Gets the input image accessor collections.
        /// </summary>
        /// <param name="splitMode">the split mode.</param>
        /// <returns>The arrays of input image accessors.</returns>
        protected override ImageAccessorCollection[] GetInputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
        {
            // The split mode argument is ignored and subsets are always tiled.
            return base.GetInputSubsetImageAccessors(ImageSubsetSplitMode.Tile);
        }

        /// <summary>
        /// Gets the output image accessor collections.
        /// </summary>
        /// <param name="splitMode">the split mode.</param>
        /// <returns>The arrays of output image accessors.</returns>
        protected override ImageAccessorCollection[] GetOutputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
        {
            return base.GetOutputSubsetImageAccessors(ImageSubsetSplitMode.Tile);
        }

        /// <summary>
        /// Executes the specific image processing Core.
        /// </summary>
        protected override void ExecuteCore()
        {
            // The composer must exist before any pass because Executer dereferences it. It is kept
            // across all passes so progress accumulates over the whole run.
            composer = new FunctionComposer(this);
            try
            {
                pass = 0;
                while (pass < nPasses)
                {
                    // Tile modes only change when tiling is used. Separated passes get tiles that
                    // follow the filtered axis: RowSeperable for pass 0, ColumnSeperable for pass
                    // 1 and, in 3D, BladleSeperable for pass 2.
                    if (UseTiling)
                    {
                        TileMode = !IsSeparated ? Image2dTileMode.Recommended :
                            pass == 0 ? Image2dTileMode.RowSeperable : Image2dTileMode.ColumnSeperable;
                        BlockMode = !IsSeparated ? Image3dTileMode.Recommended :
                            pass == 0 ? Image3dTileMode.RowSeperable : pass == 1 ? Image3dTileMode.ColumnSeperable : Image3dTileMode.BladleSeperable;
                    }

                    // Each iteration is a complete run of the base pipeline. pass is advanced only
                    // after it returns, so all callbacks during the run see the same pass index.
                    base.ExecuteCore();
                    ++pass;
                }
            }
            finally
            {
                // Resetting pass here means a later run, or an exception part-way, does not leave
                // later passes reading the output as input.
                composer = null;
                pass = 0;
            }
        }

        /// <summary>
        /// Performs work on image accessor arrays.
        /// </summary>
        /// <param name="inputImageAccessorArray">The input image accessor array.</param>
        /// <param name="outputImageAccessorArray">The output image accessor array.</param>
        protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            var splitMode = RoiBounds != null ? ImageSubsetSplitMode.Tile : ImageAccessorSplitMode;
            // Example: nPasses 3, TotalLoopCount 1 and SlicePane with SizeM 4 give 1/(3*1*4) =
            // 1/12 per collection, so three passes add up to one run.
            globalWeights = 1.0 / (nPasses * TotalLoopCount * (splitMode == ImageSubsetSplitMode.SlicePane ? inputImageAccessorArray[0].Bounds.SizeM : 1));
            var inCollections = inputImageAccessorArray[0].GetImageAccessorCollection(splitMode, ProcessingDimension);
            var outCollections = outputImageAccessorArray[0].GetImageAccessorCollection(splitMode, ProcessingDimension);
            // Executer routes each collection pair through the composer with this weight.
            ImageExtensions.ExecuteImageAccessorCollection(inCollections, outCollections, Executer);
        }

        protected override void ExecuteImageAccessor2d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
        {
            // Only the first pass reads the original input. Later passes read the output and
            // filter it in place. Example for separated 2D: pass 0 filters along X from input into
            // output, then pass 1 filters along Y from that output into itself.
            var inputAccessor = pass == 0 ? inputImageAccessor : outputImageAccessor;
            base.ExecuteImageAccessor2d(inputAccessor, outputImageAccessor);
        }

        protected override void ExecuteImageAccessor3d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
        {
            // Same input choice as in 2D, so each axis pass of a 3D run builds on the previous
            // axis's result.
            var inputAccessor = pass == 0 ? inputImageAccessor : outputImageAccessor;
            base.ExecuteImageAccessor3d(inputAccessor, outputImageAccessor);
        }

        /// <summary>
        /// Performs operations on 2d images.
        /// </summary>
        /// <param name="input">The input 2d image.</param>
        /// <param name="output">The output 2d image.</param>
        /// <param name="tileContext">The Tile context.</param>
        protected override void Execute2d(Image2d input, Image2d output, TileContext tileContext)
        {
            // The output takes its layout from the input before the primitive writes into it.
            output.InitializeFrom(input);

            var primitive2d = Get2dPrimitive();
            // A single pass filters over XY at once. Otherwise pass 0 filters along X and every
            // later pass along Y.
            primitive2d.Dimension = nPasses == 1 ? ProcessingDimensions.XY :
                pass == 0 ? ProcessingDimensions.X : ProcessingDimensions.Y;
            // The execute site is attached only for this call and detached after it.
            primitive2d.ExecuteSite = ExecuteSite;
            primitive2d.Execute(input, output);
            primitive2d.ExecuteSite = null;
        }

        /// <summary>
        /// Performs operations on 3d images.
        /// </summary>
        /// <param name="input">The input 3d image.</param>
        /// <param name="output">The output 3d image.</param>
        /// <param name="blockContext">The block context.</param>
        protected override void Execute3d(Image3d input, Image3d output, BlockContext blockContext)
        {
            output.InitializeFrom(input);

            var primitive3d = Get3dPrimitive();
            // A single pass uses the full XYZ kernel; separated passes use X, Y and Z for passes
            // 0, 1 and 2.
            primitive3d.Dimension = nPasses == 1 ? ProcessingDimensions.XYZ :
                pass == 0 ? ProcessingDimensions.X : pass == 1 ? ProcessingDimensions.Y : ProcessingDimensions.Z;
            primitive3d.ExecuteSite = ExecuteSite;
            primitive3d.Execute(input, output);
            primitive3d.ExecuteSite = null;
        }

        #region Helpers

        /// <summary>
        /// Gets the image processing primitive based on ImageDimensions.
        /// </summary>
        /// <returns>The image processing primitive.</returns>
        protected override ImageProcessingPrimitive GetPrimitive()
        {
            // The flag also decides which primitive Execute3d versus Execute2d builds.
            if (IsMultiDimensional) { return Get3dPrimitive();}
            return Get2dPrimitive();
        }

        /// <summary>
        /// Gets the 2d primitive.
        /// </summary>
        /// <returns></returns>
        private Sigma2d Get2dPrimitive()
        {
            var imageAccessorC = CurrentImageAccessor;
            // Without a current accessor the bounds are null and the configured kernel sizes are
            // used unclamped.
            var bounds = imageAccessorC != null ? ImageExtensions.GetCorrectBounds(imageAccessorC, true, true) : null;

            // Each axis size is capped at the tile extent. Example: a tile 2 pixels high with
            // KernelSizeY 5 gives KernelSizeY 2.
            var primitive2d = new Sigma2d(UseCPP)
                {
                    SigmaValue = SigmaValue,
                    KernelSizeX = bounds != null ? Math.Min(bounds.SizeX, this.KernelSizeX) : this.KernelSizeX,
                    KernelSizeY = bounds != null ? Math.Min(bounds.SizeY, this.KernelSizeY) : this.KernelSizeY
                };
            return primitive2d;
        }

        /// <summary>
        /// Gets the 3d primitive.
        /// </summary>
        /// <returns></returns>
        private Sigma3d Get3dPrimitive()
        {
            var imageAccessorC = CurrentImageAccessor;
            var bounds = imageAccessorC != null ? ImageExtensions.GetCorrectBounds(imageAccessorC, true, true) : null;

            var primitive3d = new Sigma3d
                {
                    SigmaValue = SigmaValue,
                    KernelSizeX = bounds != null ? Math.Min(bounds.SizeX, this.KernelSizeX) : this.KernelSizeX,
                    KernelSizeY = bounds != null ? Math.Min(bounds.SizeY, this.KernelSizeY) : this.KernelSizeY,
                    KernelSizeZ = bounds != null ? Math.Min(bounds.GetSize(UsedImageDimension), KernelSize3rd) : KernelSize3rd
                };
            return primitive3d;
        }

        private void Executer(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // base.ExecuteImageAccessorArray is called, not this class's override, so the
            // collection split is not repeated inside each collection.
            composer.ExecuteDelegateFunction(base.ExecuteImageAccessorArray, inputImageAccessorArray, outputImageAccessorArray, globalWeights);
        }
        #endregion

        #region UI/Metadata

        /// <summary>
        /// Updates Sigma value of the metadata.
        /// </summary>
        private void UpdateSigmaValueMetadata()
        {
            var sigmaInfo = Metadata.GetValueMetadata<RangeMetadata>("SigmaValue");
            // Integer pixel types step sigma by whole units and allow up to half the type's
            // maximum value. Example: if GetMaxValue returns 255, the maximum is 127.5.
            if (Input != null && PixelHelper.GetIsInteger(Input.PixelType))
            {
                sigmaInfo.SmallChange = 1;
                sigmaInfo.Maximum = PixelHelper.GetMaxValue(Input.PixelType) / 2.0;
            }
            else
            {
                // Non-integer types and the no-input case share this finer step and a fixed large
                // ceiling.
                sigmaInfo.SmallChange = 0.1;
                sigmaInfo.Maximum = 100000;
            }
        }

        /// <summary>
        /// Updates sizes of the metadata.
        /// </summary>
        private void UpdateKernelSizeMetadata()
        {
            // With no input the kernel maxima keep their previous values.
            if (Input != null)
            {
                SubsetBounds bounds = Input.Bounds.Clone();
                Metadata.GetValueMetadata<RangeMetadata>("KernelSizeX").Maximum = bounds.SizeX;
                Metadata.GetValueMetadata<RangeMetadata>("KernelSizeY").Maximum = bounds.SizeY;
                Metadata.GetValueMetadata<RangeMetadata>("KernelSize3rd").Maximum = bounds.GetSize(UsedImageDimension);

                // KernelSize drives every axis, so it is capped by the smallest extent. Example:
                // 512 x 256 with 40 along the used dimension gives 40. The third extent counts
                // only when UsedImageDimension is non-zero.
                int maxSize = Math.Min(bounds.SizeX, bounds.SizeY);
                if (UsedImageDimension != 0)
                {
                    maxSize = Math.Min(maxSize, bounds.GetSize(UsedImageDimension));
                }
                Metadata.GetValueMetadata<RangeMetadata>("KernelSize").Maximum = maxSize;
            }
        }
        #endregion
        #endregion
        #endregion
    }
}
