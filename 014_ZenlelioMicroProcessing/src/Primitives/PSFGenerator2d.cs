/*
 * Fills a two-dimensional image with one theoretical PSF slice for the current channel. Execute
 * builds a radial coordinate array and an axial coordinate array, oversampling them when needed,
 * and has TheoreticalPSF evaluate over them. For the cut and transfer types it then resamples back
 * to Output's size, and for the transfer type it also runs a forward FFT and clips negatives.
 * GetScaling and GetMetadata describe that result, and GetMetadata caches the PSF extent between
 * calls. PSF, Output and TileContext must be set before Execute is called.
 */
using System;
using System.Linq;
using System.Windows;

using Zenlelio.Micro;
using Zenlelio.Micro.Algorithm;
using Zenlelio.Micro.Document;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class PSFGenerator2d : ImageProcessingPrimitive
    {
        /// <summary>
        /// PSF extent from GetPSFExtend, kept by GetMetadata and reused while non-null, so a later
        /// change to ExtendThreshold is not picked up by GetMetadata while a value is held.
        /// </summary>
        private double[] lastExtend;
        /// <summary>
        /// Threshold passed to PSF.GetPSFExtend when GetMetadata has neither Bounds nor a cached
        /// extent.
        /// </summary>
        private double extendThreshold = 1E-2;

        public PSFGenerator2d()
            : base()
        {
            OversamplingLimit = 128;
            CompensateFocusShift = true;
        }

        public PSFGenerator2d(Image2d output)
            : this()
        {
            Output = output;
            OversamplingLimit = 128;
            CompensateFocusShift = true;
        }

        public Image2d Output { get; set; }
        
        public TheoreticalPSF PSF { get; set; }
        
        public PsfTypes PSFType { get; set; }
        
        public bool TransversePlane 
        { get; set; }
        
        public TileContext TileContext { get; set; }
        
        public int CurrentImageChannel { get; set; }

        public SubsetBounds Bounds {get; set; }

        public double ExtendThreshold 
        { 
            get { return extendThreshold; }
            set { extendThreshold = value; }
        }

        /// <summary>
        /// Caps the power-of-two oversampling factors in Execute; a limit that is not a power of
        /// two becomes the factor itself, e.g. a needed factor of 128 with limit 100 gives 100.
        /// </summary>
        public int OversamplingLimit { get; set; }

        public bool CompensateFocusShift { get; set; }

        public override void Execute()
        {
            int width = Output.Width;
            int height = Output.Height;
            int psfIndex = PSF.GetPSFChannelArrayIndex(CurrentImageChannel);

            // A negative index means the channel has no PSF parameters, and Output is left
            // unwritten.
            if (psfIndex < 0)
                return;
            
            PSFChannelParameter channelParameter = PSF.ChannelParameters[psfIndex];            

            // Compute oversampling and subsampling
            int transverseOversamplingFactor = 1;
            double transScale = PSF.TransverseScale;
            // Intensity keeps the native transverse sampling; the cut and transfer types are
            // evaluated on a finer radial grid that is reduced again later.
            if (PSFType != PsfTypes.PolarPsf)
            {
                // Doubles until the product reaches 2.5, e.g. sampling 0.7 gives 1.4 and then 2.8,
                // so the factor is 4.
                while (((channelParameter.Info.TransverseSampling) * transverseOversamplingFactor) < 2.5)
                {
                    transverseOversamplingFactor *= 2;
                }
                transverseOversamplingFactor = Math.Min(OversamplingLimit, transverseOversamplingFactor);
                // Width grows and the step shrinks by the same factor, so the same radial extent
                // is covered more finely.
                width *= transverseOversamplingFactor;
                transScale /= transverseOversamplingFactor;
            }

            double r = 0;
            // Radial distances start at zero and step by transScale, e.g. width 4 and scale 0.1
            // give 0, 0.1, 0.2, 0.3.
            double[] r_array = new double[width];
            for (int i = 0; i < width; i++)
            {
                r_array[i] = r;
                r += transScale;
            }

            Int32Rect tileContextOutputRect = TileContext.OutputBoundingRect;

            int axialOversamplingFactor = 1;
            int heightCutAsOutputRect = tileContextOutputRect.Height;
            double axialScale = PSF.AxialScale;
            // Only the transfer type oversamples axially, and the bounding height is scaled too so
            // that the centre offset below counts oversampled rows.
            if (PSFType == PsfTypes.PolarOtf)
            {
                while (channelParameter.Info.AxialSampling * axialOversamplingFactor < 2.5)
                {
                    axialOversamplingFactor *= 2;
                }
                axialOversamplingFactor = Math.Min(OversamplingLimit, axialOversamplingFactor);
                height *= axialOversamplingFactor;
                axialScale /= axialOversamplingFactor;
                heightCutAsOutputRect *= axialOversamplingFactor;
            }
            double[] z_array = new double[height];
            // Rows between the tile's first row and the centre of the bounding rect, e.g. bounding
            // height 64 and tile Y 16 give 32 - 16 = 16.
            int zOffsetInOutput = heightCutAsOutputRect / 2 - TileContext.OutputRect.Y * axialOversamplingFactor;

            double z = 0.0;
            double focusShift = CompensateFocusShift ? channelParameter.Info.FocusShift : 0;
            // Focus shift is negated for PrimarySightHDCS, kept for TransmittedLightHDCS and
            // dropped for any other orientation.
            focusShift = (PSF.Orientation == ZStackOrientation.PrimarySightHDCS) ? (-focusShift)
                        : ((PSF.Orientation == ZStackOrientation.TransmittedLightHDCS) ? focusShift : 0);

            // Traced for both HDCS orientations, the row at zOffsetInOutput gets z equal to the
            // channel focus shift (zero when compensation is off), while the sign flips below
            // reverse the direction in which z runs along the rows.
            z = zOffsetInOutput * axialScale + focusShift;
            axialScale = (PSF.Orientation == ZStackOrientation.PrimarySightHDCS) ? (axialScale) : (-axialScale);
            z = (PSF.Orientation == ZStackOrientation.PrimarySightHDCS) ? (-z) : (z);
            for (int i = 0; i < height; i++)
            {
                z_array[i] = z;
                z += axialScale;
            }
            PSF.UnityNormalized = true;
            // ExecuteSite is handed to the PSF for the generation and cleared at the end of the
            // lock block.
            PSF.ExecuteSite = this.ExecuteSite;
            using (ImageDataLock dataLock = new ImageDataLock(Output))
            {
                switch (PSFType)
                {
                    case PsfTypes.PolarPsf:
                        // Intensity is written straight into Output with the unoversampled arrays.
                        PSF.GetIntensityImage2d(Output, r_array, z_array, psfIndex, true);
                        break;
                    case PsfTypes.PolarSliceOtf:
                        {
                            // The cut is evaluated on the oversampled radial grid and handed to
                            // ResampleR with the transverse factor to fill Output.
                            using (Image2d temp = PSF.GetIntensityHankelImage2d(r_array, z_array, psfIndex, true))
                            {
                                ResampleR(temp, Output, transverseOversamplingFactor);
                            }
                            break;
                        }
                    case PsfTypes.PolarOtf:
                        {
                            using (Image2d temp = PSF.GetIntensityHankelImage2d(r_array, z_array, psfIndex, true))
                            {
                                using (Image2d temp2 = ResampleR(temp, transverseOversamplingFactor))
                                {
                                    // Forward transform over XY with no window and block shift
                                    // enabled, tiled by the generator's tile context.
                                    FFT2d fft2d = new FFT2d();
                                    fft2d.ProcessingKind = FourierTransformMode.ForwardFFT;
                                    fft2d.ProcessingDimension = ProcessingDimensions.XY;
                                    fft2d.TilingDimension = ProcessingDimensions.XYZ;
                                    fft2d.Window = DftWindowMode.Empty;
                                    fft2d.BlockShift = true;
                                    fft2d.TileContext = this.TileContext.Clone();
                                    // When axially oversampled, temp2 is taller than Output, so
                                    // the tile rects are reset to cover all of temp2, the FFT goes
                                    // into a temporary complex image, and ResampleZ reduces its
                                    // rows into Output.
                                    if (axialOversamplingFactor > 1)
                                    {
                                        fft2d.TileContext.InputRect = new Int32Rect(0, 0, temp2.Width, temp2.Height);
                                        fft2d.TileContext.InputBoundingRect = fft2d.TileContext.InputRect;
                                        fft2d.TileContext.OutputBoundingRect = fft2d.TileContext.InputRect;
                                        fft2d.TileContext.OutputRect = fft2d.TileContext.InputRect;
                                        using (Image2d output = new Image2d(temp2.Width, temp2.Height, Imaging.PixelType.Gray64ComplexFloat,
                                            Image2dBorder.Empty))
                                        {
                                            fft2d.Execute(temp2, output);
                                            ResampleZ(output, Output, axialOversamplingFactor); 
                                        }
                                    }
                                    else
                                    {
                                        fft2d.Execute(temp2, Output);
                                    }
                                }
                            }
                            // Reads Output as Gray64ComplexFloat pixels, so Output must have that
                            // pixel type for the transfer type.
                            ClipNegative(Output);
                            break;
                        }
                }
                PSF.ExecuteSite = null;           
            }
        }

        public override Scaling GetScaling(ImageDocument referenceImage)
        {
            Scaling scaling = new Scaling();
            // A NaN scale yields an empty Scaling with no axes set.
            if (double.IsNaN(PSF.AxialScale) || double.IsNaN(PSF.TransverseScale))
            {
                return scaling;
            }

            // Both scales are multiplied by 1E-6 before being wrapped as DistanceUnitItem.
            DistanceUnitItem x = new DistanceUnitItem((PSF.TransverseScale * 1E-6));
            DistanceUnitItem z = new DistanceUnitItem(PSF.AxialScale * 1E-6);

            double sizeX = referenceImage.Bounds.SizeX;
            double sizeY = referenceImage.Bounds.SizeY;
            // Origin comes out the same for odd and even heights, e.g. SizeY 5 gives 2 + 0.5 = 2.5
            // and SizeY 6 gives 3 - 0.5 = 2.5.
            double offset = (referenceImage.Bounds.SizeY % 2) - 0.5;
            // The Y axis runs reversed for TransmittedLightHDCS and Unknown and forward for every
            // other orientation.
            int direction = (PSF.Orientation == ZStackOrientation.TransmittedLightHDCS || PSF.Orientation == ZStackOrientation.Unknown) ? -1 : 1;

            switch (PSFType)
            {
                case Zenlelio.Micro.Processing.PsfTypes.PolarPsf:
                    scaling["X"] = x;
                    scaling["Y"] = z; scaling["Y"].Origin = (double)(referenceImage.Bounds.SizeY / 2 + offset); scaling["Y"].Direction = direction;
                    break;
                case Zenlelio.Micro.Processing.PsfTypes.PolarOtf:
                    // The X step is the reciprocal of (2*sizeX - 1) spatial steps, e.g. sizeX 64
                    // gives 127, matching the RefWidth set in GetMetadata.
                    scaling["X"] = new DistanceUnitItem(1.0 / ((2.0 * sizeX - 1.0) * (double)x.TotalMeters), true);
                    scaling["Y"] = new DistanceUnitItem(1.0 / (sizeY * (double)z.TotalMeters), true); scaling["Y"].Origin = (double)(referenceImage.Bounds.SizeY / 2 + offset); scaling["Y"].Direction = direction;
                    break;
                // The cut has a frequency X axis, while Y stays the spatial axial scale.
                case Zenlelio.Micro.Processing.PsfTypes.PolarSliceOtf:
                    scaling["X"] = new DistanceUnitItem(1.0 / ((2.0 * sizeX - 1.0) * (double)x.TotalMeters), true);
                    scaling["Y"] = z; scaling["Y"].Origin = (double)(referenceImage.Bounds.SizeY / 2 + offset); scaling["Y"].Direction = direction;
                    break;
            }

            return scaling;
        }

        /// <summary>
        /// Spatial PSF types accept Gray16 input and the others accept complex float only.
        /// </summary>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // expects Image and not ImageDocument. Therefore no metadata, therefore no data range, therfore use Gray16 as input
            return (pixelType == (PSFTypeHelper.IsSpatial(this.PSFType) ? PixelType.Gray16 : PixelType.Gray64ComplexFloat));
        }

        /// <summary>
        /// Returns the same metadata as the one-argument overload and, when asked, also merges
        /// per-channel PSF parameters into the reference document's own metadata.
        /// </summary>
        public ImageMetadataStore GetMetadata(object referenceImage, bool writeChannelDataInReference)
        {
            var result = GetMetadata(referenceImage);
            if (writeChannelDataInReference)
            {
                ImageDocument d = referenceImage as ImageDocument;
                if (d != null)
                {
                    ProcessingPSFMetadata psfToWrite = d.Metadata.Information.Processing.PSF;
                    for (int i = 0; i < psfToWrite.Channels.Count; i++)
                    {
                        //on DCS5 there is only an excitation wavelength, no emission wavelength ==> no PSFChannel
                        if (i < this.PSF.ChannelParameters.Count && i < psfToWrite.Channels.Count)
                            psfToWrite.Channels[i].Merge(PSF.GetParameters(i, false).Channels[i]);
                        else
                        {
                            // Channels beyond the PSF's channel count are removed, and i is
                            // stepped back so the element shifted into place is not skipped; with
                            // 3 document channels and 2 PSF channels, index 2 is removed and the
                            // loop ends.
                            psfToWrite.Channels.RemoveAt(i);
                            i--;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null when FFTHelpers supplies no metadata; otherwise the edits below are made on
        /// the result of Clone().
        /// </summary>
        public override ImageMetadataStore GetMetadata(object referenceImage)
        {
            ImageMetadataStore metaStore = FFTHelpers.GetMetaData(referenceImage);
            if (metaStore != null)
            {
                metaStore = metaStore.Clone();
                ProcessingMetadata procDC = metaStore.Information.Processing;
                ProcessingPSFMetadata psfMeta = procDC.PSF;
                psfMeta.Merge(PSF.GetParameters(null));
                psfMeta.Type = PSFType;
                // Scalar and Vector theories map to their sources, and any other theory maps to
                // Unknown.
                psfMeta.Source = (PSF.Theory == DiffractionTheory.Scalar)? PsfSource.Scalar : ((PSF.Theory == DiffractionTheory.Vectorial) ? PsfSource.Vectorial : PsfSource.Unknown);

                // Extent precedence: half-sizes from Bounds, then the cached extent, then a
                // freshly computed extent that is stored for later calls.
                double[] r = lastExtend;
                if (Bounds != null)
                {
                    double maxxy = Math.Max(Bounds.SizeX, Bounds.SizeY);
                    double z = Bounds.SizeZ;
                    r = new double[2];
                    r[0] = maxxy * PSF.TransverseScale / 2;
                    r[1] = z * PSF.AxialScale / 2;
                    psfMeta.AnticipatedPolarWidth = Bounds.SizeX;
                    psfMeta.AnticipatedPolarHeight = Bounds.SizeY;
                }
                else if (r == null)
                {
                    r = PSF.GetPSFExtend(extendThreshold);
                    psfMeta.Merge(PSF.GetParameters(null));

                    this.lastExtend = r;
                }
                // The transverse size is the extent in pixels, rounded; the axial size is twice
                // the half-extent in pixels, or 1 when AxialScale is zero, e.g. r[1] 2 and
                // AxialScale 0.25 give 16.
                SubsetBounds bounds = new SubsetBounds((int)((r[0] / PSF.TransverseScale) + 0.5), PSF.AxialScale == 0 ? 1 : (int)(((2.0 * r[1] / PSF.AxialScale) + 0.5)));

                ProcessingDFTMetadata proc = procDC.DFT;
                // Intensity leaves the DFT metadata unchanged.
                switch (PSFType)
                {
                    case PsfTypes.PolarSliceOtf:
                        {
                            proc.ProcessingDimension = ProcessingDimensions.X;
                            proc.ThirdDimension = ThirdProcessingDimension.Z;
                            proc.WindowMode = DftWindowMode.Empty;
                            proc.BlockShift = true;
                            proc.RefPixelType = PixelType.Gray16;

                            proc.RefImageType = "PSF";

                            // A transverse size of 10 gives a reference width of 19, the same
                            // 2*size - 1 count used in GetScaling.
                            proc.RefWidth = bounds.SizeX * 2 - 1;
                        }
                        break;
                    case PsfTypes.PolarOtf:
                        {
                            proc.ProcessingDimension = ProcessingDimensions.XYZ;
                            proc.ThirdDimension = ThirdProcessingDimension.Z;
                            proc.WindowMode = DftWindowMode.Empty;
                            proc.BlockShift = true;
                            proc.RefPixelType = PixelType.Gray16;

                            proc.RefImageType = "PSF";

                            proc.RefWidth = bounds.SizeX * 2 - 1;
                        }
                        break;
                }//switch
            }//if( metaStore != null)

            return metaStore;
        }

        /// <summary>
        /// Values below 5 are taken as a fraction of the WavelengthToRgb range, e.g. 0.5 maps to
        /// its midpoint; larger values are passed on unchanged, and the colour is always opaque.
        /// </summary>
        System.Windows.Media.Color GetWavelengthColour(double w)
        {
            double stretch;
            if (w < 5)
            {
                stretch = WavelengthToRgb.MinValue + (WavelengthToRgb.MaxValue - WavelengthToRgb.MinValue) * w;
            }
            else
                stretch = w;

            byte r, g, b;
            WavelengthToRgb.Calculate(stretch, out r, out g, out b);
            System.Windows.Media.Color color = new System.Windows.Media.Color { R = r, G = g, B = b, A = 255 };

            return color;
        }

        /// <summary>
        /// set negative values to zero
        /// </summary>
        unsafe void ClipNegative(Image2d input)
        {
            using (var lck = new ImageDataLock(input))
            {
                Image2dData data = input.Data;
                // The pixel count comes from the whole buffer size, and every pixel is treated as
                // Gray64ComplexFloat.
                int count = data.BufferSize / input.Data.GetBytesPerPixel();
                Gray64ComplexFloatPixel* p = (Gray64ComplexFloatPixel*)(void*)data.GetDataBuffer();
                for (int j = 0; j < count; j++)
                {
                    Gray64ComplexFloatPixel value = p[j];
                    // Only the real part is tested, but both parts are zeroed when it is negative.
                    if (value.Real < 0)
                    {
                        p[j].Real = 0;
                        p[j].Imaginary = 0;
                    }
                }
            }//using( ImageDataLock lck
        }
    }
}
