/*
 * Works out how a point-spread-function image must be shaped before it is convolved with a
 * reference image. Accessors are first unwrapped to their container document. CheckPSF and
 * IsPSFValid then read the PSF type and validity from metadata, and DetectDimension works out the
 * stack orientation from stored metadata, a projection attribute or the X/Y scaling.
 * GetConverterPrimitive builds a converter from that type and scaling. The GetAdaptedBounds
 * overloads use the converter and the resolution pixel counts to enlarge the frame to
 * transform-friendly lengths, and fall back to reference-only bounds when the PSF is unusable. The
 * remaining helpers choose the PSF type for DFT convolution and decide whether a generated PSF is
 * needed.
 */
using System;
using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;
using System.Diagnostics;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Utilities;
using System.Linq;

namespace Zenlelio.Micro.Processing
{
  /// <summary>
  /// Adaptation of PSF-specific STED to the user expectation, i.e.
  /// the reference image, used in DFT convolution for example.
  /// </summary>
  public partial class PSFAdaptationHelper
  {
    /// <summary>
    /// Resolution border for x/y slice bounds enlargement.
    /// </summary>
    private const double TrnsvRayleighBorder = 3.0;

    /// <summary>
    /// Resolution border for z stack bounds enlargement.
    /// </summary>
    private const double AxialRayleighBorder = 4.0;

    /// <summary>
    /// Gets a PSF converter instance adapted to the properties of the input PSF image and destination type.
    /// </summary>
    /// <param name="psfImage">The psf image</param>
    /// <param name="dstType">The psf destination type</param>
    /// <returns>
    /// A PSF converter instance
    /// </returns>
    public static ImageProcessingPrimitive GetConverterPrimitive(object psfImage, PsfTypes dstType)
    {
      // Stays null when the input is neither a document nor an accessor over one, so callers get
      // null rather than a converter.
      PSFConverterPrimitive converter = null;

      // Unwraps accessors to their container so that the metadata and full bounds of the
      // underlying document are read; the other helpers repeat this pattern.
      if( psfImage is CyriTix.ImageAccessor )
      {
        psfImage = (psfImage as CyriTix.ImageAccessor).Container;
      }

      CyriTix.ImageDocument psfDoc = psfImage as CyriTix.ImageDocument;

      if( psfDoc != null )
      {
        converter = new PSFConverterPrimitive();
        converter.DestinationPSFType = dstType;
        // The source type comes from metadata; a document without a stored type counts as
        // SingleSpatial through CheckPSF.
        converter.SourcePSFType = CheckPSF(psfDoc);
        converter.Factor = 1;

        DistanceUnitItem xScaling = psfDoc.Metadata.Scaling["X"] as DistanceUnitItem;
        // Polar PSFs keep their axial coordinate along Y and spatial ones along Z; an image with
        // fewer than two planes also uses Y, so a single-plane spatial PSF reads its axial scaling
        // from Y.
        string axialID = PSFTypeHelper.IsPolar(converter.SourcePSFType) ? "Y" : "Z";
        axialID = psfDoc.Bounds.SizeZ < 2 ? "Y" : axialID;
        DistanceUnitItem zScaling = psfDoc.Metadata.Scaling[axialID] as DistanceUnitItem;

        // A missing scaling, or one that is not a distance, falls back to 1 micrometer per pixel
        // for either axis.
        converter.ScaleR = xScaling != null ? xScaling.TotalMicrometers : 1;
        converter.ScaleZ = zScaling != null ? zScaling.TotalMicrometers : 1;
      }

      return converter;
    }

    /// <summary>
    /// Reads the PSF type of an image from its metadata.
    /// </summary>
    /// <param name="psfImage">The psf image.</param>
    /// <returns>
    /// The PSF type
    /// </returns>
    public static PsfTypes CheckPSF(object psfImage)
    {
      if( psfImage is CyriTix.ImageAccessor )
      {
        psfImage = (psfImage as CyriTix.ImageAccessor).Container;
      }

      // Undefined is returned only when the input is not a document after unwrapping.
      PsfTypes type = PsfTypes.None;

      CyriTix.ImageDocument psfDoc = psfImage as CyriTix.ImageDocument;

      if( psfDoc != null )
      {
        ProcessingPSFMetadata md = psfDoc.Metadata.Information.Processing.PSF;

        // A document without a stored type entry is treated as a plain spatial PSF.
        if( md.HasType )
        {
          type = md.Type.Value;
        }
        else
        {
          type = PsfTypes.SingleSpatial;
        }
      }

      return type;
    }

    /// <summary>
    ///  Returns true, if the given image contains valid coordinates and is a PSF from metadata or bounds.
    /// </summary>
    /// <param name="psfObj">The psf obj.</param>
    /// <returns>
    ///   <c>true</c> if [is PSF valid] [the specified psf image]; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsPSFValid(object psfObj)
    {
      if( psfObj is CyriTix.ImageAccessor )
      {
        psfObj = (psfObj as CyriTix.ImageAccessor).Container;
      }

      CyriTix.ImageDocument psf = psfObj as CyriTix.ImageDocument;

      // A document passes only with valid X and Y extents, the sub type "PSF" and a stored PSF
      // type; any other object is tried as a TheoreticalPSF, whose own IsValid decides.
      if( psf != null && psf.Bounds.ValidX && psf.Bounds.ValidY &&
          psf.DocumentSubType == "PSF" )
      {
        return psf.Metadata.Information.Processing.PSF.HasType;
      }

      TheoreticalPSF tpsf = psfObj as TheoreticalPSF;

      if( tpsf != null )
      {
        return tpsf.IsValid;
      }

      return false;
    }

    /// <summary>
    /// Reads out PSF parameters from image meta data.
    /// </summary>
    /// <param name="psfImage">The psf image.</param>
    /// <returns></returns>
    public static PSFParameter GetPSFParameter(object psfImage)
    {
      // Accessors are not unwrapped here, so only a document can yield parameters; for any other
      // object IsPSFValid sees null and the method returns null.
      CyriTix.ImageDocument psfDoc = psfImage as CyriTix.ImageDocument;

      if( PSFAdaptationHelper.IsPSFValid(psfDoc) )
      {
        return new TheoreticalPSF(psfDoc);
      }

      return null;
    }

    /// <summary>
    /// Detects the PSF image dimension.
    /// </summary>
    /// <param name="refImage">The PSF image object to detect the dimension.</param>
    public static PsfDimension DetectDimension(object refImage)
    {
      // Discards the scaling outputs of the full overload.
      DistanceUnitItem xUnit, yUnit, zUnit;
      return DetectDimension(refImage, out xUnit, out yUnit, out zUnit);
    }

    /// <summary>
    /// Detects the PSF image dimension and optionally returns scaling information.
    /// If a PSF ID contains a the corresponding entry, it will be used, otherwise the 
    /// decision will be done depending on reasonable scaling.
    /// </summary>
    public static PsfDimension DetectDimension(object refImage, out DistanceUnitItem xUnit, out DistanceUnitItem yUnit, out DistanceUnitItem zUnit)
    {
      // The outputs start as null and are filled only when none of the metadata or validity checks
      // below returns first.
      zUnit = xUnit = yUnit = null;
      CyriTix.ImageDocument spatialPSF = refImage as CyriTix.ImageDocument;
      CyriTix.ImageAccessor acc = refImage as CyriTix.ImageAccessor;

      if( spatialPSF == null && acc != null )
      {
        spatialPSF = acc.Container as CyriTix.ImageDocument;
      }

      if( spatialPSF == null )
      {
        return PsfDimension.Undefined;
      }

      SubsetBounds bnds = spatialPSF.Bounds.Clone();
      // Plane count measured from the start plane; for example, SizeZ 1 with StartZ 0 gives one
      // plane, the only case in which a stored dimension is read.
      int zCount = bnds.SizeZ - bnds.StartZ;

      // A stored dimension is honoured only for single-plane images; a multi-plane image skips
      // this check.
      if( spatialPSF.Metadata.Information.Processing.HasPSF && zCount == 1 )
      {
        ProcessingPSFMetadata md = spatialPSF.Metadata.Information.Processing.PSF;

        if( md.HasDimension )
        {
          return md.Dimension.Value;
        }
      }

      // A valid PSF becomes ZyxStack unless it is spatial and single-plane, which gives Undefined;
      // polar PSFs always count as ZyxStack here.
      if( PSFAdaptationHelper.IsPSFValid(spatialPSF) )
      {
        PsfTypes t = PSFAdaptationHelper.CheckPSF(spatialPSF);

        if( !PSFTypeHelper.IsPolar(t) && zCount == 1 )
        {
          return PsfDimension.Undefined;
        }

        return PsfDimension.ZyxStack;
      }

      // The scaling outputs are filled only for images that are not valid PSFs.
      xUnit = spatialPSF.Metadata.Scaling["X"] as DistanceUnitItem;
      yUnit = spatialPSF.Metadata.Scaling["Y"] as DistanceUnitItem;
      zUnit = spatialPSF.Metadata.Scaling["Z"] as DistanceUnitItem;

      // An OrthogonalProjectionDirection attribute that parses to a dimension wins over the
      // scaling heuristic; unparsable text gives Undefined and falls through.
      if( spatialPSF.Metadata.Information.Processing.CustomAttributes.Contains("OrthogonalProjectionDirection") )
      {
        string orth = spatialPSF.Metadata.Information.Processing.CustomAttributes["OrthogonalProjectionDirection"].ToString();
        PsfDimension dimension = PropertyConverter.GetEnumFromString<PsfDimension>(orth, PsfDimension.Undefined);

        if( dimension != PsfDimension.Undefined )
        {
          return dimension;
        }
      }

      if( xUnit != null && yUnit != null )
      {
        // A real stack is always ZyxStack once X and Y scaling exist.
        if( zCount > 1 )
        {
          return PsfDimension.ZyxStack;
        }

        // X and Y scalings that differ by more than 20 percent mark a projection whose
        // larger-scaled axis stands for Z. For example, X 0.5 and Y 0.1 micrometers give |1 - 5| =
        // 4 > 0.2; X is larger, so zUnit copies the X scaling and the result is ZyStack. Equal
        // scalings give ZStack.
        if( Math.Abs(1.0 - (xUnit.TotalMicrometers / yUnit.TotalMicrometers)) > 0.2 )
        {
          double b = Math.Max(xUnit.TotalMicrometers, yUnit.TotalMicrometers);

          if( b == xUnit.TotalMicrometers )
          {
            zUnit = xUnit.Clone() as DistanceUnitItem;
            return PsfDimension.ZyStack;
          }

          zUnit = yUnit.Clone() as DistanceUnitItem;
          return PsfDimension.ZxStack;
        }

        return PsfDimension.ZStack;
      }

      // Without X/Y scaling, the decision rests on the bounds alone.
      if( zCount > 1 )
      {
        return PsfDimension.ZyxStack;
      }

      // Any non-empty X and Y extent on a single plane is treated as a ZStack.
      if( bnds.SizeX - bnds.StartX > 0 && bnds.SizeY - bnds.StartY > 0 )
      {
        return PsfDimension.ZStack;
      }

      return PsfDimension.Undefined;
    }

    /// <summary>
    /// Gets the PSF image adapted bounds using the psf image bounds, reference bounds and destination type/dimension.
    /// </summary>
    public static SubsetBounds[] GetAdaptedBounds(object psfImage, object refImage, PsfTypes dstType, PsfDimension dstDimension, bool useExteriorBorder, bool excludeExteriorZBorder)
    {
      // Returns two bounds: first the PSF output bounds, then the enlarged working frame that
      // carries the computed depth.
      CyriTix.ImageDocument psfDoc = psfImage as CyriTix.ImageDocument;
      CyriTix.ImageAccessor psfAcc = psfImage as CyriTix.ImageAccessor;

      // An unusable PSF falls back to sizing from the reference's theoretical parameters alone.
      if( ((psfAcc == null) && (psfDoc == null)) || (PSFAdaptationHelper.IsPSFValid(psfImage) == false) )
      {
        // no critical error, but valid PSFs are mandatory for DFT -> delegate to common method
        return GetAdaptedBounds(refImage, dstType, dstDimension, useExteriorBorder, excludeExteriorZBorder);
      }

      CyriTix.ImageDocument refDoc = refImage as CyriTix.ImageDocument;
      CyriTix.ImageAccessor refAcc = refImage as CyriTix.ImageAccessor;

      if( refDoc == null && refAcc == null )
      {
        throw ProcessingExceptionHelper.UnsupportedInputType("PSF", refImage.GetType(), 0, null);
      }

      PSFConverterPrimitive converter = (PSFConverterPrimitive)PSFAdaptationHelper.GetConverterPrimitive(psfImage, dstType);
      // Spatial source bounds from the converter cap the border sizes below.
      SubsetBounds psfSrcBounds = converter.GetSpatialBounds(psfImage);
      SubsetBounds refBounds = (refDoc != null) ? refDoc.Bounds : refAcc.Bounds;
      int frameWidth = refBounds.SizeX;
      int frameHeight = refBounds.SizeY;

      // double the PSF size if frame size is lower than calculated transverse resolution coordinates
      // in addition bonding to a size corresponding to a power of 2/3/5/7 for FFT
      if( useExteriorBorder )
      {
        // The border is three transverse Rayleigh widths in reference pixels; a non-positive value
        // is treated as unknown, and the full PSF extent is used instead.
        int borderSize = GetTransverseResolutionPixels(psfImage, (IImage)refImage, TrnsvRayleighBorder);
        int psfSizeX = Math.Min(psfSrcBounds.SizeX, borderSize > 0 ? borderSize : psfSrcBounds.SizeX);
        int psfSizeY = Math.Min(psfSrcBounds.SizeY, borderSize > 0 ? borderSize : psfSrcBounds.SizeY);

        // The frame grows by one PSF size beyond the larger of PSF and reference, then FFTHelpers
        // adjusts it to a faster length. For example, reference 512 and PSF 40 give 552 before
        // adjustment; X uses Even mode and Y uses Odd mode.
        frameWidth = Math.Max(psfSizeX, refBounds.SizeX) + psfSizeX;
        frameHeight = Math.Max(psfSizeY, refBounds.SizeY) + psfSizeY;
        frameWidth = FFTHelpers.GetFasterTransformLength(frameWidth, FourierTransformMode.Even);
        frameHeight = FFTHelpers.GetFasterTransformLength(frameHeight, FourierTransformMode.Odd);
      }

      // The depth defaults to the reference depth and changes only for spatial destinations with
      // an axial dimension.
      int frameDepth = refBounds.SizeZ;

      // Spatial destination types carry no SpatialPolar bit.
      if( ( dstType & PsfTypes.Polar ) == 0 )
      {
        if( dstDimension == PsfDimension.ZxStack ||
            dstDimension == PsfDimension.ZyStack ||
            dstDimension == PsfDimension.ZyxStack )
        {
          // The axial border is four axial resolution widths in reference pixels, capped by the
          // PSF depth.
          int axialBorder = GetAxialResolutionPixels(psfImage, (IImage)refImage, AxialRayleighBorder);
          int psfSizeZ = Math.Min(psfSrcBounds.SizeZ, axialBorder > 0 ? axialBorder : psfSrcBounds.SizeZ);

          if( psfSizeZ > 1 )
          {
            int zSize;

            // For ZyStack the X axis plays the role of Z, and for ZxStack the Y axis does, so the
            // matching reference extent gives the axial size.
            switch( dstDimension )
            {
              case PsfDimension.ZyStack:
                zSize = refBounds.SizeX;
                break;

              case PsfDimension.ZxStack:
                zSize = refBounds.SizeY;
                break;

              default:
                zSize = refBounds.SizeZ;
                break;
            }

            if( useExteriorBorder && !excludeExteriorZBorder )
            {
              // if PSF lower than frame size, frame is doubled in resulting image and then increased to a faster value
              if( refBounds.SizeZ > 1 )
              {
                // On a real reference stack with an axial border below 2, the axial size becomes
                // the larger of the reference and PSF depths.
                if( axialBorder < 2 )
                {
                  zSize = Math.Max(refBounds.SizeZ, psfSrcBounds.SizeZ);
                }
              }

              // For example, zSize 30 and psfSizeZ 20 give 50 before the Odd-mode length
              // adjustment.
              frameDepth = Math.Max(psfSizeZ, zSize) + psfSizeZ;
              frameDepth = FFTHelpers.GetFasterTransformLength(frameDepth, FourierTransformMode.Odd);
            }
            else
            {
              // do not enlarge due to resolution limits since the frame should not be doubled
              // in the resulting image (see CTF)
              frameDepth = zSize;
            }
          }
          else
          {
            // A PSF with one plane or fewer sets the depth directly, so the working frame stays
            // flat.
            frameDepth = psfSizeZ;
          }
        }
      }
      // polar
      else if( ( dstType & PsfTypes.Polar ) != 0 )
      {
        // Polar destinations keep the reference depth unchanged.
        frameDepth = refBounds.SizeZ;
      }

      // The PSF output bounds start as a 2D frame; the clone receives the depth as the working
      // frame.
      SubsetBounds outputBoundsPSF = new SubsetBounds(frameWidth, frameHeight);
      SubsetBounds outputBounds = outputBoundsPSF.Clone();

      outputBounds.SizeZ = frameDepth;

      // fix depth dimension for Z-stacks
      if( dstDimension == PsfDimension.ZyxStack )
      {
        // ZxStack, ZyStack are spatial quasi-2D stacks
        if( PSFTypeHelper.IsPolar(converter.SourcePSFType) )
        {
          // Polar source PSFs store radius along X and depth along Y, so their width comes from
          // GetPolarWidth of the frame width.
          outputBoundsPSF.SizeX = PSFTypeHelper.GetPolarWidth(PsfTypes.SingleSpatial, frameWidth);
          outputBoundsPSF.SizeY = frameDepth;
        }
        else if( frameDepth > 1 )
        {
          // Spatial sources keep depth in Z; a single-plane frame leaves the PSF bounds 2D.
          outputBoundsPSF.SizeZ = frameDepth;
        }
      }

      // Channel, time and rotation ranges follow the PSF source; the working bounds take StartC as
      // well, but only the sizes for time and rotation.
      if( psfSrcBounds.IsMultiChannel || psfSrcBounds.StartC > 0 )
      {
        outputBoundsPSF.StartC = psfSrcBounds.StartC;
        outputBoundsPSF.SizeC = psfSrcBounds.SizeC;
        outputBounds.StartC = psfSrcBounds.StartC;
        outputBounds.SizeC = psfSrcBounds.SizeC;
      }

      if( psfSrcBounds.IsTimeLapse )
      {
        outputBoundsPSF.StartT = psfSrcBounds.StartT;
        outputBoundsPSF.SizeT = psfSrcBounds.SizeT;
        outputBounds.SizeT = psfSrcBounds.SizeT;
      }

      if( psfSrcBounds.IsMultiRotation )
      {
        outputBoundsPSF.StartR = psfSrcBounds.StartR;
        outputBoundsPSF.SizeR = psfSrcBounds.SizeR;
        outputBounds.SizeR = psfSrcBounds.SizeR;
      }

      return new SubsetBounds[] { outputBoundsPSF, outputBounds };
    }

    /// <summary>
    /// Checks if provided PSF image is valid, creates it from image geometry otherwise.
    /// </summary>
    public static IImage GetForcedPSFImage(IImage image)
    {
      // Null input yields null.
      if( image == null )
      {
        return null;
      }

      // Records whether the caller passed an accessor, so that the result is wrapped the same way.
      bool needsAccessor = false;

      if( image is CyriTix.ImageAccessor )
      {
        needsAccessor = true;
        image = (image as CyriTix.ImageAccessor).Container;
      }

      // An invalid PSF without a valid X extent gives null; otherwise the image is copied flat
      // into a new document, leaving the input untouched.
      if( !IsPSFValid(image) )
      {
        if( !(image as CyriTix.ImageDocument).Bounds.ValidX )
        {
          return null;
        }

        CyriTix.ImageDocument psfDoc = new CyriTix.ImageDocument();
        CopyImageFlat psfCopy = new CopyImageFlat()
        {
          IsJobmanagerVisible = false,
          Input = image,
          Output = psfDoc,
        };

        psfCopy.Execute();

        // Copy failures are raised through ThrowIfFaulted.
        if( psfCopy.LastError != null )
        {
          ProcessingExceptionHelper.ThrowIfFaulted("GetForcedPSFImage", psfCopy);
        }

        // Setting the sub type and PSF type lets the copy meet the subtype and type checks of
        // IsPSFValid.
        psfDoc.DocumentSubType = "PSF";
        psfDoc.Metadata.Information.Processing.PSF.Type = PsfTypes.SingleSpatial;
        return needsAccessor ? psfDoc.CreateAccessor() : psfDoc;
      }

      return !needsAccessor ? image : (image as CyriTix.ImageDocument).CreateAccessor();
    }

    /// <summary>
    /// Gets the psf adapted sub-range using input reference bounds.
    /// </summary>
    public static SubsetBounds[] GetAdaptedBounds(object refImage, PsfTypes dstType, PsfDimension dstDimension, bool useExteriorBorder, bool excludeExteriorZBorder)
    {
      if( refImage is CyriTix.ImageAccessor )
      {
        refImage = (refImage as CyriTix.ImageAccessor).Container;
      }

      CyriTix.ImageDocument refDoc = refImage as CyriTix.ImageDocument;
      // The reference metadata is read as a theoretical PSF, which must supply at least one
      // channel parameter to size the borders.
      TheoreticalPSF psf = new TheoreticalPSF(refDoc);

      if( refDoc == null || psf.ChannelParameters.Count < 1 )
      {
        throw new ArgumentException("Reference image is needed!");
      }

      SubsetBounds refBounds = refDoc.Bounds;
      int frameWidth = refBounds.SizeX;
      int frameHeight = refBounds.SizeY;

      // double the PSF size if frame size is lower than calculated transverse resolution coordinates
      // in addition bonding to a size corresponding to a power of 2/3/5/7 for FFT
      if( useExteriorBorder )
      {
        // Unlike the PSF overload, the border itself serves as the PSF size, with no cap from a
        // PSF image.
        int borderSize = GetTransverseResolutionPixels(psf, (IImage)refImage, TrnsvRayleighBorder);

        frameWidth = Math.Max(borderSize, refBounds.SizeX) + borderSize;
        frameHeight = Math.Max(borderSize, refBounds.SizeY) + borderSize;
        frameWidth = FFTHelpers.GetFasterTransformLength(frameWidth, FourierTransformMode.Even);
        frameHeight = FFTHelpers.GetFasterTransformLength(frameHeight, FourierTransformMode.Odd);
      }

      int frameDepth = refBounds.SizeZ;

      if( ( dstType & PsfTypes.Polar ) == 0 )
      {
        if( dstDimension == PsfDimension.ZxStack ||
            dstDimension == PsfDimension.ZyStack ||
            dstDimension == PsfDimension.ZyxStack )
        {
          int axialBorder = GetAxialResolutionPixels(psf, (IImage)refImage, AxialRayleighBorder);

          // Only borders above one plane lead to enlargement; otherwise the border value itself,
          // such as 0 or 1, becomes the depth.
          if( axialBorder > 1 )
          {
            int zSize;

            switch( dstDimension )
            {
              case PsfDimension.ZyStack:
                zSize = refBounds.SizeX;
                break;

              case PsfDimension.ZxStack:
                zSize = refBounds.SizeY;
                break;

              default:
                zSize = refBounds.SizeZ;
                break;
            }

            if( useExteriorBorder && !excludeExteriorZBorder )
            {
              // if PSF lower than frame size, frame is doubled in resulting image and then increased to a faster value
              if( refBounds.SizeZ > 1 )
              {
                // On a real reference stack the axial size is the reference depth, even for
                // ZxStack or ZyStack.
                zSize = refBounds.SizeZ;
              }

              frameDepth = Math.Max(axialBorder, zSize) + axialBorder;
              frameDepth = FFTHelpers.GetFasterTransformLength(frameDepth, FourierTransformMode.Odd);
            }
            else
            {
              // do not enlarge due to resolution limits since the frame should not be doubled
              // in the resulting image (see CTF)
              frameDepth = zSize;
            }
          }
          else
          {
            frameDepth = axialBorder;
          }
        }
      }

      SubsetBounds outputBoundsPSF = new SubsetBounds(frameWidth, frameHeight);
      SubsetBounds outputBounds = outputBoundsPSF.Clone();

      outputBounds.SizeZ = frameDepth;

      // STED 4Pi and parabolic sources of the first channel get polar PSF bounds: the width from
      // GetPolarWidth and the depth along Y.
      if( psf.ChannelParameters[0].Source == PsfSource.Sted4pi || psf.ChannelParameters[0].Source == PsfSource.StedParabolic )
      {
        outputBoundsPSF.SizeX = PSFTypeHelper.GetPolarWidth(PsfTypes.SingleSpatial, frameWidth);
        outputBoundsPSF.SizeY = frameDepth;
      }
      else if( frameDepth > 1 )
      {
        outputBoundsPSF.SizeZ = frameDepth;
      }

      // Several channel parameters give one PSF per channel, starting at channel 0.
      if( psf.ChannelParameters.Count > 1 )
      {
        outputBoundsPSF.StartC = 0;
        outputBoundsPSF.SizeC = psf.ChannelParameters.Count;
        outputBounds.SizeC = psf.ChannelParameters.Count;
      }

      // A reference that starts past channel 0 is reduced to that single channel, overriding the
      // multi-channel range.
      if( refDoc.Bounds.StartC > 0 )
      {
        outputBoundsPSF.SizeC = outputBounds.SizeC = 1;
        outputBoundsPSF.StartC = outputBounds.StartC = refDoc.Bounds.StartC;
      }

      return new SubsetBounds[] { outputBoundsPSF, outputBounds };
    }

    /// <summary>
    /// Determines if PSF shows data along z-axis
    /// </summary>
    public static bool RequireFull3dPsf(object psfObj)
    {
      if( psfObj is ImageDocument )
      {
        ImageMetadataStore md = (psfObj as ImageDocument).Metadata;

        if( md != null )
        {
          ProcessingPSFMetadata psf = md.Information.Processing.PSF;

          // In the document branch, a channel demands a full 3D PSF if it has multiview parameters
          // or uses 2PM or SPIM; all other channels are skipped.
          foreach( ProcessingPSFChannelMetadata channel in psf.Channels )
          {
            if( !channel.HasMultiviewParameter )
            {
              if( channel.Instrument != Instrument._2PM &&
                  channel.Instrument != Instrument.SPIMMicroscope )
              {
                continue;
              }
            }

            return true;
          }

          // SIM processing metadata also demands a full 3D PSF, even when no channel did.
          if( md.Information.Processing.HasSIM )
          {
            return true;
          }
        }
      }
      else if( psfObj is TheoreticalPSF )
      {
        TheoreticalPSF psf = psfObj as TheoreticalPSF;

        // In the TheoreticalPSF branch, as in the document branch, any channel in multiview
        // observation, or that uses 2PM or SPIM, demands a full 3D PSF.
        foreach( PSFChannelParameter channel in psf.ChannelParameters )
        {
          if( channel.ObservationMode == ObservationModes.MultiView ||
              channel.Instrument == Instrument._2PM ||
              channel.Instrument == Instrument.SPIMMicroscope )
          {
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Tries to extract the psf source from metadata if exists.
    /// </summary>
    public static PsfSource GetPSFSource(object psfObj)
    {
      if( psfObj is ImageDocument )
      {
        ImageMetadataStore md = (psfObj as ImageDocument).Metadata;

        // A Sted source in any channel takes precedence over the document-level source, which is
        // returned otherwise; accessors and other objects give Undefined.
        if( md != null && md.Information.Processing.PSF.HasSource )
        {
          foreach( ProcessingPSFChannelMetadata channel in md.Information.Processing.PSF.Channels )
          {
            if( channel.HasSource && channel.Source == PsfSource.Sted )
            {
              return PsfSource.Sted;
            }
          }

          return md.Information.Processing.PSF.Source.Value;
        }
      }

      return PsfSource.Undefined;
    }

    /// <summary>
    /// Gets the PSF type for DFT convolution computation.
    /// </summary>
    /// <param name="psf">The PSF.</param>
    /// <param name="dimension">The dimension.</param>
    /// <param name="forceGeneratorUsage">If set to true or if the PSF is from 4Pi,
    /// paraPoints shaped PSFs are used to ensure 4Pi support and Z adaptation freedom.</param>
    /// <returns></returns>
    public static PsfTypes GetPSFTypeForDFTConvolutions(IImage psf, PsfDimension dimension, bool forceGeneratorUsage)
    {
      // A full-3D requirement and any dimension other than ZyxStack both give plain
      // SingleSpatialFull before the generator is considered.
      if( PSFAdaptationHelper.RequireFull3dPsf(psf) )
      {
        return PsfTypes.SingleSpatialFull;
      }

      bool isPsf = IsPSFValid(psf);

      if( dimension != PsfDimension.ZyxStack )
      {
        return PsfTypes.SingleSpatialFull;
      }

      // ParaPoints is added when generation is forced or needed, and for 4Pi or parabolic STED
      // sources.
      if( forceGeneratorUsage || IsPSFGeneratorRequired(psf, null, PsfTypes.SingleSpatialFull) )
      {
        // no PSF or too small binning -> use generator
        return PsfTypes.ParaPoints | PsfTypes.SingleSpatialFull;
      }

      if( isPsf )
      {
        PsfSource psfSource = GetPSFSource(psf);

        return (psfSource == PsfSource.Sted4pi || psfSource == PsfSource.StedParabolic) ?
          PsfTypes.ParaPoints | PsfTypes.SingleSpatialFull : PsfTypes.SingleSpatialFull;
      }

      // Undefined results only for a ZyxStack request with an invalid PSF that needs no generator.
      return PsfTypes.None;
    }

    /// <summary>
    /// Checks, whether generation of the PSF is required. PSFs smaller than Nyquist sampling should
    /// be generated.
    /// </summary>
    /// <param name="psf">The psf.</param>
    /// <param name="reference">The reference.</param>
    /// <param name="destinationType">Type of the destination PSF.</param>
    /// <returns></returns>
    public static bool IsPSFGeneratorRequired(IImage psf, IImage reference, PsfTypes destinationType)
    {
      // no 2D generation if psf should show axial data
      if( PSFAdaptationHelper.RequireFull3dPsf(psf) )
      {
        return false;
      }

      // A transverse resolution below 2 pixels at half a Rayleigh width marks the PSF as too
      // coarsely sampled to be used directly.
      bool spatialPSFRequired = PSFAdaptationHelper.GetTransverseResolutionPixels(psf, reference, 0.5) < 2;
      bool isTheoretical = false;
      PSFParameter paraPsf = PSFAdaptationHelper.GetPSFParameter(psf);

      if( paraPsf != null )
      {
        isTheoretical = paraPsf.IsTheoretical;
        // Valid parameters for the image's start channel override the general theoretical flag;
        // then only 4Pi or parabolic STED sources count as theoretical.
        PSFChannelParameter psfPara = paraPsf.GetPSFChannelParameter(psf.Bounds.StartC);

        if( psfPara != null && psfPara.IsValid )
        {
          isTheoretical = psfPara.Source == PsfSource.Sted4pi || psfPara.Source == PsfSource.StedParabolic;
        }
      }

      // Generation is required only when the PSF is undersampled, parameters exist, the PSF counts
      // as theoretical and the destination is not spatial.
      if( spatialPSFRequired && paraPsf != null )
      {
        if( isTheoretical && !PSFTypeHelper.IsSpatial(destinationType) )
        {
          return true;
        }
      }

      return false;
    }
  }
}
