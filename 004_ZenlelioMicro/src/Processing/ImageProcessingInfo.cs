/*
 * Holds the export mode of one image; a default-initialized struct has ExportMode ExportRaw, since
 * that member is 0.
 */
namespace Zenlelio.Micro.Processing
{
  /// <summary>
  /// How an image is processed on export.
  /// </summary>
  internal struct ImageProcessingInfo
  {
    public Mode ExportMode;

    /// <summary>
    /// The export modes.
    /// </summary>
    public enum Mode
    {
      ExportRaw,
      ExportWithDisplaySettings,
      ExportOther
    }
  }
}
