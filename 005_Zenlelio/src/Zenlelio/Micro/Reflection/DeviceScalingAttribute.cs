namespace Zenlelio.Micro.Reflection
{
  #region DeviceScalingAttribute

  ///<summary>
  /// Provides information for a component that holds plugin infos about device values
  /// depending a configuration combination.
  ///</summary>
  public sealed class DeviceScalingAttribute : PlugInAttribute
  {
    #region public ctor, property

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceScalingAttribute"/> class.
    /// </summary>
    /// <param name="key">The key.</param>
    public DeviceScalingAttribute(string key)
      : base(typeof(DeviceScalingAttribute), key)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceScalingAttribute"/> class.
    /// </summary>
    public DeviceScalingAttribute()
      : base(typeof(DeviceScalingAttribute))
    {
    }

    #endregion
  }

  #endregion
}
