/*
 * Converts a Fourier-transformed 3D image into a centred spectrum in three stages. First, each Z
 * slice goes through a Spectrum2d that handles the planar dimensions. Next, for transforms of
 * real-valued images, data is expanded along Z. Last, a BlockShift3d moves the zero frequency
 * along Z. TilingDimension says which axis the current tiling pass covers and decides which of
 * these stages act. The caller must set BlockContext before ExecuteOnData, because each slice
 * takes its tile context from it. GetZeroFrequency, GetScaling, GetBounds and GetDisplaySetting
 * describe the reference pixel and the output document before processing starts.
 */
using System;
using Zenlelio.Micro.Document;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing.Primitives
{
    public unsafe partial class Spectrum3d : ImageProcessingPrimitive3d1In1Out
    {
        public Spectrum3d()
        {
        }

        public Spectrum3d(Image3d input, Image3d output)
          : base(input, output)
        {
        }

        /// <summary>
        /// Which axis the current tiled pass covers. X_Y_Z_ means a single untiled pass; X, Y or Z
        /// means one pass of a tiled run.
        /// </summary>
        public ProcessingDimensions TilingDimension { get; set; }

        /// <summary>
        /// The dimensions the original transform ran over. Only these are shifted and rescaled.
        /// </summary>
        public ProcessingDimensions ProcessingDimension { get; set; }

        public BlockContext BlockContext { get; set; }

        public SpectrumKind Mode { get; set; }

        /// <summary>
        /// Reference pixel from GetZeroFrequency, passed on to each Spectrum2d.
        /// </summary>
        public object ZeroFrequency { get; set; }

        public bool IsComplexTransform { get; set; }

        public override void Execute()
        {
            // Holds the data lock on both images for the whole run.
            using (ImageDataLock imageDataLock = new ImageDataLock(Input, Output))
                ExecuteOnData(Input.Data, Output.Data);
        }

        public void ExecuteOnData(Image3dData inputData, Image3dData outputData)
        {
            Math.Min(inputData.width, outputData.width);
            int height = Math.Min(inputData.height, outputData.height);
            int depth = Math.Min(inputData.depth, outputData.depth);
            int bytesPerPixel = PixelHelper.GetBytesPerPixel(outputData.PixelType);
            // One Spectrum2d is reused for every slice. Only the planar bits of the tiling and
            // processing dimensions go to it, so it never acts along Z.
            Spectrum2d spectrum2d = new Spectrum2d();
            spectrum2d.IsComplexTransform = IsComplexTransform;
            spectrum2d.TilingDimension = TilingDimension & ProcessingDimensions.XY;
            spectrum2d.ProcessingDimension = ProcessingDimension & ProcessingDimensions.XY;
            spectrum2d.Mode = Mode;
            spectrum2d.TileContext = BlockContext.GetTileContext();
            spectrum2d.ZeroFrequency = ZeroFrequency;
            // Progress is counted in slices, so a depth of 10 reports in steps of one tenth.
            ExecutionSiteHelper executionSiteHelper = new ExecutionSiteHelper(ExecuteSite, "Spectrum (xy)...", depth);
            for (int pDataSlice = 0; pDataSlice < depth; ++pDataSlice)
            {
                // When cancelled, the method returns before the Z expansion and the Z shift,
                // leaving the output partly processed.
                if (executionSiteHelper.SetProgress_CheckCancel())
                    return;
                Image2dData inData = inputData.GetImage2dDataSlice(pDataSlice);
                Image2dData outData = outputData.GetImage2dDataSlice(pDataSlice);
                spectrum2d.ExecuteOnData(inData, outData);
            }
            // Complex transforms already hold every frequency, so the Z expansion only runs for
            // real-valued transforms.
            if (!IsComplexTransform)
            {
                // In the Z tiling pass, the expansion reads from the input into the output. In the
                // untiled pass, the slices were already written to the output, so it works in
                // place there. Passes over X or Y alone skip it.
                if (TilingDimension == ProcessingDimensions.Z)
                    ConjugateExpandZ((byte***)(void*)inputData.dataSlices, (byte***)(void*)outputData.dataSlices, bytesPerPixel, height, depth);
                else if (TilingDimension == ProcessingDimensions.XYZ)
                    ConjugateExpandZ((byte***)(void*)outputData.dataSlices, (byte***)(void*)outputData.dataSlices, bytesPerPixel, height, depth);
            }
            // Runs last, after the expansion. It acts along Z only when Z is both the tiled and
            // the processed axis.
            new BlockShift3d()
            {
                IsInvers = false,
                TilingDimension = (TilingDimension & ProcessingDimensions.Z),
                ProcessingDimension = (ProcessingDimension & ProcessingDimensions.Z)
            }.ExecuteOnData(outputData, outputData);
        }

        /// <summary>
        /// Returns the pixel used as the spectrum reference. Z-only transforms take the first
        /// plane's value. Planar transforms take the largest real part per channel over all planes.
        /// It returns null for pixel types other than the two complex float types.
        /// </summary>
        public object GetZeroFrequency(
          ImageAccessor imageAccessor,
          ImageDimension thirdDimension)
        {
            if (imageAccessor.Bounds.Dimensionality > 3)
                throw new ArgumentException("Dimensionality > 3 in a 3d processing function!");
            if (ProcessingDimension == ProcessingDimensions.XYZ)
            {
                // A full 3D transform reads the single pixel at the start of X, Y and the third
                // dimension, one plane thick.
                SubsetBounds subsetBounds = new SubsetBounds(imageAccessor.Bounds.SizeX, imageAccessor.Bounds.SizeY);
                subsetBounds.StartX = imageAccessor.Bounds.StartX;
                subsetBounds.StartY = imageAccessor.Bounds.StartY;
                subsetBounds.SetStart(thirdDimension, imageAccessor.Bounds.GetStart(thirdDimension));
                subsetBounds.SetSize(thirdDimension, 1);
                return imageAccessor.ReadPixel(subsetBounds);
            }
            Spectrum2d spectrum2d = new Spectrum2d();
            ImageAccessorCollection planes = imageAccessor.Split2d();
            spectrum2d.ProcessingDimension = ProcessingDimension;
            if (ProcessingDimension == ProcessingDimensions.Z)
                return spectrum2d.GetZeroFrequency(planes[0]);
            spectrum2d.ProcessingDimension = (ProcessingDimension & ProcessingDimensions.XY);
            // Starts at float.MinValue so that the first plane always replaces it. Green and red
            // are used only for colour data.
            float maxReal = float.MinValue;
            float maxRealGreen = float.MinValue;
            float maxRealRed = float.MinValue;
            foreach (ImageAccessor accessor in planes)
            {
                object zeroFrequency = spectrum2d.GetZeroFrequency(accessor);
                if (imageAccessor.PixelType == PixelType.Gray64ComplexFloat)
                {
                    maxReal = Math.Max(maxReal, ((Gray64ComplexFloatPixel)zeroFrequency).Real);
                }
                else
                {
                    // Other pixel types are skipped, so the maxima keep their start values.
                    if (imageAccessor.PixelType != PixelType.Bgr192ComplexFloat)
                        continue;
                    maxReal = Math.Max(maxReal, ((Bgr192ComplexFloatPixel)zeroFrequency).RealBlue);
                    maxRealGreen = Math.Max(maxRealGreen, ((Bgr192ComplexFloatPixel)zeroFrequency).RealGreen);
                    maxRealRed = Math.Max(maxRealRed, ((Bgr192ComplexFloatPixel)zeroFrequency).RealRed);
                }
            }
            if (imageAccessor.PixelType == PixelType.Gray64ComplexFloat)
                return new Gray64ComplexFloatPixel(maxReal);
            return imageAccessor.PixelType == PixelType.Bgr192ComplexFloat ? new Bgr192ComplexFloatPixel(maxReal, maxRealGreen, maxRealRed) : null;
        }

        /// <summary>
        /// Moves each processed axis's origin to the centre of the shifted spectrum. Unprocessed
        /// axes keep their start position.
        /// </summary>
        public override Scaling GetScaling(ImageDocument referenceImage)
        {
            Scaling scaling = referenceImage.Metadata.Scaling.Clone();
            if ((ProcessingDimension & ProcessingDimensions.X) != ProcessingDimensions.None)
            {
                double origin = referenceImage.Bounds.SizeX;
                ProcessingDFTMetadata dftParameter = FFTHelpers.GetDFTParameter(referenceImage);
                // With a reference width of 7, the origin is (int)(7/2.0+1) = 4 and the stored
                // origin is 3.5. Without one, the origin is SizeX - 0.5.
                if (dftParameter.HasRefWidth)
                    origin = (int)(dftParameter.RefWidth.Value / 2.0 + 1.0);
                scaling["X"].Origin = origin - 0.5;
            }
            else if (scaling.Items.Contains("X"))
                scaling["X"].Origin = referenceImage.Bounds.StartX;
            if ((ProcessingDimension & ProcessingDimensions.Y) != ProcessingDimensions.None)
            {
                // SizeY 4 gives an offset of 0.5 and an origin of 1.5. SizeY 5 gives an offset of
                // 0 and an origin of 2.5. The Y axis is also flipped.
                double offset = (referenceImage.Bounds.SizeY + 1) % 2 * 0.5;
                scaling["Y"].Origin = referenceImage.Bounds.SizeY / 2.0 - offset;
                scaling["Y"].Direction = -1;
            }
            else if (scaling.Items.Contains("Y"))
            {
                scaling["Y"].Origin = referenceImage.Bounds.StartY;
                scaling["Y"].Direction = 1;
            }
            if ((ProcessingDimension & ProcessingDimensions.Z) != ProcessingDimensions.None)
            {
                double offset = (referenceImage.Bounds.SizeZ + 1) % 2 * 0.5;
                scaling["Z"].Origin = referenceImage.Bounds.SizeZ / 2.0 - offset;
            }
            else if (scaling.Items.Contains("Z"))
                scaling["Z"].Origin = referenceImage.Bounds.StartZ;
            return scaling;
        }

        /// <summary>
        /// Only X changes size, because a real-valued transform stores just the non-redundant half
        /// in X. It uses the recorded reference width, or else (SizeX-1)*2, so 5 gives 8.
        /// </summary>
        public override SubsetBounds GetBounds(ImageDocument referenceImage)
        {
            SubsetBounds subsetBounds = referenceImage.Bounds.Clone();
            int sizeX = subsetBounds.SizeX;
            int sizeY = subsetBounds.SizeY;
            int sizeZ = subsetBounds.SizeZ;
            if ((ProcessingDimension & ProcessingDimensions.X) != ProcessingDimensions.None)
            {
                ProcessingDFTMetadata dftParameter = FFTHelpers.GetDFTParameter(referenceImage);
                if (dftParameter.HasRefWidth)
                {
                    sizeX = dftParameter.RefWidth.Value;
                }
                else
                {
                    sizeX = (subsetBounds.SizeX - 1) * 2;
                }
            }
            subsetBounds.SizeX = sizeX;
            subsetBounds.SizeY = sizeY;
            subsetBounds.SizeZ = sizeZ;
            return subsetBounds;
        }

        public override bool SupportsInputPixelType(PixelType pixelType) => pixelType != PixelType.Bgra32;

        public override CyriTix.View.DisplaySetting GetDisplaySetting(
          ImageDocument referenceImage)
        {
            CyriTix.View.DisplaySetting displaySetting = referenceImage.Metadata.DisplaySetting.Clone();
            // Data mapping is reset to the range 0 to 1 for the new spectrum values.
            displaySetting.ResetDataMapping(0.0, 1.0);
            return displaySetting;
        }
    }
}
