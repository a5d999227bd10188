/*
 * Associates an analysis frame type and its control type with a key, and writes both to IXStorage
 * as assembly-qualified names. Loading overwrites a type only when its attribute holds a non-empty
 * name. Because save omits null types, a round trip keeps a null type null and restores every
 * resolvable one. The parameterless constructor gives an instance whose types are null until
 * loaded or assigned.
 */
namespace Zenlelio.Micro.Reflection
{
  using System;

  using Zenlelio.Micro;

  /// <summary>
  /// Analysis frame's control atttribute
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class AnalysisFrameControlAttribute : PlugInAttribute
  {
    #region Fields

    /// <summary>
    /// Both fields remain null unless they are set through the constructor with arguments, a
    /// property setter or OnLoadFromXml.
    /// </summary>
    private Type controlType;

    private Type type;
    #endregion Fields

    #region Constructors and Destructors

    /// <summary>
    /// Initializes a new instance of the <see cref="Zenlelio.Micro.Reflection.AnalysisFrameControlAttribute" /> class. 
    /// </summary>
    public AnalysisFrameControlAttribute()
      : base(typeof(AnalysisFrameControlAttribute))
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Zenlelio.Micro.Reflection.AnalysisFrameControlAttribute" /> class.
    /// </summary>
    /// <param name="key">The Analysis frame Control In-Code key</param>
    /// <param name="type">The type of the frame</param>
    /// <param name="controlType">The frame's Control Type</param>
    public AnalysisFrameControlAttribute(string key, Type type, Type controlType)
      : base(typeof(AnalysisFrameControlAttribute), key)
    {
      this.Type = type;
      this.ControlType = controlType;
    }

    #endregion Constructors and Destructors

    #region Public properties

    /// <summary>
    /// Gets or sets the type of the analysis frame's control.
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
    /// Gets or sets the type of the analysis frame.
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

      // A missing or empty name keeps the existing type. An unresolvable name replaces it with
      // null, since Type.GetType returns null on failure.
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

      // Null types are left out entirely, so no empty attribute appears in the storage. The
      // assembly part of the name lets Type.GetType load the type from its own assembly.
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
