/*
 * Pairs a features type with the control type that edits it under a key, and persists both as
 * assembly-qualified names. Only non-null types are written. On load, a type is replaced only when
 * its attribute is present and non-empty. An instance built with the parameterless constructor
 * therefore keeps null types for any attribute missing from the storage, and a save followed by a
 * load restores both types when they can be resolved.
 */
namespace Zenlelio.Micro.Reflection
{
  using System;
  using System.Windows;

  using Zenlelio.Micro;

  /// <summary>
  /// Attribute for the analysis feature's control
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class AnalysisFeaturesControlAttribute : PlugInAttribute
  {
    #region Fields

    /// <summary>
    /// Backing fields for ControlType and Type. They stay null unless the three-argument
    /// constructor, a setter or OnLoadFromXml sets them.
    /// </summary>
    private Type controlType;
    private Type type;

    #endregion Fields

    #region Constructors and Destructors

    /// <summary>
    /// Initializes a new instance of the <see cref="Zenlelio.Micro.Reflection.AnalysisFeaturesControlAttribute" /> class. 
    /// </summary>
    public AnalysisFeaturesControlAttribute()
      : base(typeof(AnalysisFeaturesControlAttribute))
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Zenlelio.Micro.Reflection.AnalysisFeaturesControlAttribute" /> class.
    /// </summary>
    /// <param name="key">The Features Control In-Code key</param>
    /// <param name="type">The features type</param>
    /// <param name="controlType">The Features Control Type</param>
    public AnalysisFeaturesControlAttribute(string key, Type type, Type controlType)
      : base(typeof(AnalysisFeaturesControlAttribute), key)
    {
      this.Type = type;
      this.ControlType = controlType;
    }

    #endregion Constructors and Destructors

    #region Public properties

    /// <summary>
    /// Gets or sets the features control type.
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
    /// Gets or sets the features type.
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
    /// Load the instance from XML file.
    /// </summary>
    ///<param name="storage">The XMLStorage to read </param>
    protected override void OnLoadFromXml(IXStorage storage)
    {
      base.OnLoadFromXml(storage);

      // An empty or missing value keeps the current type. A name that cannot be resolved still
      // assigns null, because Type.GetType returns null in that case.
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
    /// Save the instance to XML file.
    /// </summary>
    /// <param name="storage">The XMLStorage to write</param>
    protected override void OnSaveToXml(IXStorage storage)
    {
      base.OnSaveToXml(storage);

      // Skipping null keeps load and save symmetric: no attribute is written, so the next load
      // leaves the property unchanged.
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
