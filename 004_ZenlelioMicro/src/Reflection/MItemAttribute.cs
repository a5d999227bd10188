/*
 * Marks a method item class with an input connection pattern that only the constructor can set.
 * The parameterless constructor leaves VConnectPattern at the enum's default value. This class
 * adds no XML overrides, so it does not save the pattern itself.
 */
namespace Zenlelio.Micro.Reflection
{
  using System;

  /// <summary>
  /// IPS MethodItem's Attribute
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class MItemAttribute : PlugInAttribute
  {
    /// <summary>
    /// Default constructor.
    /// </summary>
    public MItemAttribute()
      : base(typeof(MItemAttribute))
    {
    }

    /// <summary>
    /// Output connection pattern due to youer IPS method's input
    /// </summary>
    /// <param name="connectPattern">The input connection pattern.</param>
    public MItemAttribute(VInputConnectPattern connectPattern)
      : base(typeof(MItemAttribute))
    {
      this.VConnectPattern = connectPattern;
    }

    /// <summary>
    /// Output connection pattern due to youer IPS method's input
    /// </summary>
    public VInputConnectPattern VConnectPattern { get; private set; }
  }
}
