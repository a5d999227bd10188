/*
 * A region class is Single, a Collection, or an Or combination.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
  /// <summary>
  /// Kind of a region class.
  /// </summary>
  public enum RegionClassType
  {
    Single,
    Collection,
    Or,
    Link,
    Icon,
    Channel,
    ReportingRegionClass
  }
}
