/*
 * Hands out the ImageImporterSettings that an import works from.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Import
{
  public interface IImageImportController
  {
    /// <summary>
    /// Gets the current settings data.
    /// </summary>
    ImageImporterSettings GetCurrentSettings();
  }
}
