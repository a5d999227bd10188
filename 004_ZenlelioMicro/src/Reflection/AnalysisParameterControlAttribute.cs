/*
 * Binds an analysis parameter type and the control type that presents it to a key, and stores both
 * through IXStorage as assembly-qualified names. The three-argument constructor fills both types.
 * The parameterless one leaves them null. Loading replaces a type only when its stored name is
 * non-empty, and saving skips null types, so the two methods agree on a missing type meaning
 * "leave as is". Types that resolve come back unchanged after a save and load.
 */
namespace Zenlelio.Micro.Reflection
{
  using System;

  using Zenlelio.Micro;

  /// <summary>
  /// Analysis parameter's control attribute
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class AnalysisParameterControlAttribute : PlugInAttribute
  {
    #region Fields

    /// <summary>
    /// The backing fields start null and change only through the three-argument constructor, the
    /// setters or OnLoadFromXml.
    /// </summary>
    private Type controlType;

    private Type type;
    #endregion Fields

    #region Constructors and Destructors

    /// <summary>
    /// Initializes a new instance of the <see cref="Zenlelio.Micro.Reflection.AnalysisParameterControlAttribute" /> class. 
    /// </summary>
    public AnalysisParameterControlAttribute()
      : base(typeof(AnalysisParameterControlAttribute))
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Zenlelio.Micro.Reflection.AnalysisParameterControlAttribute" /> class.
    /// </summary>
    /// <param name="key">The Analysis parameter Control In-Code key</param>
    /// <param name="type">The analysis paramter's type</param>
    /// <param name="controlType">The analysis paramter's Control Type</param>
    public AnalysisParameterControlAttribute(string key, Type type, Type controlType)
      : base(typeof(AnalysisParameterControlAttribute), key)
    {
      this.Type = type;
      this.ControlType = controlType;
    }

    #endregion Constructors and Destructors

    #region Public properties

    /// <summary>
    /// Gets or sets the type of analysis parameter's control.
    /// </summary>
    /// <value>The type of analysis parameter's control.</value>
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
    /// Gets or sets the type of the analysis parameter.
    /// </summary>
    /// <value>The type of the analysis parameter.</value>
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

      // An empty or absent attribute leaves the type untouched. A name that Type.GetType cannot
      // resolve sets the property to null.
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

      // A null type is not written at all. The assembly-qualified name carries the assembly
      // identity that Type.GetType needs for types outside the core library and this assembly.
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
