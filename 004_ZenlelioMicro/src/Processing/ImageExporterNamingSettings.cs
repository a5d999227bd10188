/*
 * Holds the naming format string and the subfolder used for exported files.
 */
namespace Zenlelio.Micro.Processing
{
  /// <summary>
  /// Naming settings of the image exporter.
  /// </summary>
  public struct ImageExporterNamingSettings
  {
    public string NamingFormat;

    public string SubFolder;
  }
}
