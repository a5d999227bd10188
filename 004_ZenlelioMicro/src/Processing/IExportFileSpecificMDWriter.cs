/*
 * Collects file-specific metadata, one exported image file per AddImageFile call; disposable.
 */
namespace Zenlelio.Micro.Processing
{
  using System;

  /// <summary>
  /// Writes file specific metadata of exported images.
  /// </summary>
  internal interface IExportFileSpecificMDWriter : IDisposable
  {
    void AddImageFile(FileSpecificMDWriterInfo info);
  }
}
