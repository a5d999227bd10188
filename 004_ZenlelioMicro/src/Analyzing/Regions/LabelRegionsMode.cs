/*
 * Regions are labeled by unique value, unique colour, or class.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
  /// <summary>
  /// How regions are labeled.
  /// </summary>
  public enum LabelRegionsMode
  {
    Unique,
    UniqueColor,
    Class
  }
}
