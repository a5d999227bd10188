/*
 * Translates a 2D image or a 3D stack by sub-pixel offsets that are stored per channel, so each
 * channel can move by its own amount. The shifts become a translation matrix that is handed to an
 * Affine2d or Affine3d primitive with linear interpolation. InitializeOutputImageOverride runs
 * first and captures the background pixel and the output metadata. Then, for each tile or block,
 * PreExecute2d/PreExecute3d let a fresh primitive adjust the context, and Execute2d/Execute3d size
 * the output and run a second fresh primitive. UpdateShiftUI makes the editable ranges follow the
 * input size.
 */
using System.Linq;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Processing
{
    [FunctionAttribute("Shift", "Image translation.")]
    public class Shift : MultiDimensionalIPFunction1In1Out
    {
        #region Constructors

        /// <summary>
        /// The metadata entries must be registered before the properties are assigned, because the
        /// initial values are read back from them. Dimension3rd is set to None before UpdateShiftUI
        /// runs, so the third-axis shift starts hidden.
        /// </summary>
        public Shift()
        {
            this.TileMode = Image2dTileMode.Fixed;
            this.BlockMode = Image3dTileMode.Strip;
            // ShiftX
            this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata("ShiftX", new RangeMetadata(-127.0, 127.0, 0.01),
                0.0, ShowAllMode.ShowNever));
            // ShiftY
            this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata("ShiftY", new RangeMetadata(-127.0, 127.0, 0.01),
                0.0, ShowAllMode.ShowNever));
            // Shift3rd

            this.MetadataAdd3rd("Shift3rd", new RangeMetadata(-1.0, 1.0, 0.01),
                0.0, true);
            // Update Properties
            this.Dimension3rd = ThirdProcessingDimension.None;

            // All three shifts start at the registered default of 0, stored for the current
            // channel.
            this.ShiftX = this.Metadata["ShiftX"].GetDefaultValue<double>();
            this.ShiftY = this.Metadata["ShiftY"].GetDefaultValue<double>();
            this.Shift3rd = this.Metadata["Shift3rd"].GetDefaultValue<double>();

            // Input is still null here, so UpdateShiftUI only collapses the Shift3rd editor. The
            // ranges keep -127..127 and -1..1 until an input is known.
            UpdateShiftUI();
        }
        #endregion
        #region Properties

        /// <summary>
        /// Gets or sets shift in x direction.
        /// </summary>
        [FunctionPropertyAttribute(FunctionPropertyCategories.Parameter)]
        public double ShiftX
        {
            get
            {
                // The value is read from the current channel's parameter set, and the cast expects
                // the boxed double that the setter stores.
                return (double)this.GetCurrentChannelParameterValue("ShiftX");
            }
            set
            {
                this.SetCurrentChannelParameterValue("ShiftX", value);
            }
        }

        /// <summary>
        /// Gets or sets shift in y direction.
        /// </summary>
        [FunctionPropertyAttribute(FunctionPropertyCategories.Parameter)]
        public double ShiftY
        {
            get
            {
                return (double)this.GetCurrentChannelParameterValue("ShiftY");
            }
            set
            {
                this.SetCurrentChannelParameterValue("ShiftY", value);
            }
        }

        /// <summary>
        /// Offset along the third processing dimension; only Make3DTranslationMat reads it, so it
        /// has no effect on 2D runs.
        /// </summary>
        [FunctionPropertyAttribute(FunctionPropertyCategories.Parameter)]
        public double Shift3rd
        {
            get
            {
                return (double)this.GetCurrentChannelParameterValue("Shift3rd");
            }
            set
            {
                this.SetCurrentChannelParameterValue("Shift3rd", value);
            }
        }

        #endregion Properties


        #region Public methodes
        /// <summary>
        /// Executes this instance.
        /// </summary>
        public static void Execute(IImage input, IImage output, double shiftX, double shiftY, double shift3rd, ThirdProcessingDimension dim3rd)
        {
            // Builds a single-use instance, runs it and turns a recorded LastError into an
            // exception through ProcessingExceptionHelper instead of leaving it on the instance.
            Shift function = new Shift();
            function.Input = input;
            function.Output = output;
            function.ShiftX = shiftX;
            function.ShiftY = shiftY;
            function.Shift3rd = shift3rd;
            function.Dimension3rd = dim3rd;
            function.Execute();
            if (function.LastError != null)
            {
                ProcessingExceptionHelper.ThrowIfFaulted(typeof(Shift), function);
            }
        }

        public override void UpdateMetadata()
        {
            base.UpdateMetadata();
            // Ranges and Shift3rd visibility are refreshed after the base update, so they track
            // the current input size and third dimension.
            UpdateShiftUI();
        }

        /// <summary>
        /// Returning true makes the shifts channel-specific, which matches the
        /// Get/SetCurrentChannelParameterValue storage of the properties.
        /// </summary>
        public override bool HasMultiChannelPropertiesOverride()
        {
            // Per channel properties: set to true.
            return true;
        }
        #endregion
        #region Protected methodes

        /// <summary>
        /// Background pixel of the reference image, used by every primitive built after
        /// InitializeOutputImageOverride; before that call it is null.
        /// </summary>
        private object bkPixel;

        protected override void InitializeOutputImageOverride(object referenceImage, object outputImage)
        {
            base.InitializeOutputImageOverride(referenceImage, outputImage);
            // Fill background with pixel from input
            ImageDocument outputImageDoc = outputImage as ImageDocument;
            if (outputImageDoc != null)
            {
                ImageDocument refImageDoc = (ImageDocument)referenceImage;
                bkPixel = refImageDoc.GetBackgroundPixel<ImageDocument>();
                var bounds = refImageDoc.Bounds;
                // Only multi-scene, multi-block or tiled inputs also get the background pixel as
                // ApplyDataInit.
                if ((bounds.IsMultiScene) || (bounds.IsMultiBlock) || (bounds.IsTiles))
                {
                    this.ApplyDataInit = bkPixel;
                }

                // GetPrimitive runs after bkPixel is set, so the primitive consulted for metadata
                // and display settings already carries the background pixel.
                outputImageDoc.SetMetadata(GetPrimitive().GetMetadata(refImageDoc));
                outputImageDoc.Metadata.DisplaySetting = GetPrimitive().GetDisplaySetting(refImageDoc);
            }
        }

        protected override void PreExecute2d(TileContext tileContext)
        {
            base.PreExecute2d(tileContext);
            // A new Affine2d built from the current channel's shift transforms the tile context
            // here; Execute2d later builds its own instance.
            Get2dPrimitive().TransformTileContext(tileContext);
        }

        protected override void PreExecute3d(BlockContext blockContext)
        {
            base.PreExecute3d(blockContext);
            Get3dPrimitive().TransformTileContext(blockContext);
        }

        protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray,
            ImageAccessor[] outputImageAccessorArray)
        {
            var bounds = this.Input.Bounds.Clone();
            // Multi-scene and multi-block inputs need CorrectBounds on both accessor arrays before
            // the base class iterates them; other inputs pass through unchanged.
            if ((bounds.IsMultiScene) || (bounds.IsMultiBlock))
            {
                inputImageAccessorArray.CorrectBounds(true, true);
                outputImageAccessorArray.CorrectBounds(true, true);
            }
            base.ExecuteImageAccessorArray(inputImageAccessorArray, outputImageAccessorArray);
        }


        protected override void Execute2d(Image2d input, Image2d output, TileContext tileContext)
        {
            output.InitializeFrom(input, Image2dInitializeModes.Extent);
            // The output takes its size from the tile context's output rectangle and its pixel
            // type from the input.
            output.Initialize(tileContext.OutputRect.Width, tileContext.OutputRect.Height, input.PixelType);
            var primitive = this.Get2dPrimitive();
            // ModifyMatrix adapts the matrix to this tile. ExecuteSite is attached only for the
            // duration of Execute and then cleared, so the short-lived primitive does not hold on
            // to it.
            primitive.ModifyMatrix(tileContext);
            primitive.ExecuteSite = this.ExecuteSite;
            primitive.Execute(input, output);
            primitive.ExecuteSite = null;
        }

        protected override void Execute3d(Image3d input, Image3d output, BlockContext blockContext)
        {
            output.InitializeFrom(input, Image3dInitializeModes.Extent);
            // The block size comes from the block context, and the block gets a default
            // Image3dBorder.
            output.Initialize(blockContext.OutputBox.Width, blockContext.OutputBox.Height,
                blockContext.OutputBox.Depth,
                input.PixelType, new Image3dBorder());
            var primitive = this.Get3dPrimitive();

            primitive.ModifyMatrix(blockContext);
            primitive.ExecuteSite = this.ExecuteSite;
            primitive.Execute(input, output);
            primitive.ExecuteSite = null;
        }

        protected override CyriTix.Primitives.ImageProcessingPrimitive GetPrimitive()
        {
            // IsMultiDimensional decides whether metadata and display settings come from the 3D or
            // the 2D primitive.
            if (IsMultiDimensional)
            {
                return Get3dPrimitive();
            }
            else
            {
                return Get2dPrimitive();
            }
        }

        #endregion
        #region Private methodes

        private Matrix Make2DTranslationMat()
        {
            // Each translation goes into column 3 of a 3x4 matrix, clipped to just under the axis
            // size and then negated. For SizeX 512 and ShiftX 600, the clip gives 511.999 and the
            // entry becomes -511.999.
            Matrix imageTransform = new Matrix(3, 4, true);
            // Bounds of the accessor being processed are preferred, so the clip and the centre
            // follow the current tile or scene; otherwise the whole input's bounds are used.
            var bounds = (this.CurrentImageAccessor != null) ? this.CurrentImageAccessor.Bounds : this.Input.Bounds.Clone();
            // The origin is the centre in pixel coordinates, e.g. 255.5 for a width of 512, and it
            // is passed as both origins of GetOriginTransform.
            double[,] origin = { { (bounds.SizeX - 1) / 2.0 }, { (bounds.SizeY - 1) / 2.0 } };
            imageTransform[0, 3] = -IpMath.Clip(ShiftX, bounds.SizeX - 0.001, -bounds.SizeX + 0.001);
            imageTransform[1, 3] = -IpMath.Clip(ShiftY, bounds.SizeY - 0.001, -bounds.SizeY + 0.001);

            return imageTransform.GetOriginTransform(origin, origin);
        }

        private Matrix Make3DTranslationMat()
        {
            Matrix imageTransform = new Matrix(3, 4, true);
            var bounds = (this.CurrentImageAccessor != null) ? this.CurrentImageAccessor.Bounds : this.Input.Bounds.Clone();
            double[,] origin = { { (bounds.SizeX - 1) / 2.0 }, 
                                 { (bounds.SizeY - 1) / 2.0 },
                                 { (bounds.GetSize(this.UsedImageDimension) - 1) / 2.0 } 
                               };
            imageTransform[0, 3] = -IpMath.Clip(ShiftX, bounds.SizeX - 0.001, -bounds.SizeX + 0.001);
            imageTransform[1, 3] = -IpMath.Clip(ShiftY, bounds.SizeY - 0.001, -bounds.SizeY + 0.001);
            // The third axis uses the size of UsedImageDimension: a stack of 20 planes clips
            // Shift3rd to ±19.999 and centres it at 9.5.
            imageTransform[2, 3] = -IpMath.Clip(Shift3rd, bounds.GetSize(this.UsedImageDimension) - 0.001, -bounds.GetSize(this.UsedImageDimension) + 0.001);

            return imageTransform.GetOriginTransform(origin, origin);
        }

        private Affine2d Get2dPrimitive()
        {
            Affine2d primitive = new Affine2d();
            // Every call builds a new primitive from the current channel's shifts; the cast
            // converts the Matrix to the double[,] form the primitive takes.
            primitive.Matrix = (double[,])this.Make2DTranslationMat();
            primitive.Interpolation = Interpolation.Linear;
            primitive.BackgroundPixel = bkPixel;
            primitive.SetReference(this.Input);
            return primitive;
        }

        private Affine3d Get3dPrimitive()
        {
            Affine3d primitive = new Affine3d();
            primitive.Matrix = (double[,])this.Make3DTranslationMat();
            primitive.Interpolation = Interpolation.Linear;
            primitive.BackgroundPixel = bkPixel;
            // ThirdDimension names the image axis that the third matrix row addresses, the same
            // one whose size clipped Shift3rd.
            primitive.ThirdDimension = base.UsedImageDimension;
            primitive.SetReference(this.Input);
            return primitive;
        }

        private void UpdateShiftUI()
        {
            // The Shift3rd editor is shown only when a third processing dimension is chosen.
            if (this.Dimension3rd != ThirdProcessingDimension.None)
            {
                this.Metadata["Shift3rd"].Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.Metadata["Shift3rd"].Visibility = System.Windows.Visibility.Collapsed;
            }

            // Without an input there is no size to derive ranges from, so only the visibility
            // changes.
            if (this.Input == null)
            {
                return;
            }


            // Update ranges.
            var shiftXMetadata = this.Metadata.GetValueMetadata<RangeMetadata>("ShiftX");
            var shiftYMetadata = this.Metadata.GetValueMetadata<RangeMetadata>("ShiftY");
            var shift3rdMetadata = this.Metadata.GetValueMetadata<RangeMetadata>("Shift3rd");

            var bounds = this.Input.Bounds.Clone();

            // The chained assignment sets the maximum to the axis size and the minimum to its
            // negative, e.g. -512..512 for 512 pixels, while the matrix builders clip slightly
            // tighter to ±511.999.
            shiftXMetadata.Minimum = -(shiftXMetadata.Maximum = bounds.SizeX);
            shiftYMetadata.Minimum = -(shiftYMetadata.Maximum = bounds.SizeY);
            shift3rdMetadata.Minimum = -(shift3rdMetadata.Maximum = bounds.GetSize(this.UsedImageDimension));
        }

        #endregion
    }
}
