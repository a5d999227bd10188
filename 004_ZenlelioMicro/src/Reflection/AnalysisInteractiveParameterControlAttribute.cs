/*
 * Records an interactive parameter's type together with the control type used for it, under a key,
 * and persists both through IXStorage as assembly-qualified names. The three-argument constructor
 * sets both types. The parameterless one leaves them null for OnLoadFromXml to fill. On load, each
 * type is replaced only when its attribute is non-empty. On save, each type is written only when
 * it is non-null, so a missing type round-trips as missing.
 */
namespace Zenlelio.Micro.Reflection
{
  using System;

  using Zenlelio.Micro;

  /// <summary>
  /// AnalysisInteractiveParameterControlAttribute Attribute
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class AnalysisInteractiveParameterControlAttribute : PlugInAttribute
  {
    #region Fields

    /// <summary>
    /// Both fields are null for an instance made with the parameterless constructor until a setter
    /// or OnLoadFromXml assigns them.
    /// </summary>
    private Type controlType;

    private Type type;
    #endregion Fields

    #region Constructors and Destructors

    /// <summary>
    /// Initializes a new instance of the <see cref="Zenlelio.Micro.Reflection.AnalysisInteractiveParameterControlAttribute" /> class. 
    /// </summary>
    public AnalysisInteractiveParameterControlAttribute()
      : base(typeof(AnalysisInteractiveParameterControlAttribute))
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Zenlelio.Micro.Reflection.AnalysisInteractiveParameterControlAttribute" /> class.
    /// </summary>
    /// <param name="key">The Analysis interactive parameter Control In-Code key</param>
    /// <param name="type">The type of the interactive parameter</param>
    /// <param name="controlType">The interactive parameter's Control Type</param>
    public AnalysisInteractiveParameterControlAttribute(string key, Type type, Type controlType)
      : base(typeof(AnalysisInteractiveParameterControlAttribute), key)
    {
      this.Type = type;
      this.ControlType = controlType;
    }

    #endregion Constructors and Destructors

    #region Public properties

    /// <summary>
    /// Gets or sets the analysis interactive parameter's control type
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
    /// Gets or sets the type of the analysis interactive parameter.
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

      // When the attribute is missing or empty, the current type is kept. When the name does not
      // resolve, Type.GetType returns null and the property becomes null.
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

      // Writing only non-null types means a type that was never set produces no attribute, and a
      // later load leaves it unchanged. The assembly-qualified form lets Type.GetType find types
      // in other assemblies.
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
