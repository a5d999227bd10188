/*
 * Select everything, or only what a subset string names.
 */
namespace Zenlelio.Micro.Processing
{
  /// <summary>
  /// How a subset is selected.
  /// </summary>
  public enum SubSetSelectionMode
  {
    All,
    UseSubsetString
  }
}
