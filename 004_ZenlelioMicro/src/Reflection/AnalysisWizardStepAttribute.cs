/*
 * Describes an analysis wizard step: a key, a separate display name, the step's type and the
 * control type shown for it. These are saved to and loaded from IXStorage. The three-argument
 * constructor copies the key into Name, and afterwards Name can change independently. The two
 * types are stored as assembly-qualified names and written only when non-null. Name, however, is
 * always written and always read back, with an empty string as its fallback.
 */
namespace Zenlelio.Micro.Reflection
{
  using System;

  using Zenlelio.Micro;

  /// <summary>
  /// Attribute for analysis wizard step
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class AnalysisWizardStepAttribute : PlugInAttribute
  {
    #region Fields

    private Type controlType;
    private Type type;
    private string name;

    #endregion Fields

    #region Constructors and Destructors

    /// <summary>
    /// This internal constructor passes no key, so Name, Type and ControlType all start null.
    /// </summary>
    internal AnalysisWizardStepAttribute()
      : base(typeof(AnalysisWizardStepAttribute))
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Zenlelio.Micro.Reflection.AnalysisWizardStepAttribute" /> class.
    /// </summary>
    /// <param name="key">The wizard step in-code key</param>
    /// <param name="type">The wizard step's type</param>
    /// <param name="controlType">The wizard step's Control Type</param>
    public AnalysisWizardStepAttribute(string key, Type type, Type controlType)
      : base(typeof(AnalysisWizardStepAttribute), key)
    {
      // Name starts equal to the key, but it is stored under its own "Name" attribute, so a loaded
      // Name can differ from the key.
      this.Name = key;
      this.Type = type;
      this.ControlType = controlType;
    }   

    #endregion Constructors and Destructors

    #region Public properties

    /// <summary>
    /// Gets or sets the wizard step name.
    /// </summary>
    public string Name
    {
      get { return name; }
      set { name = value; }
    }

    /// <summary>
    /// Gets or sets the wizard step's control type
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
    /// Gets or sets the type of the wizard step.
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
      // A missing "Name" becomes an empty string rather than keeping the current value, unlike
      // Type and ControlType, which are kept when their attributes are absent or empty. An
      // unresolvable type name still sets null.
      this.Name = storage.GetAttributeValue("Name", string.Empty);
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
      // Name is written unconditionally, while each type is written only when it is non-null.
      storage.SetAttributeValue("Name", Name); 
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
