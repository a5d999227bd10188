/*
 * Whether conditions are applied, taught, or not used at all.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
  /// <summary>
  /// How conditions are used.
  /// </summary>
  public enum ConditionMode
  {
    Apply,
    Teach,
    NoCondition
  }
}
