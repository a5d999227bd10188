/*
 * Rotates a 2D image in its plane, or a 3D volume about X, Y and the chosen third dimension, by
 * building a rotation matrix and handing it to a fresh Affine2d or Affine3d primitive for every
 * tile or block, together with the interpolation mode and the cached background pixel. Parameters
 * are stored per channel, and UpdateRotateUI keeps the visibility and ranges of their metadata in
 * step with the mode and ForceSizes. A run goes PreExecuteOverride,
 * InitializeOutputImageDocumentOverride, the per-tile or per-block hooks, then
 * PostExecuteOverride. These steps share sizeChanged, outBounds and the saved ForceSizes value, so
 * the matrix built at any point depends on which steps have already run.
 */
namespace Zenlelio.Micro.Processing
{
    using System;
    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Processing.Numerics;
    using Zenlelio.Micro.Processing.Primitives;
    using Zenlelio.Micro.Processing.Reflection;
    using Zenlelio.Micro.Reflection;

    /// <summary>
    /// Rotates an image
    /// </summary>
    [PreviewProvider(typeof(Zenlelio.Micro.Processing.Reflection.ImagePyramidPreviewProvider))]
    [Function("Rotate", "Rotates an image.")]
    public class Rotate : MultiDimensionalIPFunction1In1Out
    {
        /// <summary>
        /// Set only by InitializeOutputImageDocumentOverride when ForceSizes is on, no ROI is set
        /// and the primitive reports bounds that differ from the input. It is reset to false before
        /// every run. While it is true, both matrix builders return the bare rotation without any
        /// center shift.
        /// </summary>
        private bool sizeChanged = false;
        /// <summary>
        /// Holds the user's ForceSizes value while PreExecuteOverride may turn the flag off for a
        /// clipped or cropped ROI; PostExecuteOverride writes it back.
        /// </summary>
        private bool forceSizesOrg = false;
        /// <summary>
        /// Output X/Y extent that must be forced onto the first output accessor; null unless the
        /// output document could not be initialized to the wanted bounds.
        /// </summary>
        private CyriTix.SubsetBounds outBounds;
        /// <summary>
        /// Background pixel of the current input, refreshed in OnInputChanged; fed to every
        /// primitive and used as the data-init value for tiled, multi-scene, multi-block or partly
        /// covered inputs.
        /// </summary>
        private object backgrndPixel;

        /// <summary>
        /// Initializes a new instance of the <see cref="Rotate"/> class.
        /// </summary>
        public Rotate()
        {
            // On by default, so after every run PostExecuteOverride shifts the output sub-blocks
            // back by the output's own bounds.
            ZeroOffsetTiles = true;

            UseTPL = true;
            TileMode = Image2dTileMode.Zoom2;
            BlockMode = Image3dTileMode.Zoom2;

            // Every property is registered here before the assignments below, because those
            // assignments read their defaults back through Metadata[name], which needs the entry
            // to exist already.
            Metadata.Add(new FunctionPropertyMetadata(
                name: "ForceSizes",
                locId: "Registration_ForceSizes",
                valueMetadata: null,
                defaultValue: true,
                showAll: ShowAllMode.ShowAlways));

            Metadata.Add(
                new ImageProcessingFunctionPropertyMetadata(
                    name: "Interpolation",
                    valueMetadata: MetadataListItemCollection.ForEnum(typeof(Numerics.Interpolation), "Interpolation"),
                    defaultValue: Numerics.Interpolation.Linear,
                    showAll: ShowAllMode.ShowAlways));

            // These ranges are only starting values; once an input is set, UpdateRotateUI replaces
            // them with plus and minus the image size along each axis.
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("CenterX", new RangeMetadata(-127, 127, 0.01), 0.0, ShowAllMode.ShowNever));
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("CenterY", new RangeMetadata(-127, 127, 0.01), 0.0, ShowAllMode.ShowNever));

            // The third-dimension center starts with a range of -1 to 1 and is widened the same
            // way as CenterX and CenterY when an input is present.
            this.MetadataAdd3rd("Center3rd", new RangeMetadata(-1, 1, 0.01), 0.0, true);

            //Overloads for 3D
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("AngleX", new RangeMetadata(-360, 360, 0.001), 0.0, ShowAllMode.ShowNever));
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("AngleY", new RangeMetadata(-360, 360, 0.001), 0.0, ShowAllMode.ShowNever));

            // Angle is the only angle used in 2D, where Make2DRotMat turns the plane by it; in 3D
            // it becomes the last of the three rotations.
            this.MetadataAdd3rd("Angle", new RangeMetadata(-360, 360, 0.001), 0.0, true);

            // Starting in 2D mode means the UpdateRotateUI call at the end of the constructor
            // hides the 3D-only properties.
            this.Dimension3rd = ThirdProcessingDimension.None;

            //Set values to old default values aferwards...
            this.ForceSizes = Metadata["ForceSizes"].GetDefaultValue<bool>();
            this.Interpolation = Metadata["Interpolation"].GetDefaultValue<Numerics.Interpolation>();

            this.CenterX = Metadata["CenterX"].GetDefaultValue<double>();
            this.CenterY = Metadata["CenterY"].GetDefaultValue<double>();
            this.Center3rd = Metadata["Center3rd"].GetDefaultValue<double>();

            this.AngleX = Metadata["AngleX"].GetDefaultValue<double>();
            this.AngleY = Metadata["AngleY"].GetDefaultValue<double>();
            this.Angle = Metadata["Angle"].GetDefaultValue<double>();
            UpdateRotateUI();
        }


        /// <summary>
        /// Gets or sets a value indicating whether [force sizes].
        /// </summary>
        /// <value><c>true</c> if [force sizes]; otherwise, <c>false</c>.</value>
        [FunctionProperty]
        public bool ForceSizes { get; set; }

        /// <summary>
        /// Gets or sets the interpolation.
        /// </summary>
        /// <value>The interpolation.</value>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public Numerics.Interpolation Interpolation
        {
            // Values are stored per channel, so each get and set acts on the current channel. A
            // stored value of another type would make the cast fail.
            get { return (Numerics.Interpolation)GetCurrentChannelParameterValue("Interpolation"); }
            set { SetCurrentChannelParameterValue("Interpolation", value); }
        }

        /// <summary>
        /// Gets or sets the angle X.
        /// </summary>
        /// <value>The angle X.</value>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public double AngleX
        {
            get { return (Double)GetCurrentChannelParameterValue("AngleX"); }
            set { SetCurrentChannelParameterValue("AngleX", value); }
        }


        /// <summary>
        /// Gets or sets the angle Y.
        /// </summary>
        /// <value>The angle Y.</value>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public double AngleY
        {
            get { return (Double)GetCurrentChannelParameterValue("AngleY"); }
            set { SetCurrentChannelParameterValue("AngleY", value); }
        }

        /// <summary>
        /// Gets or sets the angle.
        /// </summary>
        /// <value>The angle.</value>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public double Angle
        {
            get { return (Double)GetCurrentChannelParameterValue("Angle"); }
            set { SetCurrentChannelParameterValue("Angle", value); }
        }


        /// <summary>
        /// Gets or sets the center X.
        /// </summary>
        /// <value>The center X.</value>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public double CenterX
        {
            get { return (Double)GetCurrentChannelParameterValue("CenterX"); }
            set { SetCurrentChannelParameterValue("CenterX", value); }
        }
        /// <summary>
        /// Gets or sets the center Y.
        /// </summary>
        /// <value>The center Y.</value>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public double CenterY
        {
            get { return (Double)GetCurrentChannelParameterValue("CenterY"); }
            set { SetCurrentChannelParameterValue("CenterY", value); }
        }

        /// <summary>
        /// Gets or sets the center of the rotation axis.
        /// </summary>
        /// <value>The center of the rotation axis.</value>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public double Center3rd
        {
            get { return (Double)GetCurrentChannelParameterValue("Center3rd"); }
            set { SetCurrentChannelParameterValue("Center3rd", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use CPP.
        /// </summary>
        /// <value><c>true</c> if [use CPP]; otherwise, <c>false</c>.</value>
        public bool UseCPP { get; set; }
        /// <summary>
        /// Toggles the zeroing of image offsets for tiled images.
        /// </summary>
        /// <value><c>true</c> if offsets should be zeroed; otherwise, <c>false</c>.</value>
        public bool ZeroOffsetTiles { get; set; }

        /// <summary>
        /// Gets the transform matrix.
        /// </summary>
        /// <value>The transform matrix.</value>
        private Numerics.Matrix TransformMatrix
        {
            get
            {
                // Evaluated on every access rather than cached, so it always reflects the current
                // sizeChanged flag and the current accessor bounds.
                if (!IsMultiDimensional)
                {
                    return Make2DRotMat();
                }
                return Make3DRotMat();
            }
        }

        /// <summary>
        /// Executes a rotate operation on the specified image using the default parameter bag
        /// </summary>
        /// <param name="input">The input image</param>
        /// <param name="output">The output image</param>
        /// <param name="angleX">angle X</param>
        /// <param name="angleY">angle Y</param>
        /// <param name="angle3rd">angle around the third axis</param>
        /// <param name="centerX">x center of rotation</param>
        /// <param name="centerY">y center of rotation</param>
        /// <param name="center3rd">center of rotation along this dimension</param>
        /// <param name="interpolation">The interpolation method to use</param>
        /// <param name="forceSizes">if set to <c>true</c> [force source and destination image sizes to be equal]</param>
        /// <param name="dim3rd">The dimensions parameter asked for by 3 dimensional functions.</param>
        public static void Execute(Imaging.IImage input, Imaging.IImage output, double angleX, double angleY, double angle3rd,
            double centerX, double centerY, double center3rd, Numerics.Interpolation interpolation, bool forceSizes, ThirdProcessingDimension dim3rd)
        {
            // A private instance is built for each call, so this helper never touches the settings
            // of an instance that a user is configuring.
            Rotate func = new Rotate() { IsJobmanagerVisible = false };
            func.Input = input;
            func.Output = output;

            func.AngleX = angleX;
            func.AngleY = angleY;
            func.Angle = angle3rd;

            func.CenterX = centerX;
            func.CenterY = centerY;
            func.Center3rd = center3rd;

            func.Interpolation = interpolation;
            func.ForceSizes = forceSizes;
            // All parameters, including the 3D axis choice, are assigned before Execute, since the
            // matrices and primitives are built from these properties during the run.
            func.Dimension3rd = dim3rd;

            func.Execute();

            // Execute reports failure through LastError rather than by throwing; ThrowIfFaulted
            // turns that into an exception for callers of this static helper.
            if (func.LastError != null)
            {
                ProcessingExceptionHelper.ThrowIfFaulted(typeof(Rotate), func);
            }
        }


        /// <summary>
        /// Updates the metadata.
        /// </summary>
        public override void UpdateMetadata()
        {
            //Call the base implementation first.
            base.UpdateMetadata();
            // Runs after the base so that visibility and ranges reflect the current Dimension3rd,
            // ForceSizes and input.
            UpdateRotateUI();
        }

        public override bool HasMultiChannelPropertiesOverride()
        {
            // Declares that this function keeps separate parameter values for each channel,
            // matching the per-channel property accessors above.
            return true;
        }

        /// <summary>
        /// Actual pre execute invocation.
        /// </summary>
        /// <remarks>
        /// The caller takes care of handling failures and null values
        /// </remarks>
        protected override void PreExecuteOverride()
        {
            // The original value has to be saved before the ROI check overwrites it;
            // PostExecuteOverride restores it afterwards.
            forceSizesOrg = ForceSizes;
            if (RoiBounds != null)
            {
                // With a clipped or cropped ROI the output takes the ROI's extent, so same-size
                // output is switched off for this run only.
                if (RoiExterior == RoiExterior.Clip || RoiExterior == RoiExterior.Crop)
                {
                    ForceSizes = false;
                }
            }

            // Cleared before the base pre-execute so a result left over from an earlier run cannot
            // make the matrix builders skip the center shift.
            sizeChanged = false;

            base.PreExecuteOverride();
        }

        /// <summary>
        /// 2D Preprocessing hook.
        /// </summary>
        /// <param name="tileContext">The tile context.</param>
        protected override void PreExecute2d(TileContext tileContext)
        {
            base.PreExecute2d(tileContext);
            Affine2d affine2d = Get2dPrimitive();
            // Each hook builds its own primitive from the current parameters and lets it adjust
            // the tile context before any pixels are processed.
            affine2d.TransformTileContext(tileContext);
        }

        /// <summary>
        /// 3D Preprocessing hook.
        /// </summary>
        /// <param name="blockContext">The block context.</param>
        protected override void PreExecute3d(BlockContext blockContext)
        {
            base.PreExecute3d(blockContext);
            Affine3d affine3d = Get3dPrimitive();
            // Same as the 2D hook, but the Affine3d primitive also receives the third dimension
            // and the ForceSizes flag.
            affine3d.TransformTileContext(blockContext);
        }

        /// <summary>
        /// Initializes an output image that does not yet exist.
        /// </summary>
        /// <param name="referenceImageDocument">The reference image document.</param>
        /// <param name="outputImageDocument">The output image document.</param>
        protected override void InitializeOutputImageDocumentOverride(CyriTix.ImageDocument referenceImageDocument, CyriTix.ImageDocument outputImageDocument)
        {
            // Cleared on every initialization, so only a bounds mismatch found below during this
            // run can force output bounds later.
            outBounds = null;

            double fullCoverage = referenceImageDocument.DataCoverage(true); //Detect if we really want to init unsued data to background levels.

            SubsetBounds inbounds = referenceImageDocument.Bounds;

            // Uncovered output is filled with the background pixel only when the input is tiled,
            // multi-scene, multi-block or covers less than its full area. For a single fully
            // covered image no data init is requested, since the rotation writes every output
            // pixel itself.
            ApplyDataInit = ((inbounds.IsTiles || inbounds.IsMultiScene || inbounds.IsMultiBlock ||
                          fullCoverage < 1) ?
                         backgrndPixel :
                         null);

            // This primitive is built before sizeChanged can be set below, so its bounds come from
            // a matrix that still carries the center shift.
            ImageProcessingPrimitive primitive = GetPrimitive();

            SkipChannelsOutsideWrappedRegion(referenceImageDocument as ImageDocumentWrapper, outputImageDocument);

            // Only with same-size output and no ROI are the bounds replaced by the primitive's
            // bounds. Any difference from the input is recorded in sizeChanged, which changes the
            // matrix built afterwards.
            if (ForceSizes && RoiBounds == null)
            {
                // only if 'force sizes' is enabled & no ROI is set
                inbounds = primitive.GetBounds(inbounds);
                if (!referenceImageDocument.Bounds.Matches(inbounds))
                {
                    sizeChanged = true;
                }
            }
            // TransformMatrix is read after sizeChanged has been decided, so the output document
            // receives the same matrix the tiles will use.
            outputImageDocument.InitializeFrom(referenceImageDocument, referenceImageDocument.PixelType, inbounds, TransformMatrix, ProcessingDimension);

            //bounds doesn't match after initialization
            if (!outputImageDocument.Bounds.Matches(inbounds))
            {
                // Without background init and without ForceSizes, the output is simply initialized
                // again from the reference document. Otherwise the wanted bounds are kept in
                // outBounds, so ExecuteImageAccessorArray can impose them on the output accessor.
                if (ApplyDataInit == null && !ForceSizes)
                {
                    //RegisterOffset was used.
                    outputImageDocument.InitializeFrom(referenceImageDocument);
                }
                else
                {
                    // we have set bounds and wrote true data without entire coverage so we cannot to a reduces initialization.
                    outBounds = inbounds;
                }
            }
            // The primitive is rebuilt so that metadata, scaling and display settings come from a
            // matrix that reflects the final sizeChanged value.
            primitive = GetPrimitive();

            outputImageDocument.SetMetadata(primitive.GetMetadata(referenceImageDocument));

            outputImageDocument.Metadata.Scaling = primitive.GetScaling(referenceImageDocument.Metadata.Scaling);
            outputImageDocument.Metadata.DisplaySetting = GetPrimitive().GetDisplaySetting(referenceImageDocument);

            outputImageDocument.DocumentSubType = referenceImageDocument.DocumentSubType;
        }

        /// <summary>
        /// Postexecution hook. Needed through a bug in the Primitive.
        /// </summary>
        protected override void PostExecuteOverride()
        {
            // Restores the user's setting, which PreExecuteOverride may have switched off for an
            // ROI run.
            this.ForceSizes = forceSizesOrg;
            if (ZeroOffsetTiles)
            {
                // d is the output's own bounds, and each sub-block is offset by it through
                // OffsetNegative. All blocks get the same offset, so their relative positions are
                // kept while the output as a whole moves. If the output gives no accessor, nothing
                // is shifted.
                var acc = Output.CreateAccessor(null);
                if (acc != null)
                {
                    var d = acc.GetCorrectBounds(true, true);
                    ImageSubBlockCollection sbc = acc.GetAllSubBlocks();

                    foreach (ImageSubBlock sb in sbc)
                    {
                        sb.Bounds.OffsetNegative(d);
                    }
                }
            }
            base.PostExecuteOverride();
        }

        /// <summary>
        /// Override to clip bounds. To be used with asymmetric coordinate systems i.e. attention coordinates.
        /// </summary>
        /// <param name="inputImageAccessorArray">The input image accessor array.</param>
        /// <param name="outputImageAccessorArray">The output image accessor array.</param>
        protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // If either side reports no bounds, the method returns before the base call, so
            // nothing is processed for this accessor pair.
            var inb = inputImageAccessorArray[0].GetCorrectBounds(true, true);
            var outb = outputImageAccessorArray[0].GetCorrectBounds(true, true);

            if (inb == null || outb == null)
            {
                return;
            }

            // Only the X and Y start and size of the first output accessor are overwritten; the
            // other dimensions and any further accessors keep their own bounds.
            if (outBounds != null)
            {
                outputImageAccessorArray[0].Bounds.StartX = outBounds.StartX;
                outputImageAccessorArray[0].Bounds.StartY = outBounds.StartY;
                outputImageAccessorArray[0].Bounds.SizeX = outBounds.SizeX;
                outputImageAccessorArray[0].Bounds.SizeY = outBounds.SizeY;
            }
            base.ExecuteImageAccessorArray(inputImageAccessorArray, outputImageAccessorArray);
        }

        /// <summary>
        /// Executes the rotate operation on the specified 2D images.
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="output">The output image.</param>
        /// <param name="tileContext">The tile context.</param>
        protected override void Execute2d(Image2d input, Image2d output, TileContext tileContext)
        {
            // The output tile is sized to the tile context's output rectangle and takes the
            // input's pixel type, since a rotated tile can cover a different area than its source.
            output.Initialize(tileContext.OutputRect.Width, tileContext.OutputRect.Height, input.PixelType);
            // Every call creates its own Affine2d, so tiles processed in parallel never share a
            // primitive. The matrix is then adjusted to this tile's position before the tile is
            // executed.
            Affine2d affine2d = Get2dPrimitive();
            affine2d.ModifyMatrix(tileContext);
            // The execute site is lent to the primitive only while this tile runs and is cleared
            // right after.
            affine2d.ExecuteSite = this.ExecuteSite;
            affine2d.Execute(input, output);
            affine2d.ExecuteSite = null;
        }

        /// <summary>
        /// Executes the rotate operation on the specified 3D images.
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="output">The output image.</param>
        /// <param name="blockContext">The block context.</param>
        protected override void Execute3d(Image3d input, Image3d output, BlockContext blockContext)
        {
            // The output block takes the block context's box size and the input's pixel type with
            // an empty border; the steps below mirror Execute2d with Affine3d.
            output.Initialize(blockContext.OutputBox.Width, blockContext.OutputBox.Height, blockContext.OutputBox.Depth, input.PixelType, Image3dBorder.Empty);
            Affine3d affine3d = Get3dPrimitive();
            affine3d.ModifyMatrix(blockContext);
            affine3d.ExecuteSite = this.ExecuteSite;
            affine3d.Execute(input, output);
            affine3d.ExecuteSite = null;
        }

        /// <summary>
        /// Gets the Primitive to execute.
        /// </summary>
        /// <returns></returns>
        protected override ImageProcessingPrimitive GetPrimitive()
        {
            // The choice between 3D and 2D follows the same IsMultiDimensional test as
            // TransformMatrix, so the primitive and the document matrix always agree.
            return IsMultiDimensional ? Get3dPrimitive() : Get2dPrimitive();
        }

        /// <summary>
        /// React on input changed.
        /// </summary>
        protected override void OnInputChanged()
        {
            // Cached once for each input change instead of being queried on every tile; both the
            // data init and every primitive read this field.
            backgrndPixel = Input.GetBackgroundPixel(null);
        }

        /// <summary>
        /// Makes the 2D rotate matrix.
        /// </summary>
        /// <returns></returns>
        private Numerics.Matrix Make2DRotMat()
        {
            // Only the rotation entries below are written; every other entry keeps what the Matrix
            // constructor gave it.
            Numerics.Matrix mat = new Numerics.Matrix(3, 4, true);

            // The angle is negated and converted to radians. For example, Angle 90 gives phi =
            // -π/2, so cos is 0 and sin is -1, which sets [1,0] to -1 and [0,1] to 1.
            double phi = -Angle / 180.0 * Math.PI;

            mat[0, 0] = mat[1, 1] = Math.Cos(phi);
            mat[0, 1] = -(mat[1, 0] = Math.Sin(phi));

            // With same-size output and a changed size, the bare rotation is returned and both
            // center shifts are skipped.
            if (ForceSizes && sizeChanged)
            {
                // if 'force sizes' is enabled & sizes have changed we return just the matrix
                return mat;
            }
            // During tiled execution the current accessor's bounds are used, so the center follows
            // the region being processed; otherwise the whole input's bounds are used.
            SubsetBounds b = CurrentImageAccessor != null ? CurrentImageAccessor.Bounds : Input.Bounds;

            // shifting rotation center to the corresponding pixel with respect to the test functions.
            double[,] rotC = new double[,] { { (b.SizeX - 1) / 2d }, { (b.SizeY - 1) / 2d } };


            // In this branch CenterX and CenterY are ignored, which is why UpdateRotateUI hides
            // them whenever ForceSizes is on.
            if (ForceSizes && !sizeChanged)
            {
                // incorporating shifting the rotation center, if 'force sizes' is enabled & sizes not changed, we just apply existing matrix - current ROI is taken into account 
                return mat.GetOriginTransform((Numerics.Matrix)rotC, (Numerics.Matrix)rotC);
            }
            // incorporating shifting & moving the rotation center, no 'force sizes' enabled or sizes changed we apply an adapted matrix 
            rotC[0, 0] += CenterX;
            // X and Y offsets enter with opposite signs. For example, on a 100×50 image the base
            // center is (49.5, 24.5); CenterX 10 and CenterY 5 move it to (59.5, 19.5). The same
            // point is passed as both arguments to GetOriginTransform.
            rotC[1, 0] -= CenterY;
            return mat.GetOriginTransform((Numerics.Matrix)rotC, (Numerics.Matrix)rotC);
        }

        /// <summary>
        /// Makes the 3D rotate matrix.
        /// </summary>
        /// <returns></returns>
        private Numerics.Matrix Make3DRotMat()
        {
            // Each axis gets its own 4×4 matrix, and each is written only in the two rows and
            // columns of the plane it turns.
            Numerics.Matrix mx = new Numerics.Matrix(4, 4, true);
            Numerics.Matrix my = new Numerics.Matrix(4, 4, true);
            Numerics.Matrix mz = new Numerics.Matrix(4, 4, true);


            //x
            double phi = -AngleX / 180.0 * Math.PI;
            mx[1, 1] = mx[2, 2] = Math.Cos(phi);
            mx[1, 2] = -(mx[2, 1] = Math.Sin(phi));
            //y
            phi = -AngleY / 180.0 * Math.PI;
            my[0, 0] = my[2, 2] = Math.Cos(phi);
            // Unlike the other two axes, the positive sine goes to [0,2] and the negative one to
            // [2,0].
            my[2, 0] = -(my[0, 2] = Math.Sin(phi));
            //z
            phi = -Angle / 180.0 * Math.PI;
            mz[0, 0] = mz[1, 1] = Math.Cos(phi);
            mz[0, 1] = -(mz[1, 0] = Math.Sin(phi));


            // Matrix products do not commute, so changing the order mx * my * mz changes the
            // resulting orientation whenever more than one angle is non-zero.
            Matrix mat = (mx * my * mz).GetZisAffineMatrix(3);

            if (ForceSizes && sizeChanged)
            {
                // if 'force sizes' is enabled & sizes have changed we return just the matrix
                return mat;
            }

            SubsetBounds b = CurrentImageAccessor != null ? CurrentImageAccessor.Bounds : Input.Bounds;

            // shifting rotation center to the corresponding pixel with respect to the test functions.
            double[,] rotC = new double[,] { { (b.SizeX - 1) / 2d }, { (b.SizeY - 1) / 2d }, { (b.GetSize(UsedImageDimension) - 1) / 2d } };


            // As in 2D, all three center offsets are ignored here; UpdateRotateUI hides them
            // whenever ForceSizes is on.
            if (ForceSizes && !sizeChanged)
            {
                // incorporating shifting the rotation center, if 'force sizes' is enabled & sizes not changed, we just apply existing matrix - current ROI is taken into account 
                return mat.GetOriginTransform((Numerics.Matrix)rotC, (Numerics.Matrix)rotC);
            }

            // incorporating shifting & moving the rotation center, no 'force sizes' enabled or sizes changed we apply an adapted matrix 
            rotC[0, 0] += CenterX;
            rotC[1, 0] -= CenterY;
            // Center3rd is added along the third dimension with the same sign as CenterX.
            rotC[2, 0] += Center3rd;

            return mat.GetOriginTransform((Numerics.Matrix)rotC, (Numerics.Matrix)rotC);
        }

        /// <summary>
        /// Gets the 2D primitive.
        /// </summary>
        /// <returns></returns>
        private Affine2d Get2dPrimitive()
        {
            // A new primitive is built on every call, so each one carries a matrix computed from
            // the current sizeChanged and accessor bounds.
            Affine2d affine2d = new Affine2d(UseCPP);

            affine2d.Matrix = (double[,])Make2DRotMat();
            affine2d.Interpolation = this.Interpolation;
            affine2d.BackgroundPixel = backgrndPixel;
            affine2d.SetReference(Input);

            return affine2d;
        }

        /// <summary>
        /// Gets the 3D primitive.
        /// </summary>
        /// <returns></returns>
        private Affine3d Get3dPrimitive()
        {
            Affine3d affine3d = new Affine3d(UseCPP);

            affine3d.Matrix = (double[,])Make3DRotMat();
            affine3d.Interpolation = this.Interpolation;
            affine3d.BackgroundPixel = backgrndPixel;
            affine3d.ThirdDimension = UsedImageDimension;
            // Only the 3D primitive is told the third dimension and the ForceSizes flag.
            affine3d.ForceSizes = ForceSizes;
            affine3d.SetReference(Input);

            return affine3d;
        }

        /// <summary>
        /// UIs the updates state for rotate.
        /// </summary>
        private void UpdateRotateUI()
        {
            // In 2D mode only Angle is offered, and the center fields are shown only when
            // ForceSizes is off, because only then do the matrix builders use them.
            if (this.Dimension3rd == ThirdProcessingDimension.None)
            {
                //Default for 2D (oldskool)
                Metadata["Center3rd"].Visibility = System.Windows.Visibility.Collapsed;
                Metadata["AngleX"].Visibility = System.Windows.Visibility.Collapsed;
                Metadata["AngleY"].Visibility = System.Windows.Visibility.Collapsed;
                Metadata["Angle"].Visibility = System.Windows.Visibility.Visible;
                Metadata["CenterX"].Visibility = ForceSizes ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                Metadata["CenterY"].Visibility = ForceSizes ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            }
            else
            {
                //For 3D we show all angles
                Metadata["AngleX"].Visibility = System.Windows.Visibility.Visible;
                Metadata["AngleY"].Visibility = System.Windows.Visibility.Visible;
                Metadata["CenterX"].Visibility = ForceSizes ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                Metadata["CenterY"].Visibility = ForceSizes ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                Metadata["Center3rd"].Visibility = ForceSizes ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            }

            // Without an input there are no bounds, so the ranges set in the constructor stay in
            // place.
            if (Input == null) return;

            RangeMetadata cx = Metadata.GetValueMetadata<RangeMetadata>("CenterX");
            RangeMetadata cy = Metadata.GetValueMetadata<RangeMetadata>("CenterY");
            RangeMetadata c3 = Metadata.GetValueMetadata<RangeMetadata>("Center3rd");

            SubsetBounds bnds = Input.Bounds;

            // The ranges become symmetric around zero and as wide as the image. For example, SizeX
            // 512 gives CenterX -512 to 512, enough to put the center anywhere inside the image or
            // one image width beyond it.
            cx.Minimum = -(cx.Maximum = bnds.SizeX);
            cy.Minimum = -(cy.Maximum = bnds.SizeY);
            c3.Minimum = -(c3.Maximum = bnds.GetSize(UsedImageDimension));
        }
    }
}
