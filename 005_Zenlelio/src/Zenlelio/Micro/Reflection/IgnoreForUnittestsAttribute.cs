using System;

namespace Zenlelio.Micro.Reflection
{
  #region IgnoreForUnittestsAttribute

  /// <summary>
  /// Marks a class or a method to be ignored by unit tests.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
  public sealed class IgnoreForUnittestsAttribute : Attribute
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="IgnoreForUnittestsAttribute"/> class.
    /// </summary>
    public IgnoreForUnittestsAttribute()
    {
    }
  }

  #endregion
}
