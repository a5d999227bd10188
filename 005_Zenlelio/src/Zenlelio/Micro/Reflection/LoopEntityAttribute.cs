using System;
using System.Linq;

namespace Zenlelio.Micro.Reflection
{
  #region LoopEntityAttribute

  /// <summary>
  /// Attribute for provider.xdl of Loop-Entities
  /// </summary>
  public sealed class LoopEntityAttribute : PlugInAttribute
  {
    #region Fields (public, instance)

    /// <summary>
    /// Gets the name of the setup.
    /// </summary>
    /// <value>The name of the setup.</value>
    public string SetupName { get; private set; }

    #endregion

    #region Constructors (public)

    /// <summary>
    /// Initializes a new instance of the <see cref="LoopEntityAttribute"/> class.
    /// </summary>
    /// <param name="setupName">Name of the setup.</param>
    public LoopEntityAttribute(string setupName)
      : base(typeof(LoopEntityAttribute))
    {
      // A null setup name is stored as given; a load from XML replaces a missing value with an
      // empty string.
      SetupName = setupName;
    }

    #endregion

    #region Constructors (internal)

    /// <summary>
    /// Initializes a new instance of the <see cref="LoopEntityAttribute"/> class.
    /// </summary>
    internal LoopEntityAttribute()
      : base(typeof(LoopEntityAttribute))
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
      // Base data loads first so that the common plug-in attributes are in place before the setup
      // name.
      base.OnLoadFromXml(st);

      // A missing SetupName attribute becomes the empty string, not null.
      SetupName = st.GetAttributeValue("SetupName", string.Empty);
    }

    /// <summary>
    /// Saves to XML.
    /// </summary>
    /// <param name="st">The storage.</param>
    protected override void OnSaveToXml(IXStorage st)
    {
      base.OnSaveToXml(st);

      // The key must match the one read in OnLoadFromXml so that the value round-trips.
      st.SetAttributeValue("SetupName", SetupName);
    }

    #endregion
  }

  #endregion
}
