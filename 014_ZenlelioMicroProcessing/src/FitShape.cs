/*
 * Wraps the FitShape3d primitive as a processing function that fits a plane, cylinder or sphere to
 * a topography image or to a rectangular region of it. The output document is rebuilt as a
 * topography with a texture in channel 0 and a float height map in channel 1, sized like the input
 * and with the Z scaling removed. Execute3d derives the rectangle to fit from the block offset or
 * the stored region bounds, runs the primitive on the 3D block and copies its FittingParams, so
 * callers can read them after execution.
 */
using System;
using Zenlelio.Micro.Document;
using CyriTix;
using CyriTix.AccessModel;
using CyriTix.Primitives;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
    /// <summary>Fitting function to fit a structure (plane, cylinder or sphere) to an image (stack).</summary>
    [FunctionAttribute("FitShape", "Fitting a structure (plane, cylinder, sphere) to an image or ROI in an image.")]
    public class FitShape : ImageProcessingFunction
    {
        /// <summary>
        /// Holds roi subset if available
        /// </summary>
        private SubsetBounds roiBounds;
        /// <summary>
        /// Passed to the primitive as ScalingMicrons on every execution.
        /// </summary>
        private Vector scalingMicrons;

        /// <summary>Initializes a new instance of the <see cref="FitShape"/> class.</summary>
        public FitShape()
        {
            // The three shapes offered map onto the FittingShape values the primitive receives;
            // Plane is the default, and CorrectRoi defaults to false.
            MetadataListItemCollection detectionMethods = new MetadataListItemCollection(
              FittingShape.Plane, "@FittingShape_Plane|Plane",
              FittingShape.Cylinder, "@FittingShape_Cylinder|Cylinder",
              FittingShape.Sphere, "@FittingShape_Sphere|Sphere");

            this.Metadata.Add(new FunctionPropertyMetadata("FittingShape", detectionMethods, FittingShape.Plane, ShowAllMode.ShowAlways));
            this.Metadata.Add(new FunctionPropertyMetadata("CorrectRoi", false));

            this.FittingShape = this.Metadata["FittingShape"].GetDefaultValue<FittingShape>();
            this.CorrectRoi = this.Metadata["CorrectRoi"].GetDefaultValue<bool>();
        }

        #region Function Properties

        /// <summary>
        /// Sets the input for the FitShape function.
        /// </summary>
        /// <value>The input.</value>
        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public IImage Input
        {
            set
            {
                // Input and output both occupy slot 0 of their image collections.
                this.InputImages.SetItemSafe(0, value);
            }

            get
            {
                return this.InputImages.GetItemSafe(0);
            }
        }

        /// <summary>
        /// Gets or sets the output of the FitShape function.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public IImage Output
        {
            set
            {
                this.OutputImages.SetItemSafe(0, value);
            }

            get
            {
                return this.OutputImages.GetItemSafe(0);
            }
        }

        /// <summary>
        /// Gets or sets the method used to fit.
        /// </summary>
        /// <value>The fitting shape.</value>
        [FunctionProperty]
        public FittingShape FittingShape { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether auto correction of irregularly shaped roi (squared each time) is allowed.
        /// </summary>
        /// <value><c>true</c> if should correct roi; otherwise, <c>false</c>.</value>
        [FunctionProperty]
        public bool CorrectRoi { get; set; }

        /// <summary>
        /// Gets the fitting parameters. (e.g. surface equation and normal vector for plane fitting)
        /// </summary>
        /// <value>The fitting parameters.</value>
        public Matrix FittingParams { get; private set; }

        #endregion Function properties

        /// <summary>
        /// Query whether one input image can have a certain PixelType. This method is called from input images.
        /// </summary>
        /// <param name="pixelType">type of the pixel.</param>
        /// <returns>
        /// must be true, if a pixel of that type can be present true or false.
        /// </returns>
        public override bool SupportsInputPixelType(Imaging.PixelType pixelType)
        {
            // Delegating to a throwaway primitive keeps the accepted input types identical to
            // those of FitShape3d.
            return (new FitShape3d()).SupportsInputPixelType(pixelType);
        }

        /// <summary>
        /// Initializes the image document of the output image.
        /// Called when the function is initially executed and creates a new ImageDocument for the output image.
        /// </summary>
        /// <param name="referenceImageDocument">The image document of the input image.</param>
        /// <param name="outputImageDocument">A new empty image document for the output image.</param>
        protected override void InitializeOutputImageDocumentOverride(ImageDocument referenceImageDocument, ImageDocument outputImageDocument)
        {
            // Get pixel type from referenceImageDocument
            TopographyAccessor inspector = new TopographyAccessor();
            inspector.Attach(referenceImageDocument);
            // The texture pixel type is taken from the first texture of the first topography item
            // in the input document, so the input must contain at least one of each.
            PixelType pixelTextureType = inspector.Items[0].Textures[0].CreateImageAccessor().PixelType;

            SubsetBounds bounds = referenceImageDocument.Bounds;

            // Sub-blocks and metadata are cleared so the document can be rebuilt from scratch as a
            // topography.
            outputImageDocument.SubBlocks.Clear();
            outputImageDocument.Metadata.Clear();
            outputImageDocument.Metadata.Appliances.Clear();

            outputImageDocument.DocumentSubType = "Topography";

            TopographyAccessor accessor = new TopographyAccessor();
            accessor.Attach(outputImageDocument);
            // Texture and height map share the input's X and Y size and sit in channels 0 and 1.
            accessor.AddTexture(pixelTextureType, new SubsetBounds(bounds.SizeX, bounds.SizeY) { StartC = 0 });

            accessor.AddHeightMap(PixelType.Gray32Float, new SubsetBounds(bounds.SizeX, bounds.SizeY) { StartC = 1 });

            // Scaling is cloned so that removing Z does not alter the input document; the output
            // has no z-axis.
            Scaling scaling = referenceImageDocument.Metadata.Scaling.Clone();
            if (scaling.Items.Contains("Z"))
            {
                scaling.Items.Remove("Z");
            }

            outputImageDocument.Metadata.Scaling = scaling;
        }

        /// <summary>
        /// Performs the core of the 3D image processing function.
        /// </summary>
        /// <param name="inputs3d">Input images.</param>
        /// <param name="outputs3d">Output images.</param>
        /// <param name="blockContext">Context information for block processing.</param>
        protected override void Execute3d(Image3d[] inputs3d, Image3d[] outputs3d, BlockContext blockContext)
        {
            // By default the whole input plane is fitted, starting at (0, 0).
            int x = 0, y = 0;
            int sizx = inputs3d[0].Width;
            int sizy = inputs3d[0].Height;

            // In block processing, the height map output is initialized as a single float plane of
            // the input's size, and the rectangle's origin becomes the block's input offset.
            if (blockContext != null)
            {
                // Initialize output
                outputs3d[1].Initialize(inputs3d[0].Width, inputs3d[0].Height, 1, PixelType.Gray32Float, Image3dBorder.Empty);
                var inpox = blockContext.InputBox;
                x = inpox.X;
                y = blockContext.InputBox.Y;
            }

            // Region bounds take priority over the block offset. Each start is limited by the
            // image size minus 1 and 0, and each size by the image size and 1; the starts use the
            // image sizes before sizx and sizy are narrowed.
            if (roiBounds != null)
            {
                x = roiBounds.StartX.Clip(sizx - 1, 0);
                y = roiBounds.StartY.Clip(sizy - 1, 0);
                sizx = roiBounds.SizeX.Clip(sizx, 1);
                sizy = roiBounds.SizeY.Clip(sizy, 1);
            }

            // Output 0 takes the input's content before the primitive runs.
            outputs3d[0].InitializeFrom(inputs3d[0], Image3dInitializeModes.CopyContent);

            // The fitting rectangle, shape, correction flag and scaling are passed to a new
            // primitive on each call.
            FitShape3d primitive = new FitShape3d
            {
                FittingShape = this.FittingShape,
                CorrectRoi = this.CorrectRoi,
                ScalingMicrons = this.scalingMicrons,
                RoiRect = new System.Windows.Int32Rect(x, y, sizx, sizy)
            };

            primitive.ExecuteSite = this.ExecuteSite;
            primitive.Execute(inputs3d, outputs3d);
            primitive.ExecuteSite = null;
            // FittingParams is refreshed only after the primitive returns; if it throws, the
            // previous value stays.
            this.FittingParams = primitive.FittingParams;
        }
    }
}
