/*
 * Carries no data; its presence on a property or method is the only information it provides.
 */
namespace Zenlelio.Micro.Reflection
{
  using System;

  /// <summary>
  /// IPS method raw element (property or method) feature attribute, indication for processing plugin loader, 
  /// that the element is a measurement feature.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
  public sealed class MItemFeatureAttribute : Attribute
  {
    public MItemFeatureAttribute()
    {
    }
  }
}
