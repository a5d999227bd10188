/*
 * An export image writer that also accepts images with extended information through AddImageEx.
 */
namespace Zenlelio.Micro.Processing
{
  using System;

  /// <summary>
  /// Writes exported images with extended information.
  /// </summary>
  internal interface IExportImageWriterEx : IExportImageWriter, IDisposable
  {
    void AddImageEx(ExportWriterAddImageInfoEx addInfoEx);
  }
}
