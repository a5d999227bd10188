/*
 * Export writes either raw pixel data or applies the display settings.
 */
namespace Zenlelio.Micro.Processing
{
  /// <summary>
  /// How images are processed on export.
  /// </summary>
  internal enum ExportProcessingMode
  {
    Raw,
    DisplaySettings
  }
}
