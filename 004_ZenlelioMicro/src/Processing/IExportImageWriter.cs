/*
 * An export image writer reports its capabilities and options, is initialized with init options
 * and an aspect dictionary, receives images through AddImage, and ends with Finish.
 */
namespace Zenlelio.Micro.Processing
{
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// Writes exported images.
  /// </summary>
  internal interface IExportImageWriter : IDisposable
  {
    ImageWriterCapabilities Capabilities { get; }

    ExportImageWriterOptions GetOptions();

    void Initialize(IExportWriterInitOptions initOptions, IDictionary<string, object> aspects);

    void AddImage(ExportWriterAddImageInfo addInfo);

    void Finish();
  }
}
