/*
 * An export image writer that also exposes its movie format information.
 */
namespace Zenlelio.Micro.Processing
{
  using System;

  /// <summary>
  /// Writes exported movies.
  /// </summary>
  internal interface IMovieExportWriter : IExportImageWriter, IDisposable
  {
    MovieWriterFormatInfo MovieWriterInfo { get; }
  }
}
