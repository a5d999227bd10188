/*
 * How contours are drawn: none, or inner or outer contours, either plain or by class, unique value
 * or unique colour.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
  /// <summary>
  /// How contours are displayed.
  /// </summary>
  public enum DisplayContoursMode
  {
    None,
    Inner,
    Outer,
    InnerClass,
    OuterClass,
    InnerUnique,
    OuterUnique,
    InnerUniqueColor,
    OuterUniqueColor,
    Embedded
  }
}
