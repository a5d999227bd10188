/*
 * Value kind of a feature variable: double, integer, boolean, string or point.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
  /// <summary>
  /// Value types of a feature variable.
  /// </summary>
  internal enum FeatureVariableType
  {
    Double,
    Integer,
    Boolean,
    String,
    Point
  }
}
