/*
 * Base for functions that split an image with several components per pixel into single-component
 * output images. It accepts only inputs with at least two components, and on each 2D tile it runs
 * SplitChannels to fill the output tiles. When an output document is initialised, it copies the
 * reference document's bounds and metadata and rewrites every pixel-type entry to OutputPixelType.
 * Subclasses add the output slots and offer the choices for OutputPixelType. The Input setter
 * calls the empty OnInputChanged hook so that subclasses can react.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    public class ComponentSplitter : ImageProcessingFunction
    {
        public ComponentSplitter()
        {
            InputImages.Add(null);
            TileMode = Image2dTileMode.PreferLargeTileSize;
        }

        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public IImage Input
        {
            get { return InputImages[0]; }
            set
            {
                InputImages[0] = value;
                OnInputChanged();
            }
        }

        [FunctionProperty]
        public PixelType OutputPixelType { get; set; }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return PixelHelper.GetComponentCount(pixelType) >= 2;
        }

        protected override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
        {
            SplitChannels splitter = new SplitChannels();
            // A colour input fills three outputs, passed in reverse index order: the splitter's
            // first output goes to outputs2d[2] and its last to outputs2d[0].
            if (PixelHelper.GetIsColor(inputs2d[0].PixelType))
            {
                PixelType outputPixelType = OutputPixelType;
                // For non-integer colour input the selected OutputPixelType is ignored: complex
                // input always gives Gray64ComplexFloat, and any other float input gives
                // Gray32Float, even when Gray8 was chosen.
                if (!PixelHelper.GetIsInteger(inputs2d[0].PixelType))
                {
                    outputPixelType = PixelHelper.IsComplex(inputs2d[0].PixelType) ? PixelType.Gray64ComplexFloat : PixelType.Gray32Float;
                }
                splitter.Execute(inputs2d[0], outputs2d[2], outputs2d[1], outputs2d[0], outputPixelType);
            }
            else
            {
                // A non-colour input with two or more components is split into the first two
                // outputs only, with no pixel type passed.
                splitter.Execute(inputs2d[0], outputs2d[0], outputs2d[1]);
            }
        }

        protected override void InitializeOutputImageOverride(object referenceImage, object outputImage)
        {
            // Only document references get their metadata prepared; any other reference leaves the
            // output untouched.
            if (!(referenceImage is ImageDocument)) return;

            // skip channels identified to be outside the wrapped image region
            SkipChannelsOutsideWrappedRegion(referenceImage as ImageDocumentWrapper, outputImage);

            ImageDocument referenceDocument = referenceImage as ImageDocument;
            ImageDocument outputDocument = outputImage as ImageDocument;

            // The output takes the reference bounds with the new pixel type, then works on a
            // cloned copy of the metadata, so edits below never touch the input's metadata.
            outputDocument.Initialize(OutputPixelType, referenceDocument.Bounds);
            outputDocument.SetMetadata(referenceDocument.Metadata.Clone());

            ImageMetadataStore outputMetadata = outputDocument.Metadata;

            InformationImageMetadata outputInformation = outputMetadata.Information.Image;
            outputInformation.PixelType = OutputPixelType;
            outputInformation.ComponentBitCount = PixelHelper.GetComponentBitCount(OutputPixelType);

            // Every dimension channel gets the new pixel type and a bit count derived from it,
            // keeping the channel entries consistent with the image-level entry set just above.
            foreach (DimensionChannelMetadata channel in outputInformation.Dimensions.Channels)
            {
                channel.PixelType = OutputPixelType;
                channel.ComponentBitCount = PixelHelper.GetComponentBitCount(channel.PixelType);
            }

            // apparently all display channels are there; just update the pixel type
            foreach (var displayChannel in outputMetadata.DisplaySetting.Channels)
            {
                if (displayChannel.DimensionChannel != null)  // shouldn't be null
                {
                    displayChannel.DimensionChannel.PixelType = OutputPixelType;
                    displayChannel.DimensionChannel.ComponentBitCount = PixelHelper.GetComponentBitCount(OutputPixelType);
                }
                // Reset runs for every display channel, including one whose DimensionChannel is
                // null.
                displayChannel.Reset();  // ensure that the mapping covers the full supposed range of the new mapping
            }

            // if the document has a DFT psf, then set the appropriate value
            if (referenceDocument.Metadata.Information.Processing.HasPSF &&
                referenceDocument.Metadata.Information.Processing.DFT.HasRefPixelType)
            {
                // A DFT document split into a non-complex type loses its DFT subtype, and the
                // early return leaves the copied RefPixelType as it was.
                if (referenceDocument.DocumentSubType == "DFT" && !PixelHelper.IsComplex(OutputPixelType))
                {
                    outputDocument.DocumentSubType = null;
                    return;
                }

                PixelType inputPixelType = referenceDocument.Metadata.Information.Processing.DFT.RefPixelType.Value;
                // Otherwise the stored reference type is reduced to its per-component type,
                // matching outputs that now hold one component each.
                outputDocument.Metadata.Information.Processing.DFT.RefPixelType = PixelHelper.GetComponentPixelType(inputPixelType);
            }
        }

        /// <summary>
        /// Empty hook called after every Input assignment, including one that sets the same image
        /// again.
        /// </summary>
        protected virtual void OnInputChanged()
        {
        }
    }
}
