/*
 * Marks an analysis tiling class with a key and one type, and saves that type as a string through
 * IXStorage. On load, System.Double is the fallback when the value is missing.
 */
namespace Zenlelio.Micro.Reflection
{
  using System;

  using Zenlelio.Micro.Utilities;

  /// <summary>
  /// Analysis tiling's Attribute
  ///</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class AnalysisTilingAttribute : PlugInAttribute
  {
    #region Constructors and Destructors

    /// <summary>
    /// This internal parameterless constructor gives no key, and Type stays null until it is
    /// assigned or loaded.
    /// </summary>
    internal AnalysisTilingAttribute()
    : base(typeof(AnalysisTilingAttribute))
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Zenlelio.Micro.Reflection.AnalysisTilingAttribute"/> class. 
    /// </summary>
    /// <param name="key">analysis tiling key.</param>
    /// <param name="type">analysis tiling's type.</param>
    public AnalysisTilingAttribute(string key, Type type)
      : base(typeof(AnalysisTilingAttribute), key)
    {
      Type = type;
    }

    /// <summary>
    /// Gets or sets the type of analysis tiling.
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

      // If "Type" is absent, typeof(double).ToString() is resolved instead, making Type
      // System.Double. An unknown name makes Type.GetType return null.
      Type = Type.GetType(storage.GetAttributeValue("Type", typeof(double).ToString()));
    }

    /// <summary>
    /// Saves the instance to XML file.
    /// </summary>
    /// <param name="storage">The XMLStorage to write</param>
    protected override void OnSaveToXml(IXStorage storage)
    {
      base.OnSaveToXml(storage);

      // This is the string that OnLoadFromXml later resolves with Type.GetType.
      storage.SetAttributeValue("Type", PropertyConverter.GetInvariantStringFromType(Type));
    }
    #endregion Methods
  }
}
