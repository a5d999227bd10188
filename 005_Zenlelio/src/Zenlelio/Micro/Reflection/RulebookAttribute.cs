using System.Linq;

namespace Zenlelio.Micro.Reflection
{
  #region RulebookAttribute

  ///<summary>
  /// Provides information for a component that holds plugin infos about a rulebook.
  ///</summary>
  public sealed class RulebookAttribute : PlugInAttribute
  {
    #region Fields (public, instance)

    /// <summary>
    /// Gets the name of the rulebook.
    /// </summary>
    /// <value>The name of the rulebook.</value>
    public string Name { get; private set; }

    #endregion

    #region Constructors (public)

    /// <summary>
    /// Initializes a new instance of the <see cref="RulebookAttribute"/> class.
    /// </summary>
    /// <param name="name">The name.</param>
    public RulebookAttribute(string name)
      : base(typeof(RulebookAttribute))
    {
      // The name is kept as given and may be null until a load from XML sets it to at least the
      // empty string.
      Name = name;
    }

    #endregion

    #region Constructors (internal)

    /// <summary>
    /// Initializes a new instance of the <see cref="RulebookAttribute"/> class.
    /// </summary>
    internal RulebookAttribute()
      : base(typeof(RulebookAttribute))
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
      // Base state loads first; Name falls back to the empty string when the attribute is absent.
      base.OnLoadFromXml(st);

      Name = st.GetAttributeValue("Name", string.Empty);
    }

    /// <summary>
    /// Saves to XML.
    /// </summary>
    /// <param name="st">The storage.</param>
    protected override void OnSaveToXml(IXStorage st)
    {
      base.OnSaveToXml(st);

      // The XML key must stay equal to the one read in OnLoadFromXml.
      st.SetAttributeValue("Name", Name);
    }

    #endregion
  }

  #endregion
}
