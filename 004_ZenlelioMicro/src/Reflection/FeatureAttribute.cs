/*
 * Describes a measurement feature: its group, hierarchy, unit kind, unit text, icon, statistic
 * type, expression, result name and region requirement. These values are fixed by one of many
 * constructors and exposed through properties with private setters. The constructors differ in
 * which values they take and which defaults they supply for the rest. The IXPersistable methods
 * write and read a subset of those values as XML attributes. The IXmlSerializable members pass
 * XmlSerializer reads and writes to ReadXmlContent and WriteXmlContent.
 */
namespace Zenlelio.Micro.Reflection
{
  using System;
  using System.Runtime.Serialization;
  using System.Xml.Schema;
  using System.Xml.Serialization;

  using Zenlelio.Micro.Analyzing;
  using Zenlelio.Micro.Graphics;
  using FeatureGroup = Zenlelio.Micro.Analyzing.FeatureGroup;

  /// <summary>
  /// Attribute for a Feature
  /// </summary>
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Class | AttributeTargets.Interface)]
  public sealed class FeatureAttribute : Attribute, IXPersistable, IXmlSerializable
  {
    /// <summary>
    /// Set only in the constructors and readonly, so neither the XML load nor any setter can change
    /// it after construction.
    /// </summary>
    private readonly bool isLocalized;

    #region Constructors and Destructors

    /// <summary>
    /// Chains to the bool constructor with true, which gives the User group, the Geometric
    /// hierarchy, the shared default icon string and no measure unit.
    /// </summary>
    public FeatureAttribute()
      : this(true)
    {}

    public FeatureAttribute(bool localized)
    {
      Hierarchy = FeatureHierarchy.Geometric;
      IconSource = "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayClosedPolyline";
      // Only this constructor defaults Group to User. The constructors that take a hierarchy but
      // no group use Standard instead.
      Group = FeatureGroup.User;
      MeasureUnitType = MeasureUnitType.None;
      isLocalized = localized;
    }
    
    public FeatureAttribute(FeatureHierarchy hierarchy, bool localized = true)
    {
      Hierarchy = hierarchy;
      IconSource = "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayClosedPolyline";
        Group = FeatureGroup.Standard;
        MeasureUnitType = MeasureUnitType.None;
        isLocalized = localized;
    }

    public FeatureAttribute(FeatureHierarchy hierarchy, MeasureUnitType measureUnitType, string iconSource, bool localized = true)
    {
      Hierarchy = hierarchy;
      IconSource = iconSource;
        Group = FeatureGroup.Standard;
      MeasureUnitType = measureUnitType;
      isLocalized = localized;
    }

    public FeatureAttribute(FeatureGroup group, FeatureHierarchy hierarchy, bool localized = true)
    {
      Group = group;
      Hierarchy = hierarchy;
      IconSource = "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayClosedPolyline";
      MeasureUnitType = MeasureUnitType.None;
      isLocalized = localized;
    }

    /// <summary>
    /// This is the only constructor that sets FeaturePrepareType; all others leave it at the enum's
    /// default value. It also always sets isLocalized to true.
    /// </summary>
    public FeatureAttribute(FeatureGroup group, FeatureHierarchy hierarchy, FeaturePrepareType featurePrepareType)
    {
      Group = group;
      Hierarchy = hierarchy;
      IconSource = "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayClosedPolyline";
      MeasureUnitType = MeasureUnitType.None;
      FeaturePrepareType = featurePrepareType;
      isLocalized = true;
    }

    public FeatureAttribute(FeatureGroup group, FeatureHierarchy hierarchy, MeasureUnitType measureUnitType, bool localized = true)
    {
      Group = group;
      Hierarchy = hierarchy;
      IconSource = "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayClosedPolyline";
      MeasureUnitType = measureUnitType;
      isLocalized = localized;
    }

    public FeatureAttribute(FeatureGroup group, FeatureHierarchy hierarchy, string iconSource, bool localized = true)
    {
      Group = group;
      Hierarchy = hierarchy;
      IconSource = iconSource;
      MeasureUnitType = MeasureUnitType.None;
      isLocalized = localized;
    }

    public FeatureAttribute(FeatureGroup group, FeatureHierarchy hierarchy, MeasureUnitType measureUnitType, string iconSource, bool localized = true)
    {
      Group = group;
      Hierarchy = hierarchy;
      IconSource = iconSource;
      MeasureUnitType = measureUnitType;
      isLocalized = localized;
    }

    /// <summary>
    /// This is the only constructor that takes FeaturesResult as an argument. The next overload
    /// sets it to an empty string, and every other constructor leaves it null. MeasureStatisticType
    /// and Expression are likewise set only by these two overloads and keep their defaults
    /// elsewhere.
    /// </summary>
    public FeatureAttribute(FeatureGroup group, FeatureHierarchy hierarchy, MeasureUnitType measureUnitType, string iconSource, MeasureStatisticType measureStatisticType, string expression, string featuresResult, bool needNoRegions = false, bool localized = true)
    {
      Group = group;
      Hierarchy = hierarchy;
      IconSource = iconSource;
      MeasureUnitType = measureUnitType;
      MeasureStatisticType = measureStatisticType;
      Expression = expression;
      FeaturesResult = featuresResult;
      NeedNoRegions = needNoRegions;
      isLocalized = localized;
    }

    public FeatureAttribute(FeatureGroup group, FeatureHierarchy hierarchy, MeasureUnitType measureUnitType, string iconSource, MeasureStatisticType measureStatisticType, string expression, bool needNoRegions = false, bool localized = true)
    {
      Group = group;
      Hierarchy = hierarchy;
      IconSource = iconSource;
      MeasureUnitType = measureUnitType;
      MeasureStatisticType = measureStatisticType;
      Expression = expression;
      FeaturesResult = string.Empty;
      NeedNoRegions = needNoRegions;
      isLocalized = localized;
    }

    /// <summary>
    /// This is the only constructor that sets UnitText. It sets no icon default, so IconSource is
    /// whatever string is passed in after unitText.
    /// </summary>
    public FeatureAttribute(FeatureGroup group, FeatureHierarchy hierarchy, MeasureUnitType measureUnitType, string unitText, string iconSource, bool localized = true)
    {
      Group = group;
      Hierarchy = hierarchy;
      UnitText = unitText;
      MeasureUnitType = measureUnitType;
      IconSource = iconSource;
      isLocalized = localized;
    }
    #endregion Constructors and Destructors

    #region Public Properties

    public MeasureStatisticType MeasureStatisticType { get; private set; }

    public string FeaturesResult { get; private set; }

    public FeatureHierarchy Hierarchy { get; private set; }

    public MeasureUnitType MeasureUnitType { get; private set; }

    public FeaturePrepareType FeaturePrepareType { get; private set; }

    public string UnitText { get; private set; }

    public bool IsIntensityFeature
    {
      // Tests Hierarchy as a set of flags. Any value that shares a set bit with
      // FeatureHierarchy.Intensity counts, including one that combines Intensity with another
      // hierarchy value.
      get { return ((Hierarchy & FeatureHierarchy.Intensity) != 0); }
    }

    public string IconSource { get; private set; }

    public FeatureGroup Group { get; private set; }

    public string Expression { get; private set; }

    public bool IsLocalized
    {
      get
      {
        return isLocalized;
      }
    }


    public bool NeedNoRegions { get; private set; }

    public bool isForLabel { get; set; }
    #endregion Public Properties

    #region Explicit interface implementation

    /// <summary>
    /// Each read passes the current value as its default, so an attribute missing from the storage
    /// keeps what the constructor set. UnitText, FeaturePrepareType and IsLocalized are not read
    /// here.
    /// </summary>
    void IXPersistable.LoadFromXml(IXStorage st)
    {
      Group = st.GetConvertedAttributeValue("Group", Group);
      Hierarchy = st.GetConvertedAttributeValue("Hierarchy", Hierarchy);
      MeasureUnitType = st.GetConvertedAttributeValue("MeasureUnitType", MeasureUnitType);
      IconSource = st.GetAttributeValue("IconSource", IconSource);
      Expression = st.GetAttributeValue("Expression", Expression);
      MeasureStatisticType = st.GetConvertedAttributeValue("MeasureStatisticType", MeasureStatisticType);
      FeaturesResult = st.GetAttributeValue("FeaturesResult", FeaturesResult);
      NeedNoRegions = st.GetAttributeValue("NeedNoRegions", NeedNoRegions);
    }

    /// <summary>
    /// Writes the same eight attributes that LoadFromXml reads, in the same order. Enum values go
    /// through the converted setter, while the strings and the bool go through SetAttributeValue.
    /// </summary>
    void IXPersistable.SaveToXml(IXStorage st)
    {
      
      st.SetConvertedAttributeValue("Group", Group);
      st.SetConvertedAttributeValue("Hierarchy", Hierarchy);
      st.SetConvertedAttributeValue("MeasureUnitType", MeasureUnitType);
      st.SetAttributeValue("IconSource", IconSource);
      st.SetAttributeValue("Expression", Expression); 
      st.SetConvertedAttributeValue("MeasureStatisticType", MeasureStatisticType);
      st.SetAttributeValue("FeaturesResult", FeaturesResult);
      st.SetAttributeValue("NeedNoRegions", NeedNoRegions);
    }

    #region IXmlSerializable Members

    /// <summary>
    /// No schema is provided, so XmlSerializer depends only on ReadXml and WriteXml for this type.
    /// </summary>
    XmlSchema IXmlSerializable.GetSchema()
    {
      return null;
    }

    /// <summary>
    /// Both directions delegate to ReadXmlContent and WriteXmlContent on this instance, so
    /// XmlSerializer output follows whatever those helpers produce.
    /// </summary>
    void IXmlSerializable.ReadXml(System.Xml.XmlReader reader)
    {
      this.ReadXmlContent(reader);
    }

    void IXmlSerializable.WriteXml(System.Xml.XmlWriter writer)
    {
      this.WriteXmlContent(writer);
    }

    #endregion

    #endregion Explicit interface implementation
  }
}
