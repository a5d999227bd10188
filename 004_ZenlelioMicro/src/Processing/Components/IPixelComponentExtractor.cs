/*
 * Pulls pixel components out of a rectangle of a source image, one component at a time, into an
 * Image2d that the caller has already allocated. A caller first checks SupportsConversion for the
 * source and result types. It then asks GetNumberOfImages how many components there are and calls
 * ExtractComponentPixels once for each component index.
 */
using Zenlelio.Micro.Reflection;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Components
{
  public interface IPixelComponentExtractor
  {
    /// <summary>
    /// The target is a pre-allocated image2d with a pixel type supported for conversion according SupportsConversion.
    /// The sourceRect specifies the x, y extends of the of extracted component in pixels.
    /// </summary>
    void ExtractComponentPixels(
      [NotNull] ImageAccessor sourceImage,
      Int32Rect sourceRect,
      int pixelComponentIndex,
      [NotNull] Image2d target);

    // provides the number of extracted components to the caller
    int GetNumberOfImages(PixelType pixelType, PixelType resultPixelType);

    // Given the target PixelSubtype SupportsConversion shall be used once to check
    // whether the source image supports the conversion into the target pixel type.
    bool SupportsConversion(PixelType pixelType, PixelType resultPixelType);
  }
}
