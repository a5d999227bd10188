/*
 * Converts point spread function images between spatial PSF, slice-wise OTF and full OTF forms,
 * and between a 3D Cartesian volume and a 2D polar profile held in slice 0. It also predicts the
 * bounds, axis scaling and processing metadata that the converted image will carry. Execute locks
 * Input and Output and copies slice by slice when the source and destination types match.
 * Otherwise it picks a layout-specific router from the conversion kind, and that router chains
 * per-form steps, then applies an optional linear rescale. GetMetadata records anticipated polar
 * sizes and a reference width, which GetScaling reads back on a later conversion to rebuild
 * spacing and origins. The polar FFT steps take their tile geometry from BlockContext, so it must
 * be set before Execute runs them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;

using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class PSFConverterPrimitive : ImageProcessingPrimitive
    {
        /// <summary>
        /// Factor 1 and Offset 0 make the final rescale in Execute a no-op, so a new instance
        /// converts without changing intensities.
        /// </summary>
        public PSFConverterPrimitive()
        {
            Factor = 1;
            Offset = 0;
        }

        /// <summary>
        /// Hides the base Input with an Image3d-typed property, so code holding a base-class
        /// reference reads the base member instead. A polar profile occupies only slice 0 of this
        /// image.
        /// </summary>
        new public Image3d Input { get; set; }

        /// <summary>
        /// Also hides the base Output. Execute writes polar results into Output[0] and Cartesian
        /// results across all slices.
        /// </summary>
        new public Image3d Output { get; set; }

        /// <summary>Gets or sets the block context.</summary>
        public BlockContext BlockContext { get; set; }

        /// <summary>
        /// SourcePSFType and DestinationPSFType together select the conversion kind, the transform
        /// chain, the output pixel type and how bounds, scaling and metadata are rewritten.
        /// </summary>
        public PsfTypes SourcePSFType { get; set; }

        public PsfTypes DestinationPSFType { get; set; }

        public double ScaleR { get; set; }

        /// <summary>
        /// Z step used by SetFocusPositions. It is inverted there when the destination is a
        /// slice-wise form.
        /// </summary>
        public double ScaleZ { get; set; }

        /// <summary>
        /// Multiplier applied to every output value after conversion, together with Offset,
        /// whenever Factor is not 1 or Offset is not 0.
        /// </summary>
        public double Factor { get; set; }

        public double Offset { get; set; }

        /// <summary>
        /// Passed to PSFTypeHelper.ConvertBounds, so it affects both GetBounds and the output
        /// bounds that GetScaling uses for Cartesian origins.
        /// </summary>
        public bool ComplexExpansion { get; set; }

        #region DUPLICATED FROM PSFFourierAccesor

        /// <summary>
        /// Returns stretch factors that make a non-square plane isotropic: the shorter axis gets
        /// max/min and the longer axis keeps 1. For sizeX 256 and sizeY 128, factor is 2, so
        /// factorX stays 1 and factorY becomes 2. Equal sizes give 1 and 1, because max equals
        /// sizeX and factor is 1.
        /// </summary>
        public static void GetAnisotropicScalingFactors(int sizeX, int sizeY, out float factorX, out float factorY)
        {
            factorX = factorY = 1;

            var max = System.Math.Max(sizeX, sizeY);
            var min = System.Math.Min(sizeX, sizeY);

            // A zero or negative size leaves both factors at 1 rather than dividing by zero.
            if (min <= 0)
                return;

            var factor = (float)max / min;

            // When the sizes are equal this branch is taken and factorY is set to 1, so no axis is
            // stretched.
            if (max == sizeX)
                factorY = factor;
            else
                factorX = factor;
        }

        #endregion

        public override void Execute()
        {
            // Both images stay locked for the whole conversion and the rescale. The Data and slice
            // accessors used below depend on the lock.
            using (new ImageDataLock(Input, Output))
            {
                if (SourcePSFType == DestinationPSFType)
                {
                    #region Copy slice-wise

                    var kernel = new Copy2d { ExecuteSite = this.ExecuteSite };
                    // The loop runs over Output's depth, so Input must have at least as many
                    // slices as Output.
                    for (int i = 0; i < this.Output.Depth; i++)
                        kernel.Execute(this.Input[i], this.Output[i]);
                    #endregion
                }
                else
                {
                    // Polar images are two-dimensional, so polar sides pass only slice 0.
                    // Cartesian sides pass the full 3D data.
                    switch (GetConversionType())
                    {
                        case ConversionType.CartesianToCartesian:
                            CartesianToCartesian(Input.Data, Output.Data);
                            break;
                        case ConversionType.PolarToPolar:
                            PolarToPolar(Input[0].Data, Output[0].Data);
                            break;
                        case ConversionType.PolarToCartesian:
                            PolarToCartesian(Input[0].Data, Output.Data);
                            break;
                        case ConversionType.CartesianToPolar:
                            CartesianToPolar(Input.Data, Output[0].Data);
                            break;
                        default:
                            throw new ArgumentException("Not implemented");
                    }
                }
                // The rescale runs after either branch, including the plain copy, so Factor and
                // Offset also apply when no conversion takes place.
                if (Factor != 1 || Offset != 0)
                    Scale(Output.Data, (float)Factor, (float)Offset);
            }

        }

        /// <summary>
        /// Predicts the output axis scaling from the reference image. Spacing becomes 1/(N·d) for N
        /// samples of spacing d when crossing between space and frequency. The second
        /// DistanceUnitItem argument is true for conversions into frequency and false for
        /// conversions back. Origins and directions are worked out per case in locals and written
        /// onto every present axis at the end.
        /// </summary>
        public override Scaling GetScaling(ImageDocument referenceImage)
        {
            //Input scaling
            Scaling result = referenceImage.Metadata.Scaling.Clone();

            // All sizes come from the input bounds. Only the Cartesian origins read the converted
            // bounds.
            var bounds = referenceImage.Bounds;
            var scalingX = referenceImage.Metadata.Scaling["X"] as DistanceUnitItem;
            var scalingY = referenceImage.Metadata.Scaling["Y"] as DistanceUnitItem;
            var scalingZ = referenceImage.Metadata.Scaling["Z"] as DistanceUnitItem;

            double width = referenceImage.Bounds.SizeX;
            // polarWidth, polarHeight and refWidth fall back to the current sizes when the
            // processing metadata does not provide them.
            double polarWidth = width;
            double refWidth = width;

            double height = referenceImage.Bounds.SizeY;
            double polarHeight = height;

            double depth = referenceImage.Bounds.SizeZ;

            var img = FFTHelpers.GetMetaData(referenceImage);
            var processing = img != null ? img.Information.Processing : null;
            if (processing != null)
            {
                var psf = processing.PSF;
                if (psf.HasAnticipatedPolarWidth)
                {
                    // GetMetadata stores the full Cartesian width here, and (w+1)/2 recovers the
                    // radial half-width. A stored 255 gives (255+1)/2 = 128, which is the inverse
                    // of RefWidth = 2·128−1 written for polar sources.
                    polarWidth = psf.AnticipatedPolarWidth.Value;
                    polarWidth = (polarWidth + 1) / 2;
                }
                if (psf.HasAnticipatedPolarHeight)
                {
                    polarHeight = psf.AnticipatedPolarHeight.Value;
                    polarHeight = (polarHeight + 1) / 2;
                }
                var dft = processing.DFT;
                if (dft.HasRefWidth)
                {
                    // RefWidth is the spatial width recorded when the image entered the frequency
                    // domain. Returning to space uses it instead of the current width.
                    refWidth = dft.RefWidth.Value;
                }
            }

            UnitItem unitX = result["X"];
            double originX = unitX.Origin;
            // A stored direction of 0 counts as unset, so X falls back to 1 while Y and Z fall
            // back to −1.
            int directionX = unitX.Direction != 0 ? unitX.Direction : 1;

            UnitItem unitY = result["Y"];
            double originY = unitY.Origin;
            int directionY = unitY.Direction != 0 ? unitY.Direction : -1;

            UnitItem unitZ = result["Z"];
            double originZ = unitZ.Origin;
            int directionZ = unitZ.Direction != 0 ? unitZ.Direction : -1;

            // Only the CartesianToCartesian case reads these converted bounds, and it uses them to
            // centre the origins.
            SubsetBounds outputBounds = PSFTypeHelper.ConvertBounds(SourcePSFType, DestinationPSFType, bounds, processing, ComplexExpansion);

            switch (GetConversionType())
            {
                case ConversionType.PolarToPolar:
                    TransformType ptpTransformType = GetTransformType();
                    switch (ptpTransformType)
                    {
                        // A polar profile of width w stands for a full diameter of 2w−1 samples,
                        // so the X frequency spacing uses 2·width−1. For width 128 and 1 µm
                        // pixels, that gives 1/(255 µm).
                        case TransformType.PsfToSliceOtf:
                            if (scalingX != null)
                                result["X"] = new DistanceUnitItem(1d / ((2 * width - 1) * scalingX.TotalMeters), true);
                            break;
                        case TransformType.SliceOtfToPsf:
                            if (scalingX != null)
                                result["X"] = new DistanceUnitItem(1d / ((2 * width - 1) * scalingX.TotalMeters), false);
                            break;
                        // Moving between slice-wise and full OTF transforms only along polar Y, so
                        // only the Y spacing changes.
                        case TransformType.SliceOtfToOtf:
                            if (scalingY != null)
                                result["Y"] = new DistanceUnitItem(1d / (height * scalingY.TotalMeters), true);
                            break;
                        case TransformType.OtfToSliceOtf:
                            if (scalingY != null)
                                result["Y"] = new DistanceUnitItem(1d / (height * scalingY.TotalMeters), false);
                            break;
                        case TransformType.PsfToOtf:
                            if (scalingX != null)
                                result["X"] = new DistanceUnitItem(1d / ((2 * width - 1) * scalingX.TotalMeters), true);
                            if (scalingY != null)
                                result["Y"] = new DistanceUnitItem(1d / (height * scalingY.TotalMeters), true);
                            break;
                        case TransformType.OtfToPsf:
                            if (scalingX != null)
                                result["X"] = new DistanceUnitItem(1d / ((2 * width - 1) * scalingX.TotalMeters), false);
                            if (scalingY != null)
                                result["Y"] = new DistanceUnitItem(1d / (height * scalingY.TotalMeters), false);
                            break;
                    }
                    break;
                case ConversionType.CartesianToCartesian:
                    // Centres X on the converted grid. For an odd SizeX of 9, (9+1)/2 is 5 and the
                    // odd-size adjustment subtracts 0.5, giving 4.5.
                    originX = (outputBounds.SizeX + 1) / 2;
                    originX += outputBounds.SizeX % 2 == 0 ? 0.5 : -0.5;
                    originY = (outputBounds.SizeY + 1) / 2 - 0.5;
                    // A single-slice output keeps the input's Z origin.
                    if (outputBounds.SizeZ > 1)
                        originZ = (outputBounds.SizeZ + 1) / 2 - 0.5;

                    TransformType ctcTransfromType = GetTransformType();
                    switch (ctcTransfromType)
                    {
                        case TransformType.PsfToSliceOtf:
                            if (scalingX != null)
                                result["X"] = new DistanceUnitItem(1d / (width * scalingX.TotalMeters), true);
                            if (scalingY != null)
                                result["Y"] = new DistanceUnitItem(1d / (height * scalingY.TotalMeters), true);
                            break;
                        case TransformType.SliceOtfToPsf:
                            // Returning to space uses the recorded RefWidth, so X spacing and
                            // origin follow the original spatial width and not the current
                            // frequency width. RefWidth 255 gives an origin of 128.
                            originX = refWidth / 2 + 0.5;
                            if (scalingX != null)
                                result["X"] = new DistanceUnitItem(1d / (refWidth * scalingX.TotalMeters), false);
                            if (scalingY != null)
                                result["Y"] = new DistanceUnitItem(1d / (height * scalingY.TotalMeters), false);
                            break;
                        // Slice-wise OTF to full OTF transforms along Z only, so only the Z
                        // spacing changes.
                        case TransformType.SliceOtfToOtf:
                            if (scalingZ != null)
                                result["Z"] = new DistanceUnitItem(1d / (depth * scalingZ.TotalMeters), true);
                            break;
                        case TransformType.OtfToSliceOtf:
                            if (scalingZ != null)
                                result["Z"] = new DistanceUnitItem(1d / (depth * scalingZ.TotalMeters), false);
                            break;
                        case TransformType.PsfToOtf:
                            if (scalingX != null)
                                result["X"] = new DistanceUnitItem(1d / (width * scalingX.TotalMeters), true);
                            if (scalingY != null)
                                result["Y"] = new DistanceUnitItem(1d / (height * scalingY.TotalMeters), true);
                            if (scalingZ != null)
                                result["Z"] = new DistanceUnitItem(1d / (depth * scalingZ.TotalMeters), true);
                            break;
                        case TransformType.OtfToPsf:
                            originX = refWidth / 2 + 0.5;
                            if (scalingX != null)
                                result["X"] = new DistanceUnitItem(1d / (refWidth * scalingX.TotalMeters), false);
                            if (scalingY != null)
                                result["Y"] = new DistanceUnitItem(1d / (height * scalingY.TotalMeters), false);
                            if (scalingZ != null)
                                result["Z"] = new DistanceUnitItem(1d / (depth * scalingZ.TotalMeters), false);
                            break;
                    }
                    break;
                case ConversionType.PolarToCartesian:
                    // Without anticipated polar sizes both values still equal the current sizes,
                    // and the height is then tied to the width. This gives the Cartesian X and Y
                    // the same radial extent.
                    if (polarWidth == width && polarHeight == height)
                        polarHeight = polarWidth;
                    // For a radial half-width of 128, the origin falls at 127.5. The polar height
                    // becomes the Cartesian Z axis, so Z takes its origin from the centre of the
                    // polar height, as the inverse conversion does, and its direction from Y.
                    originX = polarWidth - 0.5;
                    originY = polarHeight - 0.5;
                    originZ = height / 2 - 0.5;
                    directionZ = directionY;
                    TransformType pctTransformType = GetTransformType();
                    switch (pctTransformType)
                    {
                        case TransformType.PsfToPsf:
                        case TransformType.OtfToOtf:
                        case TransformType.SliceOtfToSliceOtf:
                            // Without a domain change the axes are only rearranged: polar Y
                            // spacing moves to Cartesian Z, and the radial X spacing is shared by
                            // Cartesian X and Y.
                            if (scalingY != null)
                                result["Z"] = scalingY.Clone();
                            if (scalingX != null)
                                result["Y"] = scalingX.Clone();
                            break;
                        case TransformType.PsfToSliceOtf:
                            if (scalingX != null)
                            {
                                result["X"] = new DistanceUnitItem(1d / ((2 * polarWidth - 1) * scalingX.TotalMeters), true);
                                result["Y"] = new DistanceUnitItem(1d / ((2 * polarHeight - 1) * scalingX.TotalMeters), true);
                            }
                            if (scalingY != null)
                                result["Z"] = scalingY.Clone();
                            break;
                        case TransformType.SliceOtfToPsf:
                            if (scalingX != null)
                            {
                                result["X"] = new DistanceUnitItem(1d / ((2 * polarWidth - 1) * scalingX.TotalMeters), false);
                                result["Y"] = new DistanceUnitItem(1d / ((2 * polarHeight - 1) * scalingX.TotalMeters), false);
                            }
                            if (scalingY != null)
                                result["Z"] = scalingY.Clone();
                            break;
                        case TransformType.SliceOtfToOtf:
                            if (scalingY != null)
                            {
                                // Y copies the input X item, and Z gets frequency spacing from the
                                // polar height, because the polar Y transform becomes Cartesian Z.
                                result["Y"] = result["X"].Clone();
                                result["Z"] = new DistanceUnitItem(1d / (height * scalingY.TotalMeters), true);
                            }
                            break;
                        case TransformType.OtfToSliceOtf:
                            if (scalingY != null)
                            {
                                result["Y"] = result["X"].Clone();
                                result["Z"] = new DistanceUnitItem(1d / (height * scalingY.TotalMeters), false);
                            }
                            break;
                        case TransformType.PsfToOtf:
                            if (scalingX != null)
                            {
                                result["X"] = new DistanceUnitItem(1d / ((2 * polarWidth - 1) * scalingX.TotalMeters), true);
                                result["Y"] = new DistanceUnitItem(1d / ((2 * polarHeight - 1) * scalingX.TotalMeters), true);
                            }
                            if (scalingY != null)
                                result["Z"] = new DistanceUnitItem(1d / (height * scalingY.TotalMeters), true);
                            break;
                        case TransformType.OtfToPsf:
                            if (scalingX != null)
                            {
                                result["X"] = new DistanceUnitItem(1d / ((2 * polarWidth - 1) * scalingX.TotalMeters), false);
                                result["Y"] = new DistanceUnitItem(1d / ((2 * polarHeight - 1) * scalingX.TotalMeters), false);
                            }
                            if (scalingY != null)
                                result["Z"] = new DistanceUnitItem(1d / (height * scalingY.TotalMeters), false);
                            break;
                    }
                    break;
                case ConversionType.CartesianToPolar:
                    // Cartesian Z becomes polar Y, so the polar Y origin sits at the centre of the
                    // Z depth, and polar Y spacing comes from scalingZ. The polar Z axis starts at
                    // 0 and runs forward.
                    originY = depth / 2 - 0.5;
                    originZ = 0;
                    directionZ = 1;
                    TransformType ctpTransformType = GetTransformType();
                    switch (ctpTransformType)
                    {
                        case TransformType.PsfToPsf:
                        case TransformType.OtfToOtf:
                        case TransformType.SliceOtfToSliceOtf:
                            if (scalingZ != null)
                                result["Y"] = scalingZ.Clone();
                            break;
                        case TransformType.PsfToSliceOtf:
                            if (scalingX != null)
                                result["X"] = new DistanceUnitItem(1d / (refWidth * scalingX.TotalMeters), true);
                            if (scalingZ != null)
                                result["Y"] = scalingZ.Clone();
                            break;
                        case TransformType.SliceOtfToPsf:
                            if (scalingX != null)
                                result["X"] = new DistanceUnitItem(1d / (refWidth * scalingX.TotalMeters), false);

                            if (scalingZ != null)
                                result["Y"] = scalingZ.Clone();
                            break;
                        case TransformType.SliceOtfToOtf:
                            if (scalingZ != null)
                                result["Y"] = new DistanceUnitItem(1d / (depth * scalingZ.TotalMeters), true);
                            break;
                        case TransformType.OtfToSliceOtf:
                            if (scalingZ != null)
                                result["Y"] = new DistanceUnitItem(1d / (depth * scalingZ.TotalMeters), false);
                            break;
                        case TransformType.PsfToOtf:
                            if (scalingX != null)
                                result["X"] = new DistanceUnitItem(1d / (refWidth * scalingX.TotalMeters), true);
                            if (scalingZ != null)
                                result["Y"] = new DistanceUnitItem(1d / (depth * scalingZ.TotalMeters), true);
                            break;
                        case TransformType.OtfToPsf:
                            if (scalingX != null)
                                result["X"] = new DistanceUnitItem(1d / (refWidth * scalingX.TotalMeters), false);
                            if (scalingZ != null)
                                result["Y"] = new DistanceUnitItem(1d / (depth * scalingZ.TotalMeters), false);
                            break;
                    }
                    break;
            }

            // This runs after the switch because the switch replaces whole axis items. Writing
            // origin and direction earlier would be lost on any replaced axis.
            if (result.Items.Contains("X"))
            {
                result["X"].Origin = originX;
                result["X"].Direction = directionX;
            }
            if (result.Items.Contains("Y"))
            {
                result["Y"].Origin = originY;
                result["Y"].Direction = directionY;
            }
            if (result.Items.Contains("Z"))
            {
                result["Z"].Origin = originZ;
                result["Z"].Direction = directionZ;
            }

            return result;
        }

        public override SubsetBounds GetBounds(ImageDocument referenceImage)
        {
            // Reads the processing metadata straight from the reference image, while GetScaling
            // goes through FFTHelpers.GetMetaData.
            return PSFTypeHelper.ConvertBounds(SourcePSFType, DestinationPSFType, referenceImage.Bounds, referenceImage.Metadata.Information.Processing, ComplexExpansion);
        }

        public override Boolean SupportsInputPixelType(PixelType pixelType)
        {
            // Spatial sources must be real single-precision data, and every frequency form must be
            // complex.
            return pixelType == (PSFTypeHelper.IsSpatial(this.SourcePSFType) ? PixelType.Gray32Float : PixelType.Gray64ComplexFloat);
        }

        /// <summary>
        /// Returns a modified clone of the reference image's metadata, or null when none is found.
        /// The source is never changed. Bounds come from an ImageDocument or ImageAccessor, and any
        /// other object leaves them null.
        /// </summary>
        public override ImageMetadataStore GetMetadata(Object referenceImage)
        {
            ImageMetadataStore meta = FFTHelpers.GetMetaData(referenceImage);
            if (meta != null)
            {
                meta = meta.Clone();

                SubsetBounds bounds = referenceImage is ImageDocument ?
                    (referenceImage as ImageDocument).Bounds :
                    referenceImage is ImageAccessor ?
                        (referenceImage as ImageAccessor).Bounds :
                        null;
                var dftMeta = meta.Information.Processing.DFT;
                var psfMeta = meta.Information.Processing.PSF;
                psfMeta.Type = this.DestinationPSFType;
                switch (GetConversionType())
                {
                    // Records the full Cartesian width and height that GetScaling halves later.
                    // RefWidth takes precedence so a frequency-domain source keeps its original
                    // spatial width.
                    case ConversionType.CartesianToPolar:
                        if (dftMeta.HasRefWidth)
                            psfMeta.AnticipatedPolarWidth = dftMeta.RefWidth.Value;
                        else
                            psfMeta.AnticipatedPolarWidth = bounds.SizeX;

                        psfMeta.AnticipatedPolarHeight = bounds.SizeY;
                        break;
                    default:
                        // Every other conversion clears the anticipated sizes, so they only
                        // survive one Cartesian-to-polar step.
                        psfMeta.AnticipatedPolarHeight = null;
                        psfMeta.AnticipatedPolarWidth = null;
                        break;
                }

                if (!PSFTypeHelper.IsSpatial(this.DestinationPSFType))
                {
                    // Starts from a 2D frequency transform. A slice-wise destination adds SpatialZ
                    // with a third-dimension value of 90. A polar destination removes SpatialZ
                    // again and resets the value to 0. A polar full-frequency destination also
                    // drops FrequencyY.
                    int dim = (int)ProcessingDimensions.FrequencyX | (int)ProcessingDimensions.FrequencyY;
                    int dim2 = 0;
                    if ((this.DestinationPSFType & PsfTypes.SliceOtf) != 0)
                    {
                        dim |= (int)ProcessingDimensions.SpatialZ;
                        dim2 = 90;
                    }
                    if (PSFTypeHelper.IsPolar(this.DestinationPSFType))
                    {
                        dim &= ~(int)ProcessingDimensions.SpatialZ;
                        dim2 = 0;
                        if ((this.DestinationPSFType & PsfTypes.Otf) != 0)
                        {
                            dim &= ~(int)ProcessingDimensions.FrequencyY;
                        }
                    }

                    dftMeta.ProcessingDimension = (ProcessingDimensions)dim;
                    dftMeta.WindowMode = DftWindowMode.Rectangular;
                    dftMeta.BlockShift = true;
                    dftMeta.RefPixelType = PixelType.Gray32Float;
                    dftMeta.ThirdDimension = (ThirdProcessingDimension)dim2;
                    dftMeta.RefImageType = "PSF";
                    // RefWidth is only rewritten when the change crosses between space and
                    // frequency. A polar source records the full diameter, so width 128 gives 255.
                    if (this.DFTStateChanged())
                    {
                        if (PSFTypeHelper.IsPolar(SourcePSFType))
                            dftMeta.RefWidth = bounds.SizeX * 2 - 1;
                        else
                            dftMeta.RefWidth = bounds.SizeX;
                    }
                }
                else if (PSFTypeHelper.IsSpatial(this.DestinationPSFType))
                {
                    // A spatial destination carries no DFT state, so every DFT field is cleared.
                    dftMeta.ProcessingDimension = null;
                    dftMeta.WindowMode = null;
                    dftMeta.BlockShift = null;
                    dftMeta.RefPixelType = null;
                    dftMeta.ThirdDimension = null;
                    dftMeta.RefImageType = null;
                    dftMeta.RefWidth = null;
                }
            }
            return meta;
        }

        public PixelType GetOutputPixelType()
        {
            // Every frequency form is complex, matching SupportsInputPixelType on the source side.
            if (!PSFTypeHelper.IsSpatial(this.DestinationPSFType))
                return PixelType.Gray64ComplexFloat;
            else
                return PixelType.Gray32Float;
        }

        public TransformType GetTransformType()
        {
            return PSFTypeHelper.GetTransformType(SourcePSFType, DestinationPSFType);
        }

        public ConversionType GetConversionType()
        {
            return PSFTypeHelper.GetConversionType(SourcePSFType, DestinationPSFType);
        }

        public SubsetBounds GetSpatialBounds(Object referenceImage)
        {
            // An accessor is replaced by its container. Anything that is not an ImageDocument
            // reaches GetBounds as null.
            if (referenceImage is ImageAccessor)
                referenceImage = (referenceImage as ImageAccessor).Container;
            ImageDocument imaged = referenceImage as ImageDocument;

            // DestinationPSFType is set to Spatial only for the duration of the call and then
            // restored. Other members of this instance read it, so they should not run on this
            // instance meanwhile.
            var save = this.DestinationPSFType;
            this.DestinationPSFType = PsfTypes.Psf;
            var result = GetBounds(imaged);
            this.DestinationPSFType = save;
            return result;
        }

        /// <summary>
        /// Uses the same temporary switch to Spatial to predict the spacing the image would have
        /// back in real space.
        /// </summary>
        public Scaling GetSpatialScaling(ImageDocument referenceImage)
        {
            var save = this.DestinationPSFType;
            this.DestinationPSFType = PsfTypes.Psf;
            var result = GetScaling(referenceImage);
            this.DestinationPSFType = save;
            return result;
        }

        public void SetFocusPositions(ImageDocument cartesianOutput)
        {
            int slices = cartesianOutput.Bounds.SizeZ;
            // A slice-wise destination measures Z in frequency, so its step is 1/(slices·ScaleZ).
            // Otherwise the step is ScaleZ itself.
            double sliceScale = ((this.DestinationPSFType & PsfTypes.SliceOtf) != 0) ? 1d / (slices * ScaleZ) : ScaleZ;

            List<double> focusZPositions = new List<double>();
            // Positions count down from slices/2. For 5 slices with ScaleZ 0.2 in space, this
            // gives 0.4, 0.2, 0, −0.2, −0.4. In slice-wise form the step is 1/(5·0.2) = 1, which
            // gives 2, 1, 0, −1, −2.
            for (int i = 0, focus = slices / 2; i < slices; ++i, --focus)
                focusZPositions.Add(focus * sliceScale);

            // Existing positions are cleared first so the list holds exactly one entry per slice.
            cartesianOutput.Metadata.Information.Image.Dimensions.Z.Positions.Clear();
            cartesianOutput.Metadata.Information.Image.Dimensions.Z.Positions.List.SetValues(focusZPositions.ToArray());
        }

        #region _____________________________________________FFT_2D_____________________________________________

        /// <summary>
        /// Compacts every second float toward the front in place: index 2 moves to 1, index 4 to 2,
        /// and so on, while index 0 stays. Interleaved values r0 i0 r1 i1 r2 with size 3 end as r0
        /// r1 r2. The buffer must hold at least 2·size−1 floats.
        /// </summary>
        private unsafe static void PackReal(float* pData, int size)
        {
            int i = 1;
            int j = 2;
            while (i < size)
            {
                pData[i] = pData[j];
                ++i;
                j += 2;
            }
        }

        /// <summary>
        /// Non-complex data is returned untouched. Each complex pixel becomes a real value,
        /// IpMath.Sign of the real part and the magnitude times scale, with the imaginary part
        /// cleared.
        /// </summary>
        private static unsafe void DftScale(Image2dData inplaceData, float scale)
        {
            if (inplaceData.PixelType != PixelType.Gray64ComplexFloat)
                return;
            // Pixel count is derived from the byte size, so the whole buffer, including any row
            // padding, is processed.
            int size = inplaceData.BufferSize / sizeof(Gray64ComplexFloatPixel);
            Gray64ComplexFloatPixel* p = (Gray64ComplexFloatPixel*)inplaceData.GetDataBuffer();
            for (int i = 0; i < size; ++i, ++p)
            {
                p->Real = (float)IpMath.Sign(p->Real, p->Abs()) * scale;
                p->Imaginary = 0;
            }
        }

        #endregion

        #region _____________________________________________SCALE_____________________________________________

        /// <summary>
        /// Treats a complex pixel as two floats, so both parts go through the same factor and
        /// offset. Channel count per slice is width·height, doubled for complex data.
        /// </summary>
        private void Scale(Image3dData inplaceData, float factor, float offset)
        {
            int channels = inplaceData.Width * inplaceData.Height;
            if (inplaceData.PixelType == PixelType.Gray64ComplexFloat)
                channels *= 2;
            for (int z = 0; z < inplaceData.Depth; ++z)
            {
                var par = inplaceData.GetImage2dDataSlice(z).GetDataBuffer();
                PixelConverter.ScalePixels(par, par, channels, PixelType.Gray32Float, factor, offset);
            }
        }

        #endregion

        /// <summary>
        /// Reports whether the conversion crosses between space and frequency. Only the domain bits
        /// are compared. Slice-wise and full frequency count as the same side, so PSF to slice OTF
        /// returns true while slice OTF to OTF returns false.
        /// </summary>
        private bool DFTStateChanged()
        {
            var src = this.SourcePSFType & PsfTypes.DomainMask;
            var dst = this.DestinationPSFType & PsfTypes.DomainMask;
            if (src == dst) return false;
            if ((src == PsfTypes.SliceOtf) && (dst == PsfTypes.Otf)) return false;
            if ((dst == PsfTypes.SliceOtf) && (src == PsfTypes.Otf)) return false;
            return true;
        }

        #region _____________________________________________TRANSITIONS_2D____________________________________
        #region _____________________________________________CARTESIAN→_2D_____________________________________

        /// <summary>
        /// Resamples the Cartesian volume into a polar profile of the matching form, then applies
        /// any remaining polar transforms. Temporary images match the output size and are disposed
        /// when the step ends.
        /// </summary>
        private void CartesianToPolar(Image3dData inputData, Image2dData outputData)
        {
            switch (GetTransformType())
            {
                case TransformType.PsfToOtf:
                    // The polar PSF is converted in place to a slice OTF inside a real temporary
                    // image, then transformed along Y into the complex output.
                    using (Image2d temp = new Image2d(outputData.width, outputData.height, PixelType.Gray32Float))
                        using (new ImageDataLock(temp))
                        {
                            CartesianToPolarPSF(inputData, temp.Data);
                            PolarPSFToSliceOTF(temp.Data);
                            PolarSliceOTFToOTF(temp.Data, outputData);
                        }
                    break;
                case TransformType.PsfToSliceOtf:
                    CartesianToPolarPSF(inputData, outputData);
                    PolarPSFToSliceOTF(outputData);
                    break;
                case TransformType.SliceOtfToPsf:
                    CartesianToPolarOTF(inputData, outputData);
                    PolarSliceOTFToPSF(outputData);
                    break;
                case TransformType.SliceOtfToOtf:
                    using (Image2d temp = new Image2d(outputData.width, outputData.height, PixelType.Gray32Float))
                        using (new ImageDataLock(temp))
                        {
                            CartesianToPolarOTF(inputData, temp.Data);
                            PolarSliceOTFToOTF(temp.Data, outputData);
                        }
                    break;
                case TransformType.PsfToPsf:
                    CartesianToPolarPSF(inputData, outputData);
                    break;
                case TransformType.SliceOtfToSliceOtf:
                    CartesianToPolarOTF(inputData, outputData);
                    break;
                case TransformType.OtfToOtf:
                    CartesianToPolarOTF(inputData, outputData);
                    break;
                case TransformType.OtfToPsf:
                    // The polar OTF goes into a complex temporary image, is inverse-transformed
                    // along Y into the output, and is then converted in place to a PSF.
                    using (Image2d temp1 = new Image2d(outputData.width, outputData.height, PixelType.Gray64ComplexFloat))
                        using (new ImageDataLock(temp1))
                        {
                            CartesianToPolarOTF(inputData, temp1.Data);
                            PolarOTFToSliceOTF(temp1.Data, outputData);
                            PolarSliceOTFToPSF(outputData);
                        }
                    break;
                case TransformType.OtfToSliceOtf:
                    using (Image2d temp2 = new Image2d(outputData.width, outputData.height, PixelType.Gray64ComplexFloat))
                        using (new ImageDataLock(temp2))
                        {
                            CartesianToPolarOTF(inputData, temp2.Data);
                            PolarOTFToSliceOTF(temp2.Data, outputData);
                        }
                    break;
                default:
                    throw new ArgumentException("Not implemented");
            }
        }

        #endregion

        #region _____________________________________________POLAR→_2D_________________________________________

        private void PolarToPolar(Image2dData inputData, Image2dData outputData)
        {
            // The tile context supplies the rectangles for the copy below, so BlockContext must be
            // set.
            var context = this.BlockContext.GetTileContext();

            switch (GetTransformType())
            {
                case TransformType.PsfToSliceOtf:
                    // The in-place step overwrites the caller's input data before the result is
                    // copied into the output over the tile rectangles.
                    PolarPSFToSliceOTF(inputData);
                    PixelConverter.CopyPixels(inputData.GetDataBuffer(), inputData.GetStride(), context.InputRect, inputData.PixelType, Int32Rect.Empty,
                                              outputData.GetDataBuffer(), outputData.GetStride(), context.OutputRect, outputData.PixelType, Int32Rect.Empty, null);
                    break;
                case TransformType.PsfToOtf:
                    PolarPSFToSliceOTF(inputData);
                    PolarSliceOTFToOTF(inputData, outputData);
                    break;
                case TransformType.SliceOtfToPsf:
                    PolarSliceOTFToPSF(inputData);
                    PixelConverter.CopyPixels(inputData.GetDataBuffer(), inputData.GetStride(), context.InputRect, inputData.PixelType, Int32Rect.Empty,
                                              outputData.GetDataBuffer(), outputData.GetStride(), context.OutputRect, outputData.PixelType, Int32Rect.Empty, null);
                    break;
                case TransformType.SliceOtfToOtf:
                    PolarSliceOTFToOTF(inputData, outputData);
                    break;
                case TransformType.OtfToPsf:
                    PolarOTFToSliceOTF(inputData, outputData);
                    PolarSliceOTFToPSF(outputData);
                    break;
                case TransformType.OtfToSliceOtf:
                    PolarOTFToSliceOTF(inputData, outputData);
                    break;
                default:
                    throw new ArgumentException("Not implemented");
            }
        }

        #endregion

        #region _____________________________________________POLAR→CARTESIAN___________________________________

        /// <summary>
        /// Converts forms while still in polar layout, then expands the profile into the Cartesian
        /// volume. Steps marked in place overwrite the polar input, and the allocating overloads
        /// return temporary images that are disposed here.
        /// </summary>
        private void PolarToCartesian(Image2dData inputData, Image3dData outputData)
        {
            switch (GetTransformType())
            {
                case TransformType.PsfToPsf:
                    PolarToCartesianPSF(inputData, outputData);
                    break;
                case TransformType.PsfToSliceOtf:
                    PolarPSFToSliceOTF(inputData);
                    PolarToCartesianOTF(inputData, outputData);
                    break;
                case TransformType.PsfToOtf:
                    PolarPSFToSliceOTF(inputData);
                    // The returned image is unlocked, so it is locked again before its data is
                    // read.
                    using (Image2d temp = PolarSliceOTFToOTF(inputData))
                        using (new ImageDataLock(temp))
                            PolarToCartesianOTF(temp.Data, outputData);
                    break;
                case TransformType.SliceOtfToPsf:
                    PolarSliceOTFToPSF(inputData);
                    PolarToCartesianPSF(inputData, outputData);
                    break;
                case TransformType.SliceOtfToSliceOtf:
                    PolarToCartesianOTF(inputData, outputData);
                    break;
                case TransformType.SliceOtfToOtf:
                    using (Image2d temp = PolarSliceOTFToOTF(inputData))
                        using (new ImageDataLock(temp))
                            PolarToCartesianOTF(temp.Data, outputData);
                    break;
                case TransformType.OtfToPsf:
                    using (Image2d temp = PolarOTFToSliceOTF(inputData))
                        using (new ImageDataLock(temp))
                        {
                            PolarSliceOTFToPSF(temp.Data);
                            PolarToCartesianPSF(temp.Data, outputData);
                        }
                    break;
                case TransformType.OtfToSliceOtf:
                    using (Image2d temp = PolarOTFToSliceOTF(inputData))
                        using (new ImageDataLock(temp))
                            PolarToCartesianOTF(temp.Data, outputData);
                    break;
                case TransformType.OtfToOtf:
                    PolarToCartesianOTF(inputData, outputData);
                    break;
                default:
                    throw new ArgumentException("Not implemented");
            }
        }

        #endregion

        #region _____________________________________________POLAR_2D_INTERNAL_________________________________

        /// <summary>
        /// Runs a complex-to-complex FFT along polar Y only. The output tile rectangles are forced
        /// equal to the input ones so the geometry does not change. Real input tiles over both
        /// axes, and complex input tiles over Y only.
        /// </summary>
        private void PolarSliceOTFToOTF(Image2dData inputData, Image2dData outputData)
        {
            FFT2d fft = new FFT2d();
            fft.ProcessingKind = FourierTransformMode.ComplexToComplex;
            fft.ProcessingDimension = ProcessingDimensions.FrequencyY;
            fft.TilingDimension = inputData.PixelType == PixelType.Gray32Float ? ProcessingDimensions.FrequencyXY : ProcessingDimensions.FrequencyY;
            fft.Window = DftWindowMode.Rectangular;
            fft.BlockShift = true;
            fft.TileContext = this.BlockContext.GetTileContext();
            fft.TileContext.OutputBoundingRect = fft.TileContext.InputBoundingRect;
            fft.TileContext.OutputRect = fft.TileContext.InputRect;
            fft.ExecuteOnData(inputData, outputData);
        }

        /// <summary>
        /// Inverse step: a complex-to-real FFT along Y, followed by DftScale with 1/height to
        /// normalise by the transform length. For height 64, every value is multiplied by 1/64.
        /// </summary>
        private void PolarOTFToSliceOTF(Image2dData inputData, Image2dData outputData)
        {
            FFT2d fft = new FFT2d();
            fft.ProcessingKind = FourierTransformMode.ComplexToReal;
            fft.ProcessingDimension = ProcessingDimensions.FrequencyY;
            fft.TilingDimension = outputData.PixelType == PixelType.Gray32Float ? ProcessingDimensions.FrequencyXY : ProcessingDimensions.FrequencyY;
            fft.Window = DftWindowMode.Rectangular;
            fft.BlockShift = true;
            fft.TileContext = this.BlockContext.GetTileContext();
            fft.TileContext.OutputBoundingRect = fft.TileContext.InputBoundingRect;
            fft.TileContext.OutputRect = fft.TileContext.InputRect;
            fft.ExecuteOnData(inputData, outputData);

            // DftScale only acts on complex output. A real output is left as the FFT produced it.
            DftScale(outputData, 1f / outputData.height);
        }

        /// <summary>
        /// Allocates a complex image of the input size and fills it while locked. The caller owns
        /// the returned image and must dispose it.
        /// </summary>
        private Image2d PolarSliceOTFToOTF(Image2dData inputData)
        {
            Image2d result = new Image2d(inputData.width, inputData.height, PixelType.Gray64ComplexFloat);
            using (new ImageDataLock(result))
                PolarSliceOTFToOTF(inputData, result.Data);
            return result;
        }

        /// <summary>
        /// Same as the allocating forward overload, but the result is real single-precision data
        /// and the caller disposes it.
        /// </summary>
        private Image2d PolarOTFToSliceOTF(Image2dData inputData)
        {
            Image2d result = new Image2d(inputData.width, inputData.height, PixelType.Gray32Float);
            using (new ImageDataLock(result))
                PolarOTFToSliceOTF(inputData, result.Data);
            return result;
        }

        #endregion

        #endregion
    }
}
