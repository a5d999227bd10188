/*
 * Holds the overlay state of one image view: its graphic layers, the active layer and element, the
 * current selection, and the brush, font and line settings offered for shapes. Each drawing-tool
 * button is shown or enabled by checking a category name against two things: the view's visible or
 * enabled tool lists, and what the active layer accepts. The same check covers the seven optional
 * user-defined graphics read from the configuration manager. Layers is filled lazily from
 * FixedLayers or a new empty collection. Overlay visibility and bleach-region visibility are
 * worked out over that collection, with bleach layers kept apart from all others. The image view
 * is held through a weak reference, and changing it moves property-change registration from the
 * old view to the new one.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Zenlelio.Micro.Application;
using CyriTix.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.ViewModels
{

    /// <summary>
    /// This class represents the UI level interface to the Zenlelio.Micro.Graphics component.
    /// All command bindings in XAML should be bound to the commands defined here.
    /// </summary>
    [DataContextEntry("LayersViewModel")]
    public partial class LayersViewModel : ExtendedViewModelBase,IFontSelectorData
    {
        #region Constants
        /// <summary>
        /// Defines the constant string "GraphicElementCollection" to store 
        /// root element name of the overlay 
        /// </summary>
        private const string OverlayXmlRootName = "GraphicElementCollection";

        /// <summary>
        /// Defines a static Int32 group counter.
        /// </summary>
        private static int groupCounter;
        /// <summary>
        /// Defines a list of measurement graphics names.
        /// </summary>
        private static List<string> measurementModuleGraphics;
        /// <summary>
        /// Defines a boolean value to check if InUpdateAllContainerCollection.
        /// </summary>
        private static bool inUpdateAllContainerCollection;
        #endregion

        #region Private Members
        /// <summary>
        /// Created once and never replaced in the shown code. ActiveGraphicManipulatorDictionary
        /// hands out this same instance, so every caller reads and mutates one shared dictionary.
        /// </summary>
        private Dictionary<int, GraphicManipulator> activeGraphicManipulatorDictionary = new Dictionary<int, GraphicManipulator>();
        private GraphicElementCollection selectedElements = new GraphicElementCollection();
        private string numberFormat = "N2";

        // Properties that are exposed for binding
        private GraphicLayerCollection layers;
        private GraphicLayer activeLayer;

        private CollectionView activeLayerElements;
        private GraphicElement activeElement;
        private string nextNewShapeCategory;

        // layers property
        /// <summary>
        /// Defines an object to NextNewShapeCategoryList.
        /// </summary>
        private MetadataListItemCollection nextNewShapeCategoryListItems = new MetadataListItemCollection();

        // line property
        private Brush background = System.Windows.Media.Brushes.Transparent;
        /// <summary>
        /// Starting values for the shape style properties before any user change: transparent
        /// background, white fill, red foreground and new-element colour, black stroke of thickness
        /// 1 and full opacity.
        /// </summary>
        private Brush fill = System.Windows.Media.Brushes.White;
        private Brush foreground = System.Windows.Media.Brushes.Red;
        private double fontSize = 10;
        private Brush newElementColor = System.Windows.Media.Brushes.Red;
        private bool pixelDrawing;
        private Visibility visibility;

        // properties for new shapes
        private string category;
        private bool bleachUsage;
        private bool scanUsage;

        ///<summary>
        ///Font family, font stretch, font weight and font style
        ///as well as respective list item lists
        ///</summary>
        private MetadataListItemCollection fontFamilyListItems = new MetadataListItemCollection();
        private FontFamily fontFamily;
        private FontStretch fontStretch = FontStretches.Normal;
        private MetadataListItemCollection fontStretchListItems = new MetadataListItemCollection();
        private FontStyle fontStyle = FontStyles.Normal;
        //font styles binding list
        private MetadataListItemCollection fontStyleListItems = new MetadataListItemCollection();
        private FontWeight fontWeight = FontWeights.Normal;
        //font weight binding list
        private MetadataListItemCollection fontWeightListItems = new MetadataListItemCollection();

        private MetadataListItemCollection fillStyleListItems = new MetadataListItemCollection();
        //Strike through property is added through font selector
        private bool isFontStrikethrough;
        //Small caps property is added through font selector
        private bool isFontSmallCaps;
        //Underlined property is added through font selector
        private bool isFontUnderline;
        //IsFontUppercase property added through Font selector to select font capital or small caps type.
        private bool isFontUppercase;
        // lineBeginn and lineEnd value
        private MetadataListItemCollection lineBeginStyleListItems = new MetadataListItemCollection();
        private MetadataListItemCollection lineDrawStyleListItems = new MetadataListItemCollection();
        private MetadataListItemCollection lineEndStyleListItems = new MetadataListItemCollection();
        private MetadataListItemCollection borderEffectListItems = new MetadataListItemCollection();
        private MetadataListItemCollection horizontalAlignmentListItems = new MetadataListItemCollection();
        // textbox properties
        private bool readOnly;
        private string text;
        private MetadataListItemCollection verticalAlignmentListItems = new MetadataListItemCollection();
        private MetadataListItemCollection distributeListItems = new MetadataListItemCollection();
        private HorizontalAlignment horizontalAlignment;
        private VerticalAlignment verticalAlignment;
        private FillStyle fillStyle;
        private Brush stroke = System.Windows.Media.Brushes.Black;
        private double strokeThickness = 1;
        private bool? strokeZoomWithImage = false;
        //Opacity property for shapes
        private double opacity = 1;
        private double shaderOpacity = 1;
        private LineDrawStyle lineDrawStyle = LineDrawStyle.Solid;
        private BorderEffect borderEffect;
        private LineEndingsStyle lineEndStyle;
        private LineEndingsStyle lineBeginStyle;
        private WeakEventHandler weakEventHandler;
        // Parameters which are used in Data Binding for automatic Dataacquistion
        /// <summary>
        /// Defines an object to DataSourceListItems.
        /// </summary>
        private MetadataListItemCollection dataSourceListItems = new MetadataListItemCollection();
        /// <summary>
        /// Defines an object to frequent use of Data sources.
        /// </summary>
        private MetadataListItemCollection frequentDataSourceListItems = new MetadataListItemCollection();
        /// <summary>
        /// Defines an object to recent use of Data sources.
        /// </summary>
        private MetadataListItemCollection recentlyUsedDataSourceListItems = new MetadataListItemCollection();
        /// <summary>
        /// Defines a string variable for DataSource.
        /// </summary>
        private string dataSource;
        /// <summary>
        /// Defines a string variable for DataSourceFormat.
        /// </summary>
        private string dataSourceFormat;
        /// <summary>
        /// Defines a boolean variable for lockSelectionPropertyUpdate.
        /// </summary>
        private bool lockSelectionPropertyUpdate;
        /// <summary>
        /// Defines a Brush variable for indeterminateDisplayBrush.
        /// </summary>
        private Brush indeterminateDisplayBrush;
        /// <summary>
        /// Defines a boolean variable for hasNone to check overlay one of the shape is NONE.
        /// </summary>
        private bool hasNone;
        /// <summary>
        /// Defines a boolean variable for hasLines to check .
        /// </summary>
        private bool hasLines;
        /// <summary>
        /// Defines a boolean variable for hasText.
        /// </summary>
        private bool hasText;
        /// <summary>
        /// Defines a boolean variable for hasFill.
        /// </summary>
        private bool hasFill;
        // lineBeginn and lineEnd indeterminate 
        /// <summary>
        /// Defines a boolean variable for hasLineBegin.
        /// </summary>
        private bool hasLineBegin;
        /// <summary>
        /// Defines a boolean variable for  hasLineEnd.
        /// </summary>
        private bool hasLineEnd;
        /// <summary>
        /// Defines a boolean variable for hasAnnotation.
        /// </summary>
        private bool hasAnnotation;
        // indetermin of selection
        /// <summary>
        /// Defines a boolean variable for multipleSelected.
        /// </summary>
        private bool multipleSelected;
        private MetadataListItem backgroundListItem = new MetadataListItem();
        private MetadataListItem fillListItem = new MetadataListItem();
        private MetadataListItem foregroundListItem = new MetadataListItem();
        private MetadataListItem strokeListItem = new MetadataListItem();
        private MetadataListItem fontFamilyListItem = new MetadataListItem();
        private MetadataListItem fontStretchListItem = new MetadataListItem();
        private MetadataListItem fontStyleListItem = new MetadataListItem();
        private MetadataListItem fontWeightListItem = new MetadataListItem();
        private MetadataListItem fillStyleListItem = new MetadataListItem();
        // lineBeginn and lineEnd 
        private MetadataListItem lineBeginStyleListItem = new MetadataListItem();
        private MetadataListItem lineDrawStyleListItem = new MetadataListItem();
        private MetadataListItem lineEndStyleListItem = new MetadataListItem();
        private MetadataListItem borderEffectListItem = new MetadataListItem();
        // Indetermin
        private MetadataListItem indeterminateItem = new MetadataListItem(null, String.Empty, String.Empty, null);
        /// <summary>
        /// Same as indeterminateItem except the last constructor argument is an empty string
        /// instead of null.
        /// </summary>
        private MetadataListItem indeterminateStringItem = new MetadataListItem(null, String.Empty, String.Empty, string.Empty);
        /// <summary>
        /// Unlike the other placeholders, this one carries an actual enum value,
        /// LineDrawStyle.Common.
        /// </summary>
        private MetadataListItem indeterminateLineDrawStyleItem = new MetadataListItem(LineDrawStyle.Common, String.Empty, String.Empty);
        /// <summary>
        /// Carries the text "None" and the key string "OverlayFormatChooser_None" with a null
        /// value, so it differs from the blank placeholders above.
        /// </summary>
        private MetadataListItem indeterminateStringNoneItem = new MetadataListItem(null, "None", "OverlayFormatChooser_None", null);
        private MetadataListItem horizontalAlignmentListItem = new MetadataListItem();
        private MetadataListItem verticalAlignmentListItem = new MetadataListItem();
        private MetadataListItem distributeListItem = new MetadataListItem();
        /// <summary>
        /// Defines an object to isMeasureEnabled.
        /// </summary>
        private bool isMeasureEnabled = true;
        /// <summary>
        /// Defines a boolean variable for isGrouped.
        /// </summary>
        private bool isGrouped;

        /// <summary>
        /// Defines an object to isShapeSelectionKept.
        /// </summary>
        private bool isShapeSelectionKept;

        /// <summary>
        /// A WeakReference does not keep its target alive, so this view model does not prevent the
        /// image view model from being collected. View then returns null.
        /// </summary>
        private WeakReference viewReference;

        /// <summary>
        /// Defines the graphic element used by auto measurement tools.
        /// </summary>
        private GraphicElement autoMeasureElement;

        ///<summary>
        ///   Defines the fixed Graphic Layer collection
        ///</summary>
        private GraphicLayerCollection fixedLayers;
        /// <summary>
        /// Defines the variable Graphic Layer collection.
        /// </summary>
        private GraphicLayerCollection variableLayers;

        /// <summary>
        /// GraphicsManipulator
        /// </summary>
        private GraphicManipulator graphicManipulator;

        /// <summary>
        /// Only meaningful together with autoColorEngine. The setter creates that engine the first
        /// time the flag turns true.
        /// </summary>
        private bool isAutoColor;
        /// <summary>
        /// Stays null until IsAutoColor is first set to true. Turning the flag off later keeps the
        /// existing instance, so re-enabling reuses it.
        /// </summary>
        private Random autoColorEngine;

        private Dictionary<string, MetadataListItemCollection> layerShapeCategoryDir = new Dictionary<string, MetadataListItemCollection>();
        /// <summary>
        /// Defines a StringCollection to availableShapeCategories.
        /// </summary>
        private StringCollection availableShapeCategories = new StringCollection();

        /// <summary>
        /// Defines the front view graphic layer holding the scale bar graphics.
        /// </summary>
        private GraphicLayer frontViewLayer;

        /// <summary>
        /// Created lazily by the ChangedElements getter. Assigning null through the setter only
        /// lasts until the next get, which puts a new empty collection here.
        /// </summary>
        private GraphicElementCollection changedElements;

        /// <summary>
        /// Defines a Boolean variable to use.
        /// </summary>
        private bool use;

        private bool isBoundingBoxShown;
        private bool isScaled;
        /// <summary>
        /// Built on first access to Command with this view model passed in, so each LayersViewModel
        /// owns exactly one OverlayCommand.
        /// </summary>
        private OverlayCommand overlayCommand;
        private GraphicLayerCollection oldLayers;

        /// <summary>
        /// Defines the graphic state change record enabled flag.
        /// </summary>
        private bool isGraphicStateChangeRecordable = true;
        /// <summary>
        /// Built on first access to SubsetOverlayViewModel and kept for the lifetime of this
        /// instance.
        /// </summary>
        private SubsetOverlayViewModel subsetOverlayViewModel;
        private GridViewModel gridViewModel;

        /// <summary>
        /// Indicates whether handling the undoing and redoing of overlay creation / deletion.
        /// </summary>
        private bool isUnRedoEnabled = true;
        private ScalingChangeMode scalingChangeMode;
        private Scaling lastScaling;
        private CyriTix.View.DisplaySetting lastDisplaySetting;

        /// <summary>
        /// Is the grid element selected.
        /// </summary>
        private bool isGridSelected;

        /// <summary>
        /// The last active layer.
        /// </summary>
        private GraphicLayer lastActiveLayer;

        /// <summary>
        /// Defines a pending status of the update measurement feature.
        /// </summary>
        private bool updateMeasurementPending;
        /// <summary>
        /// Starts true. Only the transition to false, through the property setter, attaches the
        /// element-collection handler on the active layer.
        /// </summary>
        private bool newGraphicElementDrawn = true;
        /// <summary>
        /// Do not update measurement if it is false.
        /// </summary>
        private bool isReadyForMeasurement = true;

        /// <summary>
        /// Defines a Boolean variable to check whether GraphicElement is locked or not.
        /// </summary>
        private bool isGraphicElementLocked;
        private bool isShapeDefaultSizeUsed = true;

        /// <summary>
        /// Defaults to All. Changing it through LayersSource calls OnLayersSourceChanged before the
        /// change notification is raised.
        /// </summary>
        private GraphicLayersSource layersSource = GraphicLayersSource.All;

        /// <summary>
        /// Defines a Boolean variable to check whether Active Layer is Automatically set.
        /// </summary>
        private bool isActiveLayerAutomaticSet = true;
        /// <summary>
        /// List of disabled layer usages to hide from the Layer collections
        /// </summary>
        private List<String> disabledLayerUsages;
        //Defines a Boolean variable to check visiblity of the customize button
        private bool isCustomizeButtonVisible = true;
        /// <summary>
        /// Indicates whether updating the selected elements is enabled.
        /// </summary>
        private bool selectedElementsUpdateEnabled = true;
        //Defines a Boolean variable to check visiblity custom buttons bar of overlay view
        private bool isCustomButtonBarVisible = true;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="LayersViewModel"/> class.
        /// </summary>
        public LayersViewModel()
        {
            // The handler is created with this instance before it registers for configuration
            // manager events. Registration needs the handler object, so the two calls cannot swap.
            weakEventHandler = new WeakEventHandler(this);
            weakEventHandler.RegisterToConfigurationManagerEvents();
            // Must run before the next line. indeterminateDisplayBrush is null until this call,
            // and assigning first would leave the placeholder item without a brush.
            CreateInderminateDisplayBrush();
            indeterminateItem.DisplayValue = indeterminateDisplayBrush;
            // Initialize and InitShapeCategory run only after the indeterminate placeholder has
            // its display brush.
            Initialize();
            InitShapeCategory();
            // TrackGraphics is read once, here at construction. An instance created while the flag
            // is false is not registered by this constructor if the flag turns true later.
            if (ObjectObserver.Instance.TrackGraphics)
            {
                ObjectObserver.Instance.Register(this);
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Define the new element drawn event
        /// </summary>
        public event NotifyCollectionChangedEventHandler NewElementDrawn;
        #endregion

        #region public property 
        /// <summary>
        /// Gets or sets the GroupCounter.
        /// </summary>
        /// <value>The GroupCounter.</value>
        /// <matrixref name="MAT.INT.30.06">Overlay Graphic grouping</matrixref>
        public static int GroupCounter
        {
            // Static, so every LayersViewModel in the process reads and writes this single
            // counter. Setting it from one view changes what all others see.
            get { return groupCounter; }
            set { groupCounter = value; }
        }

        /// <summary>
        /// Gets the collection of measurement modules graphics.
        /// </summary>
        public static List<string> MeasurementModuleGraphics
        {
            get
            {
                // Filled on first access and then reused. The list is a plain mutable List shared
                // by all instances, so an Add or Remove by any caller changes it for everyone.
                if (measurementModuleGraphics == null)
                {
                    // Eighteen fixed category names. PolygonGraphics appears here and is also one
                    // of the drawing tool names checked by PolygonGraphicsEnable, so a polygon
                    // counts as both a drawing tool and a measurement graphic.
                    measurementModuleGraphics = new List<string>(new string[]{"LengthGraphics","DistanceGraphics","OpenBezierGraphics","ActivePolylineGraphics","PolylineGraphics","CaliperGraphics",
                    "MultiDistanceGraphics","MultiCalipersGraphics","PolygonGraphics","ActivePolygonGraphics","MultiPolygonGraphics","TiltRectangleGraphics","InOutCircleGraphics","OutInCircleGraphics","PointsCircleGraphics","ConnectedAngleGraphics","DisconnectedAngleGraphics","PointsRelativeGraphics"});
                }
                return measurementModuleGraphics;
            }
        }

        /// <summary>
        /// Gets the dictionary of Graphics manipulators.
        /// </summary>
        public Dictionary<Int32, GraphicManipulator> ActiveGraphicManipulatorDictionary
        {
            // Returns the live dictionary, not a copy. Entries added by callers are visible to
            // every other user of this property.
            get { return activeGraphicManipulatorDictionary; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether document modification is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if document modification is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsDocumentModificationEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is ready for measurement.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is ready for measurement; otherwise, <c>false</c>.
        /// </value>
        public bool IsReadyForMeasurement
        {
            // A plain flag with no PropertyChanged notification. Bindings to it will not refresh
            // when it changes.
            get { return isReadyForMeasurement; }
            set { isReadyForMeasurement = value; }
        }

        /// <summary>
        /// Gets the element for CustomGraphics1.
        /// </summary>
        public GraphicElement CustomGraphics1
        {
            get
            {
                // CustomGraphics is re-read from the configuration manager on every access. It is
                // null when no ApplicationContext exists, so each indexed getter guards both null
                // and count. For example, with three user graphics CustomGraphics1 to 3 return
                // items 0 to 2 and CustomGraphics4 to 7 return null.
                if (CustomGraphics == null || CustomGraphics.Count <= 0)
                {
                    return null;
                }
                return CustomGraphics[0];
            }
        }

        /// <summary>
        /// Gets the element for CustomGraphics2.
        /// </summary>
        public GraphicElement CustomGraphics2
        {
            get
            {
                // Index 1 needs at least two elements, so a count of 0 or 1 gives null.
                if (CustomGraphics == null || CustomGraphics.Count <= 1)
                {
                    return null;
                }
                return CustomGraphics[1];
            }
        }

        /// <summary>
        /// Gets the element for CustomGraphics3.
        /// </summary>
        public GraphicElement CustomGraphics3
        {
            get
            {
                if (CustomGraphics == null || CustomGraphics.Count <= 2)
                {
                    return null;
                }
                return CustomGraphics[2];
            }
        }

        /// <summary>
        /// Gets the element for CustomGraphics4.
        /// </summary>
        public GraphicElement CustomGraphics4
        {
            get
            {
                if (CustomGraphics == null || CustomGraphics.Count <= 3)
                {
                    return null;
                }
                return CustomGraphics[3];
            }
        }

        /// <summary>
        /// Gets the element for CustomGraphics5.
        /// </summary>
        public GraphicElement CustomGraphics5
        {
            get
            {
                if (CustomGraphics == null || CustomGraphics.Count <= 4)
                {
                    return null;
                }
                return CustomGraphics[4];
            }
        }

        /// <summary>
        /// Gets the element for CustomGraphics6.
        /// </summary>
        public GraphicElement CustomGraphics6
        {
            get
            {
                if (CustomGraphics == null || CustomGraphics.Count <= 5)
                {
                    return null;
                }
                return CustomGraphics[5];
            }
        }

        /// <summary>
        /// Gets the element for CustomGraphics7.
        /// </summary>
        public GraphicElement CustomGraphics7
        {
            get
            {
                if (CustomGraphics == null || CustomGraphics.Count <= 6)
                {
                    return null;
                }
                return CustomGraphics[6];
            }
        }

        /// <summary>
        /// Get a value indicating whether the CustomGraphics1 graphic is visible in the view.
        /// </summary>
        public bool CustomGraphics1Enable
        {
            get
            {
                if (CustomGraphics1 == null)
                {
                    return false;
                }

                // A user graphic's own Category is the key for both checks. The button is enabled
                // only when the view enables that category and the active layer accepts it. A
                // missing graphic always gives false.
                return ViewEnabledToolsContains(CustomGraphics1.Category) && ActiveLayerAvailableElementsContains(CustomGraphics1.Category);
            }
        }

        /// <summary>
        /// Get a value indicating whether the CustomGraphics2 graphic is visible in the view.
        /// </summary>
        public bool CustomGraphics2Enable
        {
            get
            {
                if (CustomGraphics2 == null)
                {
                    return false;
                }

                // Same rule as CustomGraphics1Enable applied to the second user graphic. Each
                // EnableN property depends on its CustomGraphicsN getter returning non-null first.
                return ViewEnabledToolsContains(CustomGraphics2.Category) && ActiveLayerAvailableElementsContains(CustomGraphics2.Category);
            }
        }

        /// <summary>
        /// Get a value indicating whether the CustomGraphics3 graphic is visible in the view.
        /// </summary>
        public bool CustomGraphics3Enable
        {
            get
            {
                if (CustomGraphics3 == null)
                {
                    return false;
                }

                return ViewEnabledToolsContains(CustomGraphics3.Category) && ActiveLayerAvailableElementsContains(CustomGraphics3.Category);
            }
        }

        /// <summary>
        /// Get a value indicating whether the CustomGraphics4 graphic is visible in the view.
        /// </summary>
        public bool CustomGraphics4Enable
        {
            get
            {
                if (CustomGraphics4 == null)
                {
                    return false;
                }

                return ViewEnabledToolsContains(CustomGraphics4.Category) && ActiveLayerAvailableElementsContains(CustomGraphics4.Category);
            }
        }

        /// <summary>
        /// Get a value indicating whether the CustomGraphics5 graphic is visible in the view.
        /// </summary>
        public bool CustomGraphics5Enable
        {
            get
            {
                if (CustomGraphics5 == null)
                {
                    return false;
                }

                return ViewEnabledToolsContains(CustomGraphics5.Category) && ActiveLayerAvailableElementsContains(CustomGraphics5.Category);
            }
        }

        /// <summary>
        /// Get a value indicating whether the CustomGraphics6 graphic is visible in the view.
        /// </summary>
        public bool CustomGraphics6Enable
        {
            get
            {
                if (CustomGraphics6 == null)
                {
                    return false;
                }

                return ViewEnabledToolsContains(CustomGraphics6.Category) && ActiveLayerAvailableElementsContains(CustomGraphics6.Category);
            }
        }

        /// <summary>
        /// Get a value indicating whether the CustomGraphics7 graphic is visible in the view.
        /// </summary>
        public bool CustomGraphics7Enable
        {
            get
            {
                if (CustomGraphics7 == null)
                {
                    return false;
                }

                return ViewEnabledToolsContains(CustomGraphics7.Category) && ActiveLayerAvailableElementsContains(CustomGraphics7.Category);
            }
        }

        /// <summary>
        /// Get a value indicating whether the TextBoxGraphics graphic is visible in the view.
        /// </summary>
        public bool TextBoxGraphicsEnable
        {
            get
            {
                // Built-in tools use literal category strings. The literal must match the string
                // held in the view's enabled-tool list and the layer's available elements,
                // otherwise the button stays disabled.
                return ViewEnabledToolsContains("TextBoxGraphics") && ActiveLayerAvailableElementsContains("TextBoxGraphics");
            }
        }

        /// <summary>
        /// Get a value indicating whether the RectRoiGraphics graphic is visible in the view.
        /// </summary>
        public bool RectRoiGraphicsEnable
        {
            get
            {
                // Both conditions must hold. A tool that the view enables is still disabled when
                // the active layer does not list it.
                return ViewEnabledToolsContains("RectRoiGraphics") && ActiveLayerAvailableElementsContains("RectRoiGraphics");
            }
        }

        /// <summary>
        /// Get a value indicating whether the ArrowGraphics graphic is visible in the view.
        /// </summary>
        public bool ArrowGraphicsEnable
        {
            get
            {
                return ViewEnabledToolsContains("ArrowGraphics") && ActiveLayerAvailableElementsContains("ArrowGraphics");
            }
        }

        /// <summary>
        /// Get a value indicating whether the RectangleGraphics graphic is visible in the view.
        /// </summary>
        public bool RectangleGraphicsEnable
        {
            get
            {
                return ViewEnabledToolsContains("RectangleGraphics") && ActiveLayerAvailableElementsContains("RectangleGraphics");
            }
        }

        /// <summary>
        /// Get a value indicating whether the MarkerGraphics graphic is visible in the view.
        /// </summary>
        public bool MarkerGraphicsEnable
        {
            get
            {
                // No matching IsMarkerButtonVisible exists in this class, so for markers only the
                // enabled state is computed here.
                return ViewEnabledToolsContains("MarkerGraphics") && ActiveLayerAvailableElementsContains("MarkerGraphics");
            }
        }

        /// <summary>
        /// Get a value indicating whether the BezierGraphics graphic is visible in the view.
        /// </summary>
        public bool BezierGraphicsEnable
        {
            get
            {
                return ViewEnabledToolsContains("BezierGraphics") && ActiveLayerAvailableElementsContains("BezierGraphics");
            }
        }

        /// <summary>
        /// Get a value indicating whether the CircleGraphics graphic is visible in the view.
        /// </summary>
        public bool CircleGraphicsEnable
        {
            get
            {
                return ViewEnabledToolsContains("CircleGraphics") && ActiveLayerAvailableElementsContains("CircleGraphics");
            }
        }

        /// <summary>
        /// Get a value indicating whether the PolygonGraphics graphic is visible in the view.
        /// </summary>
        public bool PolygonGraphicsEnable
        {
            get
            {
                return ViewEnabledToolsContains("PolygonGraphics") && ActiveLayerAvailableElementsContains("PolygonGraphics");
            }
        }

        /// <summary>
        /// Get a value indicating whether the ScaleBarGraphics graphic is visible in the view.
        /// </summary>
        public bool ScaleBarGraphicsEnable
        {
            get
            {
                // The scale bar follows the same two checks as the other built-in tools. The
                // FrontViewLayer's own scale bars are not involved.
                return ViewEnabledToolsContains("ScaleBarGraphics") && ActiveLayerAvailableElementsContains("ScaleBarGraphics");
            }
        }

        public bool IsTextButtonVisible
        {
            get
            {

                // Visibility checks only the view's visible-tool list, not the active layer. A
                // button can therefore be visible yet disabled when TextBoxGraphicsEnable is
                // false.
                return ViewVisibleToolsContains("TextBoxGraphics");
            }
        }
        public bool IsRoiButtonVisible
        {
            get
            {

                // Same visibility-only rule as the text button. Enabling is decided separately by
                // RectRoiGraphicsEnable.
                return ViewVisibleToolsContains("RectRoiGraphics");
            }
        }
        public bool IsArrowButtonVisible
        {
            get
            {

                return ViewVisibleToolsContains("ArrowGraphics");
            }
        }

        public bool IsRectangleButtonVisible
        {
            get
            {

                return ViewVisibleToolsContains("RectangleGraphics");
            }
        }

        public bool IsBezierButtonVisible
        {
            get
            {

                return ViewVisibleToolsContains("BezierGraphics");
            }
        }

        public bool IsCircleButtonVisible
        {
            get
            {

                return ViewVisibleToolsContains("CircleGraphics");
            }
        }

        public bool IsPolygonButtonVisible
        {
            get
            {

                return ViewVisibleToolsContains("PolygonGraphics");
            }
        }

        public bool IsScaleBarButtonVisible
        {
            get
            {

                // Independent of ScaleBarGraphicsEnable. Visible and enabled states can differ for
                // the same tool.
                return ViewVisibleToolsContains("ScaleBarGraphics");
            }
        }

        public GraphicLayersSource LayersSource
        {
            get { return layersSource; }
            set
            {
                // Assigning the current value does nothing. OnLayersSourceChanged runs before the
                // notification, so listeners reacting to "LayersSource" see the state after the
                // change has been handled.
                if (layersSource != value)
                {
                    layersSource = value;
                    OnLayersSourceChanged();
                    OnPropertyChanged("LayersSource");
                }
            }
        }

        /// <summary>
        /// Gets the user defined graphic elements.
        /// </summary>
        public GraphicElementCollection CustomGraphics
        {
            get
            {
                GraphicElementCollection graphicElements = null;

                // Without a current ApplicationContext the configuration manager is not consulted
                // and null is returned. All CustomGraphicsN and their Enable properties then
                // report null or false.
                if (ApplicationContext.Current != null)
                {
                    graphicElements = ConfigurationManager.Instance.UserGraphics.Graphics;
                }

                return graphicElements;
            }
        }

        /// <summary>
        /// Gets the subset overlay view model.
        /// </summary>
        public SubsetOverlayViewModel SubsetOverlayViewModel
        {
            get
            {
                if (subsetOverlayViewModel == null)
                {
                    // Passes this instance to the subset view model. It is created once and the
                    // same object is returned afterwards.
                    subsetOverlayViewModel = new SubsetOverlayViewModel(this);
                }
                return subsetOverlayViewModel;
            }
        }

        /// <summary>
        /// Gets the overlay command.
        /// </summary>
        /// <value>
        /// The overlay command.
        /// </value>
        /// <matrixref name="MAT.EXT.30.24.10"></matrixref>
        public OverlayCommand Command
        {
            get
            {
                if (overlayCommand == null)
                {
                    // Created on first use. The IsBleachROIVisible setter goes through this
                    // property, so showing the bleach region also creates the command object.
                    overlayCommand = new OverlayCommand(this);
                }
                return overlayCommand;
            }
        }

        /// <summary>
        /// Gets or sets the changed elements.
        /// </summary>
        /// <value>
        /// The changed elements.
        /// </value>
        /// <matrixref name="MAT.EXT.30.24.23">To record changed elements</matrixref>
        public GraphicElementCollection ChangedElements
        {
            get
            {
                // The getter never returns null. A lazily created empty collection is stored
                // without raising a change notification.
                if (changedElements == null)
                {
                    changedElements = new GraphicElementCollection();
                }
                return changedElements;
            }
            set
            {
                // Assigning the same reference skips the notification. Assigning null is allowed,
                // and the next get replaces it with a new empty collection.
                if (changedElements != value)
                {
                    changedElements = value;
                    OnPropertyChanged("ChangedElements");
                }
            }
        }

        /// <summary>
        /// Gets the front view Graphic layer holding a horizontal and a vertical scale bar.
        /// </summary>
        public GraphicLayer FrontViewLayer
        {
            get
            {
                // Built once and cached. Later scaling changes are not reapplied by this getter,
                // which only calls UpdateScaling when the layer is first created.
                if (frontViewLayer == null)
                {
                    frontViewLayer = new GraphicLayer("FrontView");

                    // Horizontal bar from (0,0) to (100,0) with Length 100, so its end coordinates
                    // and length agree.
                    ScaleBarGraphics horizontalScaleBarGraphics = new ScaleBarGraphics();
                    horizontalScaleBarGraphics.X1 = 0;
                    horizontalScaleBarGraphics.Y1 = 0;
                    horizontalScaleBarGraphics.X2 = 100;
                    horizontalScaleBarGraphics.Y2 = 0;
                    horizontalScaleBarGraphics.Length = 100;

                    // Vertical bar from (0,0) to (0,100) with Length 100. Its orientation is set
                    // to Vertical because the default orientation is not changed here for the
                    // horizontal one.
                    ScaleBarGraphics verticalScaleBarGraphics = new ScaleBarGraphics();
                    verticalScaleBarGraphics.X1 = 0;
                    verticalScaleBarGraphics.Y1 = 0;
                    verticalScaleBarGraphics.X2 = 0;
                    verticalScaleBarGraphics.Y2 = 100;
                    verticalScaleBarGraphics.Length = 100;
                    verticalScaleBarGraphics.Orientation = System.Windows.Controls.Orientation.Vertical;

                    frontViewLayer.Elements.Add(horizontalScaleBarGraphics);
                    frontViewLayer.Elements.Add(verticalScaleBarGraphics);


                    // Reads View.Scaling, so View must already be set when FrontViewLayer is first
                    // accessed. A null View would throw here, and no layer would be cached.
                    GraphicsHelper.UpdateScaling(horizontalScaleBarGraphics, View.Scaling);
                    GraphicsHelper.UpdateScaling(verticalScaleBarGraphics, View.Scaling);
                }
                return frontViewLayer;
            }
        }

        /// <summary>
        /// Gets the list of  disabled layer usages
        /// </summary>
        /// <value>
        /// The disabled layer usages.
        /// </value>
        /// <matrixref name="MAT.EXT.30.24.26">Drawing tools based on graphic layer</matrixref>
        public List<String> DisabledLayerUsages
        {
            get
            {
                // Built lazily with the FrontView and TestTile usage names taken from the enum's
                // ToString. The returned list is mutable, so callers can add further usages to
                // hide.
                if (this.disabledLayerUsages == null)
                {
                    this.disabledLayerUsages = new List<string>();
                    this.disabledLayerUsages.Add(GraphicLayerUsage.FrontView.ToString());
                    this.disabledLayerUsages.Add(GraphicLayerUsage.TestTile.ToString());
                }
                return this.disabledLayerUsages;
            }
        }

        /// <summary>
        /// List of exclusive layer usages for overlay functions.
        /// </summary>
        /// <value>
        /// The exclusive layer usages.
        /// </value>
        /// <matrixref name="MAT.EXT.30.24.14"></matrixref>
        public List<String> ExclusiveLayerUsages
        {
            // Auto-property with no default. It stays null until someone assigns it.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is auto color.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is auto color; otherwise, <c>false</c>.
        /// </value>
        public bool IsAutoColor
        {
            get { return isAutoColor; }
            set
            {
                if (isAutoColor != value)
                {
                    isAutoColor = value;
                    // The engine is created only on the first switch to true. The default Random
                    // constructor seeds from the system clock.
                    if (isAutoColor && autoColorEngine == null)
                    {
                        autoColorEngine = new Random();
                    }
                    OnPropertyChanged("IsAutoColor");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is custom button bar visible].
        /// </summary>
        /// <value>
        /// <c>true</c> if [is custom button bar visible]; otherwise, <c>false</c>.
        /// </value>
        public bool IsCustomButtonBarVisible
        {
            get
            {
                // The flag alone is not enough. Without at least one user graphic, CustomGraphics1
                // is null and the bar is reported hidden. The setter raises no notification.
                return isCustomButtonBarVisible && CustomGraphics1 != null;
            }
            set { isCustomButtonBarVisible = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is customize button visible].
        /// </summary>
        /// <value>
        /// <c>true</c> if [is customize button visible]; otherwise, <c>false</c>.
        /// </value>
        public bool IsCustomizeButtonVisible
        {
            get
            {
                return isCustomizeButtonVisible;
            }
            // Stored flag only. No PropertyChanged is raised, so bound controls do not refresh
            // when it is set.
            set { isCustomizeButtonVisible = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating the overlay is visible in the view.
        /// </summary>
        /// <remarks>
        /// Layers of the Bleach usage are not taken into account.
        /// </remarks>
        /// <matrixref name="MAT.EXT.30.24.20">Allow hiding and displaying of overlay</matrixref>
        public bool IsOverlayVisible
        {
            get
            {
                // Layers never returns null, because its getter falls back to a new empty
                // collection. An empty collection gives false here.
                if (Layers == null)
                    return false;
                foreach (GraphicLayer layer in Layers)
                {
                    // Only Visibility.Visible counts, and bleach layers are skipped. For example,
                    // a visible bleach layer with a hidden annotation layer gives false. One
                    // visible non-bleach layer among hidden ones gives true.
                    if (layer.Usage != GraphicLayerUsage.Bleach.ToString() && layer.Visibility == Visibility.Visible)
                        return true;
                }
                return false;

            }
            set
            {
                if (Layers != null)
                {
                    foreach (GraphicLayer layer in Layers)
                    {
                        // Hiding uses Hidden, not Collapsed. Bleach layers keep their visibility,
                        // which IsBleachROIVisible controls on its own.
                        if (layer.Usage != GraphicLayerUsage.Bleach.ToString())
                            layer.Visibility = value ? Visibility.Visible : Visibility.Hidden;
                    }
                    // Only "IsOverlayVisible" is raised. IsBleachROIVisible is unaffected, since
                    // bleach layers were not touched.
                    OnPropertyChanged("IsOverlayVisible");
                }
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether Bleach ROI is visible in the view.
        /// </summary>
        /// <matrixref name="MAT.EXT.30.24.25"></matrixref>
        public Boolean IsBleachROIVisible
        {
            get
            {
                if (Layers == null)
                    return false;

                // Only the first layer with bleach usage is considered. Any later bleach layers
                // are ignored.
                GraphicLayer bleachLayer = Layers.FindFirstLayer(GraphicLayerUsage.Bleach.ToString());
                // All three must hold: the layer exists, it is Visible, and it has at least one
                // element. A visible bleach layer with zero elements reports false.
                if (bleachLayer != null && bleachLayer.Visibility == Visibility.Visible && bleachLayer.Elements.Count > 0)
                    return true;
                return false;

            }
            set
            {
                // Showing first asks the command to insert a bleach region, so the layer looked up
                // next may hold elements. Hiding inserts nothing and removes nothing.
                if (value)
                    Command.InsertBleachROI();
                GraphicLayer bleachLayer = Layers.FindFirstLayer(GraphicLayerUsage.Bleach.ToString());
                if (bleachLayer != null)
                    bleachLayer.Visibility = value ? Visibility.Visible : Visibility.Hidden;
                // Raised on every assignment, including when the value is already the current
                // state.
                OnPropertyChanged("IsBleachROIVisible");
            }
        }


        /// <summary>
        /// Gets a value indicating whether [is overlay selected].
        /// </summary>
        /// <value><c>true</c> if [is overlay selected]; otherwise, <c>false</c>.</value>
        public Boolean IsOverlaySelected
        {
            get
            {
                // Computed on each read from SelectedElements. An empty or null selection both
                // give false.
                return SelectedElements != null && SelectedElements.Count > 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [is polygon selected].
        /// </summary>
        /// <value><c>true</c> if [is polygon selected]; otherwise, <c>false</c>.</value>
        public Boolean IsPolygonSelected
        {
            get
            {
                if (SelectedElements != null && SelectedElements.Count > 0)
                {
                    foreach (GraphicElement element in SelectedElements)
                    {
                        // Uses the is operator, so elements of any type derived from
                        // PolygonGraphics also count. One match among many selected elements is
                        // enough.
                        if (element is PolygonGraphics)
                        {
                            return true;
                        }
                    }

                }
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [is closed polygon selected].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [is closed polygon selected]; otherwise, <c>false</c>.
        /// </value>
        public Boolean IsClosedPolygonSelected
        {
            get
            {
                if (SelectedElements != null && SelectedElements.Count > 0)
                {
                    foreach (GraphicElement element in SelectedElements)
                    {
                        PolygonGraphics polygon = element as PolygonGraphics;
                        // Open polygons are skipped. The result is true only if at least one
                        // selected polygon has Closed set.
                        if (polygon != null && polygon.Closed)
                        {
                            return true;
                        }
                    }

                }
                return false;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has new graphic elements.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has new graphic elements; otherwise, <c>false</c>.
        /// </value>
        public Boolean NewGraphicElementDrawn
        {
            get { return newGraphicElementDrawn; }
            set
            {
                // Assigning the current value does nothing, so the handler below is attached only
                // on a true-to-false change.
                if (newGraphicElementDrawn != value)
                {
                    newGraphicElementDrawn = value;
                    OnPropertyChanged("NewGraphicElementDrawn");
                    if (!newGraphicElementDrawn)
                    {
                        // The handler goes on the element collection of whichever layer is active
                        // at this moment. ActiveLayer must be non-null here. Setting the flag back
                        // to true only raises the notification.
                        ActiveLayer.Elements.CollectionChanged += new NotifyCollectionChangedEventHandler(OnElementsCollectionChangedAfterNewElementDrawn);

                    }
                }
            }
        }

        public Boolean IsGraphicStateChangeRecordable
        {
            // The value is copied into a manipulator only when one is assigned through
            // GraphicManipulator. Changing this flag afterwards does not reach the current
            // manipulator.
            get { return isGraphicStateChangeRecordable; }
            set { isGraphicStateChangeRecordable = value; }
        }

        /// <summary>
        /// Gets or sets the graphic manipulator.
        /// </summary>
        /// <value>The graphic manipulator.</value>
        public GraphicManipulator GraphicManipulator
        {
            get { return graphicManipulator; }
            set
            {
                if (graphicManipulator != value)
                {
                    // The old manipulator is unhooked and then uninitialized before being
                    // replaced, so it no longer reports property changes to this instance.
                    if (graphicManipulator != null)
                    {
                        graphicManipulator.PropertyChanged -= new PropertyChangedEventHandler(OnGraphicManipulatorPropertyChanged);
                        graphicManipulator.Uninitialize();
                    }
                    graphicManipulator = value;
                    if (graphicManipulator != null)
                    {
                        // The new manipulator takes the current record flag before its handler is
                        // attached. Assigning null only tears down the previous manipulator.
                        graphicManipulator.IsStateChangeRecordEnabled = this.IsGraphicStateChangeRecordable;
                        graphicManipulator.PropertyChanged += new PropertyChangedEventHandler(OnGraphicManipulatorPropertyChanged);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets measurement tool graphic element.
        /// </summary>
        public GraphicElement AutoMeasureElement
        {
            get { return autoMeasureElement; }
            set
            {
                // Standard change guard. Assigning the same element raises no notification.
                if (autoMeasureElement != value)
                {
                    autoMeasureElement = value;
                    OnPropertyChanged("AutoMeasureElement");
                }
            }
        }

        public ImageViewModel View
        {
            get
            {
                // Null is returned when no view was ever set, when the target has been collected,
                // or when the target is not an ImageViewModel.
                if (viewReference == null)
                {
                    return null;
                }
                return viewReference.Target as ImageViewModel;
            }
            set
            {
                if (View != value)
                {
                    // Unregistration must happen before the reference is overwritten. The old view
                    // is reached only through the getter, and after the next line it would no
                    // longer be reachable. Assigning null unregisters the old view and stores a
                    // reference with no target.
                    UnregisterViewPropertyChangedEvents(View);
                    viewReference = new WeakReference(value);
                    RegisterViewPropertyChangedEvents(value);
                }
            }
        }
        /// <summary>
        /// Gets or sets the layers.
        /// </summary>
        /// <matrixref name="MAT.EXT.30.24.26">Drawing tools based on graphic layer</matrixref>
        public GraphicLayerCollection Layers
        {
            get
            {
                // Fallback order: the cached field first, then FixedLayers, then a new empty
                // collection. The first non-null result is kept in the field for later reads.
                if (layers == null)
                {
                    layers = FixedLayers;
                }
                if (layers == null)
                {
                    layers = new GraphicLayerCollection();
                }

                // RemoveUnusedLayers runs on every read of Layers, not only when the collection is
                // first created. Every property that reads Layers triggers it.
                RemoveUnusedLayers();

                return layers;
            }
            set
            {
                // All assignments go through SetLayers. The getter's lazy fallback applies only
                // while the field is still null.
                SetLayers(value);
            }
        }
        #endregion

    }

}
