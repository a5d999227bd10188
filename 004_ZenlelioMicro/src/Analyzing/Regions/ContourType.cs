/*
 * Tells whether a traced contour bounds an object or a hole.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
  /// <summary>
  /// Kind of a contour.
  /// </summary>
  internal enum ContourType
  {
    Object,
    Hole
  }
}
