/*
 * Marks an analysis frame class with a key and one type, and stores that type as a string in
 * IXStorage. When the stored value is absent, System.Double is the fallback.
 */
namespace Zenlelio.Micro.Reflection
{
  using System;

  using Zenlelio.Micro.Utilities;

  /// <summary>
  /// Analysis frame's Attribute
  ///</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class AnalysisFrameAttribute : PlugInAttribute
  {
    #region Constructors and Destructors

    /// <summary>
    /// Internal and without a key, this constructor leaves Type null until it is assigned or
    /// loaded.
    /// </summary>
    internal AnalysisFrameAttribute()
    : base(typeof(AnalysisFrameAttribute))
    {
    }

    /// <summary>
    /// Initializes a new instance of the<see cref="Zenlelio.Micro.Reflection.AnalysisFrameAttribute"/> class. 
    /// </summary>
    /// <param name="key">analysis frame's key.</param>
    /// <param name="type">analysis frame's type.</param>
    public AnalysisFrameAttribute(string key, Type type)
      : base(typeof(AnalysisFrameAttribute), key)
    {
      Type = type;
    }

    /// <summary>
    /// Gets or sets the analysis frame's type.
    /// </summary>
    /// <value>The type of frame's Attribute.</value>
    public Type Type { get; set; }
    #endregion Constructors and Destructors
   
    #region Methods

    /// <summary>
    /// Loads from XML file.
    /// </summary>
    ///<param name="storage">The XMLStorage to read </param>
    protected override void OnLoadFromXml(IXStorage storage)
    {
      base.OnLoadFromXml(storage);

      // A missing "Type" attribute falls back to typeof(double).ToString(), so Type becomes
      // System.Double. A name that cannot be resolved yields null from Type.GetType.
      Type = Type.GetType(storage.GetAttributeValue("Type", typeof(double).ToString()));
    }

    /// <summary>
    /// Saves to XML file.
    /// </summary>
    /// <param name="storage">The XMLStorage to write</param>
    protected override void OnSaveToXml(IXStorage storage)
    {
      base.OnSaveToXml(storage);

      // The string written here is what OnLoadFromXml passes back to Type.GetType.
      storage.SetAttributeValue("Type", PropertyConverter.GetInvariantStringFromType(Type));
    }
    #endregion Methods
  }
}
