/*
 * Marks an interactive analysis parameter class with a key and one type. That type is saved as a
 * string through IXStorage, with System.Double used when the stored value is missing.
 */
namespace Zenlelio.Micro.Reflection
{
  using System;
  using System.Xml.Serialization;

  using Zenlelio.Micro.Utilities;

  /// <summary>
  /// AnalysisInteractiveParameter Attribute
  ///</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class AnalysisInteractiveParameterAttribute : PlugInAttribute
  {
    #region Constructors and Destructors

    /// <summary>
    /// This internal parameterless constructor passes no key and leaves Type null until it is
    /// assigned or loaded.
    /// </summary>
    internal AnalysisInteractiveParameterAttribute()
    : base(typeof(AnalysisInteractiveParameterAttribute))
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Zenlelio.Micro.Reflection.AnalysisInteractiveParameterAttribute"/> class. 
    /// </summary>
    /// <param name="key">analysis feature parameter's key</param>
    /// <param name="type">analysis feature parameter's type.</param>
    public AnalysisInteractiveParameterAttribute(string key, Type type)
      : base(typeof(AnalysisInteractiveParameterAttribute), key)
    {
      Type = type;
    }

    /// <summary>
    /// Gets or sets the type of analysis parameter.
    /// </summary>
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

      // Without a "Type" attribute the fallback string typeof(double).ToString() is resolved,
      // giving System.Double. An unknown name gives null because Type.GetType returns null on
      // failure.
      Type = Type.GetType(storage.GetAttributeValue("Type", typeof(double).ToString()));
    }

    /// <summary>
    /// Saves the instance to XML file.
    /// </summary>
    /// <param name="storage">The XMLStorage to write</param>
    protected override void OnSaveToXml(IXStorage storage)
    {
      base.OnSaveToXml(storage);

      // The same "Type" attribute is read back by OnLoadFromXml.
      storage.SetAttributeValue("Type", PropertyConverter.GetInvariantStringFromType(Type));
    }
    #endregion Methods
  }
}
