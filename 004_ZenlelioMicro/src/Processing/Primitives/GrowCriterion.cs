using System.ComponentModel;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Primitives
{
  /// <summary>
  /// The criterion used to make the assignment decision.
  /// </summary>
  [ScriptingAPI]
  public enum GrowCriterion
  {
    /// <summary>
    /// If assignment to the region will not change the range of values above 
    /// a threshold value, then accept the assignment.
    /// </summary>
    [Description("If assignment to the region will not change the range of values above a threshold value, then accept the assignment")]
    Range,

    /// <summary>
    /// If assignment to the region will not change the mean value above a 
    /// threshold value, then accept the assignment.
    /// </summary>
    [Description("If assignment to the region will not change the mean value above a threshold value, then accept the assignment")]
    Mean,

    /// <summary>
    /// If the first-order differential of the gray value of the considered pixels 
    /// is smaller than the specified tolerance angle (so in a hilly or downhill one
    /// and if the second-order differential is also smaller than the specified 
    /// tolerance and the two gray values are no more than that or the tolerance
    /// specified apart, add the pixel to the region.
    /// </summary>
    [Description ("The region is grown plane by plane, so pixels having a lower Euler distance are added to the region irrespective of the gray value in them. The parameters 'Euler' and 'gray' intersect to form an angle. ")]
    Plane
  }
}
