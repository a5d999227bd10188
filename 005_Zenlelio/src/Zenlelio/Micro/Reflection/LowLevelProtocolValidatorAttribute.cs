using System;
using System.Linq;

namespace Zenlelio.Micro.Reflection
{
  #region LowLevelProtocolValidatorAttribute

  /// <summary>
  /// Describes a plug-in that validates low-level protocols for one hardware component type,
  /// identified by its full type name so it can be stored as XML.
  /// </summary>
  public sealed class LowLevelProtocolValidatorAttribute : PlugInAttribute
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
    /// Initializes a new instance of the <see cref="LowLevelProtocolValidatorAttribute"/> class.
    /// </summary>
    /// <param name="hardwareComponentType">The hardware component's type.</param>
    public LowLevelProtocolValidatorAttribute(Type hardwareComponentType)
      : base(typeof(LowLevelProtocolValidatorAttribute))
    {
      // A null hardware type throws here; only the type name survives serialization.
      FullHardwareComponentTypeName = hardwareComponentType.FullName;
    }

    #endregion

    #region Constructors (internal)

    /// <summary>
    /// Initializes a new instance of the <see cref="LowLevelProtocolValidatorAttribute"/> class.
    /// </summary>
    internal LowLevelProtocolValidatorAttribute()
      : base(typeof(LowLevelProtocolValidatorAttribute))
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

      // A missing attribute loads as the empty string, not null.
      FullHardwareComponentTypeName = st.GetAttributeValue("FullHardwareComponentTypeName", string.Empty);
    }

    /// <summary>
    /// Saves to XML.
    /// </summary>
    /// <param name="st">The storage.</param>
    protected override void OnSaveToXml(IXStorage st)
    {
      base.OnSaveToXml(st);

      // Must use the same key as OnLoadFromXml.
      st.SetAttributeValue("FullHardwareComponentTypeName", FullHardwareComponentTypeName);
    }

    #endregion
  }

  #endregion
}
