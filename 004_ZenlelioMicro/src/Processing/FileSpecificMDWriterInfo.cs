/*
 * Links an exported image's file name to its file-specific metadata.
 */
namespace Zenlelio.Micro.Processing
{
  /// <summary>
  /// An image file and its file specific metadata.
  /// </summary>
  internal struct FileSpecificMDWriterInfo
  {
    public string ImageFilename;

    public FileSpecificMetadata Metadata;
  }
}
