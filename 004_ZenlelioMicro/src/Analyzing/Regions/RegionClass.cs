/*
 * Holds the settings of one class of regions and turns them into script text and XML storage.
 * Setters record edits through Touch and raise PropertyChanged. ModificationCount adds that
 * private counter to the counters of the owned parameter, condition and feature collections.
 * Classes nest through Parts, which Walk, WalkParent and the list builders traverse and which
 * Copy, LoadFromXml1 and SaveToXml1 handle recursively. GenerateExpressionFromFeatures appends to
 * ProcessingExpression, and for a Collection it also appends to the first part's
 * ProcessingExpression, so callers must reset those strings before regenerating. Several getters
 * create missing entries, so reading them can change state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Windows.Media;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.Graphics;
using CyriTix;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Analyzing.Regions {
    /// <summary>
    /// Represents the region type.
    /// </summary>
    [DebuggerDisplay("{GetDebugText()}")]
    public class RegionClass : INotifyPropertyChanged, ICloneable, IXPersistable {

        /// <summary>
        /// Upper bound enforced by the ID setter, which drops any larger value without an error or
        /// event; for example, setting ID to 300 leaves the old id in place. No lower bound is
        /// checked, and the constructor writes the id field directly, so it bypasses this limit.
        /// </summary>
        public const int MaximumClassID = 255;

        /// <summary>
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int id;

        /// <summary>
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string name;

        /// <summary>
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string imageChannelName;

        /// <summary>
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Color color;

        /// <summary>
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RegionClassType regionClassType;

        /// <summary>
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SelectedFeatures features = new SelectedFeatures();

        /// <summary>
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SelectedFeatures drawFeatures = new SelectedFeatures();

        /// <summary>
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SegmentSourceType segmentSourceType;

        /// <summary>
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ObservableCollection<RegionClass> parts;

        /// <summary>
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private AnalysisParameters attributes;

        /// <summary>
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private AnalysisParametersCollection analysisParametersCollection;

        /// <summary>
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private AnalysisInteractiveParameterCollection interactiveParameters;

        /// <summary>
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string expression;

        /// <summary>
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string processingExpression;

        /// <summary>
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string processingCondition;

        /// <summary>
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private FeatureVariableCollection featureVariables;

        /// <summary>
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private MeasureStatisticCollection measureStatisticCollection;

        /// <summary>
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private AnalysisConditionCollection conditions;

        /// <summary>
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isSelected;

        /// <summary>
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isProtectedRemove;

        /// <summary>
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isProtectedName;

        /// <summary>
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isProtectedImageChannel;

        /// <summary>
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isProtectedColor;

        /// <summary>
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool ignoreRegions;

        /// <summary>
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string templateName;

        /// <summary>
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int modificationCount;

        /// <summary>
        /// </summary>
        private IXStorage storage = new XStorage("tmp");

        /// <summary>
        /// </summary>
        /// <param name="name">
        /// </param>
        /// <param name="id">
        /// </param>
        /// <param name="color">
        /// </param>
        public RegionClass(string name, int id, Color color) {
            // Name and id go straight into the fields, so they neither call Touch nor pass the
            // MaximumClassID check; only the colour goes through its setter.
            this.name = name;
            this.id = id;
            this.regionClassType = RegionClassType.Single;
            // The setter calls Touch whenever the colour differs from the field's default Color
            // value, so a new instance usually starts with a modification count of one.
            this.Color = color;
        }

        /// <summary>
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal RegionClass() {
        }

        /// <summary>
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the name of this region class.
        /// </summary>
        public string Name {
            get {
                return this.name;
            }

            // PropertyChanged is raised on every assignment, even when the value is unchanged, but
            // Touch runs only on a real change.
            set {
                if (this.name != value) {
                    this.name = value;
                    this.Touch();
                }

                this.OnPropertyChanged("Name");
                // NameAndID is built from Name, so bindings to it must be told to refresh as well.
                this.OnPropertyChanged("NameAndID");
            }
        }

        /// <summary>
        /// Gets or sets region id.
        /// </summary>
        public int ID {
            get {
                return this.id;
            }

            set {
                // Values above the limit return before any notification, so a binding shows the
                // old id without being told that the write was refused.
                if (value > RegionClass.MaximumClassID) {
                    return;
                }

                if (this.id != value) {
                    this.id = value;
                    this.Touch();
                }

                this.OnPropertyChanged("ID");
                // NameAndID also depends on ID, so it is raised here as well as in the Name
                // setter.
                this.OnPropertyChanged("NameAndID");
            }
        }

        /// <summary>
        /// </summary>
        public Color Color {
            get {
                return this.color;
            }

            set {
                if (this.color != value) {
                    this.color = value;
                    this.Touch();
                }

                this.OnPropertyChanged("Color");
                // Brush is derived from Color on each read, so it is reported as changed whenever
                // the colour is set.
                this.OnPropertyChanged("Brush");
            }
        }

        /// <summary>
        /// </summary>
        public Brush Brush {
            get {
                // Each read builds a new SolidColorBrush, so two reads return different instances
                // that share no state.
                return new SolidColorBrush(this.Color);
            }
        }

        /// <summary>
        /// </summary>
        public RegionClassType RegionClassType {
            get {
                return this.regionClassType;
            }

            set {
                if (this.regionClassType != value) {
                    this.regionClassType = value;
                    this.Touch();
                }

                this.OnPropertyChanged("RegionClassType");
            }
        }

        /// <summary>
        /// </summary>
        public string ImageChannelName {
            get {
                return this.imageChannelName;
            }

            // Unlike Name and ID, this setter raises PropertyChanged only when the value actually
            // changes.
            set {
                if (this.imageChannelName != value) {
                    this.imageChannelName = value;
                    this.Touch();
                    this.OnPropertyChanged("ImageChannelName");
                }
            }
        }

        /// <summary>
        /// </summary>
        public bool HasImageChannel {
            get {
                // A null name and an empty name both count as having no channel.
                if (string.IsNullOrEmpty(this.ImageChannelName)) {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// </summary>
        public SegmentSourceType SegmentSourceType {
            get {
                return this.segmentSourceType;
            }

            set {
                if (this.segmentSourceType != value) {
                    this.segmentSourceType = value;
                    this.Touch();
                }

                this.OnPropertyChanged("SegmentSourceType");
            }
        }

        /// <summary>
        /// </summary>
        public bool IgnoreRegions {
            get {
                return this.ignoreRegions;
            }

            set {
                if (this.ignoreRegions != value) {
                    this.ignoreRegions = value;
                    this.Touch();
                }

                this.OnPropertyChanged("IgnoreRegions");
            }
        }

        /// <summary>
        /// </summary>
        public bool IsSelected {
            get {
                return this.isSelected;
            }

            // Selection is UI state, so it raises PropertyChanged but never calls Touch and does
            // not affect ModificationCount.
            set {
                if (this.isSelected != value) {
                    this.isSelected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// </summary>
        public bool IsProtectedRemove {
            get {
                return this.isProtectedRemove;
            }

            set {
                // Each protection flag counts as an edit through Touch but only notifies on a real
                // change; the class itself does not enforce these flags.
                if (this.isProtectedRemove != value) {
                    this.isProtectedRemove = value;
                    this.Touch();
                    this.OnPropertyChanged("IsProtectedRemove");
                }
            }
        }

        /// <summary>
        /// </summary>
        public bool IsProtectedName {
            get {
                return this.isProtectedName;
            }

            set {
                if (this.isProtectedName != value) {
                    this.isProtectedName = value;
                    this.Touch();
                    this.OnPropertyChanged("IsProtectedName");
                }
            }
        }

        /// <summary>
        /// </summary>
        public bool IsProtectedImageChannel {
            get {
                return this.isProtectedImageChannel;
            }

            set {
                if (this.isProtectedImageChannel != value) {
                    this.isProtectedImageChannel = value;
                    this.Touch();
                    this.OnPropertyChanged("IsProtectedImageChannel");
                }
            }
        }

        /// <summary>
        /// </summary>
        public bool IsProtectedColor {
            get {
                return this.isProtectedColor;
            }

            set {
                if (this.isProtectedColor != value) {
                    this.isProtectedColor = value;
                    this.Touch();
                    this.OnPropertyChanged("IsProtectedColor");
                }
            }
        }

        /// <summary>
        /// </summary>
        public string TemplateName {
            get {
                return this.templateName;
            }

            set {
                if (this.templateName != value) {
                    this.templateName = value;
                    this.Touch();
                    this.OnPropertyChanged("TemplateName");
                }
            }
        }

        /// <summary>
        /// </summary>
        public string NameAndID {
            get {
                // Joins the name and the id with two spaces; for example, Name "Nucleus" with ID 3
                // gives "Nucleus  3", and a null name gives "  3".
                return Name + "  " + ID;
            }
        }

        /// <summary>
        /// </summary>
        public ObservableCollection<RegionClass> Parts {
            get {
                // The list is created on first read, so every caller gets the same live
                // collection; HasChildren reads the field instead to avoid creating it.
                if (this.parts == null) {
                    this.parts = new ObservableCollection<RegionClass>();
                }

                return this.parts;
            }
        }

        /// <summary>
        /// </summary>
        public bool ExistInteractiveStep {
            get {
                // Reading Parameters can add a default "Segmentation" entry, so this query may
                // create that entry as a side effect.
                foreach (var item in this.Parameters) { // Listed parameters
                    if (item.IsInteractive) {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// </summary>
        public AnalysisParameters Attributes {
            get {
                // Created lazily on first read; Copy1 copies into this instance instead of
                // replacing it.
                if (this.attributes == null) {
                    this.attributes = new AnalysisParameters();
                }

                return this.attributes;
            }
        }

        /// <summary>
        /// </summary>
        public AnalysisParametersCollection AnalysisParametersCollection {
            get {
                if (this.analysisParametersCollection == null) {
                    this.analysisParametersCollection = new AnalysisParametersCollection();
                }

                return this.analysisParametersCollection;
            }
        }

        /// <summary>
        /// </summary>
        public AnalysisParameters Parameters {
            get {
                // Any read creates the "Segmentation" entry with the name "Default" when it is
                // absent, so the entry always exists afterwards; the legacy XML path in
                // LoadFromXml1 creates it under a different name.
                if (!AnalysisParametersCollection.Contains("Segmentation")) {
                    AnalysisParametersCollection.Add(new AnalysisParameters("Segmentation", "Default"));
                }

                return this.AnalysisParametersCollection["Segmentation"];
            }
        }

        /// <summary>
        /// </summary>
        public AnalysisInteractiveParameterCollection InteractiveParameters {
            get {
                if (this.interactiveParameters == null) {
                    this.interactiveParameters = new AnalysisInteractiveParameterCollection();
                }

                return this.interactiveParameters;
            }
        }

        /// <summary>
        /// </summary>
        public SelectedFeatures Features {
            get {
                if (this.features == null) {
                    this.features = new SelectedFeatures();
                }

                return this.features;
            }
        }

        /// <summary>
        /// </summary>
        public SelectedFeatures DrawFeatures {
            get {
                if (this.drawFeatures == null) {
                    this.drawFeatures = new SelectedFeatures();
                }

                return this.drawFeatures;
            }
        }

        /// <summary>
        /// </summary>
        public string Expression {
            get {
                return this.expression;
            }
            set {
                if (this.expression != value) {
                    this.expression = value;
                    this.Touch();
                    this.OnPropertyChanged("Expression");
                }
            }
        }

        /// <summary>
        /// </summary>
        public FeatureMinMaxCollections FeatureMinMaxCollections {
            get {
                // Returns the feature ranges of the first AnalysisConditionMinMax found, skipping
                // conditions of any other type.
                if (this.Conditions.Count != 0) {
                    foreach (var itm in this.Conditions) {
                        var MinMax = itm as AnalysisConditionMinMax;
                        if (MinMax != null) {
                            return MinMax.FeatureMinMaxCollections;
                        }
                    }
                }

                // With no min/max condition present, the getter creates one and appends it to
                // Conditions, so simply reading this property adds a condition. When other
                // conditions exist, it is placed after them.
                var minMax = new AnalysisConditionMinMax("MinMax1");
                minMax.Name = "MinMax";
                this.Conditions.Add(minMax);
                if (minMax != null) {
                    return minMax.FeatureMinMaxCollections;
                }

                return null;
            }
        }

        /// <summary>
        /// </summary>
        public AnalysisConditionCollection Conditions {
            get {
                if (this.conditions == null) {
                    this.conditions = new AnalysisConditionCollection();
                }

                return this.conditions;
            }

            set {
                // The collection is replaced without Touch, and assigning null is allowed because
                // the getter recreates an empty collection on the next read.
                this.conditions = value;
                this.OnPropertyChanged("Conditions");
            }
        }

        /// <summary>
        /// </summary>
        public bool HasIntensityFeature {
            get {
                // True when either the measured features or the drawn features contain an
                // intensity feature.
                if (this.Features.HasIntensityFeature) {
                    return true;
                }

                if (this.DrawFeatures.HasIntensityFeature) {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// </summary>
        internal string ProcessingExpression {
            get {
                return this.processingExpression;
            }

            // No Touch is called here. GenerateExpressionFromFeatures appends with += and
            // GetRegionsFeaturesExpression appends to the first part's value, so the text grows
            // with each run unless it is reset first.
            set {
                this.processingExpression = value;
                this.OnPropertyChanged("ProcessingExpression");
            }
        }

        /// <summary>
        /// </summary>
        internal string ProcessingCondition {
            get {
                return this.processingCondition;
            }

            set {
                this.processingCondition = value;
                this.OnPropertyChanged("ProcessingCondition");
            }
        }

        /// <summary>
        /// </summary>
        internal IList<string> ImagesChannelNamesOfFeatures {
            get {
                // The set merges names from both feature lists and removes duplicates; for
                // example, Features naming Ch1 and Ch2 and DrawFeatures naming Ch2 yield two
                // names. Their order follows HashSet enumeration rather than list order.
                var bag = new HashSet<string>();
                var inames = this.Features.ImageChannelNames;
                var dLnames = this.DrawFeatures.ImageChannelNames;
                bag.UnionWith(inames);
                bag.UnionWith(dLnames);
                var channelNames = new List<string>();
                foreach (var name in bag) {
                    channelNames.Add(name);
                }

                return channelNames;
            }
        }

        /// <summary>
        /// </summary>
        internal IList<string> ImagesChannelNamesOfConditions {
            get {
                // The list comes straight from the condition collection and is not copied here.
                var channelNames = this.Conditions.ImageChannelNames;
                return channelNames;
            }
        }

        /// <summary>
        /// </summary>
        internal bool HasChildren {
            get {
                // Reads the backing field rather than Parts, so asking the question never creates
                // an empty list.
                if (this.parts == null) {
                    return false;
                }

                if (this.parts.Count < 1) {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// </summary>
        internal int ModificationCount {
            get {
                // The result is a sum of independent counters. It is meant to be compared with an
                // earlier reading to detect edits, not read as an absolute number. Reading it
                // creates any collection that is still missing.
                int count = 0;

                count += this.AnalysisParametersCollection.ModificationCount;
                count += this.Conditions.ModificationCount;
                count += this.InteractiveParameters.ModificationCount;
                count += this.Conditions.ModificationCount;
                count += this.Features.ModificationCount;
                count += this.DrawFeatures.ModificationCount;
                count += this.Attributes.ModificationCount;
                count += this.modificationCount;

                return count;
            }
        }

        /// <summary>
        /// </summary>
        internal FeatureVariableCollection FeatureVariables {
            get {
                if (this.featureVariables == null) {
                    this.featureVariables = new FeatureVariableCollection();
                }

                return this.featureVariables;
            }
        }

        /// <summary>
        /// </summary>
        internal MeasureStatisticCollection MeasureStatisticCollection {
            get {
                if (this.measureStatisticCollection == null) {
                    this.measureStatisticCollection = new MeasureStatisticCollection();
                }

                return this.measureStatisticCollection;
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="name">
        /// </param>
        public RegionClass this[string name] {
            get {
                // Searches only the direct parts, with ordinal string equality, and returns the
                // first match or null; use GetRegionClass to search nested classes.
                int count = this.Parts.Count;
                for (int i = 0; i < count; ++i) {
                    if (this.Parts[i].Name == name) {
                        return this.Parts[i];
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// </summary>
        public void RaiseParametersChanged() {
            // Parameters has no setter, so edits inside the parameter set must be announced
            // manually through this call.
            this.OnPropertyChanged("Parameters");
        }

        /// <summary>
        /// </summary>
        public void Clear() {
            // Empties the owned lists but keeps the name, id, colour, flags, Conditions and
            // MeasureStatisticCollection, and does not call Touch.
            this.Parts.Clear();
            this.AnalysisParametersCollection.Clear();
            this.InteractiveParameters.Clear();
            this.FeatureVariables.Clear();
            this.Features.Features.Clear();
            this.DrawFeatures.Features.Clear();
            this.Attributes.Clear();
        }

        /// <summary>
        /// </summary>
        /// <param name="featureName">
        /// </param>
        public void AddFeature(string featureName) {
            // The feature kind follows the class type through RegionClassType2AddFeatureType; no
            // channel is given, the Gray component is used and display is off.
            this.Features.AddFeature(this.RegionClassType2AddFeatureType(), featureName, string.Empty, ImageComponent.Gray, false);
        }

        /// <summary>
        /// </summary>
        /// <param name="featureName">
        /// </param>
        /// <param name="isDisplayEnabled">
        /// </param>
        public void AddFeature(string featureName, bool isDisplayEnabled) {
            this.Features.AddFeature(this.RegionClassType2AddFeatureType(), featureName, string.Empty, ImageComponent.Gray, isDisplayEnabled);
        }

        /// <summary>
        /// </summary>
        /// <param name="featureName">
        /// </param>
        /// <param name="imageChannelName">
        /// </param>
        /// <param name="imageComponent">
        /// </param>
        public void AddFeature(string featureName, string imageChannelName, ImageComponent imageComponent) {
            // The same as the basic overload, but bound to a named image channel and component.
            this.Features.AddFeature(this.RegionClassType2AddFeatureType(), featureName, imageChannelName, imageComponent, false);
        }

        /// <summary>
        /// </summary>
        /// <param name="featureName">
        /// </param>
        /// <param name="imageChannelName">
        /// </param>
        /// <param name="imageComponent">
        /// </param>
        /// <param name="isDisplayEnabled">
        /// </param>
        public void AddFeature(string featureName, string imageChannelName, ImageComponent imageComponent, bool isDisplayEnabled) {
            this.Features.AddFeature(this.RegionClassType2AddFeatureType(), featureName, imageChannelName, imageComponent, isDisplayEnabled);
        }

        /// <summary>
        /// </summary>
        /// <param name="featureName">
        /// </param>
        /// <param name="type">
        /// </param>
        /// <param name="expression">
        /// </param>
        /// <param name="returnValueType">
        /// </param>
        /// <param name="measureUnitType">
        /// </param>
        public void AddFeature(string featureName, MeasureStatisticType1 type, string expression, Type returnValueType, MeasureUnitType measureUnitType) {
            // Statistic overloads pass their expressions and unit straight through, without the
            // class-type mapping used by the channel-based overloads.
            this.Features.AddFeature(featureName, type, expression, returnValueType, measureUnitType);
        }

        /// <summary>
        /// </summary>
        /// <param name="featureName">
        /// </param>
        /// <param name="type">
        /// </param>
        /// <param name="expression0">
        /// </param>
        /// <param name="expression1">
        /// </param>
        /// <param name="returnValueType">
        /// </param>
        /// <param name="measureUnitType">
        /// </param>
        public void AddFeature(string featureName, MeasureStatisticType2 type, string expression0, string expression1, Type returnValueType, MeasureUnitType measureUnitType) {
            this.Features.AddFeature(featureName, type, expression0, expression1, returnValueType, measureUnitType);
        }

        /// <summary>
        /// </summary>
        /// <param name="featureName">
        /// </param>
        /// <param name="type">
        /// </param>
        /// <param name="expression0">
        /// </param>
        /// <param name="expression1">
        /// </param>
        /// <param name="expression2">
        /// </param>
        /// <param name="returnValueType">
        /// </param>
        /// <param name="measureUnitType">
        /// </param>
        public void AddFeature(string featureName, MeasureStatisticType3 type, string expression0, string expression1, string expression2, Type returnValueType, MeasureUnitType measureUnitType) {
            this.Features.AddFeature(featureName, type, expression0, expression1, expression2, returnValueType, measureUnitType);
        }

        /// <summary>
        /// </summary>
        /// <param name="featureName">
        /// </param>
        /// <param name="expression">
        /// </param>
        public void AddFeature(string featureName, string expression) {
            // A feature with only an expression is declared as returning string with no unit.
            this.Features.AddFeature(featureName, expression, typeof(string), MeasureUnitType.None, false);
        }

        /// <summary>
        /// </summary>
        /// <param name="featureName">
        /// </param>
        /// <param name="expression">
        /// </param>
        /// <param name="isDisplayEnabled">
        /// </param>
        public void AddFeature(string featureName, string expression, bool isDisplayEnabled) {
            this.Features.AddFeature(featureName, expression, typeof(string), MeasureUnitType.None, isDisplayEnabled);
        }

        /// <summary>
        /// </summary>
        /// <param name="featureName">
        /// </param>
        /// <param name="expression">
        /// </param>
        /// <param name="returnValueType">
        /// </param>
        /// <param name="measureUnitType">
        /// </param>
        public void AddFeature(string featureName, string expression, Type returnValueType, MeasureUnitType measureUnitType) {
            this.Features.AddFeature(featureName, expression, returnValueType, measureUnitType, false);
        }

        /// <summary>
        /// </summary>
        /// <param name="featureName">
        /// </param>
        /// <param name="expression">
        /// </param>
        /// <param name="returnValueType">
        /// </param>
        /// <param name="measureUnitType">
        /// </param>
        /// <param name="isDisplayEnabled">
        /// </param>
        public void AddFeature(string featureName, string expression, Type returnValueType, MeasureUnitType measureUnitType, bool isDisplayEnabled) {
            this.Features.AddFeature(featureName, expression, returnValueType, measureUnitType, isDisplayEnabled);
        }

        /// <summary>
        /// </summary>
        /// <param name="featureName">
        /// </param>
        /// <param name="expression">
        /// </param>
        /// <param name="returnValueType">
        /// </param>
        /// <param name="measureUnitText">
        /// </param>
        public void AddFeature(string featureName, string expression, Type returnValueType, string measureUnitText) {
            // The unit is given as free text here instead of as a MeasureUnitType value.
            this.Features.AddFeature(featureName, expression, returnValueType, measureUnitText, false);
        }

        /// <summary>
        /// </summary>
        /// <param name="featureName">
        /// </param>
        /// <param name="expression">
        /// </param>
        /// <param name="returnValueType">
        /// </param>
        /// <param name="measureUnitText">
        /// </param>
        /// <param name="isDisplayEnabled">
        /// </param>
        public void AddFeature(string featureName, string expression, Type returnValueType, string measureUnitText, bool isDisplayEnabled) {
            this.Features.AddFeature(featureName, expression, returnValueType, measureUnitText, isDisplayEnabled);
        }

        /// <summary>
        /// </summary>
        /// <param name="featureName">
        /// </param>
        public void AddDrawFeature(string featureName) {
            // Draw features always use AddFeatureType.DrawRegion, whatever the class type.
            this.DrawFeatures.AddFeature(AddFeatureType.DrawRegion, featureName);
        }

        /// <summary>
        /// </summary>
        /// <param name="featureName">
        /// </param>
        /// <param name="expression">
        /// </param>
        public void AddDrawFeature(string featureName, string expression) {
            this.DrawFeatures.AddFeature(featureName, expression);
        }

        /// <summary>
        /// </summary>
        /// <param name="featureName">
        /// </param>
        public void RemoveFeature(string featureName) {
            // Removes by feature name from the measured list only; draw features are removed
            // through RemoveDrawFeature.
            this.Features.Features.Remove(featureName);
        }

        /// <summary>
        /// </summary>
        /// <param name="featureName">
        /// </param>
        public void RemoveDrawFeature(string featureName) {
            this.DrawFeatures.Features.Remove(featureName);
        }
        
        /// <summary>
        /// </summary>
        /// <param name="featureName">
        /// </param>
        /// <param name="isProtected">
        /// </param>
        public void SetFeatureAsProtected(string featureName, bool isProtected) {
            // An unknown feature name is ignored silently.
            var feature = this.Features.FindFeature(featureName);
            if (feature != null) {
                feature.IsProtected = isProtected;
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="featureName">
        /// </param>
        /// <param name="isProtected">
        /// </param>
        public void SetDrawFeatureAsProtected(string featureName, bool isProtected) {
            var feature = this.DrawFeatures.FindFeature(featureName);
            if (feature != null) {
                feature.IsProtected = isProtected;
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="type">
        /// </param>
        /// <param name="index">
        /// </param>
        public void RemoveParameter(RegionClassParameterType type, int index) {
            // Only the upper end of the index is checked, so an index at or beyond Count does
            // nothing. Any other parameter type is ignored. The listed branch reads Parameters and
            // may create the "Segmentation" entry.
            if (type == RegionClassParameterType.ListedSegmentation) {
                if (index < this.Parameters.Count) {
                    this.Parameters.RemoveAt(index);
                }
            } else if (type == RegionClassParameterType.InteractiveSegmentation) {
                if (index < this.InteractiveParameters.Count) {
                    this.InteractiveParameters.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="type">
        /// </param>
        /// <param name="index">
        /// </param>
        /// <param name="isInteractive">
        /// </param>
        public void SetParameter(RegionClassParameterType type, int index, bool isInteractive) {
            // Follows the same index and type rules as RemoveParameter, but changes the
            // IsInteractive flag instead of removing the entry.
            if (type == RegionClassParameterType.ListedSegmentation) {
                if (index < this.Parameters.Count) {
                    this.Parameters[index].IsInteractive = isInteractive;
                }
            } else if (type == RegionClassParameterType.InteractiveSegmentation) {
                if (index < this.InteractiveParameters.Count) {
                    this.InteractiveParameters[index].IsInteractive = isInteractive;
                }
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="name">
        /// </param>
        public void SetConditionModule(string name) {
            // Conditions are cleared before the search, so an unknown key leaves the class with no
            // conditions at all.
            this.Conditions.Clear();

            // Scans the types carrying AnalysisConditionAttribute for the one whose Key matches.
            // The first match ends the loop even when its instance is not an
            // AnalysisConditionBase, and in that case nothing is added.
            var analysisConditionInformations = AssemblyAttributeReflector.Instance.GetTypesForAttribute(typeof(AnalysisConditionAttribute));
            var items = analysisConditionInformations.Values;
            foreach (var ii in items) {
                var att = ii.Attribute as AnalysisConditionAttribute;
                if (name == att.Key) {
                    var instance = ii.CreateInstance() as AnalysisConditionBase;
                    if (instance != null) {
                        // The new condition is always named "Condition1", because the collection
                        // held nothing before this point.
                        instance.Name = "Condition1";
                        this.Conditions.Add(instance);
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="allRegionClasses">
        /// </param>
        /// <param name="topDown">
        /// </param>
        /// <returns>
        /// </returns>
        public IList<RegionClass> GetRegionClassList(bool allRegionClasses = true, bool topDown = true) {
            // With the defaults, the list holds this class and every nested class, each parent
            // before its children.
            return GetRegionClassList(this, allRegionClasses, topDown);
        }

        /// <summary>
        /// </summary>
        /// <param name="src">
        /// </param>
        public void Copy(RegionClass src) {
            // Scalars and owned collections are copied first, then each part is rebuilt as a new
            // RegionClass and copied recursively, so the two trees share no RegionClass instances.
            // Passing this instance as src empties its parts, because the loop then reads a list
            // that was just cleared.
            this.Copy1(src);
            this.Parts.Clear();
            foreach (var regionClass in src.Parts) {
                var newItem = new RegionClass();
                newItem.Copy(regionClass);
                this.Parts.Add(newItem);
            }
        }

        /// <summary>
        /// </summary>
        /// <returns>
        /// </returns>
        public object Clone() {
            // Copy does not carry over PropertyChanged handlers or the storage of unknown XML
            // elements, so the clone has neither.
            var newItem = new RegionClass();
            newItem.Copy(this);
            return newItem;
        }

        /// <summary>
        /// </summary>
        /// <param name="rc">
        /// </param>
        /// <returns>
        /// </returns>
        internal static bool GetIsRegionClassPair(RegionClass rc) {
            // True only for a Collection whose first part is a Single with no parts of its own.
            // Any parts after the first are not checked; for example, Collection [Single,
            // Collection] still returns true.
            if (rc.RegionClassType != RegionClassType.Collection) {
                return false;
            }

            if (rc.Parts.Count < 1) {
                return false;
            }

            rc = rc.Parts[0];

            if (rc.RegionClassType != RegionClassType.Single) {
                return false;
            }

            if (rc.Parts.Count != 0) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// </summary>
        /// <param name="rc">
        /// </param>
        /// <param name="itemFunc">
        /// </param>
        /// <returns>
        /// </returns>
        internal static RegionClass Walk(RegionClass rc, Func<RegionClass, bool> itemFunc) {
            if (rc == null) {
                return null;
            }

            // Depth-first search using a stack. Children are pushed in list order, so the last
            // child is visited first; for a root with parts A and B, the order is root, B and its
            // subtree, then A.
            var workItems = new Stack<RegionClass>();
            workItems.Push(rc);

            while (workItems.Count != 0) {
                var item = workItems.Pop();
                // The first item for which the predicate is true is returned, including rc itself,
                // and null is returned when nothing matches.
                if (itemFunc.Invoke(item)) {
                    return item;
                }

                foreach (var regionClass in item.Parts) {
                    workItems.Push(regionClass);
                }
            }

            return null;
        }

        /// <summary>
        /// </summary>
        /// <param name="rc">
        /// </param>
        /// <param name="itemFunc">
        /// </param>
        /// <returns>
        /// </returns>
        internal static RegionClass WalkParent(RegionClass rc, Func<RegionClass, bool> itemFunc) {
            // Breadth-first search that returns the parent of the first matching descendant. The
            // root itself is never tested, so a match only at the root returns null.
            var workItems = new Queue<RegionClass>();
            workItems.Enqueue(rc);

            while (workItems.Count != 0) {
                var parent = workItems.Dequeue();
                foreach (var item in parent.Parts) {
                    // Each child is queued before it is tested, so its own children are visited
                    // later if it does not match.
                    workItems.Enqueue(item);
                    if (itemFunc.Invoke(item)) {
                        return parent;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// </summary>
        /// <param name="rc">
        /// </param>
        /// <param name="name">
        /// </param>
        /// <returns>
        /// </returns>
        internal static RegionClass GetRegionClass(RegionClass rc, string name) {
            // The search includes rc itself and uses Walk's order, so when names repeat, the later
            // sibling's subtree is found first.
            return RegionClass.Walk(rc, item => {
                if (item.Name == name) {
                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// </summary>
        /// <param name="rc">
        /// </param>
        /// <param name="id">
        /// </param>
        /// <returns>
        /// </returns>
        internal static RegionClass GetRegionClass(RegionClass rc, int id) {
            // Searches by id in Walk's order; ids are not required to be unique, so the first hit
            // wins.
            return RegionClass.Walk(rc, item => {
                if (item.ID == id) {
                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// </summary>
        /// <param name="rc">
        /// </param>
        /// <param name="color">
        /// </param>
        /// <returns>
        /// </returns>
        internal static RegionClass GetRegionClass(RegionClass rc, Color color) {
            // Colours must match exactly on all four channels, alpha included.
            return RegionClass.Walk(rc, item => {
                if (item.Color == color) {
                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Generates and overwrites the condition expression.
        /// </summary>
        internal void GenerateExpressionFromCondition() {
            // Only the first condition is used: its teach-mode expression replaces
            // ProcessingCondition and the loop exits at once. With no conditions, the old value is
            // kept.
            foreach (var condition in this.Conditions) {
                this.ProcessingCondition = condition.GenerateExpression(this.ID, ConditionMode.Teach);
                return;
            }
        }

        /// <summary>
        /// </summary>
        internal void GenerateExpressionFromFeatures() {
            // The result is appended to ProcessingExpression instead of replacing it. A class type
            // other than Collection or Single appends an empty string.
            var expression = string.Empty;
            switch (this.RegionClassType) {
                case RegionClassType.Collection:
                    expression = this.GetRegionsFeaturesExpression();
                    break;
                case RegionClassType.Single:
                    expression = this.GetRegionFeaturesExpression();
                    break;
            }

            this.ProcessingExpression += expression;
        }

        /// <summary>
        /// </summary>
        /// <param name="name">
        /// </param>
        protected void OnPropertyChanged(string name) {
            // Any listener on PropertyChanged is called synchronously on the thread that ran the
            // setter.
            if (this.PropertyChanged != null) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="regionClass">
        /// </param>
        /// <param name="allRegionClasses">
        /// </param>
        /// <param name="topDown">
        /// </param>
        /// <returns>
        /// </returns>
        private static IList<RegionClass> GetRegionClassList(RegionClass regionClass, bool allRegionClasses, bool topDown) {
            // The top-down list includes the given class, but the bottom-up list starts from its
            // parts and so leaves it out. For example, Collection R with Single S holding Single T
            // gives R, S, T top-down and T, S bottom-up; with allRegionClasses false, R is dropped
            // from the first.
            var list = new Collection<RegionClass>();
            if (topDown) {
                GenerateRegionClassListTopDown(list, regionClass, allRegionClasses);
            } else {
                foreach (var rc in regionClass.Parts) {
                    GenerateRegionClassListBottomUp(list, rc, allRegionClasses);
                }
            }

            return list;
        }

        /// <summary>
        /// </summary>
        /// <param name="list">
        /// </param>
        /// <param name="rc">
        /// </param>
        /// <param name="allRegionClasses">
        /// </param>
        private static void GenerateRegionClassListTopDown(Collection<RegionClass> list, RegionClass rc, bool allRegionClasses) {
            if (rc == null) {
                return;
            }

            // Pre-order: a class is listed before its children, and when allRegionClasses is false
            // only Single classes are kept, although Collection classes are still descended into.
            if (allRegionClasses || rc.RegionClassType == RegionClassType.Single) {
                list.Add(rc);
            }

            foreach (var child in rc.Parts) {
                GenerateRegionClassListTopDown(list, child, allRegionClasses);
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="list">
        /// </param>
        /// <param name="rc">
        /// </param>
        /// <param name="allRegionClasses">
        /// </param>
        private static void GenerateRegionClassListBottomUp(Collection<RegionClass> list, RegionClass rc, bool allRegionClasses) {
            if (rc == null) {
                return;
            }

            // Post-order: children are listed before their parent, so nested classes come out
            // first.
            foreach (var child in rc.Parts) {
                GenerateRegionClassListBottomUp(list, child, allRegionClasses);
            }

            if (allRegionClasses || rc.RegionClassType == RegionClassType.Single) {
                list.Add(rc);
            }
        }

        /// <summary>
        /// </summary>
        /// <returns>
        /// </returns>
        private AddFeatureType RegionClassType2AddFeatureType() {
            var regionClassType = this.RegionClassType;
            // Collection classes add features of kind Regions; every other class type adds
            // features of kind Region.
            switch (regionClassType) {
                case RegionClassType.Collection:
                    return AddFeatureType.Regions;
                default:
                    return AddFeatureType.Region;
            }
        }

        /// <summary>
        /// </summary>
        /// <returns>
        /// </returns>
        private string GetDebugText() {
            // Used by the DebuggerDisplay attribute on the class to label instances in the
            // debugger.
            return string.Format("RegionClass: {0}", this.Name);
        }

        /// <summary>
        /// </summary>
        /// <returns>
        /// </returns>
        private string GetRegionFeaturesExpression() {
            // Builds script lines for a Single class, each ending in CRLF. The order is: the user
            // Expression, then feature writes, then shape writes.
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(this.Expression)) {
                sb.AppendFormat("{0}\r\n", this.Expression);
            }

            // Feature writes use the feature's position in the list as their index, so skipped
            // features leave gaps. For example, features 0 and 2 having expressions gives Write(0,
            // …) and Write(2, …). The full name is written, not the expression.
            for (int i = 0; i < this.Features.Features.Count; i++) {
                var item = this.Features.Features[i];
                if (item == null || item.Expression == null || item.Expression.Length <= 0) {
                    continue;
                }

                var feature = item.GetFullName();
                sb.AppendFormat("FeatureWriter.Write({0}, {1});\r\n", i, feature);
            }

            // count numbers the shape writes without gaps. coutput makes sure the
            // Feature.FirstPoint() write is added at most once, just before the first shape that
            // is not itself a Feature.Draw call.
            var coutput = false;
            var count = 0;
            for (int i = 0; i < DrawFeatures.Features.Count; i++) {
                var item = DrawFeatures.Features[i];
                if (item == null || item.Expression == null || item.Expression.Length <= 0) {
                    continue;
                }

                // Shapes whose expression starts with "Feature.Draw" are written first, in their
                // own pass, so they always take the lowest shape indexes.
                if (item.Expression.StartsWith("Feature.Draw")) {
                    sb.AppendFormat("ShapeWriter.Write({0}, {1});\r\n", count++, item.Expression);
                }
            }

            for (int i = 0; i < DrawFeatures.Features.Count; i++) {
                var item = DrawFeatures.Features[i];
                if (item == null || item.Expression == null || item.Expression.Length <= 0) {
                    continue;
                }

                // The other draw features come next, and the first of them is preceded by the
                // single FirstPoint write.
                if (!item.Expression.StartsWith("Feature.Draw")) {
                    if (!coutput) {
                        sb.AppendFormat("ShapeWriter.Write({0}, Feature.FirstPoint());\r\n", count++);
                        coutput = true;
                    }

                    sb.AppendFormat("ShapeWriter.Write({0}, {1});\r\n", count++, item.Expression);
                }
            }

            // Display-enabled measured features are written as shapes last, by full name. For
            // example, one Draw shape, one other draw feature and one displayed feature give shape
            // indexes 0, then FirstPoint at 1, then 2 and 3.
            for (int i = 0; i < Features.Features.Count; i++) {
                var item = Features.Features[i];
                if (item == null || item.Expression == null || item.Expression.Length <= 0) {
                    continue;
                }

                if (item.IsDisplayEnabled) {
                    if (!coutput) {
                        sb.AppendFormat("ShapeWriter.Write({0}, Feature.FirstPoint());\r\n", count++);
                        coutput = true;
                    }

                    var feature = item.GetFullName();
                    sb.AppendFormat("ShapeWriter.Write({0}, {1});\r\n", count++, feature);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// </summary>
        /// <returns>
        /// </returns>
        private string GetRegionsFeaturesExpression() {
            // The first part, if there is one, is the class that receives the Accumulate lines
            // appended below.
            RegionClass parent = null;
            if (Parts.Count >= 1) {
                parent = Parts[0];
            }

            var sb = new StringBuilder();
            var shapeSb = new StringBuilder();

            // The statistic list is rebuilt on each run, so each offset below equals the position
            // of the statistic added in the same pass.
            MeasureStatisticCollection.Clear();
            // Starts from the first part's IgnoreRegions flag, which the loop below can override.
            bool ignoreRegions = false;
            if (Parts.Count > 0) {
                var child = Parts[0];
                if (child.IgnoreRegions) {
                    ignoreRegions = true;
                }
            }

            for (int i = 0; i < Features.Features.Count; i++) {
                var item = Features.Features[i];
                var measureStatisticType = item.MeasureStatisticType;
                // Any region-group feature that does need regions turns the ignore mode off for
                // the whole class.
                if (item.Group == FeatureGroup.RegionsMeasurements && !item.NeedNoRegions) {
                    ignoreRegions = false;
                }
            }

            var offset = 0;
            var draw = 0;
            for (int i = 0; i < Features.Features.Count; i++) {
                var item = Features.Features[i];
                
                // In ignore mode, features that need no regions are computed directly. RegionsArea
                // takes no argument; others get "$Channel$" joined to their channel name, so
                // feature X on channel Ch1 becomes Feature.X("$Channel$Ch1").
                if (ignoreRegions && item.NeedNoRegions) {
                    var expression = string.Empty;

                    switch (item.Name) {
                    case "RegionsArea":
                        expression = string.Format("Feature.{0}()", item.Name);
                        break;
                    default:
                        expression = string.Format("Feature.{0}(\"{1}{2}\")", item.Name, "$Channel$", item.ImageChannelName);
                        break;
                    }

                    // The feature index is the list position i, the same scheme
                    // GetRegionFeaturesExpression uses.
                    sb.AppendFormat("FeatureWriter.Write({0}, {1});\r\n", i, expression); // 入力

                    if (item.IsDisplayEnabled) {
                        shapeSb.AppendFormat("ShapeWriter.Write({0}, {1});\r\n", draw++, expression);
                    }
                } else {
                    var measureStatisticType = item.MeasureStatisticType;

                    switch (measureStatisticType) {
                    // Point statistics are written from their expression as they stand, without an
                    // entry in MeasureStatisticCollection.
                    case MeasureStatisticType.Point: {
                        sb.AppendFormat("FeatureWriter.Write({0}, {1});\r\n", i, item.Expression); // 入力
                        if (item.IsDisplayEnabled) {
                            shapeSb.AppendFormat("ShapeWriter.Write({0}, {1});\r\n", draw++, item.Expression);
                        }

                        break;
                    }
                    default: {
                        if (!string.IsNullOrEmpty(item.Expression)) { // Like an instance.Area
                            var imageName = string.Empty;
                            if (!string.IsNullOrEmpty(item.ImageChannelName)) {
                                // A Gray component adds no component suffix to the image name.
                                imageName = MeasurementFeatureInfo.GetImageName(item.ImageChannelName, item.ImageComponent == "Gray" ? string.Empty : item.ImageComponent);
                            }

                            // The placeholder is replaced inside the stored feature expression
                            // itself, so later runs find nothing left to replace.
                            item.Expression = item.Expression.Replace("ReplaceChannelNameReplace", imageName);
                            MeasureStatisticCollection.Add(measureStatisticType);

                            // offset points at the statistic just added. For example, features
                            // [Point, Mean, Sum] use offsets 0 and 1 for Mean and Sum, while their
                            // feature indexes stay 1 and 2.
                            sb.AppendFormat("FeatureWriter.Write({0}, regionInstance.MeasureStatisticCollection[{1}].GetValue({2}));\r\n", i, offset, item.FeaturesResult);
                            if (item.IsDisplayEnabled) {
                                shapeSb.AppendFormat("ShapeWriter.Write({0}, regionInstance.MeasureStatisticCollection[{1}].GetValue({2}));\r\n", draw++, offset, item.FeaturesResult);
                            }

                            if (parent != null) {
                                var measureStatisticType2 = item.MeasureStatisticType;
                                // The first part's script gets an Accumulate line for the same
                                // offset, which feeds values into the statistic that this class
                                // later reads with GetValue.
                                var parentExpression = string.Format("regionInstanceParent.MeasureStatisticCollection[{0}].Accumulate({1});\r\n", offset, item.Expression);
                                parent.ProcessingExpression += parentExpression;
                            }

                            // Only features that added a statistic advance offset; those without
                            // an expression are skipped completely.
                            offset++;
                        }

                        break;
                    }
                    }
                }
            }

            // All shape writes are placed after all feature writes, whatever order the features
            // had in the list.
            sb.Append(shapeSb);
            return sb.ToString();
        }

        /// <summary>
        /// </summary>
        /// <param name="src">
        /// </param>
        private void Copy1(RegionClass src) {
            // Copies through the public setters, so each value that changes calls Touch and
            // notifies. The id still passes the MaximumClassID check.
            this.Name = src.Name;
            this.ImageChannelName = src.ImageChannelName;
            this.ID = src.ID;
            this.Color = src.Color;
            
            // The generated scripts are copied too, so a copy can run without regenerating them.
            this.ProcessingCondition = src.ProcessingCondition;

            this.IsProtectedRemove = src.IsProtectedRemove;
            this.IsProtectedName = src.IsProtectedName;
            this.IsProtectedImageChannel = src.IsProtectedImageChannel;
            this.IsProtectedColor = src.IsProtectedColor;

            this.TemplateName = src.TemplateName;

            this.Expression = src.Expression;
            this.ProcessingExpression = src.ProcessingExpression;
            
            // The owned collections are copied into this instance's existing objects.
            // FeatureVariables, MeasureStatisticCollection, the modification counter and the
            // stored unknown elements are not copied.
            this.Attributes.Copy(src.Attributes);
            this.AnalysisParametersCollection.Copy(src.AnalysisParametersCollection);
            this.Conditions.Copy(src.Conditions);
            this.InteractiveParameters.Copy(src.InteractiveParameters);
            
            this.Features.Copy(src.Features);
            this.DrawFeatures.Copy(src.DrawFeatures);
            
            this.RegionClassType = src.RegionClassType;
            // Selection state is copied, unlike in a save and load round trip, which never stores
            // it.
            this.IsSelected = src.IsSelected;
            this.SegmentSourceType = src.SegmentSourceType;

            this.IgnoreRegions = src.IgnoreRegions;
        }

        /// <summary>
        /// </summary>
        private void Touch() {
            // Only increments the counter; it raises no event, and no code here ever lowers it.
            this.modificationCount++;
        }

        /// <summary>
        /// Loads data from the xml file.
        /// </summary>
        /// <param name="st">
        /// </param>
        public void LoadFromXml(IXStorage st) {
            // Public entry point for loading; the work is done in LoadFromXml1.
            LoadFromXml1(st);
        }

        /// <summary>
        /// Saves data to the xml file.
        /// </summary>
        /// <param name="st">
        /// </param>
        public void SaveToXml(IXStorage st) {
            // Public entry point for saving; the work is done in SaveToXml1.
            SaveToXml1(st);
        }

        /// <summary>
        /// </summary>
        /// <param name="st">
        /// </param>
        private void LoadFromXml1(IXStorage st) {
            // The lists are emptied first, so loading into a used instance replaces its contents
            // rather than appending to them. Attributes, FeatureVariables and the stored unknown
            // elements are not cleared.
            this.AnalysisParametersCollection.Clear();
            this.InteractiveParameters.Clear();
            this.Conditions.Clear();
            this.Features.Features.Clear();
            this.DrawFeatures.Features.Clear();
            this.Parts.Clear();

            // Name and id come from attributes, with defaults of empty and 0, and the id still
            // passes the MaximumClassID check.
            this.Name = st.GetAttributeValue("Name", string.Empty);
            this.ID = st.GetAttributeValue("Id", 0);
            // Defaults are set before the element scan, so any element that is absent ends up with
            // its default: red, Single, flags false. SegmentSourceType and TemplateName are not
            // reset and keep their prior values when their elements are absent.
            this.Color = Colors.Red;
            this.RegionClassType = RegionClassType.Single;
            this.IsProtectedRemove = false;
            this.IsProtectedName = false;
            this.IsProtectedImageChannel = false;
            this.IsProtectedColor = false;
            this.IgnoreRegions = false;
            this.ImageChannelName = st.GetElementValue("ChannelName", string.Empty);

            foreach (var item in st.GetElements(null)) {
                switch (item.Name) {
                case "Color":
                    // An unparsable colour string falls back to red.
                    this.Color = PropertyConverter.GetColorFromString(item.Value, Colors.Red);
                    break;
                case "ChannelName":
                    this.ImageChannelName = st.GetElementValue("ChannelName", string.Empty);
                    break;
                case "Type":
                    this.RegionClassType = XStorageExtensions.GetConvertedElementValue(st, "Type", RegionClassType.Single);
                    break;
                case "IsProtectedRemove":
                    this.IsProtectedRemove = st.GetElementValue("IsProtectedRemove", false);
                    break;
                case "IsProtectedName":
                    this.IsProtectedName = st.GetElementValue("IsProtectedName", false);
                    break;
                case "IsProtectedImageChannel":
                    this.IsProtectedImageChannel = st.GetElementValue("IsProtectedImageChannel", false);
                    break;
                case "IsProtectedColor":
                    this.IsProtectedColor = st.GetElementValue("IsProtectedColor", false);
                    break;
                case "TemplateName":
                    this.TemplateName = st.GetElementValue("TemplateName", string.Empty);
                    break;
                case "SegmentSourceType":
                    this.SegmentSourceType = XStorageExtensions.GetConvertedElementValue(st, "SegmentSourceType", SegmentSourceType.ImageChannel);
                    break;
                case "IgnoreRegions":
                    this.IgnoreRegions = st.GetElementValue("IgnoreRegions", false);
                    break;
                case "Parameters":
                    // The older single "Parameters" element is read only when no
                    // "ParametersCollection" element exists. When both exist, the collection case
                    // alone supplies the data.
                    var existsParameters = st.GetElement("Parameters") != null;
                    var existsParametersCollection = st.GetElement("ParametersCollection") != null;
                    if (existsParameters && !existsParametersCollection) {
                        if (!this.AnalysisParametersCollection.Contains("Segmentation")) {
                            var item2 = new AnalysisParameters("Segmentation", "SegmenterClassBuiltinDefault");
                            this.AnalysisParametersCollection.Add(item2);
                        }

                        var segmentation = this.AnalysisParametersCollection["Segmentation"];
                        // The loaded data may overwrite the key and name, so both are reset
                        // afterwards to keep the entry findable under "Segmentation".
                        st.LoadElementData("Parameters", segmentation);
                        segmentation.Key = "Segmentation";
                        segmentation.Name = "SegmenterClassBuiltinDefault";
                    }

                    break;
                case "ParametersCollection":
                    st.LoadElementData("ParametersCollection", this.AnalysisParametersCollection);
                    break;
                case "InteractiveParameters":
                    st.LoadElementData("InteractiveParameters", this.InteractiveParameters);
                    break;
                case "Conditions":
                    st.LoadElementData("Conditions", this.Conditions);
                    break;
                case "Features":
                    this.LoadToXmlFeatures(st, "Features", this.Features);
                    break;
                case "DrawFeatures":
                    this.LoadToXmlFeatures(st, "DrawFeatures", this.DrawFeatures);
                    break;
                case "Expression":
                    this.Expression = st.GetElementValue("Expression", string.Empty);
                    break;
                // Each nested RegionClass element is loaded recursively into a new instance and
                // appended to Parts in document order.
                case "RegionClass":
                    var regionClass = new RegionClass();
                    regionClass.LoadFromXml(item);
                    this.Parts.Add(regionClass);
                    break;
                default:
                    // Keep unknown elements so that they are written back on save.
                    this.storage.SetElement(item);
                    break;
                }
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="st">
        /// </param>
        private void SaveToXml1(IXStorage st) {
            // Existing nodes are removed first, so the target holds only what this call writes.
            st.RemoveNodes();

            st.SetAttributeValue("Name", this.Name);
            // The id is written as a string attribute, matching the "Id" attribute that the loader
            // reads.
            st.SetAttributeValue("Id", this.ID.ToString());

            st.SetConvertedElementValue("Type", this.RegionClassType);

            // Values equal to the loader's defaults are left out; the loader then restores them
            // from its defaults. Color is always written.
            if (!string.IsNullOrEmpty(this.ImageChannelName)) {
                st.SetElementValue("ChannelName", this.ImageChannelName);
            }

            st.SetElementValue("Color", PropertyConverter.GetInvariantStringFromColor(this.Color));

            if (this.IsProtectedRemove) {
                st.SetElementValue("IsProtectedRemove", this.IsProtectedRemove);
            }

            if (this.IsProtectedName) {
                st.SetElementValue("IsProtectedName", this.IsProtectedName);
            }

            if (this.IsProtectedImageChannel) {
                st.SetElementValue("IsProtectedImageChannel", this.IsProtectedImageChannel);
            }

            if (this.IsProtectedColor) {
                st.SetElementValue("IsProtectedColor", this.IsProtectedColor);
            }

            if (!string.IsNullOrEmpty(this.TemplateName)) {
                st.SetElementValue("TemplateName", this.TemplateName);
            }

            // ImageChannel is the loader's default source type, so it is omitted.
            if (this.SegmentSourceType != SegmentSourceType.ImageChannel) {
                st.SetConvertedElementValue("SegmentSourceType", this.SegmentSourceType);
            }

            if (this.IgnoreRegions) {
                st.SetElementValue("IgnoreRegions", this.IgnoreRegions);
            }

            if (this.AnalysisParametersCollection.Count != 0) {
                // Parameters are always saved in the collection form; the single "Parameters" form
                // is only ever read.
                st.SaveAddElementData("ParametersCollection", this.AnalysisParametersCollection);
            }

            if (this.InteractiveParameters.Count != 0) {
                st.SaveAddElementData("InteractiveParameters", this.InteractiveParameters);
            }

            // Conditions are written only when at least one exists.
            if (this.Conditions.Count != 0) {
                var item = this.Conditions[0] as AnalysisConditionMinMax;
                if (item != null) {
                    st.SaveAddElementData("Conditions", this.Conditions);
                } else {
                    st.SaveAddElementData("Conditions", this.Conditions);
                }
            }

            if (!string.IsNullOrEmpty(this.Expression)) {
                st.SetElementValue("Expression", this.Expression);
            }

            // Each feature list is written only when it is non-empty; SaveToXmlFeatures checks
            // this again.
            var saveFeatures = this.Features.Features.Count != 0;
            if (saveFeatures) {
                this.SaveToXmlFeatures(st, "Features", this.Features);
            }

            var saveDrawFeatures = this.DrawFeatures.Features.Count != 0;
            if (saveDrawFeatures) {
                this.SaveToXmlFeatures(st, "DrawFeatures", this.DrawFeatures);
            }

            // Elements kept by the loader's default case are written back after the known elements
            // and before the nested classes.
            foreach (var item in this.storage.GetElements(null)) {
                st.SetElement(item);
            }

            // Each part is added as a RegionClass element, which LoadFromXml1 reads back into
            // Parts.
            foreach (var item in this.Parts) {
                st.SaveAddElementData("RegionClass", item);
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="st">
        /// </param>
        /// <param name="featuresName">
        /// </param>
        /// <param name="features">
        /// </param>
        private void LoadToXmlFeatures(IXStorage st, string featuresName, SelectedFeatures features) {
            // The list is cleared first, so a missing or malformed section leaves it empty.
            features.Features.Clear();

            // Loading needs the first featuresName element and, inside it, a "Features" element.
            // The outer element is what gets passed on.
            var featuresItems = st.GetElements(featuresName);
            if (featuresItems == null || featuresItems.Length < 1) {
                return;
            }

            var featureItems = featuresItems[0].GetElements("Features");
            if (featureItems == null || featureItems.Length < 1) {
                return;
            }

            features.LoadFromXmlFeatures(featuresItems[0]);
        }

        /// <summary>
        /// </summary>
        /// <param name="st">
        /// </param>
        /// <param name="featuresName">
        /// </param>
        /// <param name="features">
        /// </param>
        private void SaveToXmlFeatures(IXStorage st, string featuresName, SelectedFeatures features) {
            // Writes an outer featuresName element holding an inner "Features" element, the same
            // nesting LoadToXmlFeatures expects. An empty list, or a null result from either
            // AddElement call, writes nothing further.
            if (features.Features.Count <= 0) {
                return;
            }

            var set = st.AddElement(featuresName);
            if (set == null) {
                return;
            }

            var item = set.AddElement("Features");
            if (item == null) {
                return;
            }

            // The outer element is passed to the feature list, mirroring the loader, which also
            // passes the outer element.
            features.SaveToXmlFeatures(set);
        }
    }
}
