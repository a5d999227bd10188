/*
 * Ties an analysis tiling type and its control type to a key, and persists both as
 * assembly-qualified names through IXStorage. Only non-null types are saved. On load, a type is
 * replaced only when its attribute is non-empty, so an attribute that was never written leaves the
 * property as constructed. With the parameterless constructor, that means null.
 */
namespace Zenlelio.Micro.Reflection
{
  using System;

  using Zenlelio.Micro;

  /// <summary>
  /// Analysis tiling's control attribute
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class AnalysisTilingControlAttribute : PlugInAttribute
  {
    #region Fields

    /// <summary>
    /// Both fields hold null until they are set by the three-argument constructor, a setter or
    /// OnLoadFromXml.
    /// </summary>
    private Type controlType;

    private Type type;
    #endregion Fields

    #region Constructors and Destructors

    /// <summary>
    /// Initializes a new instance of the <see cref="Zenlelio.Micro.Reflection.AnalysisTilingControlAttribute" /> class. 
    /// </summary>
    public AnalysisTilingControlAttribute()
      : base(typeof(AnalysisTilingControlAttribute))
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Zenlelio.Micro.Reflection.AnalysisTilingControlAttribute" /> class.
    /// </summary>
    /// <param name="key">The Analysis tiling Control In-Code key</param>
    /// <param name="type">The analysis tiling's type</param>
    /// <param name="controlType">The analysis tiling's Control Type</param>
    public AnalysisTilingControlAttribute(string key, Type type, Type controlType)
      : base(typeof(AnalysisTilingControlAttribute), key)
    {
      this.Type = type;
      this.ControlType = controlType;
    }

    #endregion Constructors and Destructors

    #region Public properties

    /// <summary>
    /// Gets or sets the analysis tiling's control type.
    /// </summary>
    public Type ControlType
    {
      get
      {
        return this.controlType;
      }

      set
      {
        this.controlType = value;
      }
    }

    /// <summary>
    /// Gets or sets the type of the analysis tiling.
    /// </summary>
    public Type Type
    {
      get
      {
        return this.type;
      }

      set
      {
        this.type = value;
      }
    }
    #endregion Public properties

    #region Methods

    /// <summary>
    /// Loads the instance from XML file.
    /// </summary>
    ///<param name="storage">The XMLStorage to read </param>
    protected override void OnLoadFromXml(IXStorage storage)
    {
      base.OnLoadFromXml(storage);

      // A missing or empty name keeps the current type. A name that fails to resolve sets null,
      // since Type.GetType returns null in that case.
      string typeName = storage.GetAttributeValue("Type", null);
      if (!string.IsNullOrEmpty(typeName))
      {
        this.Type = Type.GetType(typeName);
      }

      typeName = storage.GetAttributeValue("ControlType", null);
      if (!string.IsNullOrEmpty(typeName))
      {
        this.ControlType = Type.GetType(typeName);
      }
    }

    /// <summary>
    /// Saves the instance to XML file.
    /// </summary>
    /// <param name="storage">The XMLStorage to write</param>
    protected override void OnSaveToXml(IXStorage storage)
    {
      base.OnSaveToXml(storage);

      // Omitting null types keeps a round trip consistent. The assembly-qualified name lets
      // Type.GetType locate a type in any loadable assembly.
      if (this.Type != null)
      {
        storage.SetAttributeValue("Type", this.Type.AssemblyQualifiedName);
      }

      if (this.ControlType != null)
      {
        storage.SetAttributeValue("ControlType", this.ControlType.AssemblyQualifiedName);
      }
    }
    #endregion Methods
  }
}
