/*
 * Builds an archive file: CreateArchive names it and says whether to overwrite, AddFile adds
 * files, Close ends it; also disposable.
 */
namespace Zenlelio.Micro.Processing
{
  using System;

  /// <summary>
  /// Packs files into an archive.
  /// </summary>
  internal interface IArchiver : IDisposable
  {
    void CreateArchive(string fileName, bool overwriteExisting);

    void AddFile(string fileToAdd);

    void Close();
  }
}
