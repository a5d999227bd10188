/*
 * Classifies PSF type flags as spatial or frequency-domain and as polar or cartesian, and from two
 * such types picks the kind of transform and the orientation change between them. ConvertBounds
 * ties these together. It clones the source bounds and derives the source's spatial width with
 * GetSpatialWidth. It then resizes X, Y and Z according to the conversion type, using GetWidth,
 * GetHeight or GetPolarWidth and any anticipated sizes or reference width held in the processing
 * metadata. All methods are static and keep no state, so the only order needed is that
 * ConvertBounds computes the spatial width before calling the size helpers.
 */
using CyriTix;
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Provides methods for psf types.
    /// </summary>
    public static class PSFTypeHelper
    {
        /// <summary>
        /// Determines whether the type is spatial.
        /// </summary>
        /// <param name="psfType">Type of the PSF.</param>
        /// <returns>
        ///   <c>true</c> if the type is spatial; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsSpatial(PsfTypes psfType)
        {
            // The polar bit is cleared first so polar and cartesian variants classify the same;
            // only the four exact values below count as frequency-domain, and any other
            // combination of bits falls to the default and is treated as spatial.
            switch (psfType & ~PsfTypes.Polar)
            {
                case PsfTypes.Otf:
                case PsfTypes.SliceOtf:
                case PsfTypes.PSF_TYPE_TIRFM:
                case (PsfTypes.PSF_TYPE_TIRFM | PsfTypes.Otf):
                    return false;

                default:
                    return true;
            }
        }

        /// <summary>
        /// Determines whether the type is polar.
        /// </summary>
        /// <param name="psfType">Type of the PSF.</param>
        /// <returns>
        ///   <c>true</c> if the type is polar; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsPolar(PsfTypes psfType)
        {
            // Every bit of PSF_ORIENT_POLAR must be set; all other bits in the value are ignored.
            return (psfType & PsfTypes.Polar) == PsfTypes.Polar;
        }

        /// <summary>
        /// Converts the bounds
        /// </summary>
        /// <param name="sourcePSFType">Type of the source PSF.</param>
        /// <param name="destinationPSFType">Type of the destination PSF.</param>
        /// <param name="sourceBounds">The source bounds.</param>
        /// <param name="sourceProcessingInfo">The source processing information.</param>
        /// <param name="complexExpand">if set to <c>true</c> [complex expand].</param>
        /// <returns>Bounds</returns>
        public static SubsetBounds ConvertBounds(PsfTypes sourcePSFType, PsfTypes destinationPSFType,
            SubsetBounds sourceBounds, ProcessingMetadata sourceProcessingInfo, bool complexExpand)
        {
            // Working on a clone leaves the caller's bounds untouched; for PolarToPolar the clone
            // is returned with its sizes unchanged.
            SubsetBounds convertedBounds = sourceBounds.Clone();
            ConversionType conversionType = GetConversionType(sourcePSFType, destinationPSFType);

            // the actual source width depends upon the type of input data
            int spatialWidth = GetSpatialWidth(sourcePSFType, sourceBounds.SizeX, complexExpand);
            // Missing PSF or DFT metadata becomes null, which GetWidth, GetHeight and the
            // reference-width check below treat as "keep the computed size".
            ProcessingPSFMetadata psfParameter = sourceProcessingInfo.HasPSF ? sourceProcessingInfo.PSF : null;

            ProcessingDFTMetadata dftParameter = sourceProcessingInfo.HasDFT ? sourceProcessingInfo.DFT : null;

            switch (conversionType)
            {
                case ConversionType.PolarToCartesian:
                    // The polar radius becomes a full cartesian plane: X and Y both start from the
                    // spatial width, so the plane is square unless anticipated sizes override it,
                    // and the polar rows (source Y) become the Z planes. Example: a spatial polar
                    // source 65 wide gives spatial width 129, so a cartesian PSF gets 129 by 129.
                    convertedBounds.SizeX = GetWidth(psfParameter, destinationPSFType, spatialWidth, complexExpand);
                    convertedBounds.SizeY = GetHeight(psfParameter, spatialWidth);
                    convertedBounds.SizeZ = sourceBounds.SizeY;
                    break;

                case ConversionType.CartesianToPolar:
                    // a reference width stored in the DFT metadata takes precedence over the given width
                    if (dftParameter != null && dftParameter.HasRefWidth)
                    {
                        spatialWidth = dftParameter.RefWidth.Value;
                    }

                    // Both lateral dimensions are reduced to a radius and the larger is kept.
                    // Example: spatial width 256 and SizeY 200 with a spatial destination give 128
                    // and 100, so SizeX is 128; with a frequency destination 256 gives 129.
                    int width = GetPolarWidth(destinationPSFType, spatialWidth);
                    int height = GetPolarWidth(destinationPSFType, sourceBounds.SizeY);

                    convertedBounds.SizeX = System.Math.Max(height, width);
                    // The source Z planes become the rows of the single polar plane, so SizeY must
                    // be taken from SizeZ before SizeZ is reset to 1.
                    convertedBounds.SizeY = convertedBounds.SizeZ;
                    convertedBounds.SizeZ = 1;
                    break;

                case ConversionType.CartesianToCartesian:
                    // here we do not take care of the complexExpanded flag
                    // we just halve the dimensions if we need a complex input for the second fft
                    if (!IsSpatial(destinationPSFType))
                    {
                        // Example: spatial width 256 gives 129; a non-expanded frequency source
                        // 129 wide is first turned back into 256 by GetSpatialWidth, so it stays
                        // 129. A spatial destination keeps the cloned SizeX.
                        convertedBounds.SizeX = spatialWidth / 2 + 1;
                    }

                    break;
            }

            return convertedBounds;
        }

        /// <summary>
        /// Gets the type of the transform.
        /// </summary>
        /// <param name="sourcePSFType">Type of the source PSF.</param>
        /// <param name="destinationPSFType">Type of the destination PSF.</param>
        /// <returns>
        /// TransformType
        /// </returns>
        public static TransformType GetTransformType(PsfTypes sourcePSFType, PsfTypes destinationPSFType)
        {
            // The source is matched by its first set category in the order PSF, OTF, confocal
            // slice, and the destination in the same order, so a value carrying several of these
            // bits is classed by the first. A type with none of them, such as TIRFM alone, ends at
            // Other.
            if ((sourcePSFType & PsfTypes.Psf) != 0)
            {
                if ((destinationPSFType & PsfTypes.Psf) != 0)
                {
                    return TransformType.PsfToPsf;
                }

                if ((destinationPSFType & PsfTypes.Otf) != 0)
                {
                    return TransformType.PsfToOtf;
                }

                if ((destinationPSFType & PsfTypes.SliceOtf) != 0)
                {
                    return TransformType.PsfToSliceOtf;
                }
            }
            else if ((sourcePSFType & PsfTypes.Otf) != 0)
            {
                if ((destinationPSFType & PsfTypes.Psf) != 0)
                {
                    return TransformType.OtfToPsf;
                }

                if ((destinationPSFType & PsfTypes.Otf) != 0)
                {
                    return TransformType.OtfToOtf;
                }

                if ((destinationPSFType & PsfTypes.SliceOtf) != 0)
                {
                    return TransformType.OtfToSliceOtf;
                }
            }
            else if ((sourcePSFType & PsfTypes.SliceOtf) != 0)
            {
                if ((destinationPSFType & PsfTypes.Psf) != 0)
                {
                    return TransformType.SliceOtfToPsf;
                }

                if ((destinationPSFType & PsfTypes.Otf) != 0)
                {
                    return TransformType.SliceOtfToOtf;
                }

                if ((destinationPSFType & PsfTypes.SliceOtf) != 0)
                {
                    return TransformType.SliceOtfToSliceOtf;
                }
            }

            return TransformType.Other;
        }

        /// <summary>
        /// Gets the type of the conversion.
        /// </summary>
        /// <param name="sourcePSFType">Type of the source PSF.</param>
        /// <param name="destinationPSFType">Type of the destination PSF.</param>
        /// <returns>ConversionType</returns>
        public static ConversionType GetConversionType(PsfTypes sourcePSFType, PsfTypes destinationPSFType)
        {
            // Only the polar bit of each type decides the result; the domain bits play no part.
            if ((sourcePSFType & PsfTypes.Polar) != 0)
            {
                if ((destinationPSFType & PsfTypes.Polar) == 0)
                {
                    // if src is polar but target cartesian
                    return ConversionType.PolarToCartesian;
                }

                // if source is polar and target also polar
                return ConversionType.PolarToPolar;
            }

            // if destination is cartesian
            if ((destinationPSFType & PsfTypes.Polar) == 0)
            {
                return ConversionType.CartesianToCartesian;
            }

            // i.e. destination type is polar and src type is cartesian
            return ConversionType.CartesianToPolar;
        }

        /// <summary>
        /// Gets the width.
        /// </summary>
        /// <param name="psfParameter">The PSF parameter.</param>
        /// <param name="dstType">Type of the DST.</param>
        /// <param name="spatialWidth">Width of the spatial.</param>
        /// <param name="complexExpand">if set to <c>true</c> [complex expand].</param>
        /// <returns>int width</returns>
        internal static int GetWidth(ProcessingPSFMetadata psfParameter, PsfTypes dstType, int spatialWidth, bool complexExpand)
        {
            int width = spatialWidth;

            // check for anticipatedwidth in psfparameters
            if (psfParameter != null && psfParameter.HasAnticipatedPolarWidth)
            {
                // An anticipated polar width in the PSF metadata replaces the spatial width before
                // any halving.
                width = psfParameter.AnticipatedPolarWidth.Value;
            }

            // A frequency destination without complex expansion holds half the spectrum plus the
            // centre column, so 256 becomes 129; with complexExpand the full width is kept.
            if (!IsSpatial(dstType) && !complexExpand)
            {
                return (width / 2) + 1;
            }

            return width;
        }

        /// <summary>
        /// Gets the height.
        /// </summary>
        /// <param name="psfParameter">The PSF parameter.</param>
        /// <param name="spatialHeight">Height of the spatial.</param>
        /// <returns>int height</returns>
        internal static int GetHeight(ProcessingPSFMetadata psfParameter, int spatialHeight)
        {
            int height = spatialHeight;

            // check for anticipatedheight in psfparameters
            if (psfParameter != null && psfParameter.HasAnticipatedPolarHeight)
            {
                // Unlike the width, the height is never halved for frequency destinations.
                return psfParameter.AnticipatedPolarHeight.Value;
            }

            return height;
        }

        /// <summary>
        /// Gets the width of the spatial.
        /// </summary>
        /// <param name="srcType">Type of the source.</param>
        /// <param name="givenWidth">Width of the given.</param>
        /// <param name="complexExpand">if set to <c>true</c> [complex expand].</param>
        /// <returns>int spatialwidth</returns>
        internal static int GetSpatialWidth(PsfTypes srcType, int givenWidth, bool complexExpand)
        {
            bool isSpatial = IsSpatial(srcType);

            // Undoes the spatial branch of GetPolarWidth: 65 gives 129. It is exact only for odd
            // widths, since 128 maps to 64 and back to 127.
            if (isSpatial && IsPolar(srcType))
            {
                // inverse calc of GetPolarWidth
                return (givenWidth * 2) - 1;
            }

            // i.e. for precalculate size to embed unshift
            if (!isSpatial && !complexExpand)
            {
                // A non-expanded frequency source holds half the spectrum plus one, so 129 gives
                // back 256. A polar frequency source also lands here, because it is not spatial.
                return (givenWidth - 1) * 2;
            }

            return givenWidth;
        }

        /// <summary>
        /// Gets the width of the polar.
        /// </summary>
        /// <param name="srcType">Type of the source.</param>
        /// <param name="givenWidth">Width of the given.</param>
        /// <returns>int polarwidth</returns>
        internal static int GetPolarWidth(PsfTypes srcType, int givenWidth)
        {
            bool isSpatial = IsSpatial(srcType);
            // Spatial widths are halved rounding up (256 to 128, 129 to 65); frequency widths
            // become half plus one (256 to 129), matching the half-spectrum width used in GetWidth
            // and ConvertBounds.
            return isSpatial ? ((givenWidth + 1) / 2) : ((givenWidth / 2) + 1);
        }
    }
}
