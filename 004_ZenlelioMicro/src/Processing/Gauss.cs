/*
 * Smooths each channel of an image document with a Gaussian low-pass, using a 2D primitive or, for
 * multidimensional input, a 3D one with its own sigma for the third axis. Without tiling, one call
 * filters all axes at once. With tiling, ExecuteCore runs one pass per axis (rows, then columns,
 * then hyperplanes), setting the tile mode before each pass, and every pass after the first reads
 * the output written by the pass before it. The pass counter is shared state: it selects the input
 * accessor, the tile mode and the primitive's axis. A FunctionComposer exists only during
 * ExecuteCore and weights each subset's progress, so GetProgressInfo can report overall progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro;
using Zenlelio.Micro.Processing.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// It processes all channels of the images in an image document by a Gauss-low-pass.
    /// The two sigma values for the x- and y-direction may scale with the pixel size on X and Y.
    /// </summary>
    [Function("Gauss", @"Noise in the image becomes reduced, the edges of regions are not retained to some extent, local maximums are leveled off and the dynamic range will be reduced.")]
    [PreviewProvider(typeof(ImagePyramidPreviewProvider))]
    public class Gauss : MultiDimensionalIPFunction1In1Out
    {
        #region Private Fields
        /// <summary>
        /// Share of total progress for one subset run in one pass; it is computed in
        /// ExecuteImageAccessorArray and handed to the composer by Executer.
        /// </summary>
        double globalWeights;
        /// <summary>
        /// Set only while ExecuteCore runs and null otherwise, which GetProgressInfo uses to tell
        /// whether a run is in progress.
        /// </summary>
        FunctionComposer composer;
        /// <summary>
        /// Factor from sigma to border width, about 5.336 (π divided by √(0.5·ln 2) ≈ 0.5887); the
        /// border getters use sigma times this factor, divided by 4.
        /// </summary>
        private readonly double sigma2lambda = Math.PI / Math.Sqrt(0.5 * Math.Log(2));
        /// <summary>
        /// Index of the current pass, from 0 to nPasses − 1; it picks the tile mode, the input
        /// accessor and the primitive's axis.
        /// </summary>
        private int pass;
        /// <summary>
        /// Number of per-axis passes, set in PreExecuteOverride from the processing dimension and
        /// from whether tiling is used.
        /// </summary>
        private int nPasses;
        #endregion
        #region Constructors

        /// <summary>
        /// Creates a <see cref="Gauss"/> instance.
        /// </summary>
        public Gauss()
        {
            // Tiling starts out disabled; when tiling is used, ExecuteCore sets the row, column or
            // hyperplane mode before each pass.
            TileMode = Image2dTileMode.Disabled;
            BlockMode = Image3dTileMode.Disabled;
            UseCPP = true;

            const string borderModeGrayscaleNoColor = "@BorderMode_None|None";
            const string borderModeGrayscaleReflect = "@BorderMode_Reflect|Reflect";
            const string borderModeGrayscaleGrayMean = "@BorderMode_GrayMean|GrayMean";

            // The list pairs each BorderMode value with its display text, and None is the default,
            // so no border is added unless a mode is chosen.
            Metadata.Add(new FunctionPropertyMetadata("ExtendedBorderMode", new MetadataListItemCollection(BorderMode.None, borderModeGrayscaleNoColor, BorderMode.Reflect, borderModeGrayscaleReflect, BorderMode.GrayMean, borderModeGrayscaleGrayMean), BorderMode.None, ShowAllMode.ShowAlways));
            // call setter explicitly to trigger default value handling
            ExtendedBorderMode = Metadata["ExtendedBorderMode"].GetDefaultValue<BorderMode>();

            // NB: be sure to not alter the order of properties added to Metadata (the index is persisted in function arguments).

            // add sigma
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("Sigma",
                new RangeMetadata(0.4, 100.0, 0.01),
                1.3,
                ShowAllMode.ShowAlways)
            {
                ShowAll = ShowAllMode.ShowNever
            });

            // add sigmax
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("SigmaX",
                new RangeMetadata(0.4, 100, 0.01),
                1.3,
                ShowAllMode.ShowAlways)
            {
                ShowAll = ShowAllMode.ShowAlways
            });
            // add sigmay
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("SigmaY",
                new RangeMetadata(0.4, 100.0, 0.01),
                1.3,
                ShowAllMode.ShowAlways)
            {
                ShowAll = ShowAllMode.ShowAlways
            });
            // add sigmaz 
            MetadataAdd3rd("Sigma3rd", new RangeMetadata(0.4, 100.0, 0.01), 1.3, true);
            Metadata["Sigma3rd"].ShowAll = ShowAllMode.ShowAlways;

            // Plane splitting applies only when no ROI is set; ExecuteImageAccessorArray switches
            // to All whenever RoiBounds is present.
            ImageAccessorSplitMode = ImageSubsetSplitMode.Plane;
          }

        #endregion

        /// <summary>
        /// Passed to the Gauss2d and Gauss3d constructors in GetPrimitive.
        /// </summary>
        public bool UseCPP { get; set; }

        #region Function Properties

        /// <summary>
        /// Get or sets sigma, used in X and Y.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public double Sigma
        {
            // Reading Sigma returns SigmaX only, so it does not show a SigmaY or Sigma3rd that was
            // set to a different value.
            get { return (double)GetCurrentChannelParameterValue("SigmaX"); }
            set
            {
                SetCurrentChannelParameterValue("SigmaX", value);
                SetCurrentChannelParameterValue("SigmaY", value);
                // When the third dimension is a stack, the shared Sigma leaves the third-axis
                // sigma unchanged; otherwise that sigma follows X and Y.
                if (Dimension3rd != ThirdProcessingDimension.Stack)
                {
                    SetCurrentChannelParameterValue("Sigma3rd", value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the standard deviation of gaussian disribution in the X direction.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        [ScalesWith(ImageDimension.X)]
        public double SigmaX
        {
            get { return (double)GetCurrentChannelParameterValue("SigmaX"); }
            set { SetCurrentChannelParameterValue("SigmaX", value); }
        }

        /// <summary>
        /// Gets or sets the standard deviation of gaussian disribution in the Y direction.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        [ScalesWith(ImageDimension.Y)]
        public double SigmaY
        {
            get { return (double)GetCurrentChannelParameterValue("SigmaY"); }
            set { SetCurrentChannelParameterValue("SigmaY", value); }
        }

        /// <summary>
        /// Gets or sets the standard deviation of gaussian disribution in the Z direction.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public double Sigma3rd
        {
            get { return (double)GetCurrentChannelParameterValue("Sigma3rd"); }
            set { SetCurrentChannelParameterValue("Sigma3rd", value); }
        }

        /// <summary>
        /// Gets or sets the heuristic border mode.
        /// </summary>
        /// <value>The border mode.</value>
        [FunctionProperty]
        public BorderMode ExtendedBorderMode { get; set; }

        #endregion // Function Properties

        #region ImageProcessingFunction Overrides

        /// <summary>
        /// Override to return true in case you can handle multi-channel properties.
        /// </summary>
        /// <returns></returns>
        public override bool HasMultiChannelPropertiesOverride()
        {
            return true;
        }

        /// <summary>
        /// Returns a <see cref="ProgressInfo"/> that contains information about the execution progress of this function.
        /// </summary>
        public override ProgressInfo GetProgressInfo()
        {
            // Read once into a local because ExecuteCore sets the field to null in its finally
            // block; using the local keeps the null check and the call on the same instance.
            FunctionComposer composer = this.composer;
            ProgressInfo progressInfo = base.GetProgressInfo();

            // function curently in execution?
            if (composer != null)
            {
                return composer.GetProgressInfo(progressInfo);
            }
            else
            {
                return progressInfo;
            }
        }

        /// <summary>
        /// Override function must set all properties that must be known before execution begins.
        /// This also includes preparing any needed information when executing the function in tiles or blocks.
        /// This is always called by management code before <see cref="ExecuteCore"/> is called.
        /// </summary>
        protected override void PreExecuteOverride()
        {
            base.PreExecuteOverride();

            pass = 0;

            // A 2D run needs an X pass and a Y pass when tiled, and a run along a third axis (C,
            // H, I, R, T or Z) needs a third pass as well; S and any other value always run in a
            // single pass.
            switch (ProcessingDimension)
            {
                case ImageDimension.D2:
                    nPasses = (UseTiling) ? 2 : 1;
                    break;
                case ImageDimension.C:
                case ImageDimension.H:
                case ImageDimension.I:
                case ImageDimension.R:
                case ImageDimension.T:
                case ImageDimension.Z:
                    nPasses = (UseTiling) ? 3 : 1;
                    break;
                case ImageDimension.S:
                default:
                    nPasses = 1;
                    break;
            }
        }

        /// <summary>
        /// Override to choose whether input image accessors are separated by plane, z or by channel
        /// </summary>
        /// <param name="splitMode"></param>
        /// <returns></returns>
        protected override ImageAccessorCollection[] GetInputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
        {
            // The requested split mode is ignored and all subsets are requested together, because
            // ExecuteImageAccessorArray does its own splitting.
            return base.GetInputSubsetImageAccessors(ImageSubsetSplitMode.All);
        }

        /// <summary>
        /// Override to choose whether output image accessors are separated by plane, z or by channel
        /// </summary>
        /// <param name="splitMode"></param>
        /// <returns></returns>
        protected override ImageAccessorCollection[] GetOutputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
        {
            return base.GetOutputSubsetImageAccessors(ImageSubsetSplitMode.All);
        }
        #endregion
        #region GetBorder Override
        /// <summary>
        /// A border is computed only when a border mode is chosen; with tiling it pads only along
        /// the axis that the current tile mode filters, and without tiling it pads all four sides.
        /// </summary>
        protected override Image2dBorder GetBorder2d()
        {
            BorderMode borderMode = this.ExtendedBorderMode;

            if (borderMode != BorderMode.None)
            {
                // The width is sigma·sigma2lambda/4, rounded to the nearest integer by adding 0.5
                // and truncating, and capped at a quarter of the image size; for example, SigmaX
                // 1.3 gives 1.3·5.336/4 + 0.5 ≈ 2.23, which is 2 pixels on a 512-wide image.
                int borderX = (int)Math.Min(Input.Bounds.SizeX / 4, SigmaX * sigma2lambda / 4 + 0.5);
                int borderY = (int)Math.Min(Input.Bounds.SizeY / 4, SigmaY * sigma2lambda / 4 + 0.5);

                if (UseTiling)
                {
                    switch (TileMode)
                    {
                        case Image2dTileMode.MultipleRows:
                            // Row tiles are filtered along X, so only the left and right sides are
                            // padded; a width that rounds down to 0 falls back to the base border.
                            return borderX > 0 ? new Image2dBorder(borderX, 0, borderX, 0, borderMode) : base.GetBorder2d();
                        case Image2dTileMode.MultipleColumns:
                            return borderY > 0 ? new Image2dBorder(0, borderY, 0, borderY, borderMode) : base.GetBorder2d();
                        default:
                            return base.GetBorder2d();
                    }
                }
                else
                {
                    return new Image2dBorder(borderX, borderY, borderX, borderY, borderMode);
                }
            }
            else
            {
                return base.GetBorder2d();
            }
        }

        /// <summary>
        /// Works like GetBorder2d with a third axis: its cap uses the input size along
        /// ProcessingDimension, and its width comes from Sigma3rd.
        /// </summary>
        protected override Image3dBorder GetBorder3d()
        {
            BorderMode borderMode = this.ExtendedBorderMode;

            if (borderMode != BorderMode.None)
            {
                int borderX = (int)Math.Min(Input.Bounds.SizeX / 4, SigmaX * sigma2lambda / 4 + 0.5);
                int borderY = (int)Math.Min(Input.Bounds.SizeY / 4, SigmaY * sigma2lambda / 4 + 0.5);
                int borderZ = (int)Math.Min(Input.Bounds.GetSize(ProcessingDimension) / 4, Sigma3rd * sigma2lambda / 4 + 0.5);

                if (UseTiling)
                {
                    switch (BlockMode)
                    {
                        case Image3dTileMode.MultipleRows:
                            return borderX > 0 ? new Image3dBorder(borderX, 0, 0, borderX, 0, 0, borderMode) : base.GetBorder3d();
                        case Image3dTileMode.MultipleColumns:
                            return borderY > 0 ? new Image3dBorder(0, borderY, 0, 0, borderY, 0, borderMode) : base.GetBorder3d();
                        case Image3dTileMode.MultipleHyperplanes:
                            // The hyperplane pass filters along the third axis, so only the front
                            // and back are padded.
                            return borderZ > 0 ? new Image3dBorder(0, 0, borderZ, 0, 0, borderZ, borderMode) : base.GetBorder3d();
                        default:
                            return base.GetBorder3d();
                    }
                }
                else
                {
                    return new Image3dBorder(borderX, borderY, borderZ, borderX, borderY, borderZ, borderMode);
                }
            }
            else
            {
                return base.GetBorder3d();
            }
        }
        #endregion
        
        #region Overriden ImageProcessingFunction Members

        /// <summary>
        /// Creates the composer for progress reporting, then runs the base execution once per pass;
        /// the finally block clears the composer and the pass counter even if a pass throws, so
        /// GetProgressInfo falls back to the base value and a later run starts again from pass 0.
        /// </summary>
        protected override void ExecuteCore()
        {
            composer = new FunctionComposer(this);
            try
            {
                pass = 0;

            while (pass < nPasses)
            {
                if (UseTiling)
                {
                    // Both modes are set because 2D runs read TileMode and 3D runs read BlockMode;
                    // pass 0 uses rows and pass 1 columns, while pass 2 (hyperplanes) occurs only
                    // in 3D runs, because a 2D run has at most 2 passes.
                    TileMode = (pass == 0) ? Image2dTileMode.MultipleRows : Image2dTileMode.MultipleColumns;
                    BlockMode = (pass == 0) ? Image3dTileMode.MultipleRows : ((pass == 1) ? Image3dTileMode.MultipleColumns : Image3dTileMode.MultipleHyperplanes);
                }

                    base.ExecuteCore();

                    pass++;
                }
            }
            finally
            {
                composer = null;
                pass = 0;
            }
        }

        /// <summary>
        /// Splits the input and output accessors into matching subsets and sends each pair through
        /// Executer, so the composer can weight their progress.
        /// </summary>
        protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            ImageSubsetSplitMode mode = (RoiBounds != null) ? ImageSubsetSplitMode.All : ImageAccessorSplitMode;

            // Each subset run gets an equal share of total progress across all passes, loop
            // iterations and, in plane mode, all M positions; for example, 2 passes,
            // TotalLoopCount 3 and SizeM 4 give 1/24.
            globalWeights = 1 / (double)(nPasses * TotalLoopCount * (mode == ImageSubsetSplitMode.Plane ? inputImageAccessorArray[0].Bounds.SizeM : 1));

            // Only the first accessor of each array is split.
            ImageAccessorCollection inputImageAccessorCollection = inputImageAccessorArray[0].GetImageAccessorCollection(mode, ProcessingDimension);
            ImageAccessorCollection outputImageAccessorCollection = outputImageAccessorArray[0].GetImageAccessorCollection(mode, ProcessingDimension);

            ImageExtensions.ExecuteImageAccessorCollection(inputImageAccessorCollection, outputImageAccessorCollection, Executer);
        }
        protected override void ExecuteImageAccessor2d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
        {
            // From the second pass on, the output, already filtered along the earlier axes, is
            // read as input, so the passes build up one separable blur.
            ImageAccessor inputAccessor = (pass == 0) ? inputImageAccessor : outputImageAccessor;

            base.ExecuteImageAccessor2d(inputAccessor, outputImageAccessor);
        }

        protected override void ExecuteImageAccessor3d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
        {
            ImageAccessor inputAccessor = (pass == 0) ? inputImageAccessor : outputImageAccessor;

            base.ExecuteImageAccessor3d(inputAccessor, outputImageAccessor);
        }

        protected override void Execute2d(Image2d input, Image2d output, TileContext tileContext)
        {
            Gauss2d primitive = (Gauss2d)GetPrimitive();
            primitive.SigmaX = SigmaX;
            primitive.SigmaY = SigmaY;
            // With tiling, the primitive filters only the axis of the current pass; without
            // tiling, it filters X and Y in a single call.
            primitive.Dimension = UseTiling ? (pass == 0 ? ProcessingDimensions.X : ProcessingDimensions.Y) : ProcessingDimensions.XY;
            primitive.ExecuteSite = ExecuteSite;

            Image2dBorder border = input.Border;

            // With a border, the output takes the input's size, both are enlarged by the border so
            // the primitive sees the padded pixels, and the output is shrunk back so only the
            // original region is kept.
            if (!border.IsEmpty)
            {
                output.InitializeFrom(input, Image2dInitializeModes.Extent);

                input.InflateSize(border);
                output.InflateSize(border);

                primitive.Execute(input, output);

                output.DeflateSize(border);
            }
            else
            {
                primitive.Execute(input, output);
            }

            // Cleared after the run so the primitive no longer refers to the execution site.
            primitive.ExecuteSite = null;
        }


        /// <summary>
        /// 3D counterpart of Execute2d: Sigma3rd becomes the Z sigma, and when tiled, pass 2
        /// filters along Z alone.
        /// </summary>
        protected override void Execute3d(Image3d input, Image3d output, BlockContext blockContext)
        {
            Gauss3d primitive = (Gauss3d)GetPrimitive();
            primitive.SigmaX = SigmaX;
            primitive.SigmaY = SigmaY;
            primitive.SigmaZ = Sigma3rd;
            primitive.Dimension = UseTiling ? (pass == 0 ? ProcessingDimensions.X : (pass == 1 ? ProcessingDimensions.Y : ProcessingDimensions.Z)) : ProcessingDimensions.XYZ;
            primitive.ExecuteSite = ExecuteSite;

            Image3dBorder border = input.Border;

            if (!border.IsEmpty)
            {
                output.InitializeFrom(input, Image3dInitializeModes.Extent);

                input.InflateSize(border);
                output.InflateSize(border);

                primitive.Execute(input, output);

                output.DeflateSize(border);
            }
            else
            {
                primitive.Execute(input, output);
            }

            primitive.ExecuteSite = null;
        }

        protected override ImageProcessingPrimitive GetPrimitive()
        {
            // A new primitive is created on every call; multidimensional input gets Gauss3d, and
            // all other input gets Gauss2d.
            return IsMultiDimensional ? new Gauss3d(UseCPP) : new Gauss2d(UseCPP);
        }
        #endregion

        /// <summary>
        /// Delegate passed to ExecuteImageAccessorCollection; it runs the base
        /// ExecuteImageAccessorArray, not this class's override, under the composer with the weight
        /// from globalWeights.
        /// </summary>
        private void Executer(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            composer.ExecuteDelegateFunction(base.ExecuteImageAccessorArray, inputImageAccessorArray, outputImageAccessorArray, globalWeights);
        }
    }

}
