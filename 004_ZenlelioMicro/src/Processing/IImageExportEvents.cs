/*
 * Receives progress of an image export; Progress returns a bool to the caller.
 */
namespace Zenlelio.Micro.Processing
{
  /// <summary>
  /// Events of an image export.
  /// </summary>
  internal interface IImageExportEvents
  {
    bool Progress(ExportProgressInfo progressInfo);
  }
}
