/*
 * Negates every bit of the input image with Invert2d, one strip tile at a time, keeping the
 * input's pixel type. After execution the output document's display settings are rebuilt in two
 * passes. On success, AdjustDataMappings re-initialises only the channels whose sub-block type
 * differs in integer-ness from the document's type. ResetDisplaySetting then always runs and
 * re-initialises every channel from the input pixel type.
 */
using System;
using System.Linq;

using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    ///     Class Not.
    /// </summary>
    [PreviewProvider(typeof(ImagePyramidPreviewProvider))]
    [Function("Not", "Performs bit-by-bit negation of the Input image.")]
    public class Invert : ImageProcessingFunction1In1Out
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="Invert"/> class.
        /// </summary>
        public Invert()
        {
            TileMode = Image2dTileMode.Strip;

        }

        /// <summary>
        /// Executes specified input.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="output">The output.</param>
        /// <param name="tileContext">The tile context.</param>
        protected override void Execute2d(Image2d input, Image2d output, TileContext tileContext)
        {
            var negative2d = new Invert2d();
            // The tile is zero-initialised with the input's layout, so the output keeps the
            // input's pixel type and size before negation fills it.
            output.InitializeFrom(input, Image2dInitializeModes.Zero);
            negative2d.Execute(input, output);

        }


        /// <summary>
        /// Determines whether [is pixel type supported] [the specified pixel type].
        /// </summary>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <returns><c>true</c> if [is pixel type supported] [the specified pixel type]; otherwise, <c>false</c>.</returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            var primitive = new Invert2d();
            return primitive.SupportsInputPixelType(pixelType);
        }

        /// <summary>
        /// ResetDisplaySetting runs whether or not LastError is set; only AdjustDataMappings
        /// depends on success.
        /// </summary>
        protected override void PostExecuteOverride()
        {
            if (LastError == null)
            {
                AdjustDataMappings();
            }

            // Do not recuperate the display settings           
            ResetDisplaySetting();
            base.PostExecuteOverride();
        }

        /// <summary>
        /// Returns the pixel type of the first sub-block whose channel range contains the index,
        /// for example a block spanning channels 0-1 for index 1; when no block matches, it returns
        /// the document's overall type.
        /// </summary>
        private static PixelType GetPixelType(ImageDocument inputImageDocument, int channelIndex)
        {
            ImageSubBlock channelBlock = inputImageDocument.SubBlocks.FirstOrDefault(b => b.Bounds.GetRange(ImageDimension.C).Contains(channelIndex));         
            if (channelBlock != null)
            {
                return channelBlock.PixelType;
            }

            return inputImageDocument.PixelType;
        }
        private void AdjustDataMappings()
        {
            var inputImageDocument = this.Input as ImageDocument;
            var outputImageDocument = this.Output as ImageDocument;
            if (inputImageDocument == null || outputImageDocument == null)
            {
                return;
            }

            // Adjust the display settings
            var dataMappingCollection = outputImageDocument.Metadata.DisplaySetting.Channels;


            // Document-level values, compared against each channel's own block type below.
            var inputComponentBitCount = Input.PixelType.GetComponentBitCount();
            bool isCurrentPixelTypeInt = Input.PixelType.GetIsInteger();

            for (int i = 0; i < dataMappingCollection.Count; i++)
            {
                var dataMapping = dataMappingCollection[i];

                // Adjust the display settings block-wise
                PixelType pixelType = GetPixelType(inputImageDocument, i);
                var isPixelTypeInt = pixelType.GetIsInteger();
                // XOR is true only when exactly one side is integer, for example an integer
                // document whose channel block is float. Channels where both sides agree keep
                // their mapping unchanged.
                if (isCurrentPixelTypeInt ^ isPixelTypeInt)
                {
                    // Kept so the user's limits survive InitializeRange; they are restored for
                    // non-complex channels, while complex channels take min/max from the inverted
                    // data.
                    double prevHighValue = dataMapping.HighValue;
                    double prevLowValue = dataMapping.LowValue;

                    var currentImageAccessor = outputImageDocument.CreateAccessor(new SubsetBounds { StartC = i });
                    dataMapping.SetCurrentImageAccessor(currentImageAccessor);
                    dataMapping.InitializeRange(inputComponentBitCount, this.Input.PixelType);

                    var h = dataMapping.Histogram;
                    dataMapping.UpdateFactorAndOffset();
                    if (!pixelType.IsComplex())
                    {
                        dataMapping.HighValue = prevHighValue;
                        dataMapping.LowValue = prevLowValue;
                    }
                    else
                    {
                        dataMapping.SetMinMax();
                    }
                }

            }

            // Clone the display settings to fire a propertychange event ...
            outputImageDocument.Metadata.DisplaySetting = outputImageDocument.Metadata.DisplaySetting.Clone();
        }

        /// <summary>
        /// Writes the input's component bit count and histogram range into the output metadata.
        /// Then, for each channel, it binds an accessor to that output channel, initialises the
        /// range with the input pixel type, refreshes factor and offset and sets min/max from the
        /// data.
        /// </summary>
        private void ResetDisplaySetting()
        {
            var outputImageDocument = this.Output as ImageDocument;
            // correct the bit count, default value is not consistent
            outputImageDocument.Metadata.Information.Image.ComponentBitCount = Input.PixelType.GetComponentBitCount();
            outputImageDocument.Metadata.DisplaySetting.HistogramRange = Input.PixelType.GetComponentBitCount().ToString();

            for (int i = 0; i < Output.GetMetadata().DisplaySetting.Channels.Count; i++)
            {
                var newDataMapping = Output.GetMetadata().DisplaySetting.Channels[i];
                var currentImageAccessor = Output.CreateAccessor(new SubsetBounds { StartC = i });
                newDataMapping.SetCurrentImageAccessor(currentImageAccessor);

                var bitCount = Input.PixelType.GetComponentBitCount();
                newDataMapping.InitializeRange(bitCount, Input.PixelType);
                

                newDataMapping.UpdateFactorAndOffset();
                var h = newDataMapping.Histogram;
                newDataMapping.SetMinMax();
            }
        }
    }
}
