/*
 * Marks a class with a key, a condition type and the control type paired with it, and saves or
 * loads both types through IXStorage as assembly-qualified names. The three-argument constructor
 * passes the key to PlugInAttribute. The parameterless constructor leaves both types null until a
 * setter or OnLoadFromXml fills them. Save and load use the same attribute names, "Type" and
 * "ControlType", so a saved instance reads back with the same types whenever those types can be
 * resolved.
 */
namespace Zenlelio.Micro.Reflection
{
  using System;

  using Zenlelio.Micro;

  /// <summary>
  /// Attribute for analysis condition control
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class AnalysisConditionControlAttribute : PlugInAttribute
  {
    #region Fields

    private Type controlType;

    private Type type;
    #endregion Fields

    #region Constructors and Destructors

    /// <summary>
    /// Initializes a new instance of the <see cref="Zenlelio.Micro.Reflection.AnalysisConditionControlAttribute" /> class. 
    /// </summary>
    public AnalysisConditionControlAttribute()
      : base(typeof(AnalysisConditionControlAttribute))
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Zenlelio.Micro.Reflection.AnalysisConditionControlAttribute" /> class.
    /// </summary>
    /// <param name="key">Condition Control in-code key</param>
    /// <param name="type">Condition type</param>
    /// <param name="controlType">Control type</param>
    public AnalysisConditionControlAttribute(string key, Type type, Type controlType)
      : base(typeof(AnalysisConditionControlAttribute), key)
    {
      this.Type = type;
      this.ControlType = controlType;
    }

    #endregion Constructors and Destructors

    #region Public properties

    /// <summary>
    /// Gets or sets the condition control type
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
    /// Gets or sets the condition type.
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

      // A missing or empty attribute leaves the current value in place rather than clearing it. A
      // name that Type.GetType cannot resolve makes it return null, so an unknown name does set
      // the property to null.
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

      // A null type writes no attribute, and a later load then keeps whatever that property
      // already held. The assembly-qualified name includes the assembly, so Type.GetType can find
      // types outside the core library and the calling assembly.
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
