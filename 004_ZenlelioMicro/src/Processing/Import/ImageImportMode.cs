/*
 * Chooses whether an import runs interactively, automatically or sequentially.
 */
namespace Zenlelio.Micro.Processing.Import
{
  public enum ImageImportMode
  {
    Interactive,
    Automatic,
    Sequential,
    None
  }
}
