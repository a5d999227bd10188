/*
 * Pairs the destination path with the naming settings handed to an export naming generator at
 * initialization.
 */
namespace Zenlelio.Micro.Processing
{
  /// <summary>
  /// Options to initialize an export naming generator.
  /// </summary>
  internal struct ExportNamingGeneratorInitOptions
  {
    public string DestPath;

    public ImageExporterNamingSettings NamingOptions;
  }
}
