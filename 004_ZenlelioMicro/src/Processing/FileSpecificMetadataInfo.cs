/*
 * Gathers what file-specific metadata is built from: the subset bounds, the enabled channel
 * numbers, the processing mode and the source image document.
 */
namespace Zenlelio.Micro.Processing
{
  using System.Collections.Generic;

  using CyriTix;

  /// <summary>
  /// Information to build file specific metadata.
  /// </summary>
  internal struct FileSpecificMetadataInfo
  {
    public SubsetBounds Bounds;

    /// <summary>
    /// A reference type, so copies of this struct share the same list instance.
    /// </summary>
    public List<int> EnabledChannelsList;

    public ExportProcessingMode ProcessingMode;

    public ImageDocument Document;
  }
}
