/*
 * Marks an analysis parameter class with a key and one type, and persists that type as a string in
 * IXStorage. System.Double is the fallback when nothing is stored.
 */
namespace Zenlelio.Micro.Reflection
{
  using System;

  using Zenlelio.Micro.Utilities;

  /// <summary>
  /// Analysis parameter's Attribute
  ///</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class AnalysisParameterAttribute : PlugInAttribute
  {
    #region Constructors and Destructors

    /// <summary>
    /// Internal and keyless, this constructor leaves Type null until it is assigned or loaded.
    /// </summary>
    internal AnalysisParameterAttribute()
    : base(typeof(AnalysisParameterAttribute))
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Zenlelio.Micro.Reflection.AnalysisParameterAttribute"/> class. 
    /// </summary>
    /// <param name="key">analysis parameter's key</param>
    /// <param name="type">analysis parameter's type.</param>
    public AnalysisParameterAttribute(string key, Type type)
      : base(typeof(AnalysisParameterAttribute), key)
    {
      Type = type;
    }

    /// <summary>
    /// Gets or sets the analysis parameter's type.
    /// </summary>
    /// <value>The analysis parameter's type.</value>
    public Type Type { get; set; }
    #endregion Constructors and Destructors
   
    #region Methods

    /// <summary>
    /// Loads the instance from XML file.
    /// </summary>
    ///<param name="storage">The XMLStorage to read </param>
    protected override void OnLoadFromXml(IXStorage storage)
    {
      base.OnLoadFromXml(storage);

      // The default string typeof(double).ToString() applies when "Type" is absent, so Type
      // becomes System.Double. An unresolvable name gives null.
      Type = Type.GetType(storage.GetAttributeValue("Type", typeof(double).ToString()));
    }

    /// <summary>
    /// Saves the instance to XML file.
    /// </summary>
    /// <param name="storage">The XMLStorage to write</param>
    protected override void OnSaveToXml(IXStorage storage)
    {
      base.OnSaveToXml(storage);

      // OnLoadFromXml resolves this same "Type" string with Type.GetType.
      storage.SetAttributeValue("Type", PropertyConverter.GetInvariantStringFromType(Type));
    }
    #endregion Methods
  }
}
