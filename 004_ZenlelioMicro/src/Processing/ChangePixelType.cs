/*
 * Converts an image to the pixel type chosen in PixelType, which can be any of the gray or BGR
 * variants listed in the constructor. The constructor stores that list as the metadata of the
 * PixelType property. Before execution, InitializeOutputImageOverride prepares the output. For an
 * ImageDocument it builds the target type, bounds and cleaned-up metadata; for an ImageSubBlock it
 * zero-fills the block and gives it the target type. Execute2d then hands each strip tile to a new
 * ChangePixelType2d. After a run without errors, PostExecuteOverride rebuilds every channel's
 * display mapping for the new component bit count.
 */
using System;
using System.Linq;

using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.Primitives;
using CyriTix.View;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    [PreviewProvider(typeof(ImagePyramidPreviewProvider))]
    [Function("ChangePixelType", "Converts the pixel type of an image.")]
    public class ChangePixelType : ImageProcessingFunction1In1Out
    {
        public ChangePixelType()
        {
            // Half the processor count minus one, never below 1, with integer division: 8 cores
            // give 8/2-1 = 3, 2 cores give 0 and 1 core gives -1, and both of those clamp to 1.
            MaxThreadCount = Math.Max(Environment.ProcessorCount / 2 - 1, 1);
            TileMode = Image2dTileMode.Strip;

            // Each item pairs a PixelType value with its display label and a second string;
            // together they are the choices offered for the PixelType property.
            MetadataListItemCollection itemList = new MetadataListItemCollection();
            itemList.Add(new MetadataListItem(PixelType.Gray8, "8 Bit", "PixelTypes_Gray8"));
            itemList.Add(new MetadataListItem(PixelType.Gray16, "16 Bit", "PixelTypes_Gray16"));
            itemList.Add(new MetadataListItem(PixelType.Gray32Float, "Float (32 Bit)", "PixelTypes_Gray32Float"));
            itemList.Add(new MetadataListItem(PixelType.Gray32Complex, "Complex (2x32 Bit)", "PixelTypes_Gray64ComplexFloat"));
            itemList.Add(new MetadataListItem(PixelType.Bgr24, "24 Bit", "PixelTypes_Bgr24"));
            itemList.Add(new MetadataListItem(PixelType.Bgr48, "48 Bit", "PixelTypes_Bgr48"));
            itemList.Add(new MetadataListItem(PixelType.Bgr96Float, "Float RGB (3x32 Bit)", "PixelTypes_Bgr96Float"));
            itemList.Add(new MetadataListItem(PixelType.Bgr192ComplexFloat, "Complex RGB (6x32 Bit)", "PixelTypes_Bgr192ComplexFloat"));

            Metadata.Add(new FunctionPropertyMetadata("PixelType", itemList));
            ImageAccessorSplitMode = ImageSubsetSplitMode.NoXYSplit;
        }

        /// <summary>
        /// The constructor assigns no value, so until it is set this holds the enum's default
        /// value.
        /// </summary>
        [FunctionProperty]
        public PixelType PixelType
        {
            get;
            set;
        }

        /// <summary>
        /// Support is decided entirely by the primitive that does the conversion; the new instance
        /// is only queried and then dropped.
        /// </summary>
        public override bool SupportsInputPixelType(PixelType inputPixelType)
        {
            var primitive = new Processing.Primitives.ChangePixelType2d();
            return primitive.SupportsInputPixelType(inputPixelType);
        }

        protected override void InitializeOutputImageDocumentOverride(ImageDocument inputImageDocument, ImageDocument outputImageDocument)
        {
            SkipChannelsOutsideWrappedRegion(inputImageDocument as ImageDocumentWrapper, outputImageDocument);

            // With a ROI and RoiExterior.Replace, the output covers only the ROI bounds; in every
            // other case it spans the whole input.
            SubsetBounds bounds = RoiBounds != null && this.RoiExterior == RoiExterior.Replace ? RoiBounds : inputImageDocument.Bounds;

            outputImageDocument.InitializeFrom(inputImageDocument, PixelType, bounds, false);
            // Edits below go to the clone returned here, not to the input document's metadata
            // itself.
            ImageMetadataStore metadata = inputImageDocument.Metadata.Clone();
            // A non-complex target drops the "DFT" subtype marker; complex targets keep it.
            if (!PixelType.IsComplex() && metadata.Information.Document.SubType == "DFT")
            {
                metadata.Information.Document.SubType = null;
            }
            metadata.SetPixelType(PixelType);
            outputImageDocument.SetMetadata(metadata);
            // With a ROI, RoiExterior.None and a real change of type, the ROI is intersected with
            // the output bounds. If the result differs from the full output, for example a
            // 100-pixel ROI inside a 1000-pixel-wide image, only a warning is logged and execution
            // continues.
            if (RoiBounds != null && RoiExterior == RoiExterior.None && inputImageDocument.PixelType != PixelType)
            {
                SubsetBounds subsetBounds = outputImageDocument.Bounds.Clone();
                subsetBounds.Intersect(RoiBounds);
                if (!subsetBounds.Matches(outputImageDocument.Bounds))
                {
                    string message = Localizer.Instance.GetString("RoiExteriorWarning_InvalidRoiExteriorText", "ROI exterior cannot be established.");
                    LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, message));
                }
            }
        }
        /// <summary>
        /// Documents go through the document initialisation above. Sub-blocks are zero-initialised
        /// and then set to the target type with the reference bounds. Any other kind of image is
        /// left untouched.
        /// </summary>
        protected override void InitializeOutputImageOverride(object referenceImage, object outputImage)
        {
            var outputDocument = outputImage as ImageDocument;
            var refDocument = referenceImage as ImageDocument;
            
            if (outputDocument != null)
            {
                this.InitializeOutputImageDocumentOverride(refDocument, outputDocument);
                return;
            }
            var outputBlock = outputImage as ImageSubBlock;
            var refBlock = referenceImage as ImageSubBlock;
            if (outputBlock != null)
            {
                // When output and reference are the same block it is left as is, rather than being
                // reinitialised from itself.
                if (outputBlock != refBlock)
                {
                    outputBlock.InitializeFrom(refBlock, ImageSubBlockInitializeModes.Zero | ImageSubBlockInitializeModes.SkipComponentMetadata);
                    outputBlock.Initialize(PixelType, refBlock.Bounds);
                }
                return;
            }
        }

        /// <summary>
        /// Each tile call builds its own primitive, so strips processed on up to MaxThreadCount
        /// threads share no primitive state; ExecuteSite is cleared once the tile is done.
        /// </summary>
        protected override void Execute2d(Image2d input, Image2d output, TileContext tileContext)
        {
            var primitive = new Processing.Primitives.ChangePixelType2d();
            primitive.PixelType = this.PixelType;
            primitive.ExecuteSite = this.ExecuteSite;
            primitive.Execute(input, output);
            primitive.ExecuteSite = null;
        }

        /// <summary>
        /// Display mappings are rebuilt only after a run without errors; the base post-processing
        /// always runs.
        /// </summary>
        protected override void PostExecuteOverride()
        {
            if (LastError == null)
            {
                AdjustDataMappings();
            }

            base.PostExecuteOverride();
        }

        private static PixelType GetPixelType(ImageDocument inputImageDocument, int channelIndex)
        {
            ImageSubBlock channelBlock = inputImageDocument.SubBlocks.FirstOrDefault(b => b.Bounds.GetRange(ImageDimension.C).Contains(channelIndex));         
            if (channelBlock != null)
            {
                return channelBlock.PixelType;
            }

            return inputImageDocument.PixelType;
        }
        /// <summary>
        /// Returns without changes unless both Input and Output are ImageDocuments. Otherwise, for
        /// each display channel it binds an accessor to that output channel, initialises the range
        /// for the target bit count and type, refreshes factor and offset, and takes min/max from
        /// the converted data.
        /// </summary>
        private void AdjustDataMappings()
        {
            var inputImageDocument = this.Input as ImageDocument;
            var outputImageDocument = this.Output as ImageDocument;
            if (inputImageDocument == null || outputImageDocument == null)
            {
                return;
            }

            // Adjust the display settings
            var imageDocumentMetadata = outputImageDocument.Metadata;

            // correct the bit count, default value is not consistent
            imageDocumentMetadata.Information.Image.ComponentBitCount = PixelType.GetComponentBitCount();
            // The histogram range is stored as the bit count's text, so a 16-bit component type
            // gives "16".
            imageDocumentMetadata.DisplaySetting.HistogramRange = PixelType.GetComponentBitCount().ToString();

            int bitCount = PixelType.GetComponentBitCount();
            for (int i = 0; i < imageDocumentMetadata.DisplaySetting.Channels.Count; i++)
            {
                var newDataMapping       = imageDocumentMetadata.DisplaySetting.Channels[i];
                // StartC = i restricts the accessor to channel i, so mapping i is computed from
                // its own channel's pixels.
                var currentImageAccessor = outputImageDocument.CreateAccessor(new SubsetBounds { StartC = i });
                newDataMapping.SetCurrentImageAccessor(currentImageAccessor);
                newDataMapping.InitializeRange(bitCount, this.PixelType);
                newDataMapping.UpdateFactorAndOffset();
                var h = newDataMapping.Histogram;
                newDataMapping.SetMinMax();
            }

        }

    }
}
