/*
 * Marks an analysis features class with a key and a single type, and persists that type as a
 * string through IXStorage. On load, a fixed fallback type is used when the stored value is
 * absent.
 */
namespace Zenlelio.Micro.Reflection
{
  using System;
  using System.Xml.Serialization;

  using Zenlelio.Micro.Utilities;

  /// <summary>
  /// Attribute for analysis features parameter control.
  ///</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class AnalysisFeaturesAttribute : PlugInAttribute
  {
    #region Constructors and Destructors

    /// <summary>
    /// Internal and parameterless, it passes no key, and Type stays null until it is assigned or
    /// loaded.
    /// </summary>
    internal AnalysisFeaturesAttribute()
    : base(typeof(AnalysisFeaturesAttribute))
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Zenlelio.Micro.Reflection.AnalysisFeaturesAttribute"/> class. 
    /// </summary>
    /// <param name="key">analysis features parameter control key</param>
    /// <param name="type">analysis features parameter control's type</param>
    public AnalysisFeaturesAttribute(string key, Type type)
      : base(typeof(AnalysisFeaturesAttribute), key)
    {
      this.Type = type;
    }

    /// <summary>
    /// Gets or sets the type of analysis features.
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

      // If the "Type" attribute is absent, the default string typeof(double).ToString() is
      // resolved, so Type becomes System.Double. An unresolvable name makes Type.GetType return
      // null.
      this.Type = Type.GetType(storage.GetAttributeValue("Type", typeof(double).ToString()));
    }

    /// <summary>
    /// Saves the instance to XML file.
    /// </summary>
    /// <param name="storage">The XMLStorage to write</param>
    protected override void OnSaveToXml(IXStorage storage)
    {
      base.OnSaveToXml(storage);

      // OnLoadFromXml reads this same "Type" attribute back through Type.GetType.
      storage.SetAttributeValue("Type", PropertyConverter.GetInvariantStringFromType(this.Type));
    }
    #endregion Methods
  }
}
