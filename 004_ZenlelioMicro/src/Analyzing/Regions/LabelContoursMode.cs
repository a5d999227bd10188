/*
 * Contours are labeled by unique value, unique colour, or class.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
  /// <summary>
  /// How contours are labeled.
  /// </summary>
  public enum LabelContoursMode
  {
    Unique,
    UniqueColor,
    Class
  }
}
