/*
 * Base of the classification conditions of a region class (FeatureVariableCondition): a condition
 * reports whether it is still unset and can copy itself.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
  /// <summary>
  /// Base class of a condition applied to a region class.
  /// </summary>
  public abstract class ConditionBase
  {
    /// <summary>
    /// Gets whether the condition has changed or is still empty.
    /// </summary>
    public abstract bool IsDirtyOrEmpty { get; }

    /// <summary>
    /// Clones the condition.
    /// </summary>
    public abstract ConditionBase Clone();
  }
}
