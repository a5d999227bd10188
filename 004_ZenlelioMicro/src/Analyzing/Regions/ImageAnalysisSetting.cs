/*
 * Keeps an image-analysis setup as an editable document: an active tree of region classes hung
 * under a fixed RootParent/Root pair, a second template tree of the same shape, and options for
 * tiling, display size, frame and feature sources. Lookups and edits start at Root, and the
 * IsActiveTemplate switch changes which tree Root points to, so every lookup and edit follows that
 * switch. Setters and child objects each count their edits; ModificationCount sums them and
 * LoadFromXml stores the sum in LastModificationCount as the unmodified state. New classes take
 * IDs from a free-ID generator over the IDs already in the tree. LoadFromXml and SaveToXml map the
 * state to XML elements and keep unknown elements in a side storage so they are written back,
 * while OpenCore and SaveCore hand whole files to the base class's XML file load and save.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;

using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Windows.Media;

using Zenlelio.Micro;
using Zenlelio.Micro.Analyzing.Processing;
using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.Analyzing.Expression;
using Zenlelio.Micro.Document;
using CyriTix;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Regions
{
    /// <summary>
    /// Defines an setting class
    /// </summary>
    [DebuggerDisplay("{GetDebugText()}")]
    public class ImageAnalysisSetting : DocumentBase, IXPersistable, IAnalysisSetting
{
    /// <summary>
    /// Compared with the Version element read from a file: a lower file version gets the
    /// interactive-parameter upgrade on load, and SaveToXml always writes this value.
    /// </summary>
    public const double SettingVersion = 1.1;
    public const string FrameDefault = "AnalysisFrameDefault";
    public const string FeaturesDefault = "AnalysisFeaturesDefault";
    public const string ClassSelectSourceDefault = "ClassSelectSourceDefault";
    public const string ClassSelectSourceEmpty = "ClassSelectSourceEmpty";
    public const string ClassDefault = "AnalysisClassDefault";
    public const string ChannelDefault = "AnalysisChannelDefault";
    public const string TilingDefault = "AnalysisTiling";
    public const string AnalysisParametersNameCommon = "Common";
    /// <summary>
    /// The only extension CanSaveAsCore accepts, compared without regard to case, and the extension
    /// GetImageAnalysisSettingPath gives to bare file names.
    /// </summary>
    public const string Extension = ".czias";
    public const string SuffixRed = "Red";
    public const string SuffixGreen = "Green";
    public const string SuffixBlue = "Blue";
    /// <summary>
    /// Limit checked by AddNodeFromTemplate1 against the count of all classes in the active tree
    /// before a template copy is added; the test is "greater than", so a tree holding exactly 32
    /// classes still accepts one more.
    /// </summary>
    internal const int MaximumRegionClasses = 32;
    internal const int MinimumTileSize = 1000;
    internal const int MaximumTileSize = 20000;
    /// <summary>
    /// Default tile and particle sizes are set at the start of LoadFromXml and are also the
    /// fallbacks when the matching element has no readable value.
    /// </summary>
    internal const int DefaultTileSize = 1500;
    internal const int DefaultMaxParticleSize = 50;
    /// <summary>
    /// Bounds for the MaxDisplaySize setter, which clamps every value into 1000..10000;
    /// DefaultMaxDisplaySize lies inside that range and is the initial field value.
    /// </summary>
    private const int MinimumDisplaySize = 1000;
    private const int MaximumDisplaySize = 10000;
    private const int DefaultMaxDisplaySize = 3500;
    /// <summary>
    /// File version of this setting; it starts at SettingVersion and changes only through a Version
    /// element in LoadFromXml or the internal setter.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double version = SettingVersion;
    /// <summary>
    /// RootParent holds Root as its only child; both are built by AddRoot in the constructor. While
    /// IsActiveTemplate is set, these two fields point at the template pair instead.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private RegionClass rootParent;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private RegionClass root;
    /// <summary>
    /// Template tree with the same RootParent/Root shape; AddNodeFromTemplate1 copies its children
    /// into the active tree.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private RegionClass rootParentTemplate;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private RegionClass rootTemplate;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ScriptDescription scriptDescription;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ImageDimension imageAccessorDimension;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private AnalysisStepCollection analysisStepCollection;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private AdditionalChannelSetting additionalChannelSetting;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private AnalysisStep currentAnalysisStep;
    /// <summary>
    /// Own edit counter raised by Touch; ModificationCount adds the counters of all classes and
    /// child settings to it.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int modificationCount;
    /// <summary>
    /// Value stored at the end of LoadFromXml, so a caller can compare it with ModificationCount to
    /// tell whether anything changed since loading.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int lastModificationCount;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string oldSelectedRegionClassName;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private MeasureFrame measureFrame;
    /// <summary>
    /// Set from the licensing check in the constructor; a change raises notification but no Touch.
    /// It decides whether removal and template insertion respect nested classes.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool allowHierarchy;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private AnalysisParametersCollection analysisParametersCollection;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ImageAnalysisTilingMode tilingMode;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int tileSize;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double maxParticleSize;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int maxDisplaySize = DefaultMaxDisplaySize;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ImageAnalysisSettingExpression imageAnalysisSettingExpression;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool generateFrameGraphics;
    /// <summary>
    /// Holds the XML elements LoadFromXml does not recognise; SaveToXml writes them back, so
    /// unknown content survives a load and save.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private IXStorage storage = new XStorage("tmp");
    /// <summary>
    /// The source fields may stay null. Their getters substitute a default name and store it, while
    /// SaveToXml reads the fields directly and writes only sources that are set.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string frameSourceTeach;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string frameSourceRun;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string featuresSource;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string classSelectSource;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string classSource;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string description;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private AnalysisParameters commonParameters;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool isActiveTemplate = false;
    /// <summary>
    /// Active roots kept aside while IsActiveTemplate is true; both are null otherwise.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private RegionClass rootParentSave = null;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private RegionClass rootSave = null;

    /// <summary>
    /// View over the list that Collection rebuilds on every read; its CurrentChanged event drives
    /// class selection.
    /// </summary>
    private ListCollectionView collectionView;
    private ObservableCollection<RegionClass> collection;

    /// <summary>
    /// Initializes a new instance of the <see cref="T:ImageAnalysisSetting"/> class. 
    /// </summary>
    public ImageAnalysisSetting()
        : base("ImageAnalysisSetting")
    {
        // Two separate RootParent/Root pairs are built, one for the active tree and one for
        // templates, so both trees start empty but with the same shape.
        AddRoot(
            "RootParent", out this.rootParent,
            "Root", out this.root);
        AddRoot(
            "RootParentTemplate", out this.rootParentTemplate,
            "RootTemplate", out this.rootTemplate);
        this.ScriptDescription.Name = "Builtin Multichannel";
        // Every other constructor chains here, so the default step list and both empty trees exist
        // before any segmenter's Initialize is called.
        ImageAnalysisSettingHelper.InitializeAnalysisSteps(this);
        this.allowHierarchy = ZENLicensor.Instance.IsEnabledAdvancedProcessing;
    }

    /// <summary>
    /// Public form of the type-based constructor. It passes empty as true, so only the segmenter's
    /// Initialize runs and InitializeAdditional is skipped.
    /// </summary>
    public ImageAnalysisSetting(BuiltinAnalysisSettingType settingType)
        :this(settingType,true)
    {
        
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="T:ImageAnalysisSetting"/> class.
    /// </summary>
    /// <param name="segmenterName"></param>
    public ImageAnalysisSetting(string segmenterName)
        : this()
    {
        // A null or empty name falls back to the key of the built-in default segmenter. Every type
        // carrying SegmenterAttribute is scanned for a matching Key. The first match is created
        // and initialised, and the constructor returns even when the created object is not a
        // SegmenterBase. Only when no key matches is the built-in default segmenter used directly,
        // so an unknown name gives the same setting as the default.
        string name = segmenterName;
        if (String.IsNullOrEmpty(name))
        {
            name = "SegmenterBuiltinDefault";
        }
        SegmenterBase segmenter;

        TypesCollection types = AssemblyAttributeReflector.Instance.GetTypesForAttribute(typeof(SegmenterAttribute));
        foreach (TypeInformation type in types.Values)
        {
            SegmenterAttribute segmenterAttribute = type.Attribute as SegmenterAttribute;
            if (name == segmenterAttribute.Key)
            {
                segmenter = type.CreateInstance() as SegmenterBase;
                if (segmenter != null)
                {
                    segmenter.Initialize(this);
                }
                return;
            }
        }

        segmenter = new SegmenterBuiltinDefault();
        segmenter.Initialize(this);
    }


    /// <summary>
    /// Initializes a new instance of the <see cref="T:ImageAnalysisSetting"/> class.
    /// </summary>
    internal ImageAnalysisSetting(BuiltinAnalysisSettingType settingType,bool empty)
        :this()
    {
        SegmenterBase segmenter;
        // Unknown values share the default label with Default, so every path assigns a segmenter
        // before Initialize is called.
        switch (settingType)
        {
            case BuiltinAnalysisSettingType.Default:
            default:
                segmenter = new SegmenterBuiltinDefault();
                break;
            case BuiltinAnalysisSettingType.ExternalMask:
                segmenter = new SegmenterBuiltinExternalMask();
                break;
            case BuiltinAnalysisSettingType.Empty:
                segmenter = new SegmenterBuiltinEmpty();
                break;
            case BuiltinAnalysisSettingType.Binary:
                segmenter = new SegmenterBuiltinBinary();
                break;
            case BuiltinAnalysisSettingType.WholeImage:
                segmenter = new SegmenterBuiltinWholeImage();
                break;
        }

        segmenter.Initialize(this);
        // InitializeAdditional runs after Initialize, and only when empty is false.
        if (!empty)
        {
            segmenter.InitializeAdditional(this);
        }
    }

    public double Version
    {
        get { return this.version; }
        internal set { this.version = value; }
    }

    public RegionClass RootParent
    {
        get { return this.rootParent; }
    }

    public RegionClass Root
    {
        get { return this.root; }
    }

    public RegionClass RootParentTemplate
    {
        get { return this.rootParentTemplate; }
    }

    public RegionClass RootTemplate
    {
        get { return this.rootTemplate; }
    }

    /// <summary>
    /// Setting true stores the active roots and points root and rootParent at the template pair, so
    /// every lookup, addition and removal that starts from Root then works on the template tree.
    /// Setting false restores the stored pair if there is one and clears the store. Change
    /// notification for Root and RootParent is raised in both cases.
    /// </summary>
    public bool IsActiveTemplate
    {
        get { return this.isActiveTemplate; }
        set
        {
            this.isActiveTemplate = value;
            if (this.isActiveTemplate)
            {
                this.rootParentSave = this.rootParent;
                this.rootSave = this.root;
                this.rootParent = this.rootParentTemplate;
                this.root = this.rootTemplate;
            }
            else
            {
                if (this.rootParentSave != null)
                {
                    this.rootParent = this.rootParentSave;
                    this.root = this.rootSave;
                }
                this.rootParentSave = null;
                this.rootSave = null;
            }

            this.OnPropertyChanged("Root");
            this.OnPropertyChanged("RootParent");
        }
    }

    /// <summary>
    /// Computed on each read: the own Touch counter plus the counters of every class in the active
    /// tree, the step collection, the channel setting, the measure frame and the parameter
    /// collection. Reading it also creates any of those child objects that are still null.
    /// </summary>
    public int ModificationCount
    {
        get
        {
            int count = this.modificationCount;
            IList<RegionClass> all = this.GetRegionClassList(true, true);
            foreach (RegionClass rc in all)
            {
                count += rc.ModificationCount;
            }
            count += this.AnalysisStepCollection.ModificationCount;
            count += this.AdditionalChannelSetting.ModificationCount;
            count += this.MeasureFrame.ModificationCount;
            count += this.AnalysisParametersCollection.ModificationCount;
            return count;
        }
    }

    public int LastModificationCount
    {
        get { return this.lastModificationCount; }
        set { this.lastModificationCount = value; }
    }

    /// <summary>
    /// True as soon as one direct child of Root is not something RegionClass.GetIsRegionClassPair
    /// accepts as a pair; an empty Root gives false.
    /// </summary>
    public bool HasHierarchy
    {
        get
        {
            bool hasHierarchy = false;
            foreach (RegionClass rc in this.Root.Parts)
            {
                if (!RegionClass.GetIsRegionClassPair(rc))
                {
                    hasHierarchy = true;
                    break;
                }
            }
            return hasHierarchy;
        }
    }

    /// <summary>
    /// The getter creates an empty frame on first read, so callers never get null; the setter
    /// accepts null, and the next read replaces it.
    /// </summary>
    public MeasureFrame MeasureFrame
    {
        get
        {
            if (null == this.measureFrame)
            {
                this.measureFrame = new MeasureFrame();
            }
            return this.measureFrame;
        }
        set { this.measureFrame = value; }
    }

    /// <summary>
    /// An empty source is replaced by FrameDefault and written back into the field, so after one
    /// read the field holds the default and SaveToXml will write it. The run and features sources
    /// below behave the same way.
    /// </summary>
    public string FrameSourceTeach
    {
        get
        {
            if (String.IsNullOrEmpty(this.frameSourceTeach))
            {
               this.frameSourceTeach = FrameDefault;
            }
            return this.frameSourceTeach;
        }
        set
        {
            this.frameSourceTeach = value;
        }
    }

    public string FrameSourceRun
    {
        get
        {
            if (String.IsNullOrEmpty(this.frameSourceRun))
            {
                this.frameSourceRun = FrameDefault;
            }
            return this.frameSourceRun;
        }
        set
        {
            this.frameSourceRun = value;
        }
    }

    public string FeaturesSource
    {
        get
        {
            if (String.IsNullOrEmpty(this.featuresSource))
            {
                this.featuresSource = FeaturesDefault;
            }
            return this.featuresSource;
        }
        set
        {
            this.featuresSource = value;
        }
    }

    /// <summary>
    /// Unlike the other sources, this one has no default and may return null.
    /// </summary>
    public string ClassSelectSource
    {
        get
        {
            return this.classSelectSource;
        }
        set
        {
            this.classSelectSource = value;
        }
    }

    public string ClassSource
    {
        get
        {
            if (String.IsNullOrEmpty(this.classSource))
            {
                this.classSource = ClassDefault;
            }
            return this.classSource;
        }
        set
        {
            this.classSource = value;
        }
    }

    public AnalysisStepCollection AnalysisStepCollection
    {
        get
        {
            if (null == this.analysisStepCollection)
            {
                this.analysisStepCollection = new AnalysisStepCollection();
            }
            return this.analysisStepCollection;
        }
    }

    public AdditionalChannelSetting AdditionalChannelSetting
    {
        get
        {
            if (null == this.additionalChannelSetting)
            {
                this.additionalChannelSetting = new AdditionalChannelSetting();
            }
            return this.additionalChannelSetting;
        }
    }

    /// <summary>
    /// Looks at RootTemplate, which stays the template tree even while IsActiveTemplate redirects
    /// Root.
    /// </summary>
    public bool HasTemplate
    {
        get
        {
            return this.RootTemplate.Parts.Count != 0;
        }
    }

    public bool HasIntensityFeature
    {
        get
        {
            IList<RegionClass> all = this.GetRegionClassList(true, true);
            foreach (RegionClass rc in all)
            {
                if (rc.HasIntensityFeature)
                    return true;
            }
            return false;
        }
    }

    public AnalysisParametersCollection AnalysisParametersCollection
    {
        get
        {
            if (null == this.analysisParametersCollection)
            {
                this.analysisParametersCollection = new AnalysisParametersCollection();
            }
            return this.analysisParametersCollection;
        }
    }

    public AnalysisParameters CommonParameters
    {
        get
        {
            if (null == this.commonParameters)
            {
                this.commonParameters = new AnalysisParameters();
            }
            return this.commonParameters;
        }
    }

    /// <summary>
    /// The setter, like the other option setters below, calls Touch and raises a change
    /// notification only when the value actually differs.
    /// </summary>
    public ImageDimension ImageAccessorDimension	
    {
        get
        {
            return this.imageAccessorDimension;
        }
        set
        {
            if (this.imageAccessorDimension != value)
            {
                this.imageAccessorDimension = value;
                this.Touch();
                this.OnPropertyChanged("ImageAccessorDimension");
            }
        }
    }

    public ImageAnalysisTilingMode TilingMode
    {
        get
        {
            return this.tilingMode;
        }
        set
        {
            if (this.tilingMode != value)
            {
                this.tilingMode = value;
                this.Touch();
                this.OnPropertyChanged("TilingMode");
            }
        }
    }

    public int TileSize
    {
        get
        {
            return this.tileSize;
        }
        set
        {
            if (this.tileSize != value)
            {
                this.tileSize = value;
                this.Touch();
                this.OnPropertyChanged("TileSize");
            }
        }
    }

    public double MaxParticleSize
    {
        get
        {
            return this.maxParticleSize;
        }
        set
        {
            if (this.maxParticleSize != value)
            {
                this.maxParticleSize = value;
                this.Touch();
                this.OnPropertyChanged("MaxParticleSize");
            }
        }
    }

    /// <summary>
    /// The value is clamped before the comparison: 500 becomes 1000, 12000 becomes 10000, and 3500
    /// is kept. Setting 12000 when 10000 is already stored changes nothing and does not Touch.
    /// </summary>
    public int MaxDisplaySize
    {
        get
        {
            return this.maxDisplaySize;
        }
        set
        {
            value = Math.Max(MinimumDisplaySize, value);
            value = Math.Min(MaximumDisplaySize, value);
            if (this.maxDisplaySize != value)
            {
                this.maxDisplaySize = value;
                this.Touch();
                this.OnPropertyChanged("MaxDisplaySize");
            }
        }
    }

    public ImageAnalysisSettingExpression CommonFeaturesExpression
    {
        get
        {
            if (null == this.imageAnalysisSettingExpression)
            {
                this.imageAnalysisSettingExpression = new ImageAnalysisSettingExpression();
            }
            return this.imageAnalysisSettingExpression;
        }
    }

    public bool GenerateFrameGraphics
    {
        get
        {
            return this.generateFrameGraphics;
        }
        set
        {
            if (this.generateFrameGraphics != value)
            {
                this.generateFrameGraphics = value;
                this.Touch();
                this.OnPropertyChanged("GenerateFrameGraphics");
            }
        }
    }

    /// <summary>
    /// Changes here raise a notification but no Touch, so they do not count as modifications.
    /// </summary>
    public bool AllowHierarchy
    {
        get
        {
            return this.allowHierarchy;
        }
        set
        {
            if (this.allowHierarchy != value)
            {
                this.allowHierarchy = value;
                this.OnPropertyChanged("AllowHierarchy");
            }
        }
    }

    public string Description
    {
        get
        {
            return this.description;
        }
        set
        {
            if (this.description != value)
            {
                this.description = value;
                this.Touch();
                this.OnPropertyChanged("Description");
            }
        }
    }

    public ScriptDescription ScriptDescription
    {
        get
        {
            if (null == this.scriptDescription)
            {
                this.scriptDescription = new ScriptDescription();
            }
            return this.scriptDescription;
        }
        // The description is replaced when none exists yet or when the new one is not Equal to the
        // current one.
        set
        {
            if (null == this.scriptDescription || !this.scriptDescription.Equals(value))
            {
                this.scriptDescription = value;
                this.Touch();
                this.OnPropertyChanged("ScriptDescription");
            }
        }
    }

    /// <summary>
    /// Returns the first selected class in top-down order of the active tree, or null when none is
    /// selected; the tree is walked on every read.
    /// </summary>
    public RegionClass SelectedRegionClass
    {
        get
        {
            IList<RegionClass> all = this.GetRegionClassList(true, true);
            foreach (RegionClass rc in all)
            {
                if (rc.IsSelected)
                    return rc;
            }
            return null;
        }
    }

    /// <summary>
    /// False when nothing is selected; otherwise the selected class's own flag.
    /// </summary>
    public bool IsProtectedRemove
    {
        get
        {
            RegionClass rc = this.SelectedRegionClass;
             if (rc == null)
             {
                 return false;
             }
            return rc.IsProtectedRemove;
         }
        
    }

    public string OldSelectedRegionClassName
    {
        get
        {
            return this.oldSelectedRegionClassName;
        }
        set
        {
            this.oldSelectedRegionClassName = value;
        }
    }

    /// <summary>
    /// Reflects over the loaded types on every read; the result is not kept here.
    /// </summary>
    public TypesCollection SegmenterClassCollection
    {
        get
        {
            return AssemblyAttributeReflector.Instance.GetTypesForAttribute(typeof(SegmenterClassAttribute));
        }
    }

    internal AnalysisStep CurrentAnalysisStep
    {
        get
        {
            return this.currentAnalysisStep;
        }
        set
        {
            this.currentAnalysisStep = value;
            this.OnPropertyChanged("CurrentAnalysisStep");
        }
    }

    /// <summary>
    /// First class, in the list built with allRegionClasses false, whose ImageChannelName is set;
    /// null when none has one.
    /// </summary>
    internal RegionClass DefaultRegionClass
    {
        get
        {
            IList<RegionClass> rcs = this.GetRegionClassList(false, true);
            foreach (RegionClass rc in rcs)
            {
                if (!String.IsNullOrEmpty(rc.ImageChannelName))
                    return rc;
            }
            return null;
        }
    }

    public RegionClass this[string className]
    {
        get
        {
            return this.GetRegionClass(className);
        }
    }

    /// <summary>
    /// Largest ID in the list. An empty list gives int.MinValue, so a caller that derives a new ID
    /// from the result must handle that case.
    /// </summary>
    public static int GetMaximumID(IEnumerable<RegionClass> list)
    {
        int max = int.MinValue;
        foreach (RegionClass item in list)
        {
            if (max < item.ID)
            {
                max = item.ID;
            }
        }
        return max;
    }

    public IEnumerable<string> GetRegionClassNames()
    {
        List<string> names = new List<string>();

        IList<RegionClass> all = this.GetRegionClassList(true, true);
        foreach (RegionClass rc in all)
        {
            names.Add(rc.Name);
        }
        return names;
    }

    /// <summary>
    /// Filters by the name "Root" only, so while IsActiveTemplate is set, the template root's own
    /// name stays in the result.
    /// </summary>
    public IEnumerable<string> GetRegionClassNamesExceptRoot()
    {
        IEnumerable<string> rcs = this.GetRegionClassNames();
        List<string> names = new List<string>();
        foreach (string name in rcs)
        {
            if (name != "Root")
                names.Add(name);
        }
        return names;
    }

    public IEnumerable<string> GetRegionClassNames(RegionClassType type)
    {
        List<string> names = new List<string>();

        IList<RegionClass> all = this.GetRegionClassList(true, true);
        foreach (RegionClass rc in all)
        {
            if (rc.RegionClassType == type)
            {
                names.Add(rc.Name);
            }
        }
        return names;
    }

    /// <summary>
    /// Names come from the list built with allRegionClasses false and are added as they are, so
    /// null or empty channel names and duplicates can appear.
    /// </summary>
    public List<string> GetImageChannelNames()
    {
        List<string> names = new List<string>();

        IList<RegionClass> all = this.GetRegionClassList(false, true);
        foreach (RegionClass rc in all)
        {
            names.Add(rc.ImageChannelName);
        }

        return names;
    }

    /// <summary>
    /// Every selected class is cleared first, so at most one class stays selected. If className is
    /// not found, nothing is selected afterwards.
    /// </summary>
    public void SelectRegionClass(string className)
    {
        IList<RegionClass> all = this.GetRegionClassList(true, true);
        foreach (RegionClass rc in all)
        {
            if (rc.IsSelected)
                rc.IsSelected = false;
        }

        RegionClass select = this.GetRegionClass(className);
        if (select == null)
        {
            return;
        }
        select.IsSelected = true;
    }

    /// <summary>
    /// Selects the last entry of the top-down list of the active tree; an empty list leaves the
    /// selection unchanged.
    /// </summary>
    public void SelectFirstRegionClass()
    {
        IList<RegionClass> all = this.GetRegionClassList(true, true);
        if (all.Count > 0)
        {
           this.SelectRegionClass(all[all.Count - 1].Name);
        }
    }

    /// <summary>
    /// Both lookups search from Root, so they follow IsActiveTemplate.
    /// </summary>
    public RegionClass GetRegionClass(string className)
    {
        return RegionClass.GetRegionClass(this.Root, className);
    }

    public RegionClass GetRegionClass(int classID)
    {
        return RegionClass.GetRegionClass(this.Root, classID);
    }

    public IList<RegionClass> GetRegionClassList(bool allRegionClasses = true, bool topDown = true)
    {
        return this.Root.GetRegionClassList(allRegionClasses, topDown);
    }

    /// <summary>
    /// Getters below fall back for a missing class: "?" for names, Single for the type, 0 for the
    /// ID, Yellow for the colour and ImageChannel for the source type. The setters ignore a missing
    /// class.
    /// </summary>
    public string GetRegionClassName(int id)
    {
        RegionClass rc = RegionClass.GetRegionClass(this.Root, id);
        if (rc == null)
        {
            return "?";
        }
        return rc.Name;
    }

    /// <summary>
    /// WalkParent gets a predicate that matches the child ID and returns the class whose child
    /// matched; -1 means no class reachable from Root has a child with that ID.
    /// </summary>
    public int GetParentID(int id)
    {
        RegionClass parent = RegionClass.WalkParent(this.Root, delegate(RegionClass child)
        {
            if (child.ID == id)
            {
                return true;
            }
            return false;
        });

        if (parent == null)
        {
            return -1;
        }

        return parent.ID;
    }

    public RegionClass GetRegionClassParent(int id)
    {
        RegionClass parent = RegionClass.WalkParent(this.Root, delegate(RegionClass child)
        {
            if (child.ID == id)
            {
                return true;
            }

            return false;
        });

        return parent;
    }

    public string GetRegionClassNameOfParent(int id)
    {
        RegionClass parent = this.GetRegionClassParent(id);
        if (parent == null)
        {
            return "?";
        }

        return parent.Name;

    }

    public RegionClassType GetRegionClassType(string className)
    {
        RegionClass rc = this.GetRegionClass(className);
        if (rc == null)
        {
            return RegionClassType.Single;
        }
        return rc.RegionClassType;
    }

    /// <summary>
    /// Throws when another class already has the ID; giving a class its own current ID passes.
    /// className must name an existing class, because rc is used without a null check.
    /// </summary>
    public void SetRegionClassID(string className, int id)
    {
        RegionClass rc = this.GetRegionClass(className);
        RegionClass test = RegionClass.GetRegionClass(this.Root, id);
        if (test != null && test != rc)
        {
            throw new InvalidOperationException(string.Format("The class ID '{0}' already exists", id));
        }
        rc.ID = id;
    }

    public int GetRegionClassID(string className)
    {
        RegionClass rc = this.GetRegionClass(className);
        if (rc == null)
        {
            return 0;
        }
        return rc.ID;
    }

    public void SetRegionClassColor(string className, Color color)
    {
        RegionClass rc = this.GetRegionClass(className);
        if (rc == null)
        {
            return;
        }
        rc.Color = color;

    }

    public Color GetRegionClassColor(string className)
    {
        RegionClass rc = this.GetRegionClass(className);
        if (rc == null)
        {
            return Colors.Yellow;
        }
        return rc.Color;
    }

    public Color GetRegionClassColor(int id)
    {
        RegionClass rc = this.GetRegionClass(id);
        if (rc == null)
        {
            return Colors.Yellow;
        }
        return rc.Color;
    }

    public void SetRegionClassImageChannelName(string className, string imageChannelName)
    {
        RegionClass rc = this.GetRegionClass(className);
        if (rc != null)
        {
            rc.ImageChannelName = imageChannelName;
        }
    }

    /// <summary>
    /// Tells a missing class ("?") apart from a class without a channel (empty string).
    /// </summary>
    public string GetRegionClassImageChannelName(string className)
    {
        RegionClass rc = this.GetRegionClass(className);
        if (rc == null)
        {
            return "?";
        }
        if (String.IsNullOrEmpty(rc.ImageChannelName))
        {
            return String.Empty;
        }
        return rc.ImageChannelName;
    }

    public void SetSegmentSourceType(string className, SegmentSourceType segmentSourceType)
    {
        RegionClass rc = this.GetRegionClass(className);
        if (rc != null)
        {
            rc.SegmentSourceType = segmentSourceType;
        }
    }

    /// <summary>
    /// A class with no channel name reports ImageChannel, whatever SegmentSourceType it stores.
    /// </summary>
    public SegmentSourceType GetSegmentSourceType(string className)
    {
        RegionClass rc = this.GetRegionClass(className);
        if (rc == null)
        {
            return SegmentSourceType.ImageChannel;
        }
        if (String.IsNullOrEmpty(rc.ImageChannelName))
        {
            return SegmentSourceType.ImageChannel;
        }

        return rc.SegmentSourceType;
    }

    /// <summary>
    /// Mapper built from Root and the named class, or null when the class is missing; the
    /// parameterless overload maps the whole tree from Root.
    /// </summary>
    public RegionClassColorMapper GetColorMapper(string className)
    {
        RegionClass rc = this.GetRegionClass(className);
        if (rc == null)
        {
            return null;
        }

        return new RegionClassColorMapper(this.Root, rc);
    }

    public RegionClassColorMapper GetColorMapper()
    {
        return new RegionClassColorMapper(this.Root, this.Root);
    }

    /// <summary>
    /// Adds directly under the active root. Both overloads throw when the parent is missing or when
    /// the name already exists anywhere under Root. The ID is not tested for uniqueness, and these
    /// overloads do not Touch.
    /// </summary>
    public RegionClass AddRegionClass(string className, int id, Color color)
    {
        return this.AddRegionClass(this.root.Name, className, id, color);
    }

    public RegionClass AddRegionClass(string parentName, string className, int id, Color color)
    {
        RegionClass parent = RegionClass.GetRegionClass(this.Root, parentName);
        if (parent == null)
        {
            throw new InvalidOperationException(string.Format("The class '{0}' does'nt exist", parentName));
        }
        if (RegionClass.GetRegionClass(this.Root, className) != null)
        {
            throw new InvalidOperationException(string.Format("The class '{0}' to be appended already exists", className));
        }
        RegionClass rc = new RegionClass(className, id, color);
        parent.Parts.Add(rc);
        return rc;
    }

    /// <summary>
    /// Adds a copy of the source under Root, not the source itself, and counts it with Touch; the
    /// copy keeps the source's ID and name, with no duplicate test.
    /// </summary>
    public RegionClass AddRegionClass(RegionClass regionClassSrc)
    {
        RegionClass add = new RegionClass();
        add.Copy(regionClassSrc);
        this.Root.Parts.Add(add);
        this.Touch();
        return add;
    }

    /// <summary>
    /// Builds a two-level pair under Root: a Collection named classesName and, inside it, a Single
    /// named className bound to the channel. Returns the inner Single. Because AddRegionClass
    /// throws on a clash, a duplicate inner name raises after the collection has already been
    /// added.
    /// </summary>
    public RegionClass AddRegionClassPair(string classesName, int classesID, Color classesColor, string className, int classID, Color classColor, string imageChannelName)
    {
        RegionClass rootReg = this.AddRegionClass(classesName, classesID, classesColor);
        if (rootReg == null)
        {
            return null;
        }
        rootReg.RegionClassType = RegionClassType.Collection;
        rootReg = this.AddRegionClass(classesName, className, classID, classColor);
        if (rootReg == null)
        {
            return null;
        }
        rootReg.RegionClassType = RegionClassType.Single;
        rootReg.ImageChannelName = imageChannelName;
        return rootReg;
    }

    /// <summary>
    /// Takes the first two free IDs from the active tree. For a tree holding IDs 0, 1 and 2, the
    /// enumerator gives 3 and then 4, so the pair is "Classes3" and "Class4", both red, with the
    /// inner class on channel "0". Unlike the other pair overloads, this one returns the outer
    /// Collection.
    /// </summary>
    public RegionClass AddRegionClassPair()
    {
        IEnumerator<int> free = GetFreeIdEnumerator(Root);
        int classesId = free.Current;
        free.MoveNext();
        int classId = free.Current;
        string classesName = "Classes" + classesId;
        string className = "Class" + classId;
        Color color = Colors.Red;

        RegionClass rootReg = AddRegionClass(classesName, classesId, color);

        if (rootReg == null)
        {
            return null;
        }
        rootReg.RegionClassType = RegionClassType.Collection;
        RegionClass classReg = this.AddRegionClass(classesName, className, classId, color);
        if (classReg == null)
        {
            return null;
        }
        classReg.RegionClassType = RegionClassType.Single;
        classReg.ImageChannelName = "0";
        return rootReg;
    }

    /// <summary>
    /// Same as the first pair overload, but the collection goes under parentName, which must exist.
    /// </summary>
    public RegionClass AddRegionClassPair(string parentName, string classesName, int classesID, Color classesColor, string className, int classID, Color classColor, string imageChannelName)
    {
        RegionClass rootReg = this.AddRegionClass(parentName, classesName, classesID, classesColor);
        if (rootReg == null)
        {
            return null;
        }
        rootReg.RegionClassType = RegionClassType.Collection;
        rootReg = this.AddRegionClass(classesName, className, classID, classColor);
        if (rootReg == null)
        {
            return null;
        }
        rootReg.RegionClassType = RegionClassType.Single;
        rootReg.ImageChannelName = imageChannelName;
        return rootReg;
    }

    /// <summary>
    /// Template-based pair: a copy of a template subtree is added, then renamed and given the
    /// passed IDs, replacing the free IDs AssignIds gave it.
    /// </summary>
    public void AddRegionClassPairFromTemplate(string classesName, int classesID, string className, int classID, string imageChannelName)
    {
        this.AddNodeFromTemplate(
            this.Root,
            classesName, classesID,
            className, classID,
            imageChannelName);
    }

    public void AddRegionClassPairFromTemplate(string parentName, string classesName, int classesID, string className, int classID, string imageChannelName)
    {
        RegionClass parent = RegionClass.GetRegionClass(this.Root, parentName);
        if (parent == null)
        {
            throw new InvalidOperationException(string.Format("The class '{0}' does'nt exist", parentName));
        }
        this.AddNodeFromTemplate(
            parent,
            classesName, classesID,
            className, classID,
            imageChannelName);
    }

    public RegionClass AddNodeFromTemplate(RegionClass rc)
    {
       return this.AddNodeFromTemplate1(rc);
    }

    /// <summary>
    /// Removing "Root" is refused. The walk checks the direct children of each visited class
    /// through the class indexer, removes the first match and returns true to end the walk; the
    /// removed class takes its children with it. The Collection notification is not raised here.
    /// </summary>
    public void Remove(string className)
    {
        if (className == "Root")
        {
            return;
        }
        RegionClass.Walk(this.Root, delegate(RegionClass item)
        {
            RegionClass rc = item[className];
            if (rc != null)
            {
                item.Parts.Remove(rc);
                return true;
            }
            return false;
        });
    }

    /// <summary>
    /// Entfernt Knoten und 2 Unterknoten.
    /// </summary>
    /// <param name="className"></param>
    public void RemoveNodeComplete(string className)
    {
        RegionClass currentRc = this.GetRegionClass(className);
        if (currentRc == null)
        {
            return;
        }
        if (currentRc.IsProtectedRemove)
        {
            return;
        }
        // Before removal, the first child of a neighbouring top-level entry is selected, so the
        // selection moves off the branch being removed; GetSibling decides which neighbour. Other
        // selected classes are not cleared here.
        RegionClass sibling = this.GetSibling(currentRc);
        if (sibling != null && sibling.Parts.Count > 0)
        {
            sibling.Parts[0].IsSelected = true;
        }

        // With hierarchy allowed, the type decides what goes. A Single removes its parent
        // Collection from the grandparent, taking the pair with it. A Collection removes itself
        // from its parent. An Or stays but loses all its children.
        if (this.AllowHierarchy)
        {
            if (currentRc.RegionClassType == RegionClassType.Single)
            {
                RegionClass parent1 = GetRegionClassParent(currentRc.ID);
                if (parent1 == null)
                {
                    return;
                }

                RegionClass parent2 = GetRegionClassParent(parent1.ID);
                if (parent2 == null)
                {
                    return;
                }
                if (parent2.Parts.Count > 0)
                {
                    parent2.Parts.Remove(parent1);
                }
            }
            if (currentRc.RegionClassType == RegionClassType.Collection)
            {
                RegionClass parent1 = GetRegionClassParent(currentRc.ID);
                if (parent1 == null)
                {
                    return;
                }
                if (parent1.Parts.Count > 0)
                {
                    parent1.Parts.Remove(currentRc);
                }
            }
            if (currentRc.RegionClassType == RegionClassType.Or)
            {
                if (currentRc.Parts.Count > 0)
                {
                    currentRc.Parts.Clear();
                }
            }
        }
        else
        {
            // Without hierarchy, the loop climbs to the ancestor directly under Root and removes
            // that whole entry. For Root > Classes3 > Class4, removing "Class4" steps up to
            // Classes3, finds Root as its parent and removes Classes3.
            for (; ; )
            {
                RegionClass parent = GetRegionClassParent(currentRc.ID);
                if (parent == null)
                {
                    return;
                }

                if (parent == this.Root)
                {
                    if (this.Root.Parts.Count > 0)
                    {
                        this.Root.Parts.Remove(currentRc);
                    }
                    break;
                }
                currentRc = parent;
            }
        }
        // The early returns above leave before this point and so raise no Collection notification.
        this.InvalidateCollection();
    }

    /// <summary>
    /// Both lookups search from Root, so only the tree Root currently points to can match: "Root"
    /// normally, "RootTemplate" while IsActiveTemplate is set. Copy calls this before it refills
    /// both trees.
    /// </summary>
    public void Reset()
    {
        RegionClass rc = RegionClass.GetRegionClass(this.Root, "Root");
        if (rc != null)
        {
            rc.Clear();
        }
        rc = RegionClass.GetRegionClass(this.Root, "RootTemplate");
        if (rc != null)
        {
            rc.Clear();
        }
        this.InvalidateCollection();
    }

    public void Clear()
    {
        this.Root.Clear();
        this.InvalidateCollection();
    }

    /// <summary>
    /// Empty only when both the active tree and the template tree have no children; a null root
    /// counts as empty.
    /// </summary>
    public bool IsImageAnalysisSettingEmpty()
    {
        if (this.Root == null)
        {
            return true;
        }
        if (this.Root.Parts.Count > 0)
        {
            return false;
        }
        if (this.RootTemplate == null)
        {
            return true;
        }
        if (this.RootTemplate.Parts.Count > 0)
        {
            return false;
        }
        return true;

    }

    /// <summary>
    /// Copies from the named class to every other class of the same RegionClassType, skipping those
    /// with the same ID. The flags choose DrawFeatures, Features or both. Afterwards the document
    /// is marked modified and all expressions are rebuilt, so they match the copied features.
    /// </summary>
    public void CopyFeatures(string className, CopyFeaturesModes mode)
    {
        RegionClass rc = this.GetRegionClass(className);
        if (rc == null)
        {
            return;
        }
        int id = rc.ID;
        IList<RegionClass> rcs = this.GetRegionClassList(true);
        foreach (RegionClass trc in rcs)
        {
            if (trc.RegionClassType == rc.RegionClassType)
            {
                if (trc.ID != id)
                {
                    if ((mode & CopyFeaturesModes.DrawFeatures) != 0)
                    {
                        trc.DrawFeatures.Copy(rc.DrawFeatures);
                    }
                    if ((mode & CopyFeaturesModes.Features) != 0)
                    {
                        trc.Features.Copy(rc.Features);
                    }

                }
            }
        }
        this.SetModified();
        this.GenerateExpressionFromFeatures();
    }


    /// <summary>
    /// The clear methods below work either on every class in the active tree or on one named class;
    /// a missing name is ignored.
    /// </summary>
    public void ClearCondition()
    {
        IList<RegionClass> all = this.GetRegionClassList(true, true);
        foreach (RegionClass rc in all)
        {
            rc.Conditions.Clear();
        }
    }

    public void ClearCondition(string className)
    {
        RegionClass rc = this.GetRegionClass(className);
        if (rc == null)
        {
            return;
        }
        rc.Conditions.Clear();
    }


    public void ClearFeatures()
    {
        IList<RegionClass> all = this.GetRegionClassList(true, true);
        foreach (RegionClass rc in all)
        {
            rc.Features.Features.Clear();
        }
    }

    public void ClearFeatures(string className)
    {
        RegionClass rc = this.GetRegionClass(className);
        if (rc == null)
        {
            return;
        }
        rc.Features.Features.Clear();

    }

    public void ClearDrawFeatures()
    {
        IList<RegionClass> all = this.GetRegionClassList(true, true);
        foreach (RegionClass rc in all)
        {
            rc.DrawFeatures.Features.Clear();
        }
    }

    public void ClearDrawFeatures(string className)
    {
        RegionClass rc = this.GetRegionClass(className);
        if (rc == null)
        {
            return;
        }
        rc.DrawFeatures.Features.Clear();
    }

    /// <summary>
    /// The AddFeature overloads below only look up the class and forward to the RegionClass method
    /// with the same arguments; a missing class makes them do nothing.
    /// </summary>
    public void AddFeature(string className, string featureName)
    {
        RegionClass rc = this.GetRegionClass(className);
        if (rc == null)
        {
            return;
        }
        rc.AddFeature(featureName);
    }

    public void AddFeature(string className, string featureName, bool isDisplayEnabled)
    {
        RegionClass rc = this.GetRegionClass(className);
        if (rc == null)
        {
            return;
        }
        rc.AddFeature(featureName, isDisplayEnabled);
    }

    public void AddFeature(string className, string featureName, string channelName, ImageComponent imageComponent)
    {
        RegionClass rc = this.GetRegionClass(className);
        if (rc == null)
        {
            return;
        }
        rc.AddFeature(featureName, channelName, imageComponent);
    }

    public void AddFeature(string className, string featureName, string channelName, ImageComponent imageComponent, bool isDisplayEnabled)
    {
        RegionClass rc = this.GetRegionClass(className);
        if (rc == null)
        {
            return;
        }
        rc.AddFeature(featureName, channelName, imageComponent, isDisplayEnabled);
    }

    public void AddFeature(string className, string featureName, string expression)
    {
        RegionClass rc = this.GetRegionClass(className);
        if (rc == null)
        {
            return;
        }
        rc.AddFeature(featureName, expression);
    }

    public void AddFeature(string className, string featureName, string expression, bool isDisplayEnabled)
    {
        RegionClass rc = this.GetRegionClass(className);
        if (rc == null)
        {
            return;
        }
        rc.AddFeature(featureName, expression, isDisplayEnabled);
    }

    public void AddFeature(string className, string featureName, string expression, Type returnValueType, MeasureUnitType measureUnitType)
    {
        RegionClass rc = this.GetRegionClass(className);
        if (rc == null)
        {
            return;
        }
        rc.AddFeature(featureName, expression, returnValueType, measureUnitType);
    }

    public void AddFeature(string className, string featureName, string expression, Type returnValueType, MeasureUnitType measureUnitType, bool isDisplayEnabled)
    {
        RegionClass rc = this.GetRegionClass(className);
        if (rc == null)
        {
            return;
        }
        rc.AddFeature(featureName, expression, returnValueType, measureUnitType, isDisplayEnabled);
    }

    public void AddFeature(string className, string featureName, string expression, Type returnValueType, string measureUnitText)
    {
        RegionClass rc = this.GetRegionClass(className);
        if (rc == null)
        {
            return;
        }
        rc.AddFeature(featureName, expression, returnValueType, measureUnitText);
    }

    public void AddFeature(string className, string featureName, string expression, Type returnValueType, string measureUnitText, bool isDisplayEnabled)
    {
        RegionClass rc = this.GetRegionClass(className);
        if (rc == null)
        {
            return;
        }
        rc.AddFeature(featureName, expression, returnValueType, measureUnitText, isDisplayEnabled);
    }

    public void AddDrawFeature(string className, string featureName, string channelName, ImageComponent imageComponent, bool isDisplayEnabled)
    {
        RegionClass rc = this.GetRegionClass(className);
        if (rc == null)
        {
            return;
        }
        rc.AddFeature(featureName, channelName, imageComponent, isDisplayEnabled);
    }

    public void AddDrawFeature(string className, string featureName)
    {
        RegionClass rc = this.GetRegionClass(className);
        if (rc == null)
        {
            return;
        }
        rc.AddDrawFeature(featureName);
    }

    public void AddDrawFeature(string className, string featureName, string expression)
    {
        RegionClass rc = this.GetRegionClass(className);
        if (rc == null)
        {
            return;
        }
        rc.AddDrawFeature(featureName, expression);
    }

    /// <summary>
    /// Removal is by feature name from the class's feature list; a missing class is ignored.
    /// </summary>
    public void RemoveFeature(string className, string featureName)
    {
        RegionClass rc = this.GetRegionClass(className);
        if (rc == null)
        {
            return;
        }
        rc.Features.Features.Remove(featureName);
    }

    public void RemoveDrawFeature(string className, string featureName)
    {
        RegionClass rc = this.GetRegionClass(className);
        if (rc == null)
        {
            return;
        }
        rc.DrawFeatures.Features.Remove(featureName);
    }

    public void SetConditionModule(string className, string name)
    {
        RegionClass rc = this.GetRegionClass(className);
        if (rc == null)
        {
            return;
        }
        rc.SetConditionModule(name);
    }

    public void SetFrameModule(string name)
    {
        TypesCollection collection = AssemblyAttributeReflector.Instance.GetTypesForAttribute(typeof(AnalysisFrameAttribute));
        foreach (TypeInformation type in collection.Values)
        {
            AnalysisFrameAttribute attrib = type.Attribute as AnalysisFrameAttribute;
            if (name == attrib.Key)
            {
                AnalysisFrameBase frame = type.CreateInstance() as AnalysisFrameBase;
                return;
            }
        }
    }

    /// <summary>
    /// Adds a TilingSetup step only if none exists: directly after the first step named Class when
    /// there is one, otherwise at the front. For steps [Frame, Class, Features], the result is
    /// [Frame, Class, TilingSetup, Features].
    /// </summary>
    public void AddAnalyzerStep(AnalyzerStepAddType analyzerStepType)
    {
        if (!this.AnalysisStepCollection.Contains(AnalyzerStepType.TilingSetup.ToString()))
        {
            for (int i = 0; i < this.AnalysisStepCollection.Count; i++)
            {
                if (this.AnalysisStepCollection[i].Name == AnalyzerStepType.Class.ToString())
                {
                    this.AnalysisStepCollection.Insert(i + 1, new AnalysisStep(AnalyzerStepType.TilingSetup.ToString()));
                    return;
                }
            }

            this.AnalysisStepCollection.Insert(0, new AnalysisStep(AnalyzerStepType.TilingSetup.ToString()));
        }
    }

    /// <summary>
    /// Inserts at the front without checking for an existing step of that name.
    /// </summary>
    public void AddAnalyzerStep(string analyzerStepType)
    {
        this.AnalysisStepCollection.Insert(0, new AnalysisStep(analyzerStepType));
    }

    /// <summary>
    /// Each value removes the step whose name equals the matching AnalyzerStepType name; other
    /// values do nothing.
    /// </summary>
    public void RemoveAnalyzerStep(AnalyzerStepRemoveType analyzerStepType)
    {
        switch (analyzerStepType)
        {
            case AnalyzerStepRemoveType.TilingSetup:
                    this.AnalysisStepCollection.Remove(AnalyzerStepType.TilingSetup.ToString());
                break;
            case AnalyzerStepRemoveType.Class:
                this.AnalysisStepCollection.Remove(AnalyzerStepType.Class.ToString());
                break;
            case AnalyzerStepRemoveType.Frame:
                this.AnalysisStepCollection.Remove(AnalyzerStepType.Frame.ToString());
                break;
            case AnalyzerStepRemoveType.Features:
                this.AnalysisStepCollection.Remove(AnalyzerStepType.Features.ToString());
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Applies the flags to every step whose name matches the type name; nothing is added when no
    /// step matches.
    /// </summary>
    public void SetAnalyzerStep(AnalyzerStepType analyzerStepType, bool mustexecute, bool isinteractive)
    {
        string stepName = analyzerStepType.ToString();
        foreach (AnalysisStep step in this.AnalysisStepCollection)
        {
            if (step.Name == stepName)
            {
                step.MustExecute = mustexecute;
                step.IsInteractive = isinteractive;
            }
        }
    }

    public void RemoveParameter(string className, RegionClassParameterType type, int index)
    {
        RegionClass rc = this.GetRegionClass(className);
        if (rc == null)
        {
            return;
        }
        rc.RemoveParameter(type, index);
    }

    public void SetParameter(string className, RegionClassParameterType type, int index, bool isInteractive)
    {
        RegionClass rc = this.GetRegionClass(className);
        if (rc == null)
        {
            return;
        }
        rc.SetParameter(type, index, isInteractive);
    }

    

    /// <summary>
    /// Two passes over the active tree: first every class loses its variables, expression,
    /// condition and statistics, then each class regenerates its own. Because every class is
    /// cleared before any regenerates, the second pass starts from an empty state everywhere.
    /// </summary>
    public void GenerateExpressionFromFeatures()
    {
        IList<RegionClass> all = this.GetRegionClassList(true, true);
        foreach (RegionClass rc in all)
        {
            rc.FeatureVariables.Clear();
            rc.ProcessingExpression = String.Empty;
            rc.ProcessingCondition = String.Empty;
            rc.MeasureStatisticCollection.Clear();
        }

        foreach (RegionClass rc in all)
        {
            rc.GenerateExpressionFromFeatures();
        }
    }

    /// <summary>
    /// A fresh instance from the default constructor, filled by Copy.
    /// </summary>
    public object Clone()
    {
        ImageAnalysisSetting clone = new ImageAnalysisSetting();
        clone.Copy(this);
        return clone;
    }

    /// <summary>
    /// Rebuilt on every read from the first child of each top-level entry under Root, so every such
    /// entry needs at least one child. The default view is moved to its first item and a
    /// CurrentChanged handler is attached, so moving the current item in a bound list selects that
    /// class.
    /// </summary>
    public ObservableCollection<RegionClass> Collection
    {
        get
        {
            this.collection = new ObservableCollection<RegionClass>();
            this.collection.Clear();
            for (int i = 0; i < this.Root.Parts.Count; i++)
            {
                this.collection.Add(this.Root.Parts[i].Parts[0]);
            }

            this.collectionView = CollectionViewSource.GetDefaultView(this.collection) as ListCollectionView;
            if (this.collectionView != null)
            {
                this.collectionView.MoveCurrentToFirst();
                this.collectionView.CurrentChanged += new EventHandler(collectionView_CurrentChanged);
            }
            
            return this.collection;
        }
     }

    /// <summary>
    /// Selects the class that became current in the view; a null or non-class item leaves the
    /// selection as it is.
    /// </summary>
    private void collectionView_CurrentChanged(object sender, EventArgs e)
    {
        ListCollectionView collectionView = sender as ListCollectionView;

        RegionClass regionClass = collectionView.CurrentItem as RegionClass;
        if (regionClass == null)
        {
            return;
        }
        this.SelectRegionClass(regionClass.Name);
    }

    /// <summary>
    /// Raising the change for Collection makes bindings read it again, which rebuilds the list and
    /// its view.
    /// </summary>
    public void InvalidateCollection()
    {
        this.OnPropertyChanged("Collection");
    }

     public void RaiseSelectedRegionClassChanged()
     {
        this.OnPropertyChanged("SelectedRegionClass");
     }

     public void RaiseOldSelectedRegionClassChanged()
     {
         this.OnPropertyChanged("OldSelectedRegionClass");
     }

    

    #region Implements IXPersistable interface

    /// <summary>
    /// Hooks for derived classes. LoadFromXml and SaveToXml call them after all known elements are
    /// handled.
    /// </summary>
    protected virtual void LoadFromXmlCore(IXStorage st)
    {

    }

    protected virtual void SaveToXmlCore(IXStorage st)
    {
    }

    #endregion;

    /// <summary>
    /// Saves the <see cref="IAnalysisSetting"/> to the specified file name.
    /// </summary>
    /// <param name="fileName">Name of the file.</param>
    public void Save(string fileName)
    {
        this.Save(fileName, ImageAnalysisSettingDirectory.User);
    }

    /// <summary>
    /// Save the <see cref="IAnalysisSetting"/> to the specified directory.
    /// </summary>
    /// <param name="fileName"></param>
    /// <param name="directoryType"></param>
    public void Save(string fileName, ImageAnalysisSettingDirectory directoryType)
    {
        // The target path comes from GetImageAnalysisSettingPath, and the write goes through the
        // base SaveCopy.
        var baseDir = ApplicationEnvironment.Instance.CreateDirectory(SpecialFolder.User, ImageAnalysisSettingCollection.SubFolder);

        string newFileName = GetImageAnalysisSettingPath(fileName, directoryType);

        this.SaveCopy(newFileName);
    }

    /// <summary>
    /// Loads the <see cref="IAnalysisSetting"/> from the specified file name.
    /// </summary>
    /// <param name="fileName">Name of the file.</param>
    public void Load(string fileName)
    {
        this.Load(fileName, ImageAnalysisSettingDirectory.User);
    }

    /// <summary>
    /// Loads the <see cref="IAnalysisSetting"/> from the specified directory.
    /// </summary>
    /// <param name="fileName"></param>
    /// <param name="directoryType"></param>
    public void Load(string fileName, ImageAnalysisSettingDirectory directoryType)
    {
        // Resolves the name the same way Save does and opens it, which leads to OpenCore.
        string newFileName = GetImageAnalysisSettingPath(fileName, directoryType);
        this.Open(newFileName);
    }


    /// <summary>
    /// Starts with Reset, then assigns through the public setters, so the copied values count as
    /// modifications through Touch. The step collection and channel setting are replaced by clones
    /// of the source's objects; the trees, expression, script, parameters and frame are copied into
    /// the existing objects. Description, Version, AllowHierarchy and the parameter collection keep
    /// this instance's values.
    /// </summary>
    public void Copy(ImageAnalysisSetting src)
    {
        this.Reset();

        this.Name = src.Name;

        this.FrameSourceTeach = src.FrameSourceTeach;
        this.FrameSourceRun = src.FrameSourceRun;
        this.FeaturesSource = src.FeaturesSource;
        this.ClassSource = src.ClassSource;
        this.ClassSelectSource = src.ClassSelectSource;

        this.TilingMode = src.TilingMode;
        this.TileSize = src.TileSize;
        this.MaxParticleSize = src.MaxParticleSize;
        this.MaxDisplaySize = src.MaxDisplaySize;
        this.CommonFeaturesExpression.Copy(src.CommonFeaturesExpression);
        this.GenerateFrameGraphics = src.GenerateFrameGraphics;
        this.ImageAccessorDimension = src.ImageAccessorDimension;
        this.ScriptDescription.Copy(src.ScriptDescription);
        this.Root.Copy(src.Root);
        this.RootTemplate.Copy(src.RootTemplate);
        this.analysisStepCollection = src.AnalysisStepCollection.Clone() as AnalysisStepCollection;
        this.additionalChannelSetting = src.AdditionalChannelSetting.Clone() as AdditionalChannelSetting;
        this.CommonParameters.Copy(src.CommonParameters);
        this.MeasureFrame.Copy(src.MeasureFrame);
    }

    /// <summary>
    /// Adds a region class to the template tree.
    /// </summary>
    /// <param name="parentName"></param>
    /// <param name="className"></param>
    /// <param name="classID"></param>
    /// <param name="classColor"></param>
    /// <returns></returns>
    public RegionClass AddRegionClassTemplate(string parentName, string className, int classID, Color classColor)
    {
        // The parent must exist in the template tree; the duplicate-name test searches from Root.
        RegionClass parent = RegionClass.GetRegionClass(this.rootTemplate, parentName);
        if (parent == null)
        {
            throw new InvalidOperationException(string.Format("The class '{0}' does'nt exist", parentName));
        }
        if (RegionClass.GetRegionClass(this.Root, className) != null)
        {
            throw new InvalidOperationException(string.Format("The class '{0}' to be appended already exists", className));
        }
        RegionClass rc = new RegionClass(className, classID, classColor);
        parent.Parts.Add(rc);
        return rc;
    }

    /// <summary>
    /// Only the extension is checked: "Cells.CZIAS" passes, "Cells.xml" and a name with no
    /// extension do not.
    /// </summary>
    protected override bool CanSaveAsCore(string fileName)
    {
        string ext = Path.GetExtension(fileName);
        if (String.Compare(ext, ImageAnalysisSetting.Extension, StringComparison.OrdinalIgnoreCase) != 0)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// A missing file throws FileNotFoundException before any event is raised. Otherwise Opening is
    /// raised, the XML is loaded, and the file info is set last, so FileInfo names the new file
    /// only after a successful load.
    /// </summary>
    protected override void OpenCore(string fileName, bool readOnly, bool loadOnDemand)
    {
        if (!File.Exists(fileName))
        {
            throw new FileNotFoundException(fileName);
        }
        DocumentOpenEventArgs e = new DocumentOpenEventArgs(fileName, readOnly);
        this.OnOpening(e);
        this.LoadFromXmlFile(fileName);
        this.SetFileInfo(new FileInfo(fileName));
    }

    /// <summary>
    /// The previous file name, if any, and the target go into the event, and a handler can cancel
    /// before anything is written. OnSaved sits in finally, so it is raised even when writing
    /// throws, but not after a cancel.
    /// </summary>
    protected override void SaveCore(string fileName, bool saveCopy)
    {
        string oldFileName = this.FileInfo != null ? this.FileInfo.FullName : null;
        DocumentSaveEventArgs e = new DocumentSaveEventArgs(oldFileName, fileName);
        this.OnSaving(e);
        if (e.Cancel)
        {
            return;
        }
        try
        {
            this.SaveToXmlFile("ImageAnalysisSetting", fileName);
        }
        finally
        {
            this.OnSaved(e);
        }
    }

    /// <summary>
    /// Upgrade for files older than SettingVersion: a class whose only interactive parameter has
    /// key "RegionGrow1" gets a "RegionEdit1" edit inserted before it; classes with other parameter
    /// lists stay as they are.
    /// </summary>
    private static void AddInteractiveParameterEditRel10(RegionClass root)
    {
        IList<RegionClass> rcs = root.GetRegionClassList(false, true);
        foreach (RegionClass rc in rcs)
        {
            if (rc.InteractiveParameters.Count == 1
                && rc.InteractiveParameters[0].Key == "RegionGrow1")
            {
                AnalysisInteractiveParameterEdit edit = new AnalysisInteractiveParameterEdit("RegionEdit1");
                rc.InteractiveParameters.Insert(0, edit);
            }
        }
    }

    /// <summary>
    /// Reverse step, done on a clone so the live tree is left unchanged: a class with exactly two
    /// parameters led by "RegionEdit1" loses that first entry.
    /// </summary>
    private static RegionClass RemoveInteractiveParameterEditRel10(RegionClass root)
    {
        RegionClass rcClone = root.Clone() as RegionClass;
        IList<RegionClass> rcs = rcClone.GetRegionClassList(false, true);
        foreach (RegionClass rc in rcs)
        {
            if (rc.InteractiveParameters.Count == 2
                && rc.InteractiveParameters[0].Key == "RegionEdit1")
            {
                rc.InteractiveParameters.RemoveAt(0);
            }
        }
        return rcClone;
    }

    private string GetDebugText()
    {
        if (this.root != null && this.root.HasChildren)
        {
            return string.Format("ImageAnalysisSetting: Name({0}); Count({1})",
                this.Name, this.root.Parts.Count.ToString());
        }
        return string.Format("ImageAnalysisSetting: Name({0}); Count(0)",
            this.Name);
    }

    /// <summary>
    /// Collects every ID in the tree plus 255 as an upper bound, drops the first entry when its ID
    /// is 0 (the root's ID in a top-down list), sorts the rest and returns an enumerator already
    /// moved to the first free ID. Callers therefore read Current first and call MoveNext for the
    /// next one. For IDs 0, 1, 2 and 5, the sequence is 3, 4, 6, 7 and on up to 254.
    /// </summary>
    private static IEnumerator<int> GetFreeIdEnumerator(RegionClass rc)
    {
        IList<RegionClass> rcs = rc.GetRegionClassList(true, true);
        List<SortItem1> items = new List<SortItem1>();
        foreach (RegionClass item in rcs)
        {
            items.Add(new SortItem1(item.ID));
        }
        items.Add(new SortItem1(255));
        if (items[0].Key == 0)
            items.RemoveAt(0);
        SortItem1[] sorted = items.ToArray();
        Heapsort<SortItem1>.Sort(sorted, sorted.Length);
        IEnumerator<int> enumerator = GetNextFreeID(sorted).GetEnumerator();
        enumerator.MoveNext();
        return enumerator;
    }
    
    /// <summary>
    /// Erzeugt eindeutige ids für alle neuen regionClasses.
    /// </summary>
    /// <param name="rcold"></param>
    /// <param name="rcnew"></param>
    private static void AssignIds(RegionClass rcold, RegionClass rcnew)
    {
        // Free IDs come from the existing tree, so the new subtree's IDs do not clash with it. A
        // two-class subtree gets the first two free IDs, and both names take the first one as
        // suffix: a template "Classes"/"Class" with free IDs 3 and 4 becomes "Classes3" (ID 3) and
        // "Class3" (ID 4). Any other size gives each class, in top-down order, its own next free
        // ID and that ID as name suffix.
        IEnumerator<int> freeid = GetFreeIdEnumerator(rcold);

        IList<RegionClass> rcs = rcnew.GetRegionClassList(true, true);
        if (rcs.Count == 2)
        {
            int classesId = freeid.Current;
            freeid.MoveNext();
            int classId = freeid.Current;

            RegionClass rcItem = rcs[0];
            rcItem.ID = classesId;
            rcItem.Name = string.Format("{0}{1}", rcItem.Name, classesId);

            rcItem = rcs[1];
            rcItem.ID = classId;
            rcItem.Name = string.Format("{0}{1}", rcItem.Name, classesId);
        }
        else
        {
            foreach (RegionClass rcItem in rcs)
            {
                rcItem.ID = freeid.Current;
                string name = string.Format("{0}{1}", rcItem.Name, rcItem.ID);
                rcItem.Name = name;
                freeid.MoveNext();
            }
        }
    }

    /// <summary>
    /// Walks the keys in ascending order with a counter starting at 1: every value below the
    /// current key is yielded, and the key itself is skipped. Keys 1, 2, 5 and 255 yield 3, 4, then
    /// 6 to 254; the sequence ends at the last key, so 255 and above are never produced.
    /// </summary>
    private static IEnumerable<int> GetNextFreeID(SortItem1[] items)
    {
        int length = items.Length;
        for (int i = 0, test = 1; i < length; i++)
        {
            while (test < items[i].Key)
            {
                yield return test;
                test++;
            }
            test++;
        }
        yield break;
    }

    /// <summary>
    /// The parent gets ID -1 and the root ID 0, both white and of type Or. GetFreeIdEnumerator
    /// relies on the root's 0 to drop it, so real classes start at 1.
    /// </summary>
    private static void AddRoot(
        string rootParentName, out RegionClass rootParent,
        string rootName, out RegionClass root)
    {
        rootParent = new RegionClass(rootParentName, -1, Colors.White);
        rootParent.RegionClassType = RegionClassType.Or;
        root = new RegionClass(rootName, 0, Colors.White);
        root.RegionClassType = RegionClassType.Or;
        rootParent.Parts.Add(root);
    }

    /// <summary>
    /// A name that already contains a directory is returned unchanged, extension included. A bare
    /// name goes into the setting subfolder of the user folder, or of the local workgroup folder
    /// for Workgroup, with its extension set to .czias, so both "Cells" and "Cells.xml" end as
    /// Cells.czias there.
    /// </summary>
    private static string GetImageAnalysisSettingPath(string fileName, ImageAnalysisSettingDirectory directoryType)
    {
        string path = Path.GetDirectoryName(fileName);
        if (!string.IsNullOrEmpty(path))
        {
            return fileName;
        }
        SpecialFolder baseDir = SpecialFolder.User;
        if (directoryType == ImageAnalysisSettingDirectory.Workgroup)
        {
            baseDir = SpecialFolder.WorkgroupLocal;
        }
        string dir = ApplicationEnvironment.Instance.GetFolderPath(baseDir);

        dir = Path.Combine(dir, ImageAnalysisSettingCollection.SubFolder, fileName);
        dir = Path.ChangeExtension(dir, Extension);
        return dir;

    }
    /// <summary>
    /// Climbs to the ancestor directly under Root and picks a neighbour of it: the second entry
    /// when it is first, the previous one when it is last, otherwise the next one. With three
    /// entries, index 0 gives 1, index 2 gives 1 and index 1 gives 2; a single entry gives null.
    /// </summary>
    private RegionClass GetSibling(RegionClass rc)
    {
        for (; ; )
        {
            RegionClass parent = GetRegionClassParent(rc.ID);
            if (parent == null)
            {
                return null;
            }

            if (parent == this.Root)
            {
                RegionClass sibling = null;
                int count = this.Root.Parts.Count;
                for (int i = 0; i < count; i++)
                {
                    if (this.Root.Parts[i] == rc)
                    {
                        if (i == 0)
                        {
                            if (count > 1)
                            {
                                sibling = this.Root.Parts[1];
                            }
                        }
                        else if (i == count - 1)
                        {
                            sibling = this.Root.Parts[i - 1];
                        }
                        else
                        {
                            sibling = this.Root.Parts[i + 1];
                        }
                    }
                }
                return sibling;
            }
            rc = parent;
        }
    }

    /// <summary>
    /// Adds a template copy under parent through AddNodeFromTemplate1, then overwrites the new
    /// entry's name and ID and, if it has a first child, that child's name, ID and channel. Nothing
    /// happens when no copy was added, and the passed IDs are not tested against the tree.
    /// </summary>
    private void AddNodeFromTemplate(RegionClass parent, string collectionClassName, int classesID, string className, int classID, string channelName)
    {
        RegionClass collectionRc = this.AddNodeFromTemplate(parent);
        if (collectionRc == null)
        {
            return;
        }

        collectionRc.Name = collectionClassName;
        collectionRc.ID = classesID;

        if (collectionRc.Parts.Count < 1)
        {
            return;
        }

        RegionClass rc = collectionRc.Parts[0];

        rc.Name = className;
        rc.ID = classID;
        rc.ImageChannelName = channelName;
    }

    /// <summary>
    /// Add to active tree from rootTemplate.
    /// </summary>
    /// <param name="selrc"></param>
    /// <returns></returns>
    private RegionClass AddNodeFromTemplate1(RegionClass selrc)
    {
        // Refuses without a template, or when the active tree already holds more than
        // MaximumRegionClasses classes.
        if (!this.HasTemplate)
        {
            return null;
        }

        IList<RegionClass> all = this.GetRegionClassList(true, true);
        if (all.Count > MaximumRegionClasses)
        {
            return null;
        }

        if (selrc == null)
        {
            selrc = this.Root;
        }
        // The target class's TemplateName chooses a named template; without one, the first
        // template child is used. The copy gets fresh IDs and suffixed names from AssignIds before
        // it is attached.
        string templateName = selrc.TemplateName;

        RegionClass template = this.RootTemplate.Parts[0];
        if (!string.IsNullOrEmpty(templateName))
        {
            template = RegionClass.GetRegionClass(this.RootTemplate, templateName);
        }
        RegionClass nrc = new RegionClass();
        nrc.Copy(template);
        AssignIds(this.Root, nrc);

        // Nesting below the target class happens only when both the licence feature and
        // AllowHierarchy are on; otherwise the copy goes under Root.
        bool isRevision = ZENLicensor.IsLicensed(ZENLicenseID.FeatureRevisionAreaClassification);
        bool isEnabled = isRevision && this.AllowHierarchy;
        RegionClass result = null;
        if (isEnabled)
        {
            if (selrc == null)
            {
                result = AddRegionClass(nrc);
            }
            else
            {
                // A Single takes the copy as its own child; a Collection hands it to its first
                // child, which must be a Single; an Or adds it under Root. A Collection with no
                // children or with a first child of another type returns null and adds nothing.
                switch (selrc.RegionClassType)
                {
                    case RegionClassType.Single:
                        result = new RegionClass();
                        result.Copy(nrc);
                        selrc.Parts.Add(result);
                        break;
                    case RegionClassType.Collection:
                        if (selrc.Parts.Count < 1)
                        {
                            return null;
                        }
                        selrc = selrc.Parts[0];
                        if (selrc.RegionClassType != RegionClassType.Single)
                        {
                            return null;
                        }
                        result = new RegionClass();
                        result.Copy(nrc);
                        selrc.Parts.Add(result);
                        break;
                    case RegionClassType.Or:
                        result = AddRegionClass(nrc);
                        break;
                }
            }
        }
        else
        {
            result = AddRegionClass(nrc);
        }

        // In flat mode the new entry's first child is selected. In both modes Root is selected if
        // nothing in the tree is selected afterwards. The Collection notification follows even
        // when nothing was added.
        if (result != null && result.Parts.Count > 0)
        {
            if (!isEnabled)
            {
                result.Parts[0].IsSelected = true;
            }

            all = this.GetRegionClassList(true, true);
            bool found = false;
            foreach (RegionClass rc in all)
            {
                if (rc.IsSelected)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                this.Root.IsSelected = true;
            }
        }

        this.InvalidateCollection();
        return result;
    }


    /// <summary>
    /// Each call counts one edit; ModificationCount includes this counter.
    /// </summary>
    private void Touch()
    {
        this.modificationCount++;
    }

    #region IXpersistable

    public void LoadFromXml(IXStorage st)
    {
        // Unknown elements kept from an earlier load are dropped before this one is read.
        this.storage.RemoveNodes();

        // if missing - must be present to work.
        this.TilingMode = ImageAnalysisTilingMode.NoTiling;
        // Defaults for elements the file may lack. These setters call Touch, which does no harm
        // because LastModificationCount is set to ModificationCount at the end.
        this.TileSize = DefaultTileSize;
        this.MaxParticleSize = DefaultMaxParticleSize;
        this.MaxDisplaySize = DefaultMaxDisplaySize;
        this.GenerateFrameGraphics = false;
        this.imageAccessorDimension = ImageDimension.Z;

        // Elements are handled in file order. The RegionClass cases test Version, so a Version
        // element must come before them to take effect; SaveToXml writes Version first. Some cases
        // read their value by name from st rather than from stx.
        foreach (IXStorage stx in st.GetElements(null))
        {
            switch (stx.Name)
            {
                case "Version":
                    this.version = stx.GetValue(ImageAnalysisSetting.SettingVersion);
                    break;
                case "Description":
                    this.Description = st.GetElementValue("Description", String.Empty);
                    break;
                case "TilingMode":
                    this.tilingMode = st.GetConvertedElementValue<ImageAnalysisTilingMode>(
                        "TilingMode", ImageAnalysisTilingMode.NoTiling);
                    break;
                case "TileSize":
                    // Tile and particle sizes go straight into the fields, with no Touch and no
                    // clamping.
                    this.tileSize = stx.GetValue<int>(DefaultTileSize);
                    break;
                case "MaxParticleSize":
                    this.maxParticleSize = stx.GetValue<double>(DefaultMaxParticleSize);
                    break;
                case "MaxDisplaySize":
                    // Goes through the setter, so a stored 20000 loads as 10000.
                    this.MaxDisplaySize = stx.GetValue<int>(DefaultMaxDisplaySize);
                    break;
                case "CommonFeaturesExpression":
                    stx.LoadElementData(this.CommonFeaturesExpression);
                    break;
                case "GenerateFrameGraphics":
                    this.generateFrameGraphics = stx.GetValue(false);
                    break;
                case "Script":
                    stx.LoadElementData(this.ScriptDescription);
                    break;
                case "SubImageDimension":
                    this.imageAccessorDimension = st.GetConvertedElementValue<ImageDimension>(
                        "SubImageDimension", ImageDimension.Z);
                    break;
                case "RegionClass":                   
                        // Files older than SettingVersion get the interactive-parameter upgrade
                        // right after the tree is loaded.
                        stx.LoadElementData(this.Root);
                        if (this.Version < ImageAnalysisSetting.SettingVersion)
                        {
                            ImageAnalysisSetting.AddInteractiveParameterEditRel10(this.Root);
                        }                
                    break;
                case "RegionClassTemplate":
                        stx.LoadElementData(this.RootTemplate);
                        if (this.Version < ImageAnalysisSetting.SettingVersion)
                        {
                            ImageAnalysisSetting.AddInteractiveParameterEditRel10(this.RootTemplate);
                        }
                    break;
                case "AnalysisStepCollection":
                    stx.LoadElementData(this.AnalysisStepCollection);
                    // A leading Start step in the file is dropped.
                    if (this.AnalysisStepCollection.Count > 0)
                    {
                        if (this.AnalysisStepCollection[0].Name == AnalyzerStepType.Start.ToString())
                        {
                            this.AnalysisStepCollection.RemoveAt(0);
                        }
                    }
                    break;
                case "AdditionalChannelSetting":
                    stx.LoadElementData(this.AdditionalChannelSetting);
                    break;
                case "MeasureFrame":
                    this.MeasureFrame.LoadFromXmlCzias(st);
                    break;
                case "AnalysisFrameTeach":
                    this.FrameSourceTeach = stx.GetElementValue("Source", String.Empty);
                    break;
                case "AnalysisFrameRun":
                    this.FrameSourceRun = stx.GetElementValue("Source", String.Empty);
                    break;
                case "AnalysisFeatures":
                    this.FeaturesSource = stx.GetElementValue("Source", String.Empty);
                    break;
                case "AnalysisClass":
                    this.ClassSource = stx.GetElementValue("Source", String.Empty);
                    break;
                case "AnalysisClassSelect":
                    this.ClassSelectSource = stx.GetElementValue("Source", String.Empty);
                    break;
                case "CommonParameters":
                    st.LoadElementData("CommonParameters", this.CommonParameters);
                    break;
                default:
                    // Unrecognised elements are kept so SaveToXml can write them back.
                    this.storage.SetElement(stx);
                    break;
            }
        }
        this.LoadFromXmlCore(st);
        // Marks the loaded state as the unmodified baseline.
        this.LastModificationCount = this.ModificationCount;
    }

    public void SaveToXml(IXStorage st)
    {
        // Switching back first makes Root the real tree and RootTemplate the template, so each is
        // saved under its own element; this also changes the object's state.
        this.IsActiveTemplate = false;
        // bSaveCZI is true, so the first branch of each test below runs: Version is written as
        // SettingVersion, and the trees and step list are saved as they are.
        bool bSaveCZI = true;
        if (bSaveCZI)
        {
            st.SetElementValue("Version", SettingVersion);
        }
        else
        {
            st.SetElementValue("Version", this.Version);
        }
        // Optional values are written only when they differ from what loading assumes: no
        // description, no frame graphics, an empty expression, no common parameters.
        if (!string.IsNullOrEmpty(this.Description))
        {
            st.SetElementValue("Description", this.Description);
        }
        st.SetConvertedElementValue<ImageAnalysisTilingMode>("TilingMode", this.TilingMode);
        st.SetElementValue("TileSize", this.TileSize);
        st.SetElementValue("MaxParticleSize", this.MaxParticleSize);
        if (this.GenerateFrameGraphics != false)
        {
            st.SetElementValue("GenerateFrameGraphics", this.GenerateFrameGraphics);
        }
        st.SetElementValue("MaxDisplaySize", this.MaxDisplaySize);
        st.SaveElementData("Script", this.ScriptDescription);
        st.SetConvertedElementValue<ImageDimension>("SubImageDimension", this.ImageAccessorDimension);
        if (!this.CommonFeaturesExpression.IsEmpty)
        {
            st.SaveElementData("CommonFeaturesExpression", this.CommonFeaturesExpression);
        }
        if (bSaveCZI)
        {
            st.SaveElementData("RegionClass", this.Root);
        }
        else
        {
            if (this.Version < ImageAnalysisSetting.SettingVersion)
            {
                RegionClass rcClone = ImageAnalysisSetting.RemoveInteractiveParameterEditRel10(this.Root);
                st.SaveElementData("RegionClass", rcClone);
            }
            else
            {
                st.SaveElementData("RegionClass", this.Root);
            }
        }
        if (this.CommonParameters.Count != 0)
        {
            st.SaveAddElementData("CommonParameters", this.CommonParameters);
        }
        if (bSaveCZI)
        {
            st.SaveElementData("RegionClassTemplate", this.RootTemplate);
        }
        else
        {
            if (this.Version < ImageAnalysisSetting.SettingVersion)
            {
                RegionClass rcClone1 = ImageAnalysisSetting.RemoveInteractiveParameterEditRel10(this.RootTemplate);
                st.SaveElementData("RegionClassTemplate", rcClone1);
            }
            else
            {
                st.SaveElementData("RegionClassTemplate", this.RootTemplate);
            }
        }
        if (bSaveCZI)
        {
            st.SaveElementData("AnalysisStepCollection", this.AnalysisStepCollection);
        }
        else
        {
            bool isSaved = false;
            if ((this.Version < ImageAnalysisSetting.SettingVersion)
                && (this.AnalysisStepCollection.Count > 0)
                && (this.AnalysisStepCollection[0].Name != AnalyzerStepType.Start.ToString()))
            {
                AnalysisStepCollection analysisStepCollection = this.AnalysisStepCollection.Clone() as AnalysisStepCollection;
                analysisStepCollection.Insert(0, new AnalysisStep(AnalyzerStepType.Start.ToString(), false, false));
                st.SaveElementData("AnalysisStepCollection", analysisStepCollection);
                isSaved = true;
            }
            if (!isSaved)
            {
                st.SaveElementData("AnalysisStepCollection", this.AnalysisStepCollection);
            }
        }
        st.SaveElementData("AdditionalChannelSetting", this.AdditionalChannelSetting);
        // Reads the fields, not the properties, so a source whose getter was never read and that
        // stayed empty is not written.
        if (!string.IsNullOrEmpty(this.frameSourceTeach))
        {
            IXStorage stTmp = st.AddElement("AnalysisFrameTeach");
            stTmp.SetElementValue("Source", this.frameSourceTeach);
        }
        if (!string.IsNullOrEmpty(this.frameSourceRun))
        {
            IXStorage stTmp = st.AddElement("AnalysisFrameRun");
            stTmp.SetElementValue("Source", this.frameSourceRun);
        }
        if (!string.IsNullOrEmpty(this.featuresSource))
        {
            IXStorage stTmp = st.AddElement("AnalysisFeatures");
            stTmp.SetElementValue("Source", this.featuresSource);
        }
        if (!string.IsNullOrEmpty(this.classSource))
        {
            IXStorage stTmp = st.AddElement("AnalysisClass");
            stTmp.SetElementValue("Source", this.classSource);
        }
        if (!string.IsNullOrEmpty(this.classSelectSource))
        {
            IXStorage stTmp = st.AddElement("AnalysisClassSelect");
            stTmp.SetElementValue("Source", this.classSelectSource);
        }

        // The frame writes its own elements into st, then the kept unknown elements are added back
        // before the derived-class hook runs.
        this.MeasureFrame.SaveToXmlCzias(st);
        foreach (IXStorage stTmp in this.storage.GetElements(null))
        {
            st.SetElement(stTmp);
        }
        this.SaveToXmlCore(st);
        
    }
    #endregion;
}
}
