using System;
using System.Linq;

namespace Zenlelio.Micro.Reflection
{
  #region LowLevelProtocolExecuterAttribute

  ///<summary>
  /// Provides information for a component that holds plugin infos about how to perform
  /// a low level protocol.
  ///</summary>
  public sealed class LowLevelProtocolExecuterAttribute : PlugInAttribute
  {
    #region Fields (public, instance)

    /// <summary>
    /// Gets the full hardware component's type.
    /// </summary>
    /// <value>The full name of the type.</value>
    public string FullHardwareComponentTypeName
    {
      get;
      private set;
    }

    #endregion

    #region Constructors (public)

    /// <summary>
    /// Initializes a new instance of the <see cref="LowLevelProtocolExecuterAttribute"/> class.
    /// </summary>
    /// <param name="hardwareComponentType">The hardware component's type.</param>
    public LowLevelProtocolExecuterAttribute(Type hardwareComponentType)
      : base(typeof(LowLevelProtocolExecuterAttribute))
    {
      // Only the full type name is kept, as a string, so the attribute can be stored as XML
      // without loading the type. A null type throws here.
      FullHardwareComponentTypeName = hardwareComponentType.FullName;
    }

    #endregion

    #region Constructors (internal)

    /// <summary>
    /// Initializes a new instance of the <see cref="LowLevelProtocolExecuterAttribute"/> class.
    /// </summary>
    internal LowLevelProtocolExecuterAttribute()
      : base(typeof(LowLevelProtocolExecuterAttribute))
    {
    }

    #endregion

    #region Methods (protected, overridden)

    /// <summary>
    /// Loads from XML.
    /// </summary>
    /// <param name="st">The storage holding the TestCaseAttributes data.</param>
    protected override void OnLoadFromXml(IXStorage st)
    {
      base.OnLoadFromXml(st);

      // A missing attribute loads as the empty string; the name is not resolved back to a Type.
      FullHardwareComponentTypeName = st.GetAttributeValue("FullHardwareComponentTypeName", string.Empty);
    }

    /// <summary>
    /// Saves to XML.
    /// </summary>
    /// <param name="st">The storage.</param>
    protected override void OnSaveToXml(IXStorage st)
    {
      base.OnSaveToXml(st);

      // The key name is shared with OnLoadFromXml and must stay identical for the value to
      // round-trip.
      st.SetAttributeValue("FullHardwareComponentTypeName", FullHardwareComponentTypeName);
    }

    #endregion
  }

  #endregion
}
