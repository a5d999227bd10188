/*
 * Bundles what a writer gets at initialization: its options, the picture naming generator, and the
 * file-specific metadata writer.
 */
namespace Zenlelio.Micro.Processing
{
  /// <summary>
  /// Options to initialize an export writer.
  /// </summary>
  internal interface IExportWriterInitOptions
  {
    ExportImageWriterOptions Options { get; }

    IExportNamingGenerator PicNaming { get; }

    IExportFileSpecificMDWriter MDWriter { get; }
  }
}
