/*
 * Holds the settings of one measurement feature and fills in any detail that is still unset from
 * FeatureManager.Instance.AvailableFeaturesDictionary, looked up by the current name. Most getters
 * treat an empty string, null or None as unset, fetch the catalogue entry's value and keep it in
 * the field. Complete fills the same details all at once. Constructors either copy a catalogue
 * entry through InitFrom, build a user formula, or set name and channel and then call Complete.
 * Setters raise PropertyChanged, and only Name and IsDisplayEnabled advance the modification
 * counter. Two load/save pairs move the data to and from an IXStorage: catalogue features keep
 * only name, channel and flags, while user-defined ones also keep formula, statistic, result type
 * and unit.
 */
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Windows;

using Zenlelio.Micro.Graphics;
using CyriTix;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Analyzing
{
    public class MeasurementFeatureInfo : INotifyPropertyChanged, IXPersistable
    {
        #region Fields
        const string FeaturePrefix = "Feature.";
        /// <summary>
        /// Put in front of the channel name whenever a channel is written into a formula or image
        /// name. For example, GetImageName("Red", "G") gives "$Channel$RedG".
        /// </summary>
        public const string ChannelPrefix = "$Channel$";
        
        string name;
        string nameLocalized;
        /// <summary>
        /// Becomes true once NameLocalized is assigned a different value. From then on the
        /// NameLocalized getter stops rebuilding the text from the localizer and returns the stored
        /// text. SaveToXml and LoadFromXml persist it.
        /// </summary>
        bool isLocalizedNameChanged;
        string iconSource;

        FeatureHierarchy hierarchy;
        FeatureGroup group;

        string expression;
        string features;
        string featuresResult;
        /// <summary>
        /// None means "not set yet", so the MeasureStatisticType getter then takes the catalogue
        /// value.
        /// </summary>
        MeasureStatisticType featureStatisticType;

        string hierarchyName;
        string hierarchyNameLocalized;
        string hierarchyIconSource;

        bool isDisplayEnabled;

        MeasureUnitType measureUnitType;
        string displayUnit;
        string measureUnitText;

        /// <summary>
        /// Null means "not set yet"; the ReturnValueType getter and Complete fill it from the
        /// catalogue.
        /// </summary>
        Type returnValueType;
        string imageChannelName;
        /// <summary>
        /// Kept as text; the channel constructor turns the ImageComponent enum value into this
        /// string with ToString.
        /// </summary>
        string imageComponent;

        /// <summary>
        /// Raised by Touch only when Name or IsDisplayEnabled actually changes. Callers can compare
        /// two readings of ModificationCount to detect edits.
        /// </summary>
        int modificationCount;

        string helpId;
        #endregion

        /// <summary>
        /// Plain flag with no notification. The save methods write it as an element only when it is
        /// true.
        /// </summary>
        bool isProtected;

        public event PropertyChangedEventHandler PropertyChanged;

        #region Constructors

        public MeasurementFeatureInfo()
        {
        }

        /// <summary>
        /// Copies every detail from the catalogue entry; display ends up disabled because InitFrom
        /// clears it.
        /// </summary>
        public MeasurementFeatureInfo(AvailableMeasurementFeatureInfo featureInfo)
        {
            InitFrom(featureInfo);
        }

        /// <summary>
        /// Sets name, hierarchy and both icons directly, so no notification or Touch happens for
        /// them. IsUserDefined stays false here, so MeasureUnitType and the load/save branches
        /// still treat this feature as a catalogue one.
        /// </summary>
        public MeasurementFeatureInfo(string name, string expression)
        {
            this.name = name;
            this.hierarchy = FeatureHierarchy.User;
            this.hierarchyName = "User";
            this.hierarchyIconSource = "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette";
            this.iconSource = "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette";
            // Goes through the setter and raises PropertyChanged, but no handler can be subscribed
            // while the constructor is still running.
            this.Expression = expression;
        }

        internal MeasurementFeatureInfo(string featureName, bool isDisplayEnabled)
        {
            // Through the setter, so a non-null name raises the modification count from 0 to 1
            // before Complete runs.
            this.Name = featureName;

            ImageChannelName = string.Empty;
            ImageComponent = string.Empty;
            this.IsDisplayEnabled = isDisplayEnabled;

            // Lookups in Complete use the name set above, so the name must be assigned first.
            Complete();
        }

        /// <summary>
        /// Forwards to the three-formula constructor, with empty strings for the second and third
        /// parts.
        /// </summary>
        internal MeasurementFeatureInfo(string featureName, MeasureStatisticType stattype, string expression0, Type returnValueType, MeasureUnitType measureUnitType, bool needNoRegions = false) : 
            this(featureName, stattype, expression0, string.Empty, string.Empty, returnValueType, measureUnitType, needNoRegions)
        {
        }

        /// <summary>
        /// Forwards to the three-formula constructor, with an empty third part.
        /// </summary>
        internal MeasurementFeatureInfo(string featureName, MeasureStatisticType stattype, string expression0, string expression1, Type returnValueType, MeasureUnitType measureUnitType, bool needNoRegions = false) : 
            this(featureName, stattype, expression0, expression1, string.Empty, returnValueType, measureUnitType, needNoRegions)
        {
        }

        /// <summary>
        /// Unlike the name-only constructors, this one does not call Complete, so details it does
        /// not set are fetched lazily on first read.
        /// </summary>
        internal MeasurementFeatureInfo(string featureName, MeasureStatisticType stattype, 
            string expression0, string expression1, string expression2, Type returnValueType, MeasureUnitType measureUnitType, bool needNoRegions = false)
        {
            this.Name = featureName;

            this.ImageChannelName = string.Empty;
            this.ImageComponent = string.Empty;
            this.IsDisplayEnabled = false;
            // Passing None here leaves the statistic unset, so the getter falls back to the
            // catalogue value.
            this.MeasureStatisticType = stattype;
            this.NeedNoRegions = needNoRegions;

            // Joins the non-empty parts with commas. For example, "A", "B" and "" give "A,B", and
            // "A", "", "C" give "A,C".
            var xs = expression0;
            
            if (!string.IsNullOrEmpty(expression1))
            {
                xs += ",";
                xs += expression1;
            }

            if (!string.IsNullOrEmpty(expression2))
            {
                xs += ",";
                xs += expression2;
            }

            this.Expression = xs;

            this.ReturnValueType = returnValueType;
            this.MeasureUnitType = measureUnitType;
        }

        /// <summary>
        /// When channelName is null, both the channel and the component are stored empty, so
        /// imageComponent is ignored; otherwise the component is stored as its enum name.
        /// </summary>
        internal MeasurementFeatureInfo(string featureName, string channelName, ImageComponent imageComponent, bool isDisplayEnabled)
        {
            this.Name = featureName;

            this.ImageChannelName = channelName == null ? string.Empty : channelName;
            this.ImageComponent = channelName == null ? string.Empty : imageComponent.ToString();
            this.IsDisplayEnabled = isDisplayEnabled;

            Complete();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Read-only view of the counter raised by Touch.
        /// </summary>
        public int ModificationCount
        {
            get { return modificationCount; }
        }
        
        /// <summary>
        /// Changing the name changes which catalogue entry later lazy reads use, but values that
        /// are already cached stay in their fields.
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set 
            {
                // The counter moves only on a real change, while PropertyChanged below is raised
                // on every assignment, even an equal one.
                if (this.name != value)
                {
                    this.name = value;
                    this.Touch();
                }

                this.OnPropertyChanged("Name");
            }
        }

        public bool IsProtected
        {
            get { return this.isProtected; }
            set { this.isProtected = value; }
        }

        bool needNoRegions;

        /// <summary>
        /// Whenever the catalogue has an entry for the name, its value overwrites the stored one on
        /// every read. The setter therefore only matters for names that are not in the catalogue or
        /// while the dictionary is null.
        /// </summary>
        public bool NeedNoRegions
        {
            get
            {
                var fd = FeatureManager.Instance.AvailableFeaturesDictionary;

                AvailableMeasurementFeatureInfo fi;
                if (fd != null && fd.TryGetValue(this.name, out fi))
                {
                    this.needNoRegions = fi.NeedNoRegions;
                }

                return this.needNoRegions;
            }

            set
            {
                this.needNoRegions = value;
            }
        }

        /// <summary>
        /// Unless a caller has assigned its own text, the getter rebuilds the name on every read.
        /// Without a channel it looks up "Feature_" + Name, passing the current text as the
        /// default. With a channel, the localized name plus the intensity suffix becomes a format
        /// string: {0} is the channel and {1} is the localized component. For example, a format of
        /// "Mean {0}, {1}" with channel "Red" and component "G" gives "Mean Red G".
        /// </summary>
        public string NameLocalized
        {
            get
            {
                if (!string.IsNullOrEmpty(this.Name) && !this.isLocalizedNameChanged)
                {
                    if (!this.HasImageChannel)
                    {
                        this.nameLocalized = Localizer.Instance.GetString("Feature_" + this.Name, this.nameLocalized);
                    }
                    else
                    {
                        var loc = Localizer.Instance;

                        var nameIntensitySuffix = loc.GetString("Feature_IntensitySuffix", string.Empty);
                        var fname = this.Name;
                        var name = loc.GetString("Feature_" + fname, fname);
                        name = name + nameIntensitySuffix;
                        string formattedName;

                        if (!string.IsNullOrEmpty(this.ImageComponent))
                        {
                            // The component is looked up under "S_" + component, with the raw
                            // component text as the default.
                            var comp = loc.GetString("S_" + this.ImageComponent, this.ImageComponent);
                            formattedName = string.Format(name, this.ImageChannelName, comp);
                        }
                        else
                        {
                            formattedName = string.Format(name, this.ImageChannelName, string.Empty);
                        }

                        // Removes every comma, including any inside the localized text, and then
                        // trims the spaces left where an empty component was inserted.
                        formattedName = formattedName.Replace(",", string.Empty);
                        formattedName = formattedName.Trim();

                        this.nameLocalized = formattedName;
                    }
                }
                // Falls back to the raw Name when no localized text resulted; this includes the
                // case where the name is empty.
                if (string.IsNullOrEmpty(this.nameLocalized))
                {
                    this.nameLocalized = this.Name;
                }
                return this.nameLocalized;
            }

            // Only a different value marks the name as caller-set. This does not call Touch, so
            // ModificationCount does not change.
            set
            {
                if (this.nameLocalized != value)
                {
                    this.nameLocalized = value;
                    this.isLocalizedNameChanged = true;

                    this.OnPropertyChanged("NameLocalized");
                }
            }
        }

        /// <summary>
        /// Not cached; LocalizeToolTip runs again on every read.
        /// </summary>
        public string ToolTip
        {
            get
            {
                var s = LocalizeToolTip(this.Name);

                return s;
            }
        }

        public string Expression
        {
            get
            {
                // An empty formula is treated as unset. An explicitly stored empty string is
                // therefore replaced by the catalogue formula whenever the name is known there.
                if (string.IsNullOrEmpty(this.expression))
                {
                    var fd = FeatureManager.Instance.AvailableFeaturesDictionary;

                    AvailableMeasurementFeatureInfo fi;
                    if (fd != null && fd.TryGetValue(this.name, out fi))
                    {
                        this.expression = fi.Expression;
                    }
                }
                return this.expression;
            }

            set
            {
                if (this.expression != value)
                {
                    this.expression = value;
                    this.OnPropertyChanged("Expression");
                }
            }
        }

        /// <summary>
        /// Same lazy fill as Expression, but the setter raises no PropertyChanged.
        /// </summary>
        public string FeaturesResult
        {
            get
            {
                if (string.IsNullOrEmpty(this.featuresResult))
                {
                    var fd = FeatureManager.Instance.AvailableFeaturesDictionary;

                    AvailableMeasurementFeatureInfo fi;
                    if (fd != null && fd.TryGetValue(this.name, out fi))
                    {
                        this.featuresResult = fi.FeaturesResult;
                    }
                }
                return this.featuresResult;
            }

            set
            {
                this.featuresResult = value;
            }
        }

        public MeasureStatisticType MeasureStatisticType
        {
            get
            {
                // None doubles as "unset", so a catalogue feature can never report None while its
                // entry has another statistic.
                if (this.featureStatisticType == MeasureStatisticType.None)
                {
                    var fd = FeatureManager.Instance.AvailableFeaturesDictionary;

                    AvailableMeasurementFeatureInfo fi;
                    if (fd != null && fd.TryGetValue(this.name, out fi))
                    {
                        this.featureStatisticType = fi.MeasureStatisticType;
                    }
                }
                return this.featureStatisticType;
            }

            set
            {
                this.featureStatisticType = value;
            }
        }

        public string IconSource
        {
            get
            {
                // Empty means unset; the first read after that stores the catalogue icon.
                if (string.IsNullOrEmpty(iconSource))
                {
                    var fd = FeatureManager.Instance.AvailableFeaturesDictionary;

                    AvailableMeasurementFeatureInfo fi;
                    if (fd != null && fd.TryGetValue(this.name, out fi))
                    {
                        this.iconSource = fi.IconSource;
                    }
                }
                return this.iconSource;
            }

            set
            {
                this.iconSource = value;
            }
        }

        // ReturnValueType represents the type of return value. e.g. double or uint or bool or uint4 etc.
        public Type ReturnValueType
        {
            // Null means unset. After the first read the catalogue type stays cached even if Name
            // changes later.
            get
            {
                if (this.returnValueType == null)
                {
                    var fd = FeatureManager.Instance.AvailableFeaturesDictionary;

                    AvailableMeasurementFeatureInfo fi;
                    if (fd != null && fd.TryGetValue(this.name, out fi))
                    {
                        this.returnValueType = fi.ReturnValueType;
                    }
                }
                return this.returnValueType;
            }

            // Always notifies, even when the value is unchanged.
            set
            {
                this.returnValueType = value;
                this.OnPropertyChanged("ReturnValueType");
            }
        }

        /// <summary>
        /// Notifies on every assignment and does not call Touch.
        /// </summary>
        public string ImageChannelName
        {
            get { return this.imageChannelName; }
            set 
            { 
                this.imageChannelName = value;

                this.OnPropertyChanged("ImageChannelName");
            }
        }

        /// <summary>
        /// Reads the field directly. NameLocalized and GetKey use it to choose between their plain
        /// and channel forms.
        /// </summary>
        public bool HasImageChannel
        {
            get
            {
                return !string.IsNullOrEmpty(this.imageChannelName);
            }
        }

        public string ImageComponent
        {
            get { return this.imageComponent; }
            set 
            { 
                this.imageComponent = value;

                this.OnPropertyChanged("ImageComponent");
            }
        }

        /// <summary>
        /// None means unset; the getter then takes the catalogue hierarchy.
        /// </summary>
        public FeatureHierarchy Hierarchy
        {
            get
            {
                if (this.hierarchy == FeatureHierarchy.None)
                {
                    var fd = FeatureManager.Instance.AvailableFeaturesDictionary;

                    AvailableMeasurementFeatureInfo fi;
                    if (fd != null && fd.TryGetValue(this.name, out fi))
                    {
                        this.hierarchy = fi.Hierarchy;
                    }
                }
                return this.hierarchy;
            }

            set
            {
                this.hierarchy = value;
            }
        }

        public string HierarchyName
        {
            get
            {
                if (string.IsNullOrEmpty(this.hierarchyName))
                {
                    var fd = FeatureManager.Instance.AvailableFeaturesDictionary;

                    AvailableMeasurementFeatureInfo fi;
                    if (fd != null && fd.TryGetValue(this.name, out fi))
                    {
                        this.hierarchyName = fi.HierarchyName;
                    }
                }
                return this.hierarchyName;
            }

            set
            {
                this.hierarchyName = value;
            }
        }

        /// <summary>
        /// Computed once from HierarchyName, which may itself come from the catalogue, under the
        /// key "FeatureHierarchy_" + HierarchyName. After that it stays fixed until a non-empty
        /// value is assigned.
        /// </summary>
        public string HierarchyNameLocalized
        {
            get
            {
                if (string.IsNullOrEmpty(this.hierarchyNameLocalized))
                {
                    this.hierarchyNameLocalized = Localizer.Instance.GetString("FeatureHierarchy_" + this.HierarchyName, this.HierarchyName);
                }
                return this.hierarchyNameLocalized;
            }

            set
            {
                if (this.hierarchyNameLocalized != value)
                {
                    this.hierarchyNameLocalized = value;
                }
            }
        }

        public string HierarchyIconSource
        {
            get
            {
                if (string.IsNullOrEmpty(this.hierarchyIconSource))
                {
                    var fd = FeatureManager.Instance.AvailableFeaturesDictionary;

                    AvailableMeasurementFeatureInfo fi;
                    if (fd != null && fd.TryGetValue(this.name, out fi))
                    {
                        this.hierarchyIconSource = fi.HierarchyIconSource;
                    }
                }
                return this.hierarchyIconSource;
            }

            set
            {
                this.hierarchyIconSource = value;
            }
        }

        /// <summary>
        /// Outside this assembly the group is read-only. None is filled from the catalogue entry's
        /// FeatureGroup.
        /// </summary>
        public FeatureGroup Group
        {
            get
            {
                if (this.group == FeatureGroup.None)
                {
                    var fd = FeatureManager.Instance.AvailableFeaturesDictionary;

                    AvailableMeasurementFeatureInfo fi;
                    if (fd != null && fd.TryGetValue(this.name, out fi))
                    {
                        this.group = fi.FeatureGroup;
                    }
                }
                return this.group;
            }
            internal set
            {
                this.group = value;
            }
        }

        /// <summary>
        /// Raises the counter and notifies only on a real change.
        /// </summary>
        public bool IsDisplayEnabled
        {
            get
            {
                return this.isDisplayEnabled;
            }

            set
            {
                if (this.isDisplayEnabled != value)
                {
                    this.isDisplayEnabled = value;
                    this.Touch();

                    this.OnPropertyChanged("IsDisplayEnabled");
                }
            }
        }

        /// <summary>
        /// Decides whether MeasureUnitType and Complete defer to the catalogue, and which branch
        /// the load/save methods take.
        /// </summary>
        public bool IsUserDefined
        {
            get;
            set;
        }

        public MeasureUnitType MeasureUnitType
        {
            get
            {
                // For features that are not user-defined, the catalogue unit overwrites the stored
                // one on every read. The setter therefore only takes effect when IsUserDefined is
                // true or the name is unknown.
                if (!this.IsUserDefined)
                {
                    var fd = FeatureManager.Instance.AvailableFeaturesDictionary;

                    AvailableMeasurementFeatureInfo fi;
                    if (fd != null && fd.TryGetValue(this.name, out fi))
                    {
                        this.measureUnitType = fi.MeasureUnitType;
                    }
                }
                return this.measureUnitType;
            }

            set
            {
                if (this.measureUnitType != value)
                {
                    this.measureUnitType = value;

                    this.OnPropertyChanged("MeasureUnitType");
                }
            }
        }

        /// <summary>
        /// Not filled from the catalogue; only SaveToXml and LoadFromXml persist it.
        /// </summary>
        public string DisplayUnit
        {
            get
            {
                return this.displayUnit;
            }

            set
            {
                if (this.displayUnit != value)
                {
                    this.displayUnit = value;

                    this.OnPropertyChanged("DisplayUnit");
                }
            }
        }

        public string MeasureUnitText
        {
            get { return measureUnitText; }
            set
            {
                if (measureUnitText != value)
                {
                    measureUnitText = value;

                    OnPropertyChanged("MeasureUnitText");
                }
            }
        }

        /// <summary>
        /// Reading this runs the HelpID getter, which may look up and cache an ID.
        /// </summary>
        public bool HasHelpID
        {
            get
            {
                return !string.IsNullOrEmpty(this.HelpID);
            }
        }

        public string HelpID
        {
            get
            {
                if (string.IsNullOrEmpty(this.helpId))
                {
                    // Looked up by name through HelpIDConverter for FeatureHelpID and cached once
                    // it is non-empty.
                    this.helpId = Zenlelio.Micro.Utilities.HelpIDConverter.GetHelpID<FeatureHelpID>(this.name);
                }
                return this.helpId;
            }

            set
            {
                this.helpId = value;
            }
        }

        /// <summary>
        /// Without a channel this returns the raw expression field, not the Expression property, so
        /// no catalogue fill happens and a null field gives an empty string. With a channel it
        /// writes Name("ChannelComponent") without ChannelPrefix. For example, name X, channel Red
        /// and component G give X("RedG").
        /// </summary>
        public string NameWithChannel
        {
            get 
            {
                string s;
                if (string.IsNullOrEmpty(this.imageChannelName))
                {
                    s = string.Format("{0}", this.expression);
                }
                else
                {
                    s = string.Format("{0}(\"{1}{2}\")", this.Name, this.ImageChannelName, this.ImageComponent);
                }

                return s;
            }
        }

        #endregion Properties

        #region Interface

        /// <summary>
        /// Static form of the channel naming used by NameLocalized, taking its inputs as
        /// parameters. If the result is empty, it returns the raw name.
        /// </summary>
        public static string LocalizeName(string name, string channelName, string imageComponent)
        {
            string s;

            if (string.IsNullOrEmpty(channelName))
            {
                s = Localizer.Instance.GetString("Feature_" + name, name);
            }
            else
            {
                var loc = Localizer.Instance;

                var nameIntensitySuffix = loc.GetString("Feature_IntensitySuffix", string.Empty);
                var fname = name;
                var nameSt = loc.GetString("Feature_" + fname, fname);
                nameSt = nameSt + nameIntensitySuffix;
                string formattedName;

                if (!string.IsNullOrEmpty(imageComponent))
                {
                    var comp = loc.GetString("S_" + imageComponent, imageComponent);
                    formattedName = string.Format(nameSt, channelName, comp);
                }
                else
                {
                    formattedName = string.Format(nameSt, channelName, string.Empty);
                }

                formattedName = formattedName.Replace(",", string.Empty);
                formattedName = formattedName.Trim();

                s = formattedName;
            }

            if (string.IsNullOrEmpty(s))
            {
                s = name;
            }
            
            return s;
        }

        /// <summary>
        /// Without a channel the expression is returned unchanged. With a channel, "()" is removed
        /// and the channel is appended in quotes, with ChannelPrefix and the component; a "Gray"
        /// component is left out. For example, "Mean()", "Red", "Gray" gives Mean("$Channel$Red"),
        /// and component "G" gives Mean("$Channel$RedG"). The expression must not be null when a
        /// channel is given, because Replace is called on it.
        /// </summary>
        public static string GetFullName(string expression, string channelName, string imageComponent)
        {
            string name;
            if (string.IsNullOrEmpty(channelName))
            {
                name = expression;
            }
            else
            {
                expression = expression.Replace("()", string.Empty);

                name = string.Format("{0}(\"{1}{2}{3}\")", expression, ChannelPrefix, channelName, imageComponent == "Gray" ? string.Empty : imageComponent);
            }

            return name;
        }
        
        /// <summary>
        /// Unlike GetFullName, a "Gray" component is kept here; only an empty component is left
        /// out.
        /// </summary>
        public static string GetImageName(string channelName, string imageComponent)
        {
            string imageName;
            if (string.IsNullOrEmpty(imageComponent))
            {
                imageName = string.Format("{0}{1}", ChannelPrefix, channelName);
            }
            else
            {
                imageName = string.Format("{0}{1}{2}", ChannelPrefix, channelName, imageComponent);
            }

            return imageName;
        }

        /// <summary>
        /// The key is the name followed by the channel and the component, with no separator. For
        /// example, name X, channel Red and component G give "XRedG", and with no channel the key
        /// is just "X".
        /// </summary>
        public string GetKey()
        {
            if (!this.HasImageChannel)
            {
                return this.Name;
            }

            if (string.IsNullOrEmpty(this.ImageComponent))
            {
                return this.Name + this.ImageChannelName;
            }
            return this.Name + this.ImageChannelName + this.ImageComponent;
        }

        /// <summary>
        /// Uses the Expression property, so an unset formula is first taken from the catalogue.
        /// </summary>
        public string GetFullName()
        {
            return GetFullName(this.Expression, this.ImageChannelName, this.ImageComponent);
        }

        #endregion

        /// <summary>
        /// Most fields are copied directly, without notification or Touch. ReturnValueType,
        /// ImageChannelName, ImageComponent, Expression and MeasureUnitText go through their
        /// setters and may raise PropertyChanged. isLocalizedNameChanged is left as it was, so the
        /// NameLocalized getter may still rebuild the copied text.
        /// </summary>
        public void InitFrom(AvailableMeasurementFeatureInfo featureInfo)
        {
            this.name = featureInfo.Name;
            // An empty localized name from the entry falls back to the raw name.
            this.nameLocalized = featureInfo.NameLocalized;

            if (string.IsNullOrEmpty(this.nameLocalized))
            {
                this.nameLocalized = this.name;
            }

            this.hierarchy = featureInfo.Hierarchy;
            this.hierarchyName = featureInfo.HierarchyName;
            this.hierarchyNameLocalized = featureInfo.HierarchyNameLocalized;
            this.hierarchyIconSource = featureInfo.HierarchyIconSource;
            this.iconSource = featureInfo.IconSource;

            this.ReturnValueType = featureInfo.ReturnValueType;
            // The getter of NeedNoRegions reads the catalogue again anyway, so this mostly matters
            // for entries that are not in the catalogue.
            this.NeedNoRegions = featureInfo.NeedNoRegions;
            this.ImageChannelName = featureInfo.ImageChannelName;
            this.ImageComponent = featureInfo.ImageComponent;
            this.Group = featureInfo.FeatureGroup;

            // Both branches copy the formula. Only the User group also copies statistic and
            // result; for other groups those stay unset and the getters fetch them lazily.
            if (featureInfo.FeatureGroup != FeatureGroup.User)
            {
                this.Expression = featureInfo.Expression;
            }
            else
            {
                this.Expression = featureInfo.Expression;
                this.MeasureStatisticType = featureInfo.MeasureStatisticType;
                this.FeaturesResult = featureInfo.FeaturesResult;
            }

            // Written to the field, not the setter, so no notification is raised.
            this.measureUnitType = featureInfo.MeasureUnitType;
            this.MeasureUnitText = featureInfo.UnitText;
            this.helpId = featureInfo.HelpID;
            // A copied feature always starts with display disabled.
            this.isDisplayEnabled = false;
        }
        
        public override string ToString()
        {
            return this.name;
        }

        /// <summary>
        /// Reads through the properties, so lazily filled catalogue values are resolved and fixed
        /// in the copy. The copy has no PropertyChanged subscribers, a modification count of zero
        /// and its own empty extra-element storage. The copy's localized name keeps the source's
        /// caller-set flag.
        /// </summary>
        public object Clone()
        {
            return new MeasurementFeatureInfo()
            {
                name = this.Name,
                nameLocalized = this.NameLocalized,
                isLocalizedNameChanged = this.isLocalizedNameChanged,
                hierarchy = this.Hierarchy,
                hierarchyName = this.HierarchyName,
                hierarchyNameLocalized = this.HierarchyNameLocalized,
                iconSource = this.IconSource,
                hierarchyIconSource = this.HierarchyIconSource,

                expression = this.Expression,
                featureStatisticType = this.MeasureStatisticType,
                featuresResult = this.FeaturesResult,
                isDisplayEnabled = this.IsDisplayEnabled,
                IsUserDefined = this.IsUserDefined,
                returnValueType = this.ReturnValueType,
                ImageChannelName = this.ImageChannelName,
                ImageComponent = this.ImageComponent,
                measureUnitType = this.MeasureUnitType,
                displayUnit = this.DisplayUnit,
                isProtected = this.IsProtected,
                needNoRegions = this.NeedNoRegions,
                MeasureUnitText = this.MeasureUnitText,
                helpId = this.HelpID,
            };
        }

        /// <summary>
        /// Holds child elements of a user-defined feature that LoadFromXmlFeature does not
        /// recognise, so that SaveToXmlFeature can write them back. Nothing in this class clears
        /// it, so repeated loads keep adding to it.
        /// </summary>
        IXStorage storage = new XStorage("tmp");
        /// <summary>
        /// load information from 'st'
        /// </summary>
        public bool LoadFromXmlFeature(IXStorage item)
        {
            // A missing name becomes "?". ChangeName is applied before any catalogue lookup, so
            // every lookup below uses the converted name.
            this.Name = item.GetAttributeValue("Name", "?");
            this.Name = MeasurementFeatureNameConverter.ChangeName(this.Name);

            this.ImageChannelName = item.GetAttributeValue("ChannelName", string.Empty);
            this.ImageComponent = item.GetAttributeValue("ImageComponent", string.Empty);
            // A missing attribute gives the text of false, which parses to false.
            this.IsDisplayEnabled = PropertyConverter.GetBooleanFromString(item.GetAttributeValue("IsDisplayEnabled", false.ToString()), false);

            this.isProtected = item.GetElementValue("IsProtected", false);
            this.IsUserDefined = PropertyConverter.GetBooleanFromString(item.GetElementValue("IsUserDefined", false.ToString()), false);

            // User-defined features are first reset to fixed defaults, so that any element missing
            // from storage leaves a known value. Each element that is present then overrides its
            // default.
            if (this.IsUserDefined)
            {
                // The localized-name field is still null here, so this assignment marks the name
                // as caller-set and keeps the stored text from being relocalized.
                this.NameLocalized = this.Name;

                this.Expression = "0";
                this.MeasureStatisticType = MeasureStatisticType.None;
                this.FeaturesResult = string.Empty;
                this.ReturnValueType = typeof(double);
                this.MeasureUnitType = MeasureUnitType.None;
                this.MeasureUnitText = string.Empty;

                // Iterates over every child element. Each known name is read back by name from
                // item rather than from element; unknown names are kept in storage. IsUserDefined
                // is skipped because it was read above.
                foreach (IXStorage element in item.GetElements(null))
                {
                    switch (element.Name)
                    {
                        case "IsUserDefined":
                            break;
                        case "NameLocalized":
                            this.NameLocalized = item.GetElementValue("NameLocalized", this.Name);
                            break;

                        case "Expression":
                            this.Expression = item.GetElementValue("Expression", "0");
                            break;
                        case "MeasureStatisticType":
                            this.MeasureStatisticType = item.GetConvertedElementValue("MeasureStatisticType", MeasureStatisticType.None);
                            break;
                        case "FeaturesResult":
                            this.FeaturesResult = item.GetElementValue("FeaturesResult", string.Empty);
                            break;
                        case "ReturnValueType":
                            this.ReturnValueType = item.GetElementValueType("ReturnValueType", typeof(double));
                            break;
                        case "IconSource":
                            this.IconSource = item.GetElementValue("IconSource", string.Empty);
                            break;

                        case "MeasureUnitType":
                            this.MeasureUnitType = item.GetConvertedElementValue("MeasureUnitType", MeasureUnitType.None);
                            break;
                        case "MeasureUnitText":
                            this.MeasureUnitText = item.GetElementValue("MeasureUnitText", string.Empty);
                            break;
                        default:
                            storage.SetElement(element);
                            break;
                    }
                }
            }
            else
            {
                // A catalogue feature must exist in the dictionary. Otherwise the method returns
                // false, with name, channel and flags already assigned.
                var fd = FeatureManager.Instance.AvailableFeaturesDictionary;

                AvailableMeasurementFeatureInfo fi;
                if (fd != null && fd.TryGetValue(this.Name, out fi))
                {
                    // This assignment also marks the localized name as caller-set, so the later
                    // getter returns this text instead of rebuilding it.
                    this.NameLocalized = fi.NameLocalized;
                    // With a channel, the text is rebuilt from the name, channel and component, in
                    // the same way the NameLocalized getter would build it.
                    if (!string.IsNullOrEmpty(this.ImageChannelName))
                    {
                        this.NameLocalized = LocalizeName(this.Name, this.ImageChannelName, this.ImageComponent);
                    }

                    this.Expression = fi.Expression;
                    this.MeasureStatisticType = fi.MeasureStatisticType;
                    this.FeaturesResult = fi.FeaturesResult;
                    this.ReturnValueType = fi.ReturnValueType;
                    this.IconSource = fi.IconSource;

                    this.MeasureUnitType = fi.MeasureUnitType;
                    this.MeasureUnitText = fi.UnitText;
                }
                else
                {
                    // unrecognized.
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// save information to 'st'
        /// </summary>
        public void SaveToXmlFeature(IXStorage item)
        {
            // The compact form: most values are written only when they differ from the defaults
            // that LoadFromXmlFeature assumes, so a plain catalogue feature stores little more
            // than its name.
            item.SetAttributeValue("Name", this.Name);

            if (!string.IsNullOrEmpty(this.ImageChannelName))
            {
                item.SetAttributeValue("ChannelName", this.ImageChannelName);
            }

            if (!string.IsNullOrEmpty(this.ImageComponent))
            {
                item.SetAttributeValue("ImageComponent", this.ImageComponent);
            }

            if (this.IsDisplayEnabled)
            {
                item.SetAttributeValue("IsDisplayEnabled", PropertyConverter.GetInvariantStringFromBoolean(this.IsDisplayEnabled));
            }

            if (this.IsProtected)
            {
                item.SetElementValue("IsProtected", this.IsProtected);
            }

            // Only user-defined features store their formula, statistic, result, type, icon and
            // unit, because catalogue features get these from the dictionary on load.
            var isUserDefined = this.IsUserDefined;
            if (isUserDefined)
            {
                item.SetElementValue("IsUserDefined", PropertyConverter.GetInvariantStringFromBoolean(isUserDefined));
                item.SetElementValue("NameLocalized", this.NameLocalized);

                item.SetElementValue("Expression", this.Expression);

                if (this.MeasureStatisticType != MeasureStatisticType.None)
                {
                    item.SetElementValue("MeasureStatisticType", this.MeasureStatisticType);
                }

                if (!string.IsNullOrEmpty(this.FeaturesResult))
                {
                    item.SetElementValue("FeaturesResult", this.FeaturesResult);
                }

                if (this.ReturnValueType != typeof(double))
                {
                    item.SetElementValue("ReturnValueType", this.ReturnValueType);
                }

                if (!string.IsNullOrEmpty(this.IconSource))
                {
                    item.SetElementValue("IconSource", this.IconSource);
                }

                if (this.MeasureUnitType != MeasureUnitType.None)
                {
                    item.SetConvertedElementValue("MeasureUnitType", this.MeasureUnitType);
                }

                if (!string.IsNullOrEmpty(this.MeasureUnitText))
                {
                    item.SetElementValue("MeasureUnitText", this.MeasureUnitText);
                }

                // Appends the unrecognised elements kept during loading, so they survive a
                // load/save round trip.
                foreach (IXStorage e in storage.GetElements(null))
                {
                    item.SetElement(e);
                }
            }
        }


        /// <summary>
        /// save information to 'st'
        /// </summary>
        public void SaveToXml(IXStorage st)
        {
            // The full form: name, localized name, the caller-set flag, channel, component,
            // display flag and display unit are always written. Reading NameLocalized here may
            // first rebuild the text through the localizer.
            st.SetAttributeValue("Name", this.name);
            st.SetAttributeValue("NameLocalized", this.NameLocalized);
            st.SetAttributeValue("IsLocalizedNameChanged", this.isLocalizedNameChanged);

            st.SetAttributeValue("ChannelName", this.ImageChannelName);
            st.SetAttributeValue("ImageComponent", this.ImageComponent);
            st.SetAttributeValue("IsDisplayEnabled", PropertyConverter.GetInvariantStringFromBoolean(this.isDisplayEnabled));
            st.SetAttributeValue("DisplayUnit", this.DisplayUnit);

            if (IsProtected)
            {
                st.SetElementValue("IsProtected", this.IsProtected);
            }

            var isUserDefined = this.IsUserDefined;
            if (isUserDefined)
            {
                st.SetElementValue("IsUserDefined", PropertyConverter.GetInvariantStringFromBoolean(isUserDefined));
                st.SetElementValue("Expression", this.Expression);
                st.SetElementValue("MeasureStatisticType", this.MeasureStatisticType);
                st.SetElementValue("FeaturesResult", this.FeaturesResult);
                st.SetElementValue("ReturnValueType", this.ReturnValueType);

                st.SetElementValue("IconSource", this.IconSource);

                st.SetConvertedAttributeValue("MeasureUnitType", this.MeasureUnitType);
                st.SetAttributeValue("MeasureUnitText", this.MeasureUnitText);
            }
        }

        /// <summary>
        /// load information from 'st'
        /// </summary>
        public void LoadFromXml(IXStorage st)
        {
            // Storage without attributes leaves the object unchanged.
            if (!st.HasAttributes)
            {
                return;
            }
            
            // Defaults are the current values, so a missing name or localized name keeps what the
            // object already had. Fields are written directly, so none of these assignments notify
            // or Touch.
            this.name = st.GetAttributeValue("Name", this.name);
            this.name = MeasurementFeatureNameConverter.ChangeName(this.name);
            this.nameLocalized = st.GetAttributeValue("NameLocalized", this.NameLocalized);
            this.isLocalizedNameChanged = st.GetAttributeValue("IsLocalizedNameChanged", this.isLocalizedNameChanged);

            // Unlike the name, a missing channel or component resets to empty.
            this.imageChannelName = st.GetAttributeValue("ChannelName", string.Empty);
            this.imageComponent = st.GetAttributeValue("ImageComponent", string.Empty);
            // A missing display attribute falls back to the current flag's text before parsing.
            this.isDisplayEnabled = PropertyConverter.GetBooleanFromString(st.GetAttributeValue("IsDisplayEnabled", this.isDisplayEnabled.ToString()), false);
            this.displayUnit = st.GetAttributeValue("DisplayUnit", string.Empty);

            this.isProtected = st.GetElementValue("IsProtected", false);
            this.IsUserDefined = PropertyConverter.GetBooleanFromString(st.GetElementValue("IsUserDefined", this.IsUserDefined.ToString()), false);

            // Only user-defined features read their formula and details; catalogue features keep
            // filling them lazily.
            if (this.IsUserDefined)
            {
                this.expression = st.GetElementValue("Expression", string.Empty);
                this.MeasureStatisticType = st.GetConvertedElementValue("MeasureStatisticType", this.MeasureStatisticType);
                this.features = st.GetElementValue("Features", string.Empty);
                this.featuresResult = st.GetElementValue("FeaturesResult", string.Empty);
                this.returnValueType = st.GetElementValueType("ReturnValueType", typeof(string));

                this.iconSource = st.GetElementValue("IconSource", string.Empty);

                this.MeasureUnitType = st.GetConvertedAttributeValue("MeasureUnitType", this.MeasureUnitType);
                this.MeasureUnitText = st.GetAttributeValue("MeasureUnitText", string.Empty);
            }
        }
        
        /// <summary>
        /// Builds two lines, each defaulting to the feature name: a description under
        /// "FeatureToolTip_" and a formula text under "FeatureToolTipFormulaDoNotLocalize_". They
        /// are joined by a line feed followed by a carriage return. An empty or null name gives an
        /// empty string.
        /// </summary>
        internal static string LocalizeToolTip(string featureName)
        {
            if (string.IsNullOrEmpty(featureName))
            {
                return string.Empty;
            }

            var localizeName = Localizer.Instance.GetString("FeatureToolTip_" + featureName, featureName);
            if (string.IsNullOrEmpty(localizeName))
            {
                localizeName = featureName;
            }

            var localizedDelayName = Localizer.Instance.GetString("FeatureToolTipFormulaDoNotLocalize_" + featureName, featureName);
            if (string.IsNullOrEmpty(localizedDelayName))
            {
                localizedDelayName = featureName;
            }

            return string.Format("{0}\n\r{1}", localizeName, localizedDelayName);
        }

        #region Private methods

        /// <summary>
        /// Raises PropertyChanged with the given property name, but only when at least one handler
        /// is attached.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Called only by the Name and IsDisplayEnabled setters, and only when the value actually
        /// changes.
        /// </summary>
        protected void Touch()
        {
            this.modificationCount++;
        }

        /// <summary>
        /// Fills every unset detail from the catalogue entry in one pass; nothing happens when the
        /// dictionary is null or the name is unknown. The statistic is always overwritten, even
        /// when it was already set, and the unit type is overwritten for features that are not
        /// user-defined. The localized hierarchy name is computed before hierarchyName is filled,
        /// which works because the HierarchyName property fetches the catalogue name itself.
        /// MeasureUnitText goes through its setter and may raise PropertyChanged.
        /// </summary>
        void Complete()
        {
            var fd = FeatureManager.Instance.AvailableFeaturesDictionary;

            AvailableMeasurementFeatureInfo fi;
            if (fd != null && fd.TryGetValue(this.name, out fi))
            {
                this.featureStatisticType = fi.MeasureStatisticType;

                if (string.IsNullOrEmpty(this.expression))
                {
                    this.expression = fi.Expression;
                }

                if(string.IsNullOrEmpty(this.featuresResult))
                {
                    this.featuresResult = fi.FeaturesResult;
                }

                if (this.returnValueType == null)
                {
                    this.returnValueType = fi.ReturnValueType;
                }

                if (string.IsNullOrEmpty(this.hierarchyIconSource))
                {
                    this.hierarchyIconSource = fi.HierarchyIconSource;
                }

                if (string.IsNullOrEmpty(this.hierarchyNameLocalized))
                {
                    this.hierarchyNameLocalized = Localizer.Instance.GetString("FeatureHierarchy_" + this.HierarchyName, this.HierarchyName);
                }

                if (string.IsNullOrEmpty(this.hierarchyName))
                {
                    this.hierarchyName = fi.HierarchyName;
                }

                if (this.hierarchy == FeatureHierarchy.None)
                {
                    this.hierarchy = fi.Hierarchy;
                }

                if (string.IsNullOrEmpty(this.iconSource))
                {
                    this.iconSource = fi.IconSource;
                }

                if (!this.IsUserDefined)
                {
                    this.measureUnitType = fi.MeasureUnitType;
                }

                if (string.IsNullOrEmpty(this.MeasureUnitText))
                {
                    this.MeasureUnitText = fi.UnitText;
                }
            }
        }
        #endregion Private methods
    }
}
