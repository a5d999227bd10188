/*
 * Describes one measurement feature offered for selection: name, group, hierarchy, units, icons,
 * expression and localized texts. It saves and loads these as storage attributes. Every
 * constructor goes through the private Initialize, which fills in defaults and maps the hierarchy
 * to a name and icon. GetKey joins name, channel and component into the key used by
 * AvailableMeasurementFeatureInfoCollection. Valid is the only property that raises
 * PropertyChanged, and only through its setter.
 */
using System;
using System.ComponentModel;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Analyzing
{
  public class AvailableMeasurementFeatureInfo : INotifyPropertyChanged, IXPersistable
  {
    #region Fields

    /// <summary>
    /// Backing field for Valid. Initialize and LoadFromXml write it directly, so their changes
    /// raise no PropertyChanged.
    /// </summary>
    private bool valid;

    /// <summary>
    /// Backing field for FeatureGroup; Initialize replaces it with Measurement for the Image
    /// hierarchy.
    /// </summary>
    private FeatureGroup featureGroup;

    private string expression;

    #endregion

    #region Events

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region Constructors

    /// <summary>
    /// Takes the FeaturePrepareType explicitly and gives the feature no image channel or component,
    /// then sets the statistic fields.
    /// </summary>
    public AvailableMeasurementFeatureInfo(string name,
      FeatureGroup featureGroup, FeatureHierarchy hierarchy,
      MeasureUnitType measureUnitType, FeaturePrepareType featurePrepareType,
      string unitText, string iconSource, string expression,
      MeasureStatisticType measureStatisticType,
      string featuresResult, bool needNoRegions, 
      Zenlelio.Micro.Reflection.TypeInformation typeInformation,
      Type returnValueType)
    {
      this.Initialize(name, featureGroup, hierarchy, measureUnitType, featurePrepareType, unitText, iconSource, expression, typeInformation, returnValueType, string.Empty, string.Empty);

      this.Initialize(measureStatisticType, featuresResult, needNoRegions);

    }

    /// <summary>
    /// Constructor for channel-bound features: FeaturePrepareType is fixed to None. A non-empty
    /// channelName makes HasImageChannel true and extends the key returned by GetKey.
    /// </summary>
    public AvailableMeasurementFeatureInfo(string name,
      FeatureGroup featureGroup, FeatureHierarchy hierarchy,
      MeasureUnitType measureUnitType,
      string unitText, string iconSource, string expression,
      MeasureStatisticType measureStatisticType,
      string featuresResult, bool needNoRegions,
      Zenlelio.Micro.Reflection.TypeInformation typeInformation,
      Type returnValueType,
      string channelName, string imageComponent)
    {
      var featurePrepareType = FeaturePrepareType.None;

      this.Initialize(name, featureGroup, hierarchy, measureUnitType, featurePrepareType, unitText, iconSource, expression, typeInformation, returnValueType, channelName, imageComponent);

      this.Initialize(measureStatisticType, featuresResult, needNoRegions);
    }

    /// <summary>
    /// Passes empty unit text and expression so both take Initialize defaults, uses Double as
    /// return type and sets no channel. The statistic Initialize is not called, so
    /// MeasureStatisticType keeps its default, FeaturesResult stays null and NeedNoRegions stays
    /// false.
    /// </summary>
    public AvailableMeasurementFeatureInfo(string name, 
      FeatureGroup featureGroup, FeatureHierarchy hierarchy, 
      MeasureUnitType measureUnitType, string iconSource,
      Zenlelio.Micro.Reflection.TypeInformation typeInformation)
    {
      var featurePrepareType = Zenlelio.Micro.FeaturePrepareType.None;

      this.Initialize(name, featureGroup, hierarchy, measureUnitType, featurePrepareType, 
        string.Empty, iconSource, string.Empty, typeInformation, typeof(System.Double), 
        string.Empty, string.Empty);
    }
    #endregion
    #region Properties

    public MeasureUnitType MeasureUnitType { get; private set; }

    public string UnitText { get; private set; }

    public string NameLocalized { get; set; }

    public string ToolTip
    {
      // Looked up from Name through MeasurementFeatureInfo.LocalizeToolTip on every read, not
      // stored.
      get
      {
        return MeasurementFeatureInfo.LocalizeToolTip(this.Name);
      }
    }

    public string HelpID { get; set; }

    public string Name { get; internal set; }

    public FeatureGroup FeatureGroup
    {
      get
      {
        return this.featureGroup;
      }

      internal set
      {
        this.featureGroup = value;
      }
    }

    public string IconSource { get; internal set; }

    public FeatureHierarchy Hierarchy { get; internal set; }

    public string HierarchyName { get; internal set; }

    public string HierarchyNameLocalized { get; internal set; }

    public string HierarchyIconSource { get; internal set; }

    public Zenlelio.Micro.Reflection.TypeInformation TypeInformation { get; internal set; }

    public Type ReturnValueType { get; internal set; }

    public string ImageChannelName { get; private set; }

    public bool HasImageChannel
    {
      get
      {
        return !string.IsNullOrEmpty(this.ImageChannelName);
      }
    }

    public string ImageComponent { get; private set; }

    public FeaturePrepareType FeaturePrepareType { get; internal set; }

    public bool Valid
    {
      get
      {
        return this.valid;
      }

      // Raises PropertyChanged only when the value actually changes.
      set
      {
        if (this.valid != value)
        {
          this.valid = value;

          this.OnPropertyChanged("Valid");
        }
      }
    }

    public string Expression
    {
      get
      {
        return this.expression;
      }

      // Unlike Valid, setting Expression raises no change notification.
      set
      {
        this.expression = value;
      }
    }

    public MeasureStatisticType MeasureStatisticType { get; set; }

    public string FeaturesResult { get; set; }

    public bool NeedNoRegions { get; set; }

    public bool HasHelpID
    {
      get
      {
        return !string.IsNullOrEmpty(this.HelpID);
      }
    }

    #endregion

    #region Methods

    public override string ToString()
    {
      return this.Name;
    }

    /// <summary>
    /// Three cases: Name alone when there is no channel, Name plus channel when the component is
    /// empty, otherwise all three joined. For example, Name Mean, channel Red and component R give
    /// MeanRedR.
    /// </summary>
    public string GetKey()
    {
      if (!this.HasImageChannel)
      {
        return this.Name;
      }
      else if (string.IsNullOrEmpty(this.ImageComponent))
      {
        return this.Name + this.ImageChannelName;
      }
      else
      {
        return this.Name + this.ImageChannelName + this.ImageComponent;
      }
    }

    /// <summary>
    /// Reads only when the storage has attributes. Most reads fall back to the current value, so a
    /// missing attribute leaves that property as it was. A missing MeasureUnitType becomes None, a
    /// missing ReturnValueType becomes String and a missing NeedNoRegions becomes false. Hierarchy,
    /// Expression, FeaturePrepareType, TypeInformation, channel, component, statistic type and
    /// result are not read.
    /// </summary>
    public void LoadFromXml(IXStorage st)
    {
      if (st.HasAttributes)
      {
        this.Name = st.GetAttributeValue("Name", this.Name);
        this.MeasureUnitType = Zenlelio.Micro.Utilities.PropertyConverter.GetEnumFromString(st.GetAttributeValue("MeasureUnitType", Zenlelio.Micro.Analyzing.MeasureUnitType.None.ToString()), Zenlelio.Micro.Analyzing.MeasureUnitType.None);
        this.NameLocalized = st.GetAttributeValue<string>("LocalizedName", this.NameLocalized);
        this.UnitText = st.GetAttributeValue<string>("UnitText", this.UnitText);
        this.HelpID = st.GetAttributeValue<string>("HelpID", this.HelpID);
        this.HierarchyName = st.GetAttributeValue<string>("HierarchyName", this.HierarchyName);
        this.HierarchyNameLocalized = st.GetAttributeValue<string>("LocalizedHierarchyName", this.HierarchyNameLocalized);
        this.IconSource = st.GetAttributeValue<string>("IconSource", this.IconSource);
        this.HierarchyIconSource = st.GetAttributeValue<string>("HierarchyIconSource", this.HierarchyIconSource);
        // Assigns the field directly, bypassing the Valid setter and its notification.
        this.valid = st.GetAttributeValue<bool>("Valid", this.valid);
        this.FeatureGroup = Zenlelio.Micro.Utilities.PropertyConverter.GetEnumFromString(st.GetAttributeValue("FeatureGroup", default(FeatureGroup).ToString()), this.FeatureGroup);
        this.ReturnValueType = st.GetAttributeValueType("ReturnValueType", typeof(String));
        this.NeedNoRegions = st.GetAttributeValue<bool>("NeedNoRegions", false);
      }
    }

    /// <summary>
    /// Writes the attribute names LoadFromXml reads, plus nothing more. Valid and FeatureGroup are
    /// converted to invariant strings first; ReturnValueType and NeedNoRegions are passed as
    /// objects for the storage to format.
    /// </summary>
    public void SaveToXml(IXStorage st)
    {
      st.SetAttributeValue("Name", this.Name);
      st.SetAttributeValue("MeasureUnitType", this.MeasureUnitType.ToString());
      st.SetAttributeValue("LocalizedName", this.NameLocalized);
      st.SetAttributeValue("UnitText", this.UnitText);
      st.SetAttributeValue("HelpID", this.HelpID);
      st.SetAttributeValue("HierarchyName", this.HierarchyName);
      st.SetAttributeValue("LocalizedHierarchyName", this.HierarchyNameLocalized);
      st.SetAttributeValue("IconSource", this.IconSource);
      st.SetAttributeValue("HierarchyIconSource", this.HierarchyIconSource);
      st.SetAttributeValue("Valid", Zenlelio.Micro.Utilities.PropertyConverter.GetInvariantStringFromBoolean(this.valid));
      st.SetAttributeValue("FeatureGroup", Zenlelio.Micro.Utilities.PropertyConverter.GetInvariantStringFromEnum<FeatureGroup>(this.FeatureGroup));
      st.SetAttributeValue("ReturnValueType", this.ReturnValueType);
      st.SetAttributeValue("NeedNoRegions", this.NeedNoRegions);
    }

    protected void OnPropertyChanged(string name)
    {
      // Raises the event only when at least one handler is subscribed.
      if (this.PropertyChanged != null)
      {
        this.PropertyChanged(this, new PropertyChangedEventArgs(name));
      }
    }

    /// <summary>
    /// Shared setup for all constructors, and its order matters. Name is set before the default
    /// expression is built from it. FeatureGroup is set before the hierarchy switch, which may
    /// overwrite it.
    /// </summary>
    private void Initialize(string name,
      FeatureGroup featureGroup_, FeatureHierarchy hierarchy_, 
      MeasureUnitType measureUnitType, FeaturePrepareType featurePrepareType,
      string unitText, string iconSource, string expression,
      Zenlelio.Micro.Reflection.TypeInformation typeInformation,
      Type returnValueType, string channelName, string imageComponent)
    {
      this.Name = name;
      this.Hierarchy = hierarchy_;
      this.IconSource = iconSource;
      this.FeatureGroup = featureGroup_;
      this.MeasureUnitType = measureUnitType;
      this.FeaturePrepareType = featurePrepareType;

      // A null or empty unitText falls back to the text derived from measureUnitType.
      if (string.IsNullOrEmpty(unitText))
      {
        this.UnitText = MeasurementFormat.GetUnitTextWithReplacePatterns(measureUnitType);
      }
      else
      {
        this.UnitText = unitText;
      }

      if (string.IsNullOrEmpty(expression))
      {
        // The default expression calls the feature by name, so Name Area gives Feature.Area().
        this.Expression = "Feature." + this.Name + "()";
      }
      else
      {
        this.Expression = expression;
      }

      this.ReturnValueType = returnValueType;
      
      this.ImageChannelName = channelName;
      this.ImageComponent = imageComponent;

      Localizer localizeMgr = Localizer.Instance;
      // Looks up the resource key Feature_ plus the name, falling back to the raw name.
      this.NameLocalized = localizeMgr.GetString("Feature_" + name, name);

      // The help ID is derived from the feature name through FeatureHelpID.
      this.HelpID = Zenlelio.Micro.Utilities.HelpIDConverter.GetHelpID<FeatureHelpID>(name);

      // Maps the hierarchy to a fixed HierarchyName, later used as a localization key, and to an
      // icon resource. Any value not listed gets the name default and the rectangle icon.
      switch (hierarchy_)
      {
        case FeatureHierarchy.Geometric:
          this.HierarchyName = "Geometric";
          this.HierarchyIconSource = "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayClosedPolyline";
          break;
        case FeatureHierarchy.Geometric1:
          this.HierarchyName = "Geometric1";
          this.HierarchyIconSource = "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayClosedPolyline";
          break;
        case FeatureHierarchy.Position:
          this.HierarchyName = "Position";
          this.HierarchyIconSource = "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayCross";
          break;
        case FeatureHierarchy.Position1:
          this.HierarchyName = "Position1";
          this.HierarchyIconSource = "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayCross";
          break;
        case FeatureHierarchy.Intensity:
          this.HierarchyName = "Intensity";
          this.HierarchyIconSource = "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette";
          break;
        case FeatureHierarchy.Image:
          this.HierarchyName = "Image";
          this.HierarchyIconSource = "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle";
          // Image-level features always land in the Measurement group, overriding the featureGroup
          // argument assigned earlier.
          this.featureGroup = FeatureGroup.Measurement;
          break;
        case FeatureHierarchy.Topo:
          this.HierarchyName = "Topo";
          this.HierarchyIconSource = "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette";
          break;
        case FeatureHierarchy.Texture:
          this.HierarchyName = "Texture";
          this.HierarchyIconSource = "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette";
          break;
        case FeatureHierarchy.Neighbor:
          this.HierarchyName = "Neighbor";
          this.HierarchyIconSource = "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette";
          break;
        case FeatureHierarchy.Polygon:
          this.HierarchyName = "Polygon";
          this.HierarchyIconSource = "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayClosedPolyline";
          break;
        case FeatureHierarchy.IntensityNeighbor:
          this.HierarchyName = "IntensityNeighbor";
          this.HierarchyIconSource = "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette";
          break;
        case FeatureHierarchy.Other:
          this.HierarchyName = "Other";
          this.HierarchyIconSource = "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayClosedPolyline";
          break;
        default:
          this.HierarchyName = "default";
          this.HierarchyIconSource = "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle";
          break;
      }

      // The localization key is FeatureHierarchy_ plus the name chosen above, such as
      // FeatureHierarchy_Position, falling back to the plain name.
      this.HierarchyNameLocalized = localizeMgr.GetString("FeatureHierarchy_" + this.HierarchyName, this.HierarchyName);

      this.TypeInformation = typeInformation;

      // Every newly built feature starts valid; the field is set directly, so no event fires.
      this.valid = true;
    }

    /// <summary>
    /// Sets the statistic-related properties; only the first two constructors call it.
    /// </summary>
    private void Initialize(MeasureStatisticType measureStatisticType, string featuresResult, bool needNoRegions)
    {
      this.MeasureStatisticType = measureStatisticType;
      this.FeaturesResult = featuresResult;
      this.NeedNoRegions = needNoRegions;
    }

    #endregion
  }

  public class AvailableMeasurementFeatureInfoCollection : ObservableKeyedCollection<string, AvailableMeasurementFeatureInfo>
  {
    /// <summary>
    /// Items are keyed by their GetKey result, so the key depends on name, channel and component
    /// together.
    /// </summary>
    protected override string GetKeyForItem(AvailableMeasurementFeatureInfo item)
    {
      return item.GetKey();
    }
  }

  /// <summary>
  /// Plain string-keyed dictionary of features, where the caller chooses each key.
  /// </summary>
  public class AvailableMeasurementFeatureInfoDictionary : System.Collections.Generic.Dictionary<string, AvailableMeasurementFeatureInfo>
  {
  }
}
