/*
 * Hands out volume images, either building a fresh TImage3d, which the new() constraint allows, or
 * reusing a released one whose pixel type, size and border match. AllocateMemory readies an image
 * using an overhead factor, and Clear resets the manager.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Components
{
  public interface IImageXdManager
  {
    bool IsRecycling { get; }

    // after this operation the image is safe for processing
    void AllocateMemory([NotNull] IImageXd target, float memoryOverhead);

    // Clean memory to allow restart
    void Clear();

    // If recycling is enabled try to find a 
    // reusable image which matches the requested parameters.
    [NotNull]
    TImage3d GetNewOrRecycledImage3d<TImage3d>(PixelType pixelType,
        int width, int height, int depth,
        Image3dBorder border) where TImage3d : class, IImageXd, new();

    // Release an image
    // The image is either released with or without the intention to
    // be reused.
    void Release([NotNull] IImageXd image);
  }
}
