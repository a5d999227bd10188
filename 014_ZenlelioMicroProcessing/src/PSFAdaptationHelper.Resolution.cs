/*
 * Resolution widths in pixels of a reference image, by which PSFAdaptationHelper sizes the PSF
 * borders and decides whether a PSF is sampled finely enough: factor times the channel's
 * transverse Rayleigh width (Info.TransverseRayleigh) over the reference X scaling, or its axial
 * resolution (Info.AxialAU) over the Z scaling, both in micrometres; 0 when the PSF parameters,
 * the channel figures or the scaling are unknown. The PSF is a PSF parameter set or a PSF image
 * whose metadata holds one; the channel is the reference's first channel.
 * GetFirstMosaicTile: the reference seen through the bounds of its first mosaic tile.
 */
using System;

using CyriTix;

namespace Zenlelio.Micro.Processing
{
  public partial class PSFAdaptationHelper
  {
    public static int GetTransverseResolutionPixels(object psf, IImage reference, double factor)
    {
      PSFChannelInfo info = GetReferenceChannelInfo(psf, reference);
      return info == null ? 0 : ToPixels(factor * info.TransverseRayleigh, reference, "X");
    }

    public static int GetAxialResolutionPixels(object psf, IImage reference, double factor)
    {
      PSFChannelInfo info = GetReferenceChannelInfo(psf, reference);
      return info == null ? 0 : ToPixels(factor * info.AxialAU, reference, "Z");
    }

    public static IImage GetFirstMosaicTile(IImage image)
    {
      return image.CreateAccessor(GetBoundsOfFirstMosaicTile(image));
    }

    private static PSFChannelInfo GetReferenceChannelInfo(object psf, IImage reference)
    {
      PSFParameter parameter = psf as PSFParameter ?? GetPSFParameter(psf is ImageAccessor ? ((ImageAccessor)psf).Container : psf);
      if( parameter == null || parameter.ChannelParameters.Count == 0 )
      {
        return null;
      }

      int channel = reference != null && reference.Bounds.StartC < parameter.ChannelParameters.Count ? Math.Max(0, reference.Bounds.StartC) : 0;
      return parameter.ChannelParameters[channel].Info;
    }

    private static int ToPixels(double micrometers, IImage reference, string axis)
    {
      ImageDocument doc = reference as ImageDocument ?? (reference as ImageAccessor)?.Container as ImageDocument;
      DistanceUnitItem scaling = doc != null ? doc.Metadata.Scaling[axis] as DistanceUnitItem : null;
      if( scaling == null || !(scaling.TotalMicrometers > 0) || double.IsNaN(micrometers) )
      {
        return 0;
      }

      return (int)Math.Round(micrometers / scaling.TotalMicrometers);
    }
  }
}
