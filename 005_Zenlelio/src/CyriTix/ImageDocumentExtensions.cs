using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CyriTix.Codecs;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace CyriTix
{
  /// <summary>
  /// Helper methods for <see cref="ImageDocument"/>.
  /// </summary>
  public static class ImageDocumentExtensions
  {
    /// <summary>
    /// Removes any SubBlocks with a PyramidType in the pyramid hierarchy.
    /// </summary>
    /// <param name="imageDocument">The document to remove the pyramid.</param>
    /// <param name="removeMultiSubblock">if set to <c>true</c> remove multiscale subblocks.</param>
    /// <param name="removeSingleSubblock">if set to <c>true</c> remove single scale subblocks.</param>
    public static void RemovePyramidSubblocks(
      this ImageDocument imageDocument, 
      bool removeMultiSubblock = true, 
      bool removeSingleSubblock = true)
    {
      imageDocument.SubBlocks.Remove(blk =>
      {
        // Besides pyramid layers, downscaled blocks outside any pyramid are removed too, even when
        // both flags are false.
        return (blk.PyramidType == PyramidType.MultiSubblock
                && removeMultiSubblock)
               || (blk.PyramidType == PyramidType.SingleSubblock
                   && removeSingleSubblock)
               || (blk.PyramidType == PyramidType.None && blk.IsDownscaled);
      });

    }

    /// <summary>
    /// Checks if any sub-block has a pyramid or is downscaled.
    /// </summary>
    /// <param name="imgDoc">The image document.</param>
    public static bool HasImagePyramid([NotNull] this ImageDocument imgDoc)
    {
      // A downscaled block counts as a pyramid even when it is not part of one.
      return imgDoc.SubBlocks.Any(subBlock =>
                        subBlock.PyramidType != PyramidType.None ||
                        subBlock.IsDownscaled);
    }

    /// <summary>
    /// Has the <see cref="ImageDocument"/> a multi-subblock pyramid?
    /// </summary>
    /// <param name="image">The <see cref="ImageDocument"/> to check.</param>
    public static bool HasMultiSubblockImagePyramid(this ImageDocument image)
    {
      return image.SubBlocks.Any(subBlock =>
                        subBlock.PyramidType == PyramidType.MultiSubblock);
    }

    /// <summary>
    /// Needses the pyramid.
    /// </summary>
    public static bool NeedsPyramid(this ImageDocument imgDoc)
    {
      return PyramidHandler.IsTooLargeToAsk(imgDoc);
    }

    /// <summary>
    /// Determines whether this instance has any sub-blocks downscaled and are 
    /// therefore no original data anymore.
    /// </summary>
    /// <param name="image">The doc.</param>
    public static bool HasAnyDownscaledSubBlocks(this ImageDocument image)
    {
      return image.SubBlocks.Any(subBlock => subBlock.IsDownscaled);
    }

    /// <summary>
    /// Sets the state that a pyramid-recalculation needed.
    /// </summary>
    /// <param name="imageDocument">The image document.</param>
    /// <param name="newState">Sets the new state.</param>
    public static void SetPyramidRecalculationNeeded(
      this ImageDocument imageDocument, 
      bool newState = true)
    {
      // Stored as "True" or "False" in invariant culture, so reading it back does not depend on
      // the locale.
      imageDocument.Metadata.CustomAttributes["NeedsPyramidRecalculation"]
        = newState.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Gets the flag indicating a pyramid recalculation is needed.
    /// </summary>
    /// <param name="imageDocument">The image document.</param>
    public static bool GetPyramidRecalculationNeeded(
      [NotNull] this ImageDocument imageDocument)
    {
      var val = imageDocument.Metadata.CustomAttributes["NeedsPyramidRecalculation"];
      // A missing attribute, or one that cannot be parsed, reads as false.
      if (val != null)
      {
        return PropertyConverter.GetBooleanFromString(val.ToString(), false);
      }
      return false;
    }
  }
}
