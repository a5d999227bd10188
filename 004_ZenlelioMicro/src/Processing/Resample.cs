/*
 * Rescales and shifts 2D images or 3D stacks by building an affine matrix from the per-channel
 * scale and shift values and handing it, with the chosen interpolation, to a newly built Affine2d
 * or Affine3d primitive for each tile or block. PreExecuteOverride may switch ForceSizes off for
 * the run and picks the tiling mode. InitializeOutputImageOverride then sizes the output and
 * copies metadata and pixel scaling, Execute2d and Execute3d do the pixel work, and
 * PostExecuteOverride restores ForceSizes, so the pre and post calls belong together. The
 * outputBounds field links these stages: it is set while the output is initialized and read by the
 * matrix builders, which scale about the image centre. With ForceSizes the shifts are ignored and
 * hidden in the UI.
 */
using System;
using System.Windows;

using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;

using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Resample function.
    /// </summary>
    [Function("Resample", "Resamples an image.")]
    public class Resample : MultiDimensionalIPFunction1In1Out
    {
        /// <summary>
        /// Holds the output bounds once InitializeOutputImageOverride or ExecuteImageAccessorArray
        /// has set them; Make2DScaleMat and Make3DScaleMat read it, and while it is null they fall
        /// back to the shift-based matrix even with ForceSizes on.
        /// </summary>
        private SubsetBounds outputBounds;

        /// <summary>
        /// Constructor of the Resample class.
        /// </summary>
        public Resample()
        {
            // Passed into every Affine2d and Affine3d this class builds.
            UseCPP = false;
            // Left as DontCare here; PreExecuteOverride picks the real 2D and 3D tile modes from
            // the interpolation once tiling is known to be used.
            TileMode = Image2dTileMode.DontCare;
            BlockMode = Image3dTileMode.DontCare;
            // In contrast to rotation
            Metadata.Add(new FunctionPropertyMetadata("ForceSizes", "Registration_ForceSizes", null, true, ShowAllMode.ShowNever));
            // Every entry must be registered before the default-value reads below, because those
            // reads look the entries up by name in Metadata.
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("Interpolation", MetadataListItemCollection.ForEnum(typeof(Interpolation), "Interpolation"), Interpolation.Linear, ShowAllMode.Individual));
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("ShiftX", new RangeMetadata(-127, 127, 0.01), 0d, ShowAllMode.Individual));
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("ShiftY", new RangeMetadata(-127, 127, 0.01), 0d, ShowAllMode.Individual));
            MetadataAdd3rd("Shift3rd", new RangeMetadata(-1, +1, 0.01), 0d, true);
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("ScaleX", new RangeMetadata(0.01, 20, 0.001), 1d, ShowAllMode.Individual));
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("ScaleY", new RangeMetadata(0.01, 20, 0.001), 1d, ShowAllMode.Individual));
            MetadataAdd3rd("Scale3rd", new RangeMetadata(0.01, 20, 0.001), 1d, true);
            // Only S is set here and its UI entry hidden; GetOutputBounds and UpdateResampleUI
            // treat S as the plain 2D case.
            Dimension3rd = ThirdProcessingDimension.S;
            Metadata["Dimension3rd"].ShowAll = ShowAllMode.ShowNever;
            // Seeds each per-channel parameter from its registered default, so an untouched
            // function starts as an identity resample: scales 1, shifts 0, linear interpolation.
            Interpolation = Metadata["Interpolation"].GetDefaultValue<Interpolation>();
            ShiftX = Metadata["ShiftX"].GetDefaultValue<double>();
            ShiftY = Metadata["ShiftY"].GetDefaultValue<double>();
            Shift3rd = Metadata["Shift3rd"].GetDefaultValue<double>();
            ScaleX = Metadata["ScaleX"].GetDefaultValue<double>();
            ScaleY = Metadata["ScaleY"].GetDefaultValue<double>();
            Scale3rd = Metadata["Scale3rd"].GetDefaultValue<double>();
            // ForceSizes
            ForceSizes = Metadata["ForceSizes"].GetDefaultValue<bool>();
            // Runs last because it reads ForceSizes and Dimension3rd; Input is still null here, so
            // only the visibility of the shift fields is set.
            UpdateResampleUI();
        }

        #region Properties

        /// <summary>
        /// Gets or sets a value that makes sure that the output image has the same size as the input image.
        /// </summary>
        [FunctionProperty()]
        public bool ForceSizes { get; set; }

        /// <summary>
        /// Gets or sets the interpolation.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public Interpolation Interpolation
        {
            // Stored per channel through the current-channel parameter store, like the scale and
            // shift properties below, so each channel can carry its own value.
            get { return (Interpolation)GetCurrentChannelParameterValue("Interpolation"); }
            set { SetCurrentChannelParameterValue("Interpolation", value); }
        }

        /// <summary>
        /// Gets or sets the x scale.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public double ScaleX
        {
            get { return (double)GetCurrentChannelParameterValue("ScaleX"); }
            set { SetCurrentChannelParameterValue("ScaleX", value); }
        }

        /// <summary>
        /// Gets or sets the y scale.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public double ScaleY
        {
            get { return (double)GetCurrentChannelParameterValue("ScaleY"); }
            set { SetCurrentChannelParameterValue("ScaleY", value); }
        }

        /// <summary>
        /// Gets or sets the 3rd dimension scale.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public double Scale3rd
        {
            get { return (double)GetCurrentChannelParameterValue("Scale3rd"); }
            // Values of zero or below are dropped without notice and the previous value stays,
            // which keeps the 1 / Scale3rd entry in Make3DScaleMat finite.
            set { if (value > 0) SetCurrentChannelParameterValue("Scale3rd", value); }
        }

        /// <summary>
        /// Gets or sets the horizontal shift.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public double ShiftX
        {
            get { return (double)GetCurrentChannelParameterValue("ShiftX"); }
            set { SetCurrentChannelParameterValue("ShiftX", value); }
        }

        /// <summary>
        /// Gets or sets the vertical shift.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public double ShiftY
        {
            get { return (double)GetCurrentChannelParameterValue("ShiftY"); }
            set { SetCurrentChannelParameterValue("ShiftY", value); }
        }

        /// <summary>
        /// Gets or sets the 3rd dimension shift.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public double Shift3rd
        {
            get { return (double)GetCurrentChannelParameterValue("Shift3rd"); }
            set { SetCurrentChannelParameterValue("Shift3rd", value); }
        }

        /// <summary>
        /// Gets or sets the ProcessingSubset. If it is set and covers fully the input image then it is used. Otherwise ProcessingSubset is ignored.
        /// </summary>
        public SubsetInfo ProcessingSubset { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to use the C++ implementation.
        /// </summary>
        protected bool UseCPP { get; set; }

        /// <summary>
        /// Gets or sets the outpount bounds.
        /// </summary>
        protected SubsetBounds OutputBounds
        {
            get { return outputBounds; }
            set { outputBounds = value; }
        }

        #endregion // Properties
        #region Methods

        /// <summary>
        /// Execute the function.
        /// </summary>
        public static void Execute(IImage input, IImage output, double scaleX, double scaleY, double scale3rd, double shiftX, double shiftY, double shift3rd, Interpolation interpolation, bool forceSizes, ThirdProcessingDimension dim3rd)
        {
            // Builds a throwaway instance hidden from the job manager, copies every argument onto
            // it and runs it synchronously.
            Resample function = new Resample();
            function.IsJobmanagerVisible = false;
            function.Input = input;
            function.Output = output;
            function.ScaleX = scaleX;
            function.ScaleY = scaleY;
            function.Scale3rd = scale3rd;
            function.ShiftX = shiftX;
            function.ShiftY = shiftY;
            function.Shift3rd = shift3rd;
            function.Interpolation = interpolation;
            function.ForceSizes = forceSizes;
            function.Dimension3rd = dim3rd;
            function.Execute();
            // A failed run is turned into an exception here, so callers of this static overload
            // never have to inspect LastError themselves.
            if (function.LastError != null)
            {
                ProcessingExceptionHelper.ThrowIfFaulted(typeof(Resample), function);
            }
        }

        /// <summary>
        /// Gets the output bounds.
        /// </summary>
        public SubsetBounds GetOutputBounds(ImageAccessor referenceImageAccessor)
        {
            // With ForceSizes the bounds come from the affine primitive (3D unless Dimension3rd is
            // S); otherwise they are a copy of the reference bounds, so the caller may change them
            // without touching the input.
            if (ForceSizes)
            {
                ImageProcessingPrimitive primitive = (Dimension3rd == ThirdProcessingDimension.S) ? Get2dPrimitive() : Get3dPrimitive();
                return primitive.GetBounds(referenceImageAccessor.Bounds);
            }
            return referenceImageAccessor.Bounds.Clone();
        }

        public override void UpdateMetadata()
        {
            base.UpdateMetadata();
            // Refreshes shift visibility and ranges whenever the base metadata is refreshed, for
            // example after the input changes.
            UpdateResampleUI();
        }

        public override bool HasMultiChannelPropertiesOverride()
        {
            // Reports per-channel properties, matching the per-channel storage used by the scale,
            // shift and interpolation properties.
            return true;
        }

        /// <summary>
        /// Keeps the user's ForceSizes value while PreExecuteOverride may override it for one run;
        /// PostExecuteOverride writes it back.
        /// </summary>
        bool forceSizesOrg;

        /// <summary>
        /// Performes pre-execution at the function level.
        /// </summary>
        protected override void PreExecuteOverride()
        {
            // Saved before any change so PostExecuteOverride can restore it even when the ROI rule
            // below switches ForceSizes off.
            forceSizesOrg = ForceSizes;
            if (RoiBounds != null)
            {
                // With a ROI whose exterior is clamped or left as is, ForceSizes is switched off
                // for this run only.
                if (RoiExterior == RoiExterior.Clamp || RoiExterior == RoiExterior.KeepValues)
                {
                    ForceSizes = false;
                }
            }
            // Called after the ForceSizes change so the base pre-execution already sees the value
            // that applies to this run.
            base.PreExecuteOverride();
            if (UseTiling)
            {
                // Interpolations other than nearest neighbour use Overlap tiles, while nearest
                // neighbour uses LastPixel; the same choice is made for 3D blocks below.
                TileMode = (Interpolation != Interpolation.NearestNeighbour) ? Image2dTileMode.Overlap : Image2dTileMode.LastPixel;
                BlockMode = (Interpolation != Interpolation.NearestNeighbour) ? Image3dTileMode.Overlap : Image3dTileMode.LastPixel;
            }
        }

        /// <summary>
        /// Performes pre-(2D)-execution.
        /// </summary>
        protected override void PreExecute2d(TileContext tileContext)
        {
            base.PreExecute2d(tileContext);
            Get2dPrimitive().TransformTileContext(tileContext);
        }

        /// <summary>
        /// Performes pre-(3D)-execution.
        /// </summary>
        protected override void PreExecute3d(BlockContext blockContext)
        {
            base.PreExecute3d(blockContext);
            Get3dPrimitive().TransformTileContext(blockContext);
        }

        /// <summary>
        /// Initializes output image overrides.
        /// </summary>
        protected override void InitializeOutputImageOverride(Object referenceImage, Object outputImage)
        {
            // Reset first so that only the ImageDocument branch can set a background value;
            // accessors and sub-blocks always leave it null.
            ApplyDataInit = null;
            if (referenceImage is ImageAccessor)
            {
                ImageAccessor referenceImageAccessor = referenceImage as ImageAccessor;
                ImageAccessor outputImageAccessor = (ImageAccessor)outputImage;
                ImageProcessingPrimitive primitive = GetPrimitive();
                // Always computed for accessors, whatever ForceSizes is, and later read by the
                // scale-matrix builders.
                outputBounds = primitive.GetBounds(referenceImageAccessor.Bounds);
                // An accessor's size is fixed, so with ForceSizes a primitive size that differs
                // from the given output cannot be honoured and the call throws.
                if (ForceSizes && !outputBounds.Matches(outputImageAccessor.Bounds, SubsetComparisonMode.Size))
                    throw new ArgumentException("ImageAccessors can not be changed in size!");
                // Pixel scaling is copied, converted by the primitive, only when both accessors
                // have a container; otherwise just the metadata below is merged.
                if (outputImageAccessor.Container != null && referenceImageAccessor.Container != null)
                {
                    outputImageAccessor.Container.Metadata.Scaling = primitive.GetScaling(referenceImageAccessor.Container.Metadata.Scaling);
                }
                outputImageAccessor.Metadata.Merge(referenceImageAccessor.Metadata);
            }
            else if (referenceImage is ImageDocument)
            {
                SkipChannelsOutsideWrappedRegion(referenceImage as ImageDocumentWrapper, outputImage);
                ImageDocument referenceImageDocument = (ImageDocument)referenceImage;
                ImageDocument outputImageDocument = (ImageDocument)outputImage;
                ImageProcessingPrimitive primitive = GetPrimitive();
                SubsetBounds referenceImageBounds = referenceImageDocument.Bounds;
                // Background filling is only set up for a single plain image: multi-scene,
                // multi-block, tiled or uniform documents get null and so no background value.
                ApplyDataInit = referenceImageBounds.IsMultiScene || referenceImageBounds.IsMultiBlock || referenceImageBounds.IsTiles || referenceImageDocument.IsUniform(ProcessingDimension) ? null : referenceImageDocument.GetBackgroundPixel();
                // With ForceSizes the output takes the primitive's bounds; otherwise it copies the
                // reference's metadata and subsets and keeps outputBounds as it was.
                if (ForceSizes)
                {
                    outputBounds = primitive.GetBounds(referenceImageDocument.Bounds);
                    outputImageDocument.InitializeFrom(referenceImageDocument, outputBounds);
                }
                else
                {
                    outputImageDocument.InitializeFrom(referenceImageDocument, ImageInitializeModes.Metadata | ImageInitializeModes.Subsets);
                }
                // Rebuilt because the primitive from above was made before outputBounds changed,
                // and the matrix builders read outputBounds when each primitive is created.
                primitive = GetPrimitive();
                outputImageDocument.SetMetadata(primitive.GetMetadata(referenceImageDocument));
                outputImageDocument.Metadata.Scaling = primitive.GetScaling(referenceImageDocument.Metadata.Scaling);
                outputImageDocument.DocumentSubType = referenceImageDocument.DocumentSubType;
                // Uses another new primitive, so display settings are also derived from the
                // current outputBounds.
                outputImageDocument.Metadata.DisplaySetting = GetPrimitive().GetDisplaySetting(referenceImageDocument);
            }
            else if (referenceImage is ImageSubBlock)
            {
                ImageSubBlock referenceImageSubBlock = (ImageSubBlock)referenceImage;
                ImageSubBlock outputImageSubBlock = (ImageSubBlock)outputImage;
                ImageProcessingPrimitive primitive = GetPrimitive();
                if (ForceSizes)
                {
                    outputBounds = primitive.GetBounds(referenceImageSubBlock.Bounds);
                    outputImageSubBlock.Initialize(referenceImageSubBlock.PixelType, outputBounds);
                }
                else
                {
                    // Without ForceSizes the sub-block keeps the reference's location, size and
                    // pixel type.
                    outputImageSubBlock.InitializeFrom(referenceImageSubBlock, ImageSubBlockInitializeModes.Location | ImageSubBlockInitializeModes.Size | ImageSubBlockInitializeModes.PixelType);
                }
                outputImageSubBlock.Metadata.Merge(referenceImageSubBlock.Metadata);
            }
        }

        protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // When a processing subset is set but does not cover the first input accessor, nothing
            // is processed and the outputs are left as they are.
            if (ProcessingSubset != null && !ProcessingSubset.CoversFully(inputImageAccessorArray[0].Bounds))
                return; // Process multi-scene and multi-block.
            SubsetBounds inputBounds = Input.Bounds;
            if (inputBounds.IsMultiScene || inputBounds.IsMultiBlock)
            {
                // For multi-scene or multi-block input, the bounds of both arrays are corrected
                // first so the output bounds taken next belong to this run.
                inputImageAccessorArray.CorrectBounds(true, true);
                outputImageAccessorArray.CorrectBounds(true, true);
                // A copy, so later bound corrections on the accessor cannot change the bounds the
                // scale matrices use.
                outputBounds = outputImageAccessorArray[0].Bounds.Clone();
            }
            base.ExecuteImageAccessorArray(inputImageAccessorArray, outputImageAccessorArray);
        }

        protected override Int32Rect GetTilingReference2d(Int32Rect inputBoundingRectangle, Int32Rect outputBoundingRectangle)
        {
            // Takes the mean of the two scales, e.g. ScaleX 0.5 and ScaleY 1 give 0.75, which is
            // below 1, so the output rectangle becomes the tiling reference; a mean of 1 or more
            // keeps the base choice.
            double scale = (ScaleX + ScaleY) / 2;
            return (scale >= 1) ? base.GetTilingReference2d(inputBoundingRectangle, outputBoundingRectangle) : outputBoundingRectangle;
        }

        protected override Int32Box GetTilingReference3d(Int32Box inputBoundingBox, Int32Box outputBoundingBox)
        {
            // Same rule for 3D with three scales: 0.5, 1 and 1 give about 0.83, so the output box
            // is the reference.
            double scale = (ScaleX + ScaleY + Scale3rd) / 3;
            return (scale >= 1) ? base.GetTilingReference3d(inputBoundingBox, outputBoundingBox) : outputBoundingBox;
        }

        /// <summary>
        /// Performes post-execution.
        /// </summary>
        protected override void PostExecuteOverride()
        {
            ForceSizes = forceSizesOrg;
            base.PostExecuteOverride();
        }

        /// <summary>
        /// Executes the function in 2d.
        /// </summary>
        protected override void Execute2d(Image2d input, Image2d output, TileContext tileContext)
        {
            // The output is sized to this tile's output rectangle with the input's pixel type
            // before any pixel is written.
            output.Initialize(tileContext.OutputRect.Width, tileContext.OutputRect.Height, input.PixelType);
            // Only nearest-neighbour runs that shrink an axis without ForceSizes start from a
            // zeroed output; see NeedsClearing.
            if (NeedsClearing())
                output.Clear(0);
            Affine2d primitive = Get2dPrimitive();
            // A new primitive is built for every tile, and its matrix is adjusted with this tile's
            // context before it runs.
            primitive.ModifyMatrix(tileContext);
            primitive.ExecuteSite = ExecuteSite;
            primitive.Execute(input, output);
            // Cleared after the run so the primitive keeps no reference to the execution site.
            primitive.ExecuteSite = null;
        }

        /// <summary>
        /// Executes the function in 3d.
        /// </summary>
        protected override void Execute3d(Image3d input, Image3d output, BlockContext blockContext)
        {
            output.Initialize(blockContext.OutputBox.Width, blockContext.OutputBox.Height, blockContext.OutputBox.Depth, input.PixelType);
            if (NeedsClearing())
                output.Clear(0);
            Affine3d primitive = Get3dPrimitive();
            primitive.ModifyMatrix(blockContext);
            primitive.ExecuteSite = ExecuteSite;
            primitive.Execute(input, output);
            primitive.ExecuteSite = null;
        }
        
        /// <summary>
        /// Gets the primitive.
        /// </summary>
        protected override ImageProcessingPrimitive GetPrimitive()
        {
            // Chooses by IsMultiDimensional, while GetOutputBounds chooses by Dimension3rd, so the
            // two may choose differently.
            return (IsMultiDimensional) ? Get3dPrimitive() : Get2dPrimitive();
        }

        #region Helper Methods

        private bool NeedsClearing()
        {
            // Scale3rd counts even for 2D input, so a 2D run with Scale3rd 0.5 and
            // nearest-neighbour interpolation still clears its output.
            return Interpolation == Interpolation.NearestNeighbour && !ForceSizes && (ScaleX < 1 || ScaleY < 1 || Scale3rd < 1);
        }

        private Matrix Make2DScaleMat()
        {
            // A 3 by 4 matrix is used for 2D as well; only the x and y diagonal and translation
            // entries are set here.
            Matrix scaleMat = new Matrix(3, 4, true);
            // Holds the reciprocal scale, e.g. ScaleX 2 stores 0.5 and ScaleX 0.25 stores 4.
            scaleMat[0, 0] = 1 / ScaleX;
            scaleMat[1, 1] = 1 / ScaleY;
            SubsetBounds referenceBounds = (CurrentImageAccessor != null) ? CurrentImageAccessor.Bounds : Input.Bounds;
            // The scaling centre is the middle pixel of the reference bounds, e.g. a width of 100
            // gives (100 - 1) / 2 = 49.5.
            Matrix srcOrigin = (Matrix)new double[,] { { (referenceBounds.SizeX - 1) / 2.0 }, { (referenceBounds.SizeY - 1) / 2.0 } };
            // With ForceSizes and known output bounds, the source centre is mapped onto the output
            // centre and the shifts are ignored, which is why UpdateResampleUI hides them.
            if (ForceSizes && outputBounds != null)
            {
                Matrix dstOrigin = (Matrix)new double[,] { { (outputBounds.SizeX - 1) / 2.0 }, { (outputBounds.SizeY - 1) / 2.0 } };
                return scaleMat.GetOriginTransform(srcOrigin, dstOrigin);
            }
            else // First guess:
            {
                // The shift is divided by the scale, e.g. ShiftX 10 with ScaleX 2 stores -5, and
                // the origin transform uses the source centre on both sides.
                scaleMat[0, 3] = -ShiftX / ScaleX;
                scaleMat[1, 3] = -ShiftY / ScaleY;
                return scaleMat.GetOriginTransform(srcOrigin, srcOrigin);
            }
        }

        private Matrix Make3DScaleMat()
        {
            Matrix scaleMat = new Matrix(3, 4, true);
            scaleMat[0, 0] = 1 / ScaleX;
            scaleMat[1, 1] = 1 / ScaleY;
            // The third axis is the one chosen by UsedImageDimension; its centre and size come
            // from GetSize on that dimension below.
            scaleMat[2, 2] = 1 / Scale3rd;
            SubsetBounds referenceBounds = (CurrentImageAccessor != null) ? CurrentImageAccessor.Bounds : Input.Bounds;
            // Same centring rule as in 2D, extended with the centre along the used third
            // dimension.
            Matrix srcOrigin = (Matrix)new double[,] { { (referenceBounds.SizeX - 1) / 2.0 }, { (referenceBounds.SizeY - 1) / 2.0 }, { (referenceBounds.GetSize(UsedImageDimension) - 1) / 2.0 } };
            if (ForceSizes && outputBounds != null)
            {
                Matrix dstOrigin = (Matrix)new double[,] { { (outputBounds.SizeX - 1) / 2.0 }, { (outputBounds.SizeY - 1) / 2.0 }, { (outputBounds.GetSize(UsedImageDimension) - 1) / 2.0 } };
                return scaleMat.GetOriginTransform(srcOrigin, dstOrigin);
            }
            else // First guess:
            {
                scaleMat[0, 3] = -ShiftX / ScaleX;
                scaleMat[1, 3] = -ShiftY / ScaleY;
                // The third-axis shift follows the same rule as x and y, e.g. Shift3rd 1 with
                // Scale3rd 0.5 stores -2.
                scaleMat[2, 3] = -Shift3rd / Scale3rd;
                return scaleMat.GetOriginTransform(srcOrigin, srcOrigin);
            }
        }

        private Affine2d Get2dPrimitive()
        {
            // Each call returns a new primitive with a matrix built from the current properties
            // and outputBounds, so callers that need updated bounds must call it again.
            Affine2d primitive = new Affine2d(UseCPP);
            primitive.Matrix = (double[,])Make2DScaleMat();
            primitive.Interpolation = Interpolation;
            primitive.SetReference(Input);
            return primitive;
        }

        private Affine3d Get3dPrimitive()
        {
            Affine3d primitive = new Affine3d(UseCPP);
            primitive.Matrix = (double[,])Make3DScaleMat();
            primitive.Interpolation = Interpolation;
            primitive.ThirdDimension = UsedImageDimension;
            // Unlike Affine2d, the 3D primitive also receives the third dimension and the
            // ForceSizes flag that is active for this run.
            primitive.ForceSizes = ForceSizes;
            primitive.SetReference(Input);
            return primitive;
        }

        private void UpdateResampleUI()
        {
            // For Dimension3rd S the third-axis shift is always hidden; x and y shifts, like the
            // third shift in the 3D case, are hidden whenever ForceSizes is on.
            if (Dimension3rd == ThirdProcessingDimension.S)
            {
                Metadata["Shift3rd"].Visibility = Visibility.Collapsed;
                Metadata["ShiftX"].Visibility = ForceSizes ? Visibility.Collapsed : Visibility.Visible;
                Metadata["ShiftY"].Visibility = ForceSizes ? Visibility.Collapsed : Visibility.Visible;
            }
            else
            {
                Metadata["ShiftX"].Visibility = ForceSizes ? Visibility.Collapsed : Visibility.Visible;
                Metadata["ShiftY"].Visibility = ForceSizes ? Visibility.Collapsed : Visibility.Visible;
                Metadata["Shift3rd"].Visibility = ForceSizes ? Visibility.Collapsed : Visibility.Visible;
            }
            // The ranges below need the input size, so without an input only visibility is
            // updated.
            if (Input == null)
                return;
            RangeMetadata rangeMetadataShiftX = Metadata.GetValueMetadata<RangeMetadata>("ShiftX");
            RangeMetadata rangeMetadataShiftY = Metadata.GetValueMetadata<RangeMetadata>("ShiftY");
            RangeMetadata rangeMetadataShift3rd = Metadata.GetValueMetadata<RangeMetadata>("Shift3rd");
            SubsetBounds bounds = Input.Bounds;
            // Each shift range becomes plus or minus the input size on that axis, e.g. a width of
            // 512 gives -512 to 512, replacing the fixed range set in the constructor.
            rangeMetadataShiftX.Minimum = -(rangeMetadataShiftX.Maximum = bounds.SizeX);
            rangeMetadataShiftY.Minimum = -(rangeMetadataShiftY.Maximum = bounds.SizeY);
            rangeMetadataShift3rd.Minimum = -(rangeMetadataShift3rd.Maximum = bounds.GetSize(UsedImageDimension));
        }
        #endregion
        #endregion // Methods
    }
}
