/*
 * Turns a SIM raw image document, whose phase images are stacked along Y in a single plane, into
 * an output that is either split into one plane per phase or decoded right away.
 * PreExecuteOverride checks the input and reads the acquisition parameters from its SIM metadata
 * into fields, using defaults for any that are missing, so it must run before the other overrides.
 * InitializeOutputImageDocumentOverride shapes the output from those fields.
 * ExecuteImageAccessor2d then fills it: with ImmediateProcessing set it hands the image to a raw
 * decoder configured through a parameter storage, and otherwise it copies each horizontal band
 * into its own H plane tagged with its phase angle.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

using CyriTix;
using Zenlelio.Micro;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;


#endregion
namespace CyriTix.Codecs {
    /// <summary>
    /// Experimental Conversion Class for SIM Images
    /// </summary>
    public class ZviConvertSIMImage : ImageProcessingFunction1In1Out {

        #region Defines

        /// <summary>
        /// Fallbacks used by PreExecuteOverride when the metadata lacks a value; the string
        /// defaults are parsed into the enum fields there.
        /// </summary>
        private const double DefaultGratingPeriod = 33.0;
        private const String DefaultCameraMode = "Widefield";
        private const double DefaultSABCEpsilon = 0.05;
        private const double DefaultSABCDecay = 1.0;
        private const String DefaultNormalizeMode = "Clip";
        private const String DefaultGratingFilterMode = "Off";
        private const String DefaultGratingFilterComponent = "SecondAndFifthHarmonic";
        private const double DefaultGratingFilterSize = 14.0;

        /// <summary>
        /// PreExecuteOverride fills every field below, and both the output initialization and the
        /// decoder parameter storage read them afterwards.
        /// </summary>
        private ApoTomeCameraMode apoTomeCameraMode;
        private double[] phaseAngles;
        private int numberOfPhaseImages;
        /// <summary>
        /// The metadata's phase angle text is passed to the decoder unchanged, while the numeric
        /// array tags output planes and H positions.
        /// </summary>
        private string phaseAnglesString;
        private double sabcEpsilon;
        private double sabcDecay;
        private double gratingPeriod;
        private NormalizeMode normalizeMode;
        private ApoTomeFilter gratingFilterMode;
        private FourierFilterComponents gratingFilterComponent;
        private double gratingFilterSize;

        #endregion

        #region Properties

        /// <summary>
        /// Selects the path taken. When true, the raw block is decoded in one go and H keeps the
        /// reference size. When false, the output gets one H plane per phase angle.
        /// </summary>
        public bool ImmediateProcessing { get; set; }

        #endregion

        #region Overrides

        /// <summary>
        /// Override this method to implement preprocessing
        /// </summary>
        protected override void PreExecuteOverride() {
            // Check input ImageDocument
            ImageDocument inputImageDocument = Input as ImageDocument;
            SIMAcquisitionMetadataAccessor simMetadata = new SIMAcquisitionMetadataAccessor(inputImageDocument.Metadata);
            Boolean bHaveHChannel = inputImageDocument.Bounds.ValidH;
            Boolean bDocumentTypeApoTome = inputImageDocument.DocumentSubType == "ApoTome";
            // Accepts only a "SIM" subtype with no valid H dimension, since the phase images must
            // still be stacked in Y, and with SIM data present in the metadata.
            if ((inputImageDocument.DocumentSubType != "SIM") ||
                bHaveHChannel || bDocumentTypeApoTome ||
                (!simMetadata.HasSIMData)) {
                throw new ArgumentException("Only AxioVision ApoTome raw images are supported!");
            }

            // The count of angles becomes the number of phase images, which later splits the Y
            // extent and sizes the output H dimension.
            List<double> inputPhaseAngles = simMetadata.PhaseAngles;
            phaseAngles = new double[inputPhaseAngles.Count];
            inputPhaseAngles.CopyTo(phaseAngles);
            phaseAnglesString = simMetadata.PhaseAnglesString;
            numberOfPhaseImages = phaseAngles.Length;
            // Each numeric parameter comes from the metadata when it is present, otherwise from
            // its default.
            gratingPeriod = (simMetadata.HasGratingPeriod) ? simMetadata.GratingPeriod : DefaultGratingPeriod;
            sabcEpsilon = (simMetadata.HasSABCEpsilon) ? simMetadata.SABCEpsilon : DefaultSABCEpsilon;
            sabcDecay = (simMetadata.HasSABCDecay) ? simMetadata.SABCDecay : DefaultSABCDecay;

            String cameraMode = (simMetadata.HasCameraMode) ? simMetadata.CameraMode : DefaultCameraMode;
            // The enum value passed as the second argument matches the string default, so a
            // missing entry and the default string resolve to the same mode.
            apoTomeCameraMode = PropertyConverter.GetEnumFromString<ApoTomeCameraMode>(cameraMode, ApoTomeCameraMode.Widefield);

            String normalizeMode = (simMetadata.HasNormalizeMode) ? simMetadata.NormalizeMode : DefaultNormalizeMode;
            this.normalizeMode = PropertyConverter.GetEnumFromString<NormalizeMode>(normalizeMode, NormalizeMode.Clip);

            String filterMode = (simMetadata.HasFilterName) ? simMetadata.FilterName : DefaultGratingFilterMode;
            gratingFilterMode = PropertyConverter.GetEnumFromString<ApoTomeFilter>(filterMode, ApoTomeFilter.Off);

            String filterComponent = (simMetadata.HasFilterHarmonics) ? simMetadata.FilterHarmonics : DefaultGratingFilterComponent;
            gratingFilterComponent = PropertyConverter.GetEnumFromString<FourierFilterComponents>(filterComponent, FourierFilterComponents.SecondAndFifthHarmonic);

            gratingFilterSize = (simMetadata.HasFilterSize) ? simMetadata.FilterSize : DefaultGratingFilterSize;

            // Called last, so the base class starts only after all acquisition fields are set.
            base.PreExecuteOverride();
        }

        /// <summary>
        /// Override this method to initialize the output image document(s)
        /// </summary>
        /// <param name="referenceImageDocument">The reference image document.</param>
        /// <param name="outputImageDocument">The output image document.</param>
        protected override void InitializeOutputImageDocumentOverride(ImageDocument referenceImageDocument, ImageDocument outputImageDocument) {
            int numberOfPhaseImages = this.numberOfPhaseImages;
            // Works on a copy of the bounds, so the reference document's bounds stay unchanged.
            SubsetBounds subSetBoundsClone = referenceImageDocument.Bounds.Clone();
            if (!ImmediateProcessing) {
                subSetBoundsClone.SizeH = numberOfPhaseImages;
            }
            // Integer division splits the stacked rows into planes, e.g. SizeY 3072 with three
            // phase images gives SizeH 3 and SizeY 1024.
            subSetBoundsClone.SizeY = subSetBoundsClone.SizeY / subSetBoundsClone.SizeH;

            outputImageDocument.Initialize(referenceImageDocument.PixelType, subSetBoundsClone);
            outputImageDocument.SetMetadata(referenceImageDocument.Metadata.Clone());
            if(ImmediateProcessing) {
                outputImageDocument.DocumentSubType = String.Empty;
            }
            else {
                // H positions are cleared and refilled with the phase angles, one value per output
                // plane.
                outputImageDocument.Metadata.Information.Image.Dimensions.H.Positions.Clear();
                outputImageDocument.Metadata.Information.Image.Dimensions.H.Positions.List.SetValues(this.phaseAngles);
                outputImageDocument.DocumentSubType = "SIM";
            }
        }

        /// <summary>
        /// Override this method to implement processing
        /// </summary>
        /// <param name="inputImageAccessor">The input accessor containing the current input substack.</param>
        /// <param name="outputImageAccessor">The output accessor containing the current output substack.</param>
        protected override void ExecuteImageAccessor2d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor) {

            // Decodes the whole stacked block into the output sub block, then returns before the
            // split-copy path below.
            if (this.ImmediateProcessing) {
                ImageSubBlock inputSubBlock = inputImageAccessor.FirstPixelSubBlock;
                ImageSubBlock outputSubBlock = outputImageAccessor.FirstPixelSubBlock;
                ZisRawCompression rawCompressionMode = ZisRawCompression.ApoTomeRaw;

                IRawImageDataDecoder ApoTomeRawDecoder = null;
                try {
                    // Loads the decoder by name through reflection; any failure is swallowed and
                    // leaves the decoder null.
                    Assembly apoTomeDecoderAssembly = Assembly.Load("Zenlelio.Micro.RawImageDecoders");
                    if (apoTomeDecoderAssembly != null) {
                        Type apoTomeDecoderType = apoTomeDecoderAssembly.GetType("Zenlelio.Micro.RawImageDecoders.ApoTomeImageDecoder");
                        Object apoTomeDecoderInstance = Activator.CreateInstance(apoTomeDecoderType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance, null, null, null, null);
                        ApoTomeRawDecoder = apoTomeDecoderInstance as IRawImageDataDecoder;
                    }
                }
                catch {
                    // do nothing, ApoTome file type will be used anyway, because ApoTomeRawDecoder is null.
                }

                if(ApoTomeRawDecoder == null) {
                    // The second lookup is keyed by the ApoTomeRaw compression name and is tried
                    // only when the reflection route produced nothing.
                    ApoTomeRawDecoder = AssemblyAttributeReflector.Instance.InstanceFromAttributeKey(typeof(RawImageDataDecoder), rawCompressionMode.ToString()) as IRawImageDataDecoder;
                }
                
                // Built from the output sub block; it is null when that block is missing.
                IXStorage decoderParameterStorage = CreateApoTomeImageDecoderParametersStorage(outputSubBlock);

                // If any piece is missing, the data is copied flat instead of decoded, so the
                // output is still filled.
                if(null == inputSubBlock || null == outputSubBlock || null == ApoTomeRawDecoder || null == decoderParameterStorage) {
                    new CopyImageFlat() { Input = inputImageAccessor, Output = outputImageAccessor}.Execute();
                }
                else {
                    // The output block takes the input's data first, then gets the decoder context
                    // id and parameters attached before DecodeData runs on it.
                    outputSubBlock.InitializeFrom(inputSubBlock, ImageSubBlockInitializeModes.All);
                    outputSubBlock.Metadata.DataSchema.RawDecoderContextId = rawCompressionMode.ToString();
                    outputSubBlock.Metadata.DataSchema.RawDecoderParameters = decoderParameterStorage;
                    ApoTomeRawDecoder.DecodeData(outputSubBlock, null, rawCompressionMode);
                }

                return;
            }

            // Split2d yields one 2D accessor per output plane, walked here in order against the
            // phase angle array.
            ImageAccessorCollection outputAccessorCollection = outputImageAccessor.Split2d();
            CopyImageFlat copyOperation = new CopyImageFlat();
            copyOperation.Input = inputImageAccessor;
            int index = 0;
            foreach (ImageAccessor outputAccessor in outputAccessorCollection) {
                // The index follows iteration order, so the n-th plane gets the n-th angle.
                outputAccessor.FirstPixelSubBlock.Metadata.PhaseAngle = phaseAngles[index++];
                copyOperation.Output = outputAccessor;
                copyOperation.StartX = 0;
                // Picks this plane's band of input rows, e.g. StartH 2 with SizeY 1024 starts at
                // row 2048 and copies 1024 rows.
                copyOperation.StartY = outputAccessor.Bounds.StartH * outputAccessor.Bounds.SizeY;
                copyOperation.Width = outputAccessor.Bounds.SizeX;
                copyOperation.Height = outputAccessor.Bounds.SizeY;
                copyOperation.Execute();
            }
            return;
        }
        #endregion

        #region Functions
        /// <summary>
        /// Creates ApoTome Raw Decoder Storage
        /// </summary>
        /// <param name="referenceSubBlock">The reference sub block.</param>
        private IXStorage CreateApoTomeImageDecoderParametersStorage(ImageSubBlock referenceSubBlock) {
            // A null return makes the caller fall back to a flat copy.
            if (null == referenceSubBlock) {
                return null;
            }
            IXStorage storage = new XStorage("DecoderParameters");
            storage.AddElementValue("Width", referenceSubBlock.Bounds.SizeX);
            // Per-phase height uses integer division, e.g. 3072 rows over three phase images gives
            // 1024.
            storage.AddElementValue("Height", referenceSubBlock.Bounds.SizeY / numberOfPhaseImages);
            storage.AddElementValue("Stride", referenceSubBlock.Stride);
            storage.AddElementValue("PixelType", referenceSubBlock.PixelType);
            storage.AddElementValue("Type", "ApoTomeImageDecoder");
            storage.AddElementValue("DecoderId", 121); // ApoTome
            
            // Processing settings go in a nested element, apart from the size and type entries
            // above.
            IXStorage subStorage = storage.OpenElement("ApoTomeProcessing");
            subStorage.AddElementValue("CameraMode", apoTomeCameraMode);
            subStorage.AddElementValue("NumberOfImages", numberOfPhaseImages);
            // The correction mode is fixed here rather than read from metadata.
            subStorage.AddElementValue("SimCorrectionMode", (int) ApoTomeSimCorrectionMode.WidefieldAdjust);
            // The original text form is stored, not the parsed array.
            subStorage.AddElementValue("PhaseAngles", phaseAnglesString);
            subStorage.AddElementValue("SABCEpsilon", sabcEpsilon); 
            subStorage.AddElementValue("SABCDecay", sabcDecay);
            subStorage.AddElementValue("GratingPeriod", gratingPeriod);
            subStorage.AddElementValue("NormalizeMode", normalizeMode);
            subStorage.AddElementValue("GratingFilterMode", gratingFilterMode);
            subStorage.AddElementValue("GratingFilterComponent", gratingFilterComponent);
            subStorage.AddElementValue("GratingFilterSize", gratingFilterSize);
            return storage;
        }
        #endregion
    }
}
