/*
 * Builds volume images for a processing run: input volumes cut from a region of a source image,
 * output volumes shaped after the inputs or given an explicit size, and single images on request.
 * Memory and reuse go through ImageXdManager, and PixelComponentExtractor supplies the pixel
 * components. PixelTypeFallbacks decides which pixel type conversions are tried. Images handed out
 * come back through Release, and Clear resets the factory.
 */
using System;
using System.Collections.Generic;


using CyriTix;
using CyriTix.Primitives;


using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Processing.Components
{
  // Image3d objects should never be directly created.
  // Instead use this factory to create them.
  public interface IImageXdFactory
    {
    [NotNull]
    IImageXdManager ImageXdManager { get; set; }

    // provides info on whether the factory recycles images
    bool IsRecycling { get; }

    /// <summary>
    /// Each IImageXd has an associated IPixelComponentExtractor which allows 
    /// to extract individual components from the source pixels (e.g. R G or B from RGB24).  
    /// Any IImageXd subclass should 
    /// be agnostic of how source pixels are interpreted and internally operate on Image2ds, which have a simple pixel representation. 
    /// </summary>
    [NotNull]
    IPixelComponentExtractor PixelComponentExtractor { get; set; }

    // for which types should Effigy attempt a fallback pixel type conversion if a given sourceImage doesn't support 
    // a requested image type.
    [NotNull]
    FallbackPixelTypes PixelTypeFallbacks { get; set; }

    // 3rd Processing dimension 
    ThirdProcessingDimension ThirdProcessingDimension { get; }

    void Clear();

    /// <summary>
    /// Returns a sequence, so one region may give several volumes. memoryOverhead has the same
    /// meaning as the factor IImageXdManager.AllocateMemory takes. isPixelTypeSupported lets the
    /// caller turn down pixel types it cannot process.
    /// </summary>
    [NotNull]
    IEnumerable<IImageXd> CreateInputImages(
        [NotNull] ImageAccessor sourceImage,
            Int32Box region,
            float memoryOverhead,
            [NotNull] Func<PixelType, bool> isPixelTypeSupported,
            Image3dBorder border);

    IImageXd[] CreateOutputImages([NotNull] IEnumerable<IImageXd> inputs,
        Image3dInitializeModes mode);

    /// <summary>
    /// Overload with an explicit size and border, for outputs whose shape differs from the inputs.
    /// </summary>
    IImageXd[] CreateOutputImages([NotNull] IEnumerable<IImageXd> inputs,
        int width, int height, int depth,
        Image3dBorder border);

    // Create a new image of desired type
    IImageXd CreateImage(int width, int height, int depth, PixelType pixelType,
        Image3dBorder border);

    // Release
    void Release([NotNull] IEnumerable<IImageXd> images);
  }
}
