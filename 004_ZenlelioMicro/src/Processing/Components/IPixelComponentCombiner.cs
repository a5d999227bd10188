  /*
   * Merges an array of Image2d slices into one image of a target pixel type. SupportsConversion
   * tells, for the given input pixel types, whether Combine can produce that target.
   */
  using CyriTix;
  using CyriTix.Primitives;
  using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Components
{
  public interface IPixelComponentCombiner
  {
    Image2d Combine([NotNull] Image2d[] images, PixelType targetPixelType);

    // Given the set of pixelTypes it is said whether 
    // the combiner supports a conversion to the desired result type.
    bool SupportsConversion([NotNull] PixelType[] pixelTypes, PixelType targetPixelType);
  }
}
