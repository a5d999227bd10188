/*
 * Declares the undo-stitching image function for tiled, single-block images without ROIs. The only
 * behaviour it adds to its base class is the name of the metadata tag that holds the bounds to
 * restore.
 */
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Processing
{
  /// <summary>
  /// This class represents a <see cref="ImageProcessing"/> function.
  /// </summary>
  [ImageProcessing(AffectedImageParts.Pixels | AffectedImageParts.ImageStructure, SupportedImageTypes = SupportedImageTypes.SubBlockCollection, CanProcessMultiBlockImages = false, CanProcessRois = false)]
  [Function("UndoStitching", "Undoes the stitching of a mosaic image.")]
  public class UndoStitching : UndoRedoStitchingBase
  {
    /// <summary>
    /// Gets the name of the XML tag which holds the structure bounds within the image's metadata.
    /// </summary>
    protected override string BoundsTagName
    {
      get
      {
        return "OriginalBounds";
      }
    }
  }
}
