/*
 * Runs a timelapse primitive block by block along the time dimension, so each subclass only has to
 * supply that primitive through GetPrimitive. The constructor and PreExecuteOverride fix
 * processing to time with ROI processing off. InitializeOutputImageDocumentOverride builds the
 * output document from the primitive's bounds. It copies or trims the reference sub-blocks to the
 * output time range and takes metadata, scaling and display settings from the primitive. Each
 * block then goes through Execute3d, while every 2d entry point throws. GetPrimitive is asked
 * again at each step, so each step uses the parameter values current at that moment.
 */
using System;
using System.Windows;
using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;



namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Base class for Timelapse image processing functions.
    /// </summary>
    public abstract class TimelapseFunctionBase : ImageProcessingFunction1In1Out, IPrimitiveFunction
    {

        /// <summary>
        /// Returns the specific timelapse primitive.
        /// </summary>
        /// <returns></returns>
        protected abstract TimelapsePrimitive GetPrimitive();



        /// <summary>
        /// Initializes a new instance of the <see cref="TimelapseFunctionBase"/> class.
        /// </summary>
        protected TimelapseFunctionBase()
        {
            // This block mode is only the default on a new instance; PreExecuteOverride replaces
            // it with BlockNoDims before every run.
            BlockMode = Image3dTileMode.BlockAllDimsXYZC;
            ProcessingDimension = ImageDimension.T;
            CanRoiProcessing = false;
            // Dimension3rd is read-only and always Time, so its metadata is collapsed rather than
            // offered as a choice.
            Metadata["Dimension3rd"] = new FunctionPropertyMetadata("Dimension3rd", ThirdProcessingDimension.T)
            {
                Visibility = Visibility.Collapsed
            };
        }

        /// <summary>
        /// Gets the dimension of the third dimension.
        /// </summary>
        /// <value>The  dimension.</value>
        [FunctionProperty]
        public ThirdProcessingDimension Dimension3rd
        {
            get
            {
                return ThirdProcessingDimension.T;
            }
        }

        #region IPrimitiveFunction Members

        /// <summary>
        /// The explicit interface member hands out the same primitive that the subclass returns
        /// through the protected abstract GetPrimitive.
        /// </summary>
        ImageProcessingPrimitive IPrimitiveFunction.GetPrimitive()
        {
            return GetPrimitive();
        }

        #endregion

        /// <summary>
        /// Has the multi channel properties override.
        /// </summary>
        /// <returns></returns>
        public override bool HasMultiChannelPropertiesOverride()
        {
            return false;
        }

        /// <summary>
        /// Checks whether a given pixel type is supported for input.
        /// </summary>
        /// <param name="pixelType"></param>
        /// <returns></returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Pixel type support is decided by a primitive built from the current parameters, not
            // by the function itself.
            return GetPrimitive().SupportsInputPixelType(pixelType);
        }

        /// <summary>
        /// Pre-executes the override.
        /// </summary>
        protected override void PreExecuteOverride()
        {
            // Setting the mode, dimension and ROI flag here means every run starts from the same
            // state, whatever was set since construction.
            BlockMode = Image3dTileMode.BlockNoDims;
            ProcessingDimension = ImageDimension.T;
            CanRoiProcessing = false;
            base.PreExecuteOverride();
            // Repeated after the base call so that ROI processing is still off once the base step
            // returns.
            CanRoiProcessing = false;
        }
        /// <summary>
        /// Initializes the output image document override.
        /// </summary>
        /// <param name="referenceImageDocument">The reference image document.</param>
        /// <param name="outputImageDocument">The output image document.</param>
        protected override void InitializeOutputImageDocumentOverride(ImageDocument referenceImageDocument, ImageDocument outputImageDocument)
        {
            ImageProcessingPrimitive primitive = GetPrimitive();

            // The output document takes the primitive's bounds for the reference, which may differ
            // from the input bounds along time.
            SubsetBounds bounds = primitive.GetBounds(referenceImageDocument.Bounds);
            outputImageDocument.Initialize(bounds);

            // Exclusive end of the output time range; for StartT 0 and SizeT 10 it is 10.
            int numOutTs = bounds.StartT + bounds.SizeT;

            foreach (ImageSubBlock subBlock in referenceImageDocument.SubBlocks)
            {
                // A sub-block that ends at or before the output end is copied whole, with its
                // display settings cloned.
                if (subBlock.Bounds.StartT + subBlock.Bounds.SizeT <= numOutTs)
                {
                    // Clone sub-blocks.
                    ImageSubBlock outputSubBlock = new ImageSubBlock();
                    outputSubBlock.InitializeFrom(subBlock, ImageSubBlockInitializeModes.CloneDisplaySettings);

                    outputImageDocument.SubBlocks.Add(outputSubBlock);
                }
                else if (subBlock.Bounds.StartT < numOutTs)
                {
                    // Reduce size of Sub-blocks.
                    ImageSubBlock outputSubBlock = new ImageSubBlock();
                    SubsetBounds snippedBounds = subBlock.Bounds.Clone();
                    snippedBounds.SizeT = numOutTs - subBlock.Bounds.StartT;

                    // The trimmed sub-block gets only the pixel type and the reduced bounds;
                    // unlike the whole-copy branch, no display settings are cloned.
                    outputSubBlock.Initialize(subBlock.PixelType, snippedBounds);

                    outputImageDocument.SubBlocks.Add(outputSubBlock);
                }
            }

            primitive = GetPrimitive();
            // Metadata, scaling and display setting all come from the primitive, so any change it
            // makes along time shows in the output document.
            outputImageDocument.SetMetadata(primitive.GetMetadata(referenceImageDocument));
            outputImageDocument.Metadata.Scaling = primitive.GetScaling(referenceImageDocument.Metadata.Scaling);
            outputImageDocument.Metadata.DisplaySetting = GetPrimitive().GetDisplaySetting(referenceImageDocument);
            outputImageDocument.DocumentSubType = referenceImageDocument.DocumentSubType;

            // The reference is passed as an ImageDocumentWrapper cast, which yields null when it
            // is a plain document.
            SkipChannelsOutsideWrappedRegion(referenceImageDocument as ImageDocumentWrapper, outputImageDocument);

        }

        /// <summary>
        /// Executes the 3d.
        /// </summary>
        /// <param name="inputs3d">The inputs3d.</param>
        /// <param name="outputs3d">The outputs3d.</param>
        /// <param name="tileContext">The tile context.</param>
        protected override void Execute3d(Image3d[] inputs3d, Image3d[] outputs3d, BlockContext tileContext)
        {
            // Null arrays are passed on as null; otherwise only the first input and first output
            // are used.
            Image3d input3d = inputs3d != null ? inputs3d[0] : null;
            Image3d output3d = outputs3d != null ? outputs3d[0] : null;

            Execute3d(input3d, output3d, tileContext);
        }

        /// <summary>
        /// Executes the 3d.
        /// </summary>
        /// <param name="input3d">The input3d.</param>
        /// <param name="output3d">The output3d.</param>
        /// <param name="blockContext">The tile context.</param>
        protected override void Execute3d(Image3d input3d, Image3d output3d, BlockContext blockContext)
        {
            // The output block takes its size from the block context's output box and its pixel
            // type from the input, with no border.
            output3d.Initialize(blockContext.OutputBox.Width, blockContext.OutputBox.Height, blockContext.OutputBox.Depth, input3d.PixelType, Image3dBorder.Empty);

            TimelapsePrimitive primitive = GetPrimitive();
            // The execute site is attached only for the duration of this call and is cleared right
            // after Execute returns.
            primitive.ExecuteSite = ExecuteSite;
            primitive.Execute(input3d, output3d);
            primitive.ExecuteSite = null;
        }

        /// <summary>
        /// Executes the 2d.
        /// </summary>
        /// <param name="inputs2d">The inputs2d.</param>
        /// <param name="outputs2d">The outputs2d.</param>
        /// <param name="tileContext">The tile context.</param>
        /// <exception cref="T:System.NotSupportedException"></exception>
        protected sealed override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
        {
            // Timelapse functions work only on 3d blocks; the 2d entry points are sealed so that
            // subclasses cannot bring back a 2d path.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Executes the 2d.
        /// </summary>
        /// <param name="input2d">The input2d.</param>
        /// <param name="output2d">The output2d.</param>
        /// <param name="tileContext">The tile context.</param>
        /// <exception cref="T:System.NotSupportedException"></exception>
        protected sealed override void Execute2d(Image2d input2d, Image2d output2d, TileContext tileContext)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Pre-executes the 2d.
        /// </summary>
        /// <param name="tileContext">The tile context.</param>
        /// <exception cref="T:System.NotSupportedException"></exception>
        protected sealed override void PreExecute2d(TileContext tileContext)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the border of the processing function.
        /// </summary>
        /// <returns></returns>
        protected sealed override Image2dBorder GetBorder2d()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the border of the processing function.
        /// </summary>
        /// <returns></returns>
        protected override Image3dBorder GetBorder3d()
        {
            // The 3d border comes from the primitive, so the needed margin depends on the current
            // parameters.
            return GetPrimitive().GetBorder3d();
        }
    }
}
