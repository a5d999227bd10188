/*
 * Pairs an image file with the result of its consistency check and a text describing that result.
 */
using System.IO;
using System.Windows;

namespace Zenlelio.Micro.Processing.Import
{
  internal interface IImageFileInfo
  {
    FileInfo File { get; set; }

    bool? IsConsistent { get; set; }

    string ConsistencyInfo { get; set; }
  }
}
