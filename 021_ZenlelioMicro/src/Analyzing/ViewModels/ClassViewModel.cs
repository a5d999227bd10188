/*
 * Drives a step-by-step image analysis wizard against an ImageAnalysis2dView: BeginViewModel
 * stores a step name and runs that step's Activate method, and EndViewModel runs the matching
 * Deactivate method and clears the current AnalysisStep. The current ImageAnalysisSetting is the
 * shared state. Assigning it rebuilds the IAnalyzerWizard (teach or run form), and every step
 * reads the setting's selected region class, conditions and parameters, then pushes the analyzer
 * results back into the viewer through UpdateMeasurementData. Per-step helper view models are
 * built lazily from type names held in the setting. The tiling, frame and segmentation steps save
 * the zoom range, zoom and viewport origin when they are left and put them back on the next entry.
 * Condition, segmentation and measurement refreshes are debounced through DispatcherTimers, and
 * the condition and interactive steps each keep an undo stack that is emptied and given a new
 * baseline whenever the step or the selected class changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows.Data;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.Processing;
using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.Analyzing.Apl;
using CyriTix.ViewModels;
using CyriTix;
using System.Linq.Expressions;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.ViewModels;
using Zenlelio.Micro.Graphics;
using CyriTix.View;
using Zenlelio.Micro.Analyzing.Controls;
using CyriTix.Primitives;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Data;
using System.Xml.Serialization;
using System.Security;
using Zenlelio.Micro.Utilities;
using System.Windows;
using Zenlelio.Micro.Diagnostics;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections;
using Zenlelio.Micro.Analyzing.Graphics;
using Zenlelio.Micro.Document;
using System.Windows.Input;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Application;
using System.Windows.Threading;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;

#region Class ClassViewModel

namespace Zenlelio.Micro.Analyzing.ViewModels
{
    /// <summary>
    /// One instance serves every wizard page. Which page is live is decided only by
    /// CurrentAnalysisStep: the private IsActivated properties compare its Name with fixed step
    /// names, so a selected-class change is routed to exactly one step's handler. A step that is
    /// not in the setting's AnalysisStepCollection never becomes current, and none of those
    /// handlers runs for it.
    /// </summary>
    [DataContextEntry("ClassViewModel")]
    public class ClassViewModel : ExtendedViewModelBase
    {
        #region Delegates
        /// <summary>
        /// Reference width used to derive the segmentation minimum zoom for wide images. With
        /// MaxDisplaySize 3000, 1500 / 3000 gives 0.5, so zooming out stops at a level where 3000
        /// image pixels span this width.
        /// </summary>
        private const double ControlWidth = 1500;

        // Event Handler for ImageAnalysisSettingChanged
        public event EventHandler<ImageAnalysisSettingChangedEventArgs> ImageAnalysisSettingChanged;
        #endregion

        #region Internal Data Members
        // Members of CurrentClassViewModel
        private ImageDocument imageDocument;
        private Imaging.ImageDocument maskImageDocument;
        private Imaging.ViewModels.MultiImageSplitViewModel splitViewer;
        private ImageAnalysis2dView viewer;
        private ImageAnalysisSetting imageAnalysisSetting;
        private IAnalyzerWizard analyzerWizard;
        private List<ImageChannelInformation> imageChannelInformation;
        private Imaging.View.ChannelSettingCollection imageChannels;
        private ImageAnalysisSettingCollection imageAnalysisSettingCollection;
        /// <summary>
        /// Step helper view models are created on the first read of their properties and cached
        /// from then on. A null here means they have not been built yet, or that the last build
        /// attempt returned null.
        /// </summary>
        private AnalysisChannelBase analysisChannelViewModel = null;
        private AnalysisTilingBase analysisTilingViewModel = null;
        private AnalysisClassBase analysisClassViewModel = null;
        /// <summary>
        /// Tiling view state is captured when the tiling step is left and re-applied on the next
        /// entry. The restore only happens once isFirstCalledTiling is true.
        /// </summary>
        private double oldMinZoomTiling;
        private double oldMaxZoomTiling;
        private Point oldViewPortOriginTiling;
        /// <summary>
        /// Stays false until ActivateTiling has run once. While it is false, activation records the
        /// viewer's current zoom state instead of restoring a saved one.
        /// </summary>
        private bool isFirstCalledTiling = false;
        private string stepName;
        private bool isShowPhases = false;
        private bool isShowTree = true;
        private bool showModeToogleState = true;
        private bool isSelectedRegionClass = false;
        private bool isShowAll = false;
        private bool isRegionClassCollectionSelected = false;
        /// <summary>
        /// Backing field of CurrentAnalysisStep. Its setter moves the MustExecute subscription from
        /// the old step to the new one.
        /// </summary>
        private AnalysisStep currentAnalysisStep;
        private bool isConditionEditingEnabled = false;
        /// <summary>
        /// Holds whole-setting condition snapshots for undo and redo. Items are compared with the
        /// default equality comparer of the snapshot type.
        /// </summary>
        private readonly UndoStack<UndoItemAnalysisConditionCollectionList> undoStackCondition = new UndoStack<UndoItemAnalysisConditionCollectionList>(EqualityComparer<UndoItemAnalysisConditionCollectionList>.Default);
        /// <summary>
        /// Flat working list of the selected class's conditions. UpdateConditions refills it, and
        /// its ItemChanged event drives the debounced condition preview.
        /// </summary>
        private AnalysisConditionCollection conditions = new AnalysisConditionCollection();
        /// <summary>
        /// Debounce timer for condition previews. It is created on the first trigger and dropped by
        /// DeactivateCondition.
        /// </summary>
        private DispatcherTimer dispatcherTimerCondition = null;
        private RegionConditionSelectionWindow regionConditionSelectionWindow = null;
        private AnalysisFeaturesBase analysisFeaturesViewModel = null;
        private AnalysisFrameBase analysisFrameViewModel = null;
        /// <summary>
        /// A value of -1 means no frame zoom has been recorded. The restore path applies the zoom
        /// only when the stored value is greater than zero.
        /// </summary>
        private double oldZoomFrame = -1;
        private double oldMinZoomFrame;
        private double oldMaxZoomFrame;
        private Point oldViewPortOriginFrame;
        private bool isFirstCalledFrame = false;
        private bool isActivated = false;
        /// <summary>
        /// Snapshots of one region class's interactive regions, taken by PushUndoInteractive and
        /// replayed by DodoInteractive.
        /// </summary>
        private UndoStack<UndoItemRegion> undoStackInteractive = new UndoStack<UndoItemRegion>();
        private AnalysisInteractiveParameterCollection interactiveParameters = new AnalysisInteractiveParameterCollection();
        private Regions2dCollection regionsCollectionInteractive;
        private bool isInteractiveEditingEnabled = false;
        /// <summary>
        /// Default collection view over the interactive parameter view models. Its current item is
        /// the active editing tool, and changes to that item activate and deactivate the tools.
        /// </summary>
        private CollectionView collectionView = null;
        private ObservableCollection<AnalysisInteractiveParameterViewModel> analysisInteractiveParameterViewModelCollection = null;
        /// <summary>
        /// Key of the interactive parameter that was current last, used to reselect the same tool
        /// after the list is rebuilt. Reset clears it.
        /// </summary>
        private string lastParaName = string.Empty;
        /// <summary>
        /// Interactive parameter view models are reused across rebuilds. The cache is keyed by
        /// region class name plus parameter key, so returning to a class gets back the same objects
        /// along with their state.
        /// </summary>
        private readonly CreatedViewModels createdViewModels = new CreatedViewModels();
        private DispatcherTimer dispatcherTimerMeasure = null;
        /// <summary>
        /// Cached segmentation parameter view models. Null means AnalysisParametersViewModel
        /// rebuilds the list on its next read.
        /// </summary>
        private ObservableCollection<AnalysisParameterViewModel> acvmSegmentationList = null;
        /// <summary>
        /// Properties of the selected class's source channel, filled by
        /// ImageAnalysisSettingHelper.GetImageProperties. Both the interactive and the segmentation
        /// parameter setup copy them into their parameters.
        /// </summary>
        private bool isColor;
        private PixelType pixelType;
        private int validBits;
        /// <summary>
        /// Viewer minimum zoom captured by UpdateOrgMinZoom. It stays -1 until a tiling, frame or
        /// segmentation step is first entered, and ActivateInteractive uses it only when it is
        /// greater than zero.
        /// </summary>
        private double orgMinZoom = -1;
        private double oldMinZoomSegmentation = 0;
        private double oldMaxZoomSegmentation = 0;
        private Point oldViewPortOriginSegmentation = new Point();
        /// <summary>
        /// A value of -1 means no segmentation zoom has been recorded yet.
        /// </summary>
        private double oldZoomSegmentation = -1;
        private DispatcherTimer dispatcherTimerSegment = null;
        /// <summary>
        /// The threshold histogram view model from the latest parameter build. SegmentImage feeds
        /// it histogram images and the ROI after every segmentation.
        /// </summary>
        private AnalysisParameterThresholdHistogramViewModel analysisParameterThresholdHistogramViewModel;
        /// <summary>
        /// The interactive segmentation parameter that receives viewer clicks. While it is
        /// non-null, Viewer_MouseDownSegmentation is attached, and DisconnectParameters detaches
        /// the handler when it clears this field.
        /// </summary>
        private AnalysisParameterBaseInteractive analysisParameterBaseInteractiveSeg = null;
        private bool isFirstCalledSegmentation = false;
        /// <summary>
        /// The measure frame that was in force before ActivateSegmentation swapped in an
        /// anywhere-mode clone. DeactivateSegmentation puts it back.
        /// </summary>
        private MeasureFrame frameOld = null;
        /// <summary>
        /// TriggerSegment sets this to false and SegmentEvent sets it to true. A false value on
        /// deactivation means the last debounced segmentation never ran, so one final segmentation
        /// is done synchronously.
        /// </summary>
        private bool segmentationExecuted = false;
        #endregion

        #region Lifetime
        /// <summary>
        /// Standard constructor.
        /// </summary>
        public ClassViewModel()
            : base()
        {
            // The parameterless constructor starts in teach mode. The full constructor then
            // overrides that with its own argument.
            IsTeach = true;
        }

        /// <summary>
        /// Constructor initializing the ImageDocument, the IntensityDetector and the AnalyzerWizard members.
        /// </summary>
        /// <param name="imageDocument">Image document which should be analyzed.</param>
        /// <param name="viewer">The viewer containing the imageDocument.</param>
        /// <param name="ias">The image analysis setting.</param>
        internal ClassViewModel(ImageDocument imageDocument, ImageDocument maskImageDocument, ImageAnalysis2dView viewer, Imaging.ViewModels.MultiImageSplitViewModel splitviewer, ImageAnalysisSetting ias, bool isTeach)
            : this()
        {
            // Assignment order matters. IsTeach, the documents and the viewers must be set before
            // ImageAnalysisSetting, because its setter picks the teach or run wizard and hands it
            // the viewer's image accessor and the mask document. MergeAdditionalChannels runs last
            // because it needs both ImageDocument and the setting.
            IsTeach = isTeach;
            ImageDocument = imageDocument;
            MaskImageDocument = maskImageDocument;
            Viewer = viewer;
            SplitViewer = splitviewer;
            ImageAnalysisSetting = ias;
            MergeAdditionalChannels();
        }
        #endregion

        #region Template Nodes
        public void AddNodeToTemplate()
        {
        }

        public void RemoveNodeFromTemplate()
        {
        }
        #endregion

        #region ViewModels for Tab Channel

        /// <summary>
        /// Lazily builds the channel page helper from a fixed type name and passes it the viewers,
        /// documents, setting and wizard. If the helper cannot be created or no setting is present,
        /// it returns null without caching, so the next read tries again.
        /// </summary>
        public AnalysisChannelBase AnalysisChannelViewModel1
        {
            get
            {
                if (analysisChannelViewModel == null)
                {
                    string typeName = "ChannelTopo";
                    AnalysisChannelBase acvm = ImageAnalysisSettingHelper.GetAnalysisChannelObject(typeName);
                    if (acvm == null)
                        return null;
                    ImageAnalysisSetting ias = ImageAnalysisSetting;
                    if (ias == null)
                        return null;
                    acvm.Viewer = Viewer;
                    acvm.SplitViewer = SplitViewer;
                    acvm.MaskImageDocument = MaskImageDocument;
                    acvm.ImageDocument = ImageDocument;
                    acvm.ImageAnalysisSetting = ias;
                    acvm.AnalyzerWizard = AnalyzerWizard;
                    analysisChannelViewModel = acvm;
                }
                return analysisChannelViewModel;
            }
        }

        public Imaging.ViewModels.MultiImageSplitViewModel SplitViewer
        {
            get { return splitViewer; }
            set { splitViewer = value; }
        }

        /// <summary>
        /// Makes "Set" the current step, then activates the channel helper. The forward flag is not
        /// used here.
        /// </summary>
        private void ActivateSet(bool forward)
        {
            SetCurrentAnalysisStep("Set");
            this.AnalysisChannelViewModel1.Activate();
        }

        private void DeactivateSet(bool forward)
        {

            // Merges first, so ImageChannels contains whatever additional channels the setting
            // holds once the channel page is left.
            this.MergeAdditionalChannels();
            this.imageChannelInformation = null;
            this.AnalysisChannelViewModel1.Deactivate();
        }
        #endregion

        #region ViewModels for Tab Tiling

        /// <summary>
        /// Gets the view model for the tiling setup.
        /// </summary>
        /// <returns></returns>
        public AnalysisTilingBase AnalysisTilingViewModel
        {
            // Built lazily like the channel helper, but it receives only the viewer and the
            // setting. It returns null and retries on the next read if the helper type is
            // unavailable or no setting is present.
            get
            {
                if (analysisTilingViewModel == null)
                {
                    string typeName = "AnalysisTiling";
                    AnalysisTilingBase acvm = ImageAnalysisSettingHelper.GetAnalysisTilingObject(typeName);
                    if (acvm == null)
                        return null;
                    ImageAnalysisSetting ias = ImageAnalysisSetting;
                    if (ias == null)
                        return null;
                    acvm.Viewer = Viewer;
                    acvm.ImageAnalysisSetting = ias;
                    analysisTilingViewModel = acvm;
                }
                return analysisTilingViewModel;
            }
        }

        /// <summary>
        /// Passes the flag through to the tiling helper. It reads false and writes nothing when
        /// that helper is missing.
        /// </summary>
        public bool InActivateTiling
        {
            get
            {
                if (AnalysisTilingViewModel == null)
                    return false;
                else
                    return AnalysisTilingViewModel.InActivateTiling;
            }

            set
            {
                if (AnalysisTilingViewModel != null)
                    AnalysisTilingViewModel.InActivateTiling = value;
            }
        }

        private bool IsActivatedTiling
        {
            get
            {
                return this.IsStepActivated("TilingSetup");
            }
        }

        /// <summary>
        /// A value of -1 means no tiling zoom has been stored. The restore applies the zoom only
        /// when the value is greater than zero.
        /// </summary>
        private double oldZoomTiling = -1;

        /// <summary>
        /// Activates the tiling setup.
        /// </summary>
        private void ActivateTiling(bool forward)
        {
            // InActivateTiling stays true for the whole activation, while the helper is activated
            // and the zoom is set up, and returns to false at the end.
            InActivateTiling = true;

            SetCurrentAnalysisStep("TilingSetup");

            if (AnalysisTilingViewModel != null)
                AnalysisTilingViewModel.Activate();

            // First entry: remember the original minimum zoom and capture the present range,
            // viewport origin and zoom. Later entries re-apply what DeactivateTiling stored.
            if (!isFirstCalledTiling)
            {
                this.UpdateOrgMinZoom();
                // Auto zoom is switched off while the current range, origin and zoom are read, and
                // switched back on afterwards.
                Viewer.IsAutoZoom = false;
                oldMinZoomTiling = Viewer.MinZoom;
                oldMaxZoomTiling = Viewer.MaxZoom;
                oldViewPortOriginTiling = new Point(Viewer.Viewport.X, Viewer.Viewport.Y);
                oldZoomTiling = Viewer.Zoom;
                Viewer.IsAutoZoom = true;
            }
            else
            {
                // The range is set first, then the zoom if one was recorded, and the origin last.
                Viewer.SetZoomRange(oldMinZoomTiling, oldMaxZoomTiling);
                if (oldZoomTiling > 0)
                    Viewer.Zoom = oldZoomTiling;
                // The origin is first set one unit off and then to the stored point. This makes
                // the final assignment always a change from the previous value, even when the
                // viewer already sits at that origin.
                Viewer.ViewportOrigin = new Point(oldViewPortOriginTiling.X - 1, oldViewPortOriginTiling.Y - 1);
                Viewer.ViewportOrigin = oldViewPortOriginTiling;
            }
            InActivateTiling = false;
            isFirstCalledTiling = true;
        }

        /// <summary>
        /// DeActivates the tiling setup.
        /// </summary>
        private void DeactivateTiling(bool forward)
        {
            if (AnalysisTilingViewModel != null)
                AnalysisTilingViewModel.Deactivate();

            // Snapshot taken on leaving. The next ActivateTiling restores exactly this range,
            // origin and zoom.
            oldMinZoomTiling = Viewer.MinZoom;
            oldMaxZoomTiling = Viewer.MaxZoom;
            oldViewPortOriginTiling = new Point(Viewer.Viewport.X, Viewer.Viewport.Y);
            oldZoomTiling = Viewer.Zoom;

            // Puts the viewer back into select mode on leaving.
            RestoreGraphicLayer();
        }
        #endregion

        #region ImageAnalysisSetting Properties
        /// <summary>
        /// Gets the ImageAnalysisSetting.
        /// </summary>
        public ImageAnalysisSetting ImageAnalysisSetting
        {
            get
            {
                return imageAnalysisSetting;
            }
            set
            {
                // The handler is detached from the old setting before replacing it, so a discarded
                // setting no longer routes its selected-class changes here.
                if (imageAnalysisSetting != null)
                {
                    imageAnalysisSetting.PropertyChanged -= ImageAnalysisSetting_PropertyChanged;
                }

                imageAnalysisSetting = value;

                // Create the analyzer wizard object needed for The algorithm
                if (IsTeach)
                {
                    // A new wizard is built on every assignment, a null setting included. IsTeach
                    // decides between the teach and run analyzer. Everything that reads
                    // AnalyzerData afterwards sees this new wizard's data.
                    analyzerWizard = new AnalyzerWizardTeach(imageAnalysisSetting);
                }
                else
                {
                    analyzerWizard = new AnalyzerWizardRun(imageAnalysisSetting);
                }
                // The wizard gets the viewer's current image accessor and the mask document only
                // when a viewer is already attached. The full constructor ensures that by
                // assigning Viewer first.
                if (Viewer != null)
                    analyzerWizard.SetImageAccessor(Viewer.CurrentImageAccessor, MaskImageDocument);

                if (imageAnalysisSetting != null)
                {
                    // Set ImageAnalysisSetting in ImageAnalysis2dView if defined
                    if (Viewer != null)
                        Viewer.ImageAnalysisSetting = imageAnalysisSetting;

                    imageAnalysisSetting.PropertyChanged += ImageAnalysisSetting_PropertyChanged;
                    // Aligns the saved-state baseline with the current count, so AskSave treats a
                    // freshly assigned setting as having no unsaved changes.
                    imageAnalysisSetting.LastModificationCount = imageAnalysisSetting.ModificationCount;
                    // Subscribers of ImageAnalysisSettingChanged learn whether a usable setting is
                    // now present, as true or false.
                    OnImageAnalysisSettingChanged(true);
                    if (Viewer != null)
                        ImageAnalysisSettingHelper.CompleteImageAnalysisSetting(imageAnalysisSetting, Viewer.CurrentImageAccessor.Container as ImageDocument);
                }
                else
                {
                    OnImageAnalysisSettingChanged(false);
                }
                ImageAnalysisSettingHelper.CompleteImageAnalysisSetting(imageAnalysisSetting, ImageDocument);

                OnPropertyChanged("ImageAnalysisSetting");
                OnPropertyChanged("HasSettingTemplate");
            }
        }

        /// <summary>
        /// Prompts to save only when ModificationCount has moved past LastModificationCount since
        /// the setting was assigned or last recorded.
        /// </summary>
        private void AskSave()
        {
            ImageAnalysisSetting ias = imageAnalysisSetting;
            if (ias == null)
                return;
            if (ias.ModificationCount == ias.LastModificationCount)
                return;

            string text, caption;
            string name = string.Empty;
            if (ias.FileInfo != null)
            {
                name = ias.FileInfo.Name;
                // The prompt names the file when one is known, and is generic otherwise.
                text = "Do you want to save changes you made to " + name + "?";
                caption = ApplicationInfo.Instance.Title;
            }
            else
            {
                text = "Do you want to save changes you made ?";
                caption = ApplicationInfo.Instance.Title;
            }
            // Yes/No prompt with Yes as the default. Any result other than Yes or No leaves the
            // setting untouched.
            MessageBoxResult res = ExtendedMessageBox.Show(System.Windows.Application.Current.MainWindow, text, caption, MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes);
            switch (res)
            {
                case MessageBoxResult.No:
                    // Answering No keeps the changes in memory and only clears the modified flag.
                    ias.IsModified = false;
                    break;
                case MessageBoxResult.Yes:
                    // The setting is written only when it already has a file. With no file, Yes
                    // just clears the modified flag.
                    if (ias.FileInfo != null)
                    {
                        // The target path is rebuilt from the file's directory and name, so the
                        // existing file is overwritten in place.
                        string path = ias.FileInfo.Directory + "\\" + name;
                        ias.SaveToXmlFile("ImageAnalysisSetting", path);
                    }
                    ias.IsModified = false;
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region AnalyzerData and ImageInformation Properties
        /// <summary>
        /// Gets the AnalyzerData.
        /// </summary>
        public Analyzer2dData AnalyzerData
        {
            get
            {
                // Reads through the wizard, so it reflects the wizard built by the latest
                // ImageAnalysisSetting assignment.
                return AnalyzerWizard.AnalyzerData;
            }
        }

        /// <summary>
        /// Gets the AnalyzerWizard.
        /// </summary>
        public IAnalyzerWizard AnalyzerWizard
        {
            get
            {
                return analyzerWizard;
            }
        }

        public ImageDocument ImageDocument
        {
            get { return imageDocument; }
            set { imageDocument = value; }
        }

        public Imaging.ImageDocument MaskImageDocument
        {
            get { return maskImageDocument; }
            set { maskImageDocument = value; }
        }

        public List<ImageChannelInformation> ImageChannelInformations
        {
            get
            {
                // Built once, on the first read after a document is present, and cached from then
                // on. The list combines the document's own channels with the additional channels
                // reported by the wizard.
                if ((imageChannelInformation == null) && (imageDocument != null))
                {
                    // Make sure, additional channels area loaded
                    AdditionalChannelCollection acc = ImageAnalysisSetting.AdditionalChannelSetting.AdditionalChannelCollection;

                    List<ImageChannelInformation> additionalChannels = AnalyzerWizard.GetAdditionalChannels();
                    imageChannelInformation = ImageChannelInformation.GetImageChannelInformations(ImageDocument, additionalChannels);
                }
                return imageChannelInformation;
            }
        }
        #endregion

        #region Image Analysis Setting Collection Property
        public ImageAnalysisSettingCollection ImageAnalysisSettingCollection
        {
            get
            {
                // Created on first access. The start page adds loaded settings here and uses its
                // SubFolder to build file paths.
                if (imageAnalysisSettingCollection == null)
                    imageAnalysisSettingCollection = new ImageAnalysisSettingCollection();
                return imageAnalysisSettingCollection;
            }
        }
        #endregion

        #region Viewer and Display Properties
        public ImageAnalysis2dView Viewer
        {
            get
            {
                return viewer;
            }
            set
            {
                viewer = value;
            }
        }

        public LayersViewModel Overlay
        {
            get
            {
                // Shortcut to the viewer's overlay layers, used by the start, interactive and
                // segmentation steps.
                return Viewer.Overlay;
            }
        }
        #endregion

        #region Active SelectedRegionClass Property
        /// <summary>
        /// Gets the Active SelectedRegionClass.
        /// </summary>
        public RegionClass SelectedRegionClass
        {
            get
            {
                // The selection lives in ImageAnalysisSetting. With no setting there is no
                // selected class.
                if (ImageAnalysisSetting == null)
                    return null;
                return ImageAnalysisSetting.SelectedRegionClass;
            }
            // The assigned value is not stored here. The setter raises the setting's
            // selected-class notification and then runs the step-specific handling in
            // OnSelectedRegionClassChanged.
            set
            {
                // Set Edit Mode
                ImageAnalysisSetting.RaiseSelectedRegionClassChanged();

                OnSelectedRegionClassChanged();
            }
        }

        public bool IsProtectedRemove
        {
            // When no class is selected this reports true, so removal is treated as protected.
            get
            {
                if (SelectedRegionClass == null)
                    return true;
                return SelectedRegionClass.IsProtectedRemove;
            }
        }

        public bool IsSelectedRegionClass
        {
            get
            {
                // Derived from SelectedRegionClass rather than from the field. The setter exists
                // so that raising the notification makes bindings re-read this value.
                return SelectedRegionClass != null;
            }
            set
            {
                this.isSelectedRegionClass = value;
                OnPropertyChanged("IsSelectedRegionClass");
            }
        }
        #endregion

        #region Visibility and Mode Toggle of Analyzing Mode
        /// <summary>
        /// Gets or sets the IsShowAll property showing all region classes.
        /// </summary>
        public bool IsShowAll
        {
            get { return isShowAll; }
            set
            {
                isShowAll = value;
                OnPropertyChanged("IsShowAll");
            }
        }

        /// <summary>
        /// Gets or sets the IsRegionClassCollectionSelected property.
        /// </summary>
        public bool IsRegionClassCollectionSelected
        {
            get { return isRegionClassCollectionSelected; }
            set
            {
                isRegionClassCollectionSelected = value;
                OnPropertyChanged("IsRegionClassCollectionSelected");
            }
        }

        /// <summary>
        /// Gets or sets the CurrentAnalysisStep property.
        /// </summary>
        public AnalysisStep CurrentAnalysisStep
        {
            get { return currentAnalysisStep; }
            set
            {
                if (currentAnalysisStep != null)
                    currentAnalysisStep.PropertyChanged -= CurrentAnalysisStep_PropertyChanged;
                currentAnalysisStep = value;
                if (currentAnalysisStep != null)
                    currentAnalysisStep.PropertyChanged += CurrentAnalysisStep_PropertyChanged;
                OnPropertyChanged("CurrentAnalysisStep");
            }
        }

        public bool IsShowTree
        {
            get { return isShowTree; }
            set
            {
                // Notifies only on an actual change, so ShowModeToogle does not raise redundant
                // notifications.
                if (isShowTree != value)
                {
                    isShowTree = value;
                    OnPropertyChanged("IsShowTree");
                }
            }
        }

        public bool IsShowPhases
        {
            get { return isShowPhases; }
            set
            {
                if (isShowPhases != value)
                {
                    isShowPhases = value;
                    OnPropertyChanged("IsShowPhases");
                }
            }
        }

        /// <summary>
        /// True for the teach wizard and false for the run wizard. It decides which analyzer is
        /// built and how several steps behave: zoom, dimensions, measurement and parameter
        /// filtering.
        /// </summary>
        internal bool IsTeach { get; set; }
        #endregion // Visibility and Mode Toggle

        #region De-/Activate Sub View 
        internal void BeginViewModel(bool forward, string stepName)
        {
            // The name is remembered so that EndViewModel can run the matching deactivation. An
            // unknown name is stored as well, but activates nothing.
            this.stepName = stepName;
            switch (this.stepName)
            {
                default:
                    break;
                case "Start":
                    ActivateStart(forward);
                    break;
                case "Class":
                    ActivateClass(forward);
                    break;
                case "Frame":
                    ActivateFrame(forward);
                    break;
                case "TilingSetup":
                    ActivateTiling(forward);
                    break;
                case "Segmentation":
                    this.ActivateSegmentation();
                    break;
                case "Condition":
                    this.ActivateCondition();
                    break;
                case "Interactive":
                    this.ActivateInteractive(forward);
                    break;
                case "Features":
                    this.ActivateFeatures(forward);
                    break;
                case "Measure":
                    this.ActivateMeasure();
                    break;
                case "Set":
                    this.ActivateSet(forward);
                    break;
            }
        }

        internal void EndViewModel(bool forward)
        {
            try
            {
                // Runs the deactivation that matches the name given to BeginViewModel. The forward
                // flag tells several steps whether to commit their work, as condition applies its
                // conditions only when moving forward.
                switch (stepName)
                {
                    case "Start":
                        DeactivateStart();
                        break;
                    case "Class":
                        DeactivateClass();
                        break;
                    case "Frame":
                        DeactivateFrame(forward);
                        break;
                    case "TilingSetup":
                        DeactivateTiling(forward);
                        break;
                    case "Segmentation":
                        this.DeactivateSegmentation();
                        break;
                    case "Condition":
                        this.DeactivateCondition(forward);
                        break;
                    case "Interactive":
                        this.DeactivateInteractive(forward);
                        break;
                    case "Features":
                        this.DeactivateFeatures(forward);
                        break;
                    case "Measure":
                        this.DeactivateMeasure();
                        break;
                    case "Set":
                        this.DeactivateSet(forward);
                        break;
                }
            }
            catch (Exception ex)
            {
                // prevent exception
                System.Diagnostics.Trace.TraceError(ex.ToString());
            }
            finally
            {
                // Clearing the name and the current step makes every IsActivated check report
                // false until the next BeginViewModel.
                stepName = string.Empty;
                this.ResetCurrentAnalysisStep();
            }
        }
        #endregion

        #region Common Region Class Handling
        /// <summary>
        /// Routes a selected-class change to the live step. The start and class steps only refresh
        /// their flags, and the class step also re-checks the phase channels. Segmentation,
        /// condition, interactive and features hand off to their own handlers and return. Every
        /// other case, frame and tiling included, falls through to the channel-name subscription at
        /// the end.
        /// </summary>
        private void OnSelectedRegionClassChanged()
        {
            RegionClass rc = SelectedRegionClass;
            if (rc == null)
                return;
            if (this.IsActivatedStart)
            {
                OnSelectedRegionClassChangedBase();
            }
            else if (this.IsActivatedClass)
            {
                OnSelectedRegionClassChangedBase();
                OnImageAnalysisSettingChanged(true);
                OnPropertyChanged("IsProtectedRemove");
                // Re-checks the phase channels without a message box and republishes the
                // step-enabled state.
                PhaseChannelCheck(false);
            }
            else if (!this.IsActivatedFrame && !this.IsActivatedTiling)
            {
                if (this.IsActivatedSegmentation)
                {
                    RegionClassChangedSegmentation();
                    return;
                }
                if (this.IsActivatedCondition)
                {
                    OnSelectedRegionClassChangedCondition();
                    return;
                }
                if (this.IsActivatedInteractive)
                {
                    OnSelectedRegionClassChangedInteractive();
                    return;
                }
                if (this.IsActivatedFeature)
                {
                    RegionClassChangedFeatures();
                    return;
                }
            }

            // Removing before adding keeps exactly one subscription on a class, however often the
            // class is reselected.
            rc.PropertyChanged -= ClassViewModel_PropertyChanged;
            rc.PropertyChanged += ClassViewModel_PropertyChanged;
        }

        internal void DeactivateBase()
        {
            // Detaches from the setting so it no longer calls back into this instance.
            if (ImageAnalysisSetting != null)
            {
                ImageAnalysisSetting.PropertyChanged -= ImageAnalysisSetting_PropertyChanged;
            }
        }

        internal void DisposeData(bool isTeach)
        {
            // In teach mode the analyzer's working data and the result persisted on ImageDocument
            // are reset before the handlers are detached and the data is disposed.
            if (isTeach && AnalyzerData != null)
            {
                AnalyzerData.Reset();
                Analyzer2dPersister.ResetAnalyzer2dResult(ImageDocument);
            }
            if (ImageAnalysisSetting != null)
            {
                imageAnalysisSetting.PropertyChanged -= ImageAnalysisSetting_PropertyChanged;
            }
            if (CurrentAnalysisStep != null)
            {
                currentAnalysisStep.PropertyChanged -= CurrentAnalysisStep_PropertyChanged;
            }
            if (AnalyzerData != null)
            {
                AnalyzerData.Dispose();
            }
        }

        /// <summary>
        /// Flips one shared state, so the tree and the phases are never shown at the same time. The
        /// state starts at true, so the first call switches from tree to phases.
        /// </summary>
        internal void ShowModeToogle()
        {
            this.showModeToogleState = !showModeToogleState;
            this.IsShowTree = showModeToogleState;
            this.IsShowPhases = !showModeToogleState;
        }

        private void OnSelectedRegionClassChangedBase()
        {
            // IsRegionClassCollectionSelected is true only for a RegionClassCollection. Every
            // other type, the collection root included, sets it to false.
            this.OnPropertyChanged("IsSelectedRegionClass");
            if (ImageAnalysisSetting.SelectedRegionClass == null)
            {
                return;
            }
            if (ImageAnalysisSetting.SelectedRegionClass.RegionClassType == RegionClassType.Collection)
            {
                IsRegionClassCollectionSelected = true;
                return;
            }
            IsRegionClassCollectionSelected = false;
        }

        private bool IsStepActivated(string name)
        {
            // A step counts as active only when CurrentAnalysisStep is set and its Name matches
            // exactly.
            if ((CurrentAnalysisStep != null) && (CurrentAnalysisStep.Name == name))
                return true;
            return false;
        }

        private void CurrentAnalysisStep_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When MustExecute changes on the condition step, the preview is recomputed at once,
            // without the debounce timer.
            if ((e.PropertyName == "MustExecute") && (CurrentAnalysisStep != null) && (CurrentAnalysisStep.Name == "Condition"))
            {
                this.UpdateConditionImage();
            }
        }

        private void ImageAnalysisSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedRegionClass")
            {
                OnSelectedRegionClassChanged();
                if (SelectedRegionClass != null)
                {
                    // Mirrors the selection into the viewer's own setting by class name, so the
                    // viewer's display follows the wizard's choice.
                    Viewer.ImageAnalysisSetting.SelectRegionClass(SelectedRegionClass.Name);
                }
            }
        }

        private void UpdateMeasurementData(Analyzer2dResult anares)
        {
            // The result is flagged as local to the viewer before UpdateMeasurementData redraws
            // from it. A null result is passed through as it is.
            Viewer.AnalyzerResult = anares;
            Viewer.LocalAnalyzerResult = true;
            Viewer.UpdateMeasurementData();
        }

        private void ClearMeasurementData()
        {
            Viewer.AnalyzerResult = null;
            Viewer.LocalAnalyzerResult = false;
            Viewer.RemoveRegions();

            ImageAccessor ia = Viewer.CurrentImageAccessor;
            ImageDocument imgDoc = ia.Container as ImageDocument;
            // Clearing is done on the document behind the viewer's current accessor, which may
            // differ from ImageDocument.
            imgDoc.MeasurementDataValid = true;
        }

        private void RestoreGraphicLayer()
        {
            Viewer.SetModeSelect();
        }

        private GraphicLayer GetGraphicLayer()
        {
            return GetGraphicLayer(Viewer);
        }

        /// <summary>
        /// Makes the "Edit" layer visible and active, creating it if needed. The opacity of the
        /// layer that was active before is read first and written back after the switch, so
        /// changing the active layer does not alter the old layer's opacity. Returns null when the
        /// viewer has no overlay.
        /// </summary>
        public static GraphicLayer GetGraphicLayer(ImageAnalysis2dView viewer)
        {
            LayersViewModel layerViewModel = viewer.Overlay;

            if (layerViewModel == null)
                return null;

            GraphicLayer layer = layerViewModel.Layers.EnsureLayer("Edit");
            if (layer != null)
            {
                GraphicLayer graphicLayer = layerViewModel.ActiveLayer;
                double opacity = 1;
                if (graphicLayer != null)
                    opacity = graphicLayer.Opacity;
                layer.Visibility = Visibility.Visible;
                layerViewModel.ActiveLayer = layer;
                if (graphicLayer != null)
                    graphicLayer.Opacity = opacity;
                // The flag is OR-ed in, so the layer keeps every flag it already had.
                layer.LayerFlags = layer.LayerFlags | GraphicLayerFlags.NoMeasurementShowRegions;
            }
            return layer;
        }

        private void ResetCurrentAnalysisStep()
        {
            // Detaches the MustExecute handler, then clears the step. The CurrentAnalysisStep
            // setter would also detach the handler, so a second removal has no further effect.
            if (CurrentAnalysisStep != null)
                CurrentAnalysisStep.PropertyChanged -= CurrentAnalysisStep_PropertyChanged;

            CurrentAnalysisStep = null;
        }

        private void SetCurrentAnalysisStep(string name)
        {
            ImageAnalysisSetting ias = ImageAnalysisSetting;
            // A name not in the setting's step collection leaves CurrentAnalysisStep as it was.
            // After EndViewModel that means it stays null.
            if ((ias != null) && ias.AnalysisStepCollection.Contains(name))
            {
                CurrentAnalysisStep = ias.AnalysisStepCollection[name];
            }
        }
        #endregion
        #region ViewModels for Tab Classification

        /// <summary>
        /// Gets the view model for the class setup.
        /// </summary>
        /// <returns></returns>
        public AnalysisClassBase AnalysisClassViewModel
        {
            get
            {
                if (analysisClassViewModel == null)
                {
                    // The helper type comes from the setting's ClassSource. On success the helper
                    // receives the setting, the viewer, both documents and the merged
                    // ImageChannels.
                    string typeName = ImageAnalysisSetting.ClassSource;
                    AnalysisClassBase acvm = ImageAnalysisSettingHelper.GetAnalysisClassObject(typeName);
                    if (acvm == null)
                        return null;
                    ImageAnalysisSetting ias = ImageAnalysisSetting;
                    if (ias == null)
                        return null;
                    acvm.ImageAnalysisSetting = ias;
                    acvm.Viewer = Viewer;
                    acvm.ImageDocument = ImageDocument;
                    acvm.MaskImageDocument = MaskImageDocument;
                    acvm.ImageChannels = ImageChannels;
                    analysisClassViewModel = acvm;
                }
                return analysisClassViewModel;
            }
        }

        /// <summary>
        /// Exposes the instance itself as a property.
        /// </summary>
        public ClassViewModel MySelf
        {
            get
            {
                return this;
            }
        }

        public Imaging.View.ChannelSettingCollection ImageChannels
        {
            get
            {
                return imageChannels;
            }
            // Only MergeAdditionalChannels assigns this, and bindings are notified on every
            // assignment.
            internal set
            {
                imageChannels = value;
                OnPropertyChanged("ImageChannels");
            }            
        }

        internal bool IsActivatedClass
        {
            get
            {
                return this.IsStepActivated("Class");
            }
        }

        public void MergeAdditionalChannels()
        {
            // Starts from a clone of the document's display channels, so the document metadata is
            // not changed. Each additional channel then appends a bare ChannelSetting that carries
            // only its name. Three display channels plus two additional ones give five entries.
            Imaging.View.ChannelSettingCollection csCollection = ImageDocument.Metadata.DisplaySetting.Channels.Clone();
            AdditionalChannelCollection acCollection = ImageAnalysisSetting.AdditionalChannelSetting.AdditionalChannelCollection;
            foreach (AdditionalChannel ac in acCollection)
            {
                Imaging.View.ChannelSetting cs = new Imaging.View.ChannelSetting();  
                cs.Name = ac.Name;
                csCollection.Add(cs);
            }
            this.ImageChannels = csCollection;
        }

        internal void RaiseImageAnalysisSettingChanged(bool isStepEnabled)
        {
            OnImageAnalysisSettingChanged(isStepEnabled);
        }

        /// <summary>
        /// Activates the class setup.
        /// </summary>
        internal void ActivateClass(bool forward)
        {
            // The step is set before anything else so that IsActivatedClass already holds while
            // the helper activates and selection events arrive.
            SetCurrentAnalysisStep("Class");

            if (AnalysisClassViewModel != null)
            {
                AnalysisClassViewModel.Activate();
                // Subscribed on every activation and removed in DeactivateClass, so the helper's
                // step-enabled changes reach ImageAnalysisSettingChanged only while this page is
                // live.
                AnalysisClassViewModel.ImageAnalysisSettingChanged += AnalysisClassViewModel_ImageAnalysisSettingChanged;
            }

            // Only forward navigation into the page runs the check with a message box. Going
            // backward re-checks nothing here.
            if (forward)
                PhaseChannelCheck(true);
            if (Viewer != null)
            {
                Viewer.CreateTablesEnabled = false;
                Viewer.IsTableEnabled = false;
            }

            // Shape hits and measurement are disabled on this page and re-enabled by
            // DeactivateClass.
            this.Viewer.ShapeHitEnable = false;
            this.Viewer.IsMeasurementEnabled = false;
        }

        private void AnalysisClassViewModel_ImageAnalysisSettingChanged(object sender, ImageAnalysisSettingChangedEventArgs e)
        {
            OnImageAnalysisSettingChanged(e.IsStepEnabled);
        }

        private void OnImageAnalysisSettingChanged(bool isStepEnabled)
        {
            // Without a subscriber nothing is raised, not even the HasControl and
            // AnalysisClassViewModel property notifications.
            if (this.ImageAnalysisSettingChanged != null)
            {
                this.ImageAnalysisSettingChanged(this, new ImageAnalysisSettingChangedEventArgs(isStepEnabled));
                OnPropertyChanged("AnalysisClassViewModel");
                OnPropertyChanged("HasControl");
            }
        }

        /// <summary>
        /// DeActivates the class setup.
        /// </summary>
        internal void DeactivateClass()
        {
            if (AnalysisClassViewModel != null)
            {
                AnalysisClassViewModel.ImageAnalysisSettingChanged -= AnalysisClassViewModel_ImageAnalysisSettingChanged;
                AnalysisClassViewModel.Deactivate();
            }
            if (this.SelectedRegionClass != null)
            {
                // Drops the channel-name listener from the current class and then from every class
                // in the setting's list. Earlier selections may have attached it to several
                // classes.
                this.SelectedRegionClass.PropertyChanged -= ClassViewModel_PropertyChanged;
            }

            ImageAnalysisSetting ias = ImageAnalysisSetting;
            if (ias != null)
            {
                IList<RegionClass> rcs = ias.GetRegionClassList(true, true);
                foreach (RegionClass rc in rcs)
                    rc.PropertyChanged -= ClassViewModel_PropertyChanged;
            }
            this.Viewer.ShapeHitEnable = true;
            this.Viewer.IsMeasurementEnabled = true;
        }

        protected override void SetModifiedCore()
        {
            // Besides the base bookkeeping, the analysis setting is marked as having modified
            // data.
            base.SetModifiedCore();
            ImageAnalysisSetting.IsDataModified = true;
        }

        private bool PhaseChannelCheck(bool msgBox)
        {
            // The helper's verdict is published as the step-enabled state and also returned, so
            // ActivateSegmentation can abort when channels are missing.
            bool stepEnabled = ImageAnalysisSettingHelper.PhaseChannelCheck(ImageAnalysisSetting, ImageChannels, MaskImageDocument, msgBox);
            this.OnImageAnalysisSettingChanged(stepEnabled);
            return stepEnabled;
        }

        private void ClassViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of ImageChannelName recolors the selected class. The color starts as
            // white and is replaced by whatever GetImageProperties reports for the source.
            if (e.PropertyName == "ImageChannelName" && ImageAnalysisSetting != null)
            {

                System.Windows.Media.Color c = new System.Windows.Media.Color();
                c = Colors.White;

                if (this.SelectedRegionClass != null)
                {
                    string src = string.Empty;

                    // With a mask document the class is looked up by its own name, and otherwise
                    // by its image channel name.
                    if (this.MaskImageDocument != null)
                        src = this.SelectedRegionClass.Name;
                    else
                        src = this.SelectedRegionClass.ImageChannelName;
                    
                    ImageAnalysisSettingHelper.GetImageProperties(Viewer.CurrentImageAccessor, ImageAnalysisSetting.ImageAccessorDimension, src, ref c);
                    this.SelectedRegionClass.Color = c;
                    this.PhaseChannelCheck(false);                    
                }
            }
        }
        #endregion ViewModels for Tab Classification

        #region Condition Page
        public AnalysisConditionCollection Conditions
        {
            get { return conditions; }
            set
            {
                conditions = value;
                OnPropertyChanged("Conditions");
            }
        }

        public bool IsConditionEditingEnabled
        {
            get { return isConditionEditingEnabled; }
            set
            {
                isConditionEditingEnabled = value;
                OnPropertyChanged("IsConditionEditingEnabled");
            }
        }

        public object UndoStackCondition
        {
            // Exposed as object, so the binding side does not depend on the snapshot type.
            get { return undoStackCondition; }
        }

        /// <summary>
        /// While true, TriggerConditionImageUpdate ignores every request, so callers can batch
        /// condition edits without starting preview timers.
        /// </summary>
        internal bool PreventTriggerConditionImageUpdate
        {
            get;
            set;
        }

        private bool IsActivatedCondition
        {
            get
            {
                return this.IsStepActivated("Condition");
            }
        }

        /// <summary>
        /// Order matters: the list is refreshed and the condition handlers are detached before the
        /// undo stack is reset and seeded. The baseline snapshot, and the first preview computed
        /// from it, are therefore taken without per-condition events firing. The handlers are
        /// re-attached only afterwards.
        /// </summary>
        public void ActivateCondition()
        {
            GetGraphicLayer();
            Viewer.SetModeSelect();
            Viewer.OperationMode = ViewOperationModes.Select;

            SetCurrentAnalysisStep("Condition");

            // Removing the handler before adding it keeps a single click handler even if the page
            // is activated twice in a row.
            Viewer.MouseDown -= Viewer_MouseDownCondition;
            Viewer.MouseDown += Viewer_MouseDownCondition;

            if (Viewer != null)
            {
                Viewer.CreateTablesEnabled = false;
                Viewer.IsTableEnabled = false;
            }

            UpdateConditions(SelectedRegionClass);
            DisconnectConditionEvents();
            UndoResetCondition();
            PushUndoCondition();
            UpdateConditionImage();
            ConnectConditionEvents();


            // The dimension controls are locked while conditions are edited, and
            // DeactivateCondition unlocks them.
            Viewer.IsEnabledDimensions = false;

            this.Viewer.ShapeHitEnable = false;
            this.Viewer.IsMeasurementEnabled = false;
        }

        public void DeactivateCondition(bool forward)
        {
            // The undo history is discarded on every exit, forward or back.
            UndoResetCondition();
            Viewer.MouseDown -= Viewer_MouseDownCondition;

            // Only forward navigation commits the conditions, calling the wizard with true instead
            // of the preview's false.
            if (forward)
            {
                this.ApplyCondition();
            }
            RestoreGraphicLayer();
            Viewer.IsEnabledDimensions = true;

            // The timer's tick handler is removed and the field cleared, so the next activation
            // creates a fresh timer.
            if (this.dispatcherTimerCondition != null)
            {
                this.dispatcherTimerCondition.Stop();
                this.dispatcherTimerCondition.Tick -= ConditionEvent;
                this.dispatcherTimerCondition = null;
            }

            DisconnectConditionEvents();

            this.Viewer.ShapeHitEnable = true;
            this.Viewer.IsMeasurementEnabled = true;
        }

        public ObservableCollection<AnalysisConditionViewModel> AnalysisConditionCollectionViewModel
        {
            // A new wrapper list is built on each read, one AnalysisConditionViewModel per entry
            // in Conditions, all pointing back at this instance.
            get
            {
                ObservableCollection<AnalysisConditionViewModel> ret = new ObservableCollection<AnalysisConditionViewModel>();

                foreach (AnalysisConditionBase ac in Conditions)
                {
                    AnalysisConditionViewModel acvm = new AnalysisConditionViewModel();
                    acvm.ClassViewModel = this;
                    acvm.AnalysisCondition = ac;
                    ret.Add(acvm);
                }
                return ret;
            }
        }
        public void ResetCondition()
        {
            // Resets every condition of the selected class and of the classes in its
            // GetRegionClassList(true, true) list. Classes without conditions are skipped.
            RegionClass rc = AnalyzerData.ImageAnalysisSetting.SelectedRegionClass;
            if (rc == null)
                return;

            IList<RegionClass> rcs = rc.GetRegionClassList(true, true);
            foreach (RegionClass irc in rcs)
            {
                if (irc.Conditions == null)
                    continue;
                foreach (AnalysisConditionBase ac in irc.Conditions)
                {
                    ac.Reset();
                }
            }

            // The reset state becomes the new undo baseline. The history is cleared and one
            // snapshot pushed while the handlers are detached, then a debounced preview is
            // requested and the setting is marked modified.
            DisconnectConditionEvents();
            UndoResetCondition();
            PushUndoCondition();
            ConnectConditionEvents();

            this.TriggerConditionImageUpdate();
            ImageAnalysisSetting.SetModified();
        }

        public void RestoreCondition()
        {
            DisconnectConditionEvents();
            // Takes the previous snapshot from the undo stack and applies it with the handlers
            // detached. RedoPop then discards the redo entry that Undo just created, so the
            // restored state cannot be redone. Nothing happens if there is no snapshot.
            UndoItemAnalysisConditionCollectionList item = undoStackCondition.Undo();
            if (item == null)
                return;
            DisconnectConditionEvents();
            item.Restore(AnalyzerData.ImageAnalysisSetting);
            ConnectConditionEvents();

            undoStackCondition.RedoPop();
        }


        public void UndoCondition()
        {
            // Undo and redo both hand the retrieved snapshot to DodoCondition, which ignores a
            // null item when the stack is exhausted.
            UndoItemAnalysisConditionCollectionList item = undoStackCondition.Undo();
            DodoCondition(item);
        }

        public void RedoCondition()
        {
            UndoItemAnalysisConditionCollectionList item = undoStackCondition.Redo();
            DodoCondition(item);
        }

        public void PushUndoCondition()
        {
            // Each snapshot captures the conditions of the whole analysis setting, not only of the
            // selected class.
            UndoItemAnalysisConditionCollectionList item = new UndoItemAnalysisConditionCollectionList(AnalyzerData.ImageAnalysisSetting);
            undoStackCondition.PushUndo(item);
        }

        private void ConnectConditionEvents()
        {
            RegionClass rc = SelectedRegionClass;
            if (rc == null)
            {
                return;
            }
            // Only a plain RegionClass allows editing and gets its conditions' property handlers.
            // Collection types are shown read-only.
            switch (rc.RegionClassType)
            {
                case RegionClassType.Single:
                    IsConditionEditingEnabled = true;
                    if (rc.Conditions != null)
                    {
                        foreach (AnalysisConditionBase ac in rc.Conditions)
                        {
                            ac.PropertyChanged += Conditions_PropertyChanged;
                        }
                    }
                    break;
                default:
                    IsConditionEditingEnabled = false;
                    break;
            }
            // Both notifications are raised even when no class type allowed editing, so the UI
            // re-reads the selection and the list.
            this.OnPropertyChanged("SelectedRegionClass");
            this.OnPropertyChanged("Conditions");
        }

        private void DisconnectConditionEvents()
        {
            ImageAnalysisSetting ias = AnalyzerData.ImageAnalysisSetting;
            if (ias == null)
            {
                return;
            }
            // Handlers are removed from every class's conditions in the setting's list, whichever
            // class they were attached through.
            IList<RegionClass> rcs = ias.GetRegionClassList(true, true);

            foreach (RegionClass rc in rcs)
            {
                // Disconnect property changed
                if (rc.Conditions != null)
                {
                    foreach (AnalysisConditionBase ac in rc.Conditions)
                    {
                        ac.PropertyChanged -= Conditions_PropertyChanged;
                    }
                }
            }
        }

        private void DisconnectConditions()
        {
            ImageAnalysisSetting ias = ImageAnalysisSetting;
            IList<RegionClass> rcs = ias.GetRegionClassList(true, true);

            foreach (RegionClass rc in rcs)
            {
                AnalysisConditionCollection acc = rc.Conditions;
                if (acc != null)
                {
                    foreach (AnalysisConditionBase ac in acc)
                    {
                    }
                }
            }
            // Empties the working list and detaches its item handler. Nothing in the list reaches
            // the preview until UpdateConditions re-attaches the handler.
            Conditions.ItemChanged -= Conditions_ItemChanged;
            Conditions.Clear();
        }

        private void UpdateConditions(RegionClass rc)
        {
            DisconnectConditions();
            // The argument is replaced by the setting's current selection, so the list always
            // follows SelectedRegionClass.
            rc = ImageAnalysisSetting.SelectedRegionClass;
            if (rc == null)
                return;
            // Collection classes have no conditions of their own. The list stays empty and only
            // the wrapper view is refreshed.
            if (rc.RegionClassType == RegionClassType.Collection)
            {
                OnPropertyChanged("AnalysisConditionCollectionViewModel");
                return;
            }

            AnalysisConditionCollection acc = rc.Conditions;
            if (acc == null) 
                return;
            foreach (AnalysisConditionBase ac in acc)
            {
                Conditions.Add(ac);
            }
            OnPropertyChanged("AnalysisConditionCollectionViewModel");
            // The item handler is re-attached only when a plain class with conditions was loaded.
            // Remove-then-add keeps a single subscription.
            Conditions.ItemChanged -= Conditions_ItemChanged;
            Conditions.ItemChanged += Conditions_ItemChanged;
        }

        private void OnSelectedRegionClassChangedCondition()
        {
            RegionClass rc = SelectedRegionClass;
            if (rc == null)
                return;

            // Handlers are moved to the newly selected class: detach from all classes, reload the
            // list, refresh the flags, and attach to the new class.
            DisconnectConditionEvents();
            UpdateConditions(rc);
            this.OnSelectedRegionClassChangedBase();
            ConnectConditionEvents();

        }

        private void Conditions_ItemChanged(object sender, PropertyChangedEventArgs e)
        {
            TriggerConditionImageUpdate();
        }


        private void Conditions_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            TriggerConditionImageUpdate(sender);
        }

        /// <summary>
        /// Applies an undo or redo snapshot with every condition handler detached, so restoring
        /// many values does not queue preview updates one by one. The list is then reloaded and the
        /// handlers re-attached, and a single debounced preview follows.
        /// </summary>
        private void DodoCondition(UndoItemAnalysisConditionCollectionList item)
        {
            if (item == null)
                return;
            Conditions.ItemChanged -= Conditions_ItemChanged;
            DisconnectConditionEvents();
            item.Restore(AnalyzerData.ImageAnalysisSetting);
            UpdateConditions(SelectedRegionClass);
            ConnectConditionEvents();
            Conditions.ItemChanged += Conditions_ItemChanged;

            TriggerConditionImageUpdate();
        }

        private void UndoResetCondition()
        {
            undoStackCondition.Reset();
        }

        private bool ConditionCheck()
        {
            // Checks that every channel used by the conditions exists in ImageDocument. A missing
            // channel is reported through LocalEventLog with the available channel names, and the
            // caller skips the analysis.
            string missingChannel = string.Empty;
            bool found = ImageAnalysisSettingHelper.ImagesChannelOfConditionsCheck(AnalyzerData.ImageAnalysisSetting, ImageDocument, out missingChannel);
            if (!found)
            {
                string channelsString;
                ImageAnalysisSettingHelper.GetChannelNamesString(ImageDocument, out channelsString);
                string msgBoxText = Localizer.Instance.GetStringFormat("ImageAnalysisWizard_RunImageChannelConditionCheck", "The channel {0} doesn't exist in the image (Channels {1}). Please modify.", missingChannel, channelsString);

                UserInformation msg = new UserInformation();
                msg.MessageType = UserInformationType.Error;
                msg.Title = ApplicationInfo.Instance.Title;
                msg.Message = msgBoxText;

                LocalEventLog.Instance.Add(msg);

                return false;
            }
            return true;
        }
        private void UpdateConditionImage()
        {
            if (!ConditionCheck())
                return;

            // MustExecute from the current step is passed through. With no current step it is
            // false.
            bool mustExecute = (CurrentAnalysisStep != null) && CurrentAnalysisStep.MustExecute;

            // The first argument false makes this a preview. ApplyCondition below passes true when
            // conditions are committed on forward exit.
            Analyzer2dResult ar = AnalyzerWizard.ApplyCondition(false, mustExecute);
            UpdateMeasurementData(ar);
        }


        private void ApplyCondition()
        {
            if (!ConditionCheck())
                return;

            bool mustExecute = (CurrentAnalysisStep != null) && CurrentAnalysisStep.MustExecute;

            Analyzer2dResult ar = AnalyzerWizard.ApplyCondition(true, mustExecute);
            UpdateMeasurementData(ar);
        }


        /// <summary>
        /// Debounces preview requests. Each call restarts a 100 ms one-shot interval, so five edits
        /// arriving 50 ms apart trigger one preview, 100 ms after the last edit. The sender is
        /// stored in Tag only when the timer is first created.
        /// </summary>
        private void TriggerConditionImageUpdate(object sender = null)
        {
            if (this.PreventTriggerConditionImageUpdate)
                return;

            if (dispatcherTimerCondition == null)
            {
                dispatcherTimerCondition = new DispatcherTimer();
                dispatcherTimerCondition.Tick += ConditionEvent;
                dispatcherTimerCondition.Tag = sender;
            }
            dispatcherTimerCondition.Stop();
            dispatcherTimerCondition.Interval = new TimeSpan(0, 0, 0, 0, 100);
            dispatcherTimerCondition.Start();
        }

        private void ConditionEvent(object sender, EventArgs e)
        {
            // The preview runs under a wait cursor, and the timer is stopped afterwards so it
            // fires once per burst.
            using (OverrideCursor oc = new OverrideCursor(Cursors.Wait))
            {
                UpdateConditionImage();
            }

            dispatcherTimerCondition.Stop();
        }

        /// <summary>
        /// Left clicks in select, ROI-select or pan mode pick a region of the selected class and
        /// let each condition adopt values from it. Clicks in any other operation mode are ignored.
        /// </summary>
        private void Viewer_MouseDownCondition(Point p, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                return;
            switch (Viewer.OperationMode)
            {
                case ViewOperationModes.Select:
                case ViewOperationModes.RoiMode:
                case ViewOperationModes.Pan:
                    break;
                default:
                    return;
            }

            RegionClass rc = AnalyzerData.ImageAnalysisSetting.SelectedRegionClass;
            if (rc == null)
                return;

            // The viewer point is truncated and shifted by the analyzer ROI's image offset into
            // region coordinates. With p (120.7, 45.2) and offset (100, 40), the region lookup
            // uses (20, 5).
            int x = (int)p.X;
            int y = (int)p.Y;
            int ox, oy;
            Point o = AnalyzerData.Roi.ImageOffset;
            ox = (int)o.X;
            oy = (int)AnalyzerData.Roi.ImageOffset.Y;
            x -= ox;
            y -= oy;

            // Nothing happens until the analyzer has regions, and in particular regions for the
            // selected class.
            if (AnalyzerData.RegionsCollection.Count < 1)
                return;

            if (!AnalyzerData.RegionsCollection.Contains(rc.Name))
                return;

            Regions2d regions = AnalyzerData.RegionsCollection[rc.Name];
            Region2d r = regions.ItemAtXY(x, y);
            if (r != null)
            {
                // Update all the conditions
                bool updateFlag = false;
                // Every condition gets the hit region. One debounced preview and one modified mark
                // follow only if at least one condition reported a change.
                foreach (AnalysisConditionBase ac in rc.Conditions)
                {
                    if (ac.UpdateValues(AnalyzerData, r, Viewer.CurrentImageAccessor))
                        updateFlag = true;
                }
                if (updateFlag)
                {
                    this.TriggerConditionImageUpdate();
                    ImageAnalysisSetting.SetModified();
                }
            }
            return;
        }

        /// <summary>
        /// Drops the window reference when the window closes, so a new one can be created later.
        /// </summary>
        private void RegionConditionSelectionWindow_Closed(object sender, EventArgs e)
        {
            regionConditionSelectionWindow.Closed -= RegionConditionSelectionWindow_Closed;
            regionConditionSelectionWindow = null;
        }
        #endregion

        #region ViewModels for Tab Features

        /// <summary>
        /// Gets the view model for the analysis features.
        /// </summary>
        /// <returns></returns>
        public AnalysisFeaturesBase AnalysisFeaturesViewModel
        {
            get
            {
                if (analysisFeaturesViewModel == null)
                {
                    // The helper type comes from the setting's FeaturesSource, and the helper
                    // receives the channel list that includes additional channels.
                    string typeName = ImageAnalysisSetting.FeaturesSource;
                    AnalysisFeaturesBase am = ImageAnalysisSettingHelper.GetAnalysisFeaturesObject(typeName);
                    if (am == null)
                        return null;
                    am.ImageAnalysisSetting = ImageAnalysisSetting;
                    am.ImageChannelInformation = ImageChannelInformations;
                    analysisFeaturesViewModel = am;
                }
                return analysisFeaturesViewModel;
            }
        }

        private bool IsActivatedFeature
        {
            get
            {
                return this.IsStepActivated("Features");
            }
        }

        /// <summary>
        /// Activates the features page.
        /// </summary>
        private void ActivateFeatures(bool forward)
        {
            // In teach mode, forward entry marks the document's measurement data as valid before
            // the page starts.
            if (forward)
            {
                if (IsTeach)
                {
                    ImageDocument.MeasurementDataValid = true;
                }
            }
            SetCurrentAnalysisStep("Features");
            GetGraphicLayer();

            // Dimension navigation, tables, shape hits and measurement are switched off for this
            // page, and DeactivateFeatures switches them back on.
            Viewer.IsEnabledDimensions = false;
            if (Viewer != null)
            {
                Viewer.CreateTablesEnabled = false;
                Viewer.IsTableEnabled = false;
            }
            this.Viewer.ShapeHitEnable = false;
            this.Viewer.IsMeasurementEnabled = false;

            AnalysisFeaturesViewModel.Activate();
        }

        /// <summary>
        /// DeActivates the features page.
        /// </summary>
        private void DeactivateFeatures(bool forward)
        {
            if (forward)
            {
                if (IsTeach)
                {
                    ImageDocument.MeasurementDataValid = true;
                }
            }
            RestoreGraphicLayer();

            Viewer.IsEnabledDimensions = true;

            this.Viewer.ShapeHitEnable = true;
            this.Viewer.IsMeasurementEnabled = true;

            if (AnalysisFeaturesViewModel != null)
                AnalysisFeaturesViewModel.Deactivate();
        }

        private void RegionClassChangedFeatures()
        {
            // A selected-class change on this page is handed to the features helper alone. The
            // channel-name subscription in OnSelectedRegionClassChanged is skipped.
            this.AnalysisFeaturesViewModel.RegionClassChanged();
        }

        #endregion

        #region ViewModels for Tab Frame

        /// <summary>
        /// Gets the view model for the measure frame.
        /// </summary>
        /// <returns></returns>
        public AnalysisFrameBase AnalysisFrameViewModel
        {
            get
            {
                if (analysisFrameViewModel == null)
                {
                    string typeName;
                    // Teach and run wizards may use different frame helpers, taken from
                    // FrameSourceTeach or FrameSourceRun.
                    if (IsTeach)
                        typeName = ImageAnalysisSetting.FrameSourceTeach;
                    else
                        typeName = ImageAnalysisSetting.FrameSourceRun;

                    AnalysisFrameBase am = ImageAnalysisSettingHelper.GetAnalysisFrameObject(typeName);
                    if (am == null)
                        return null;
                    ImageAnalysisSetting ias = ImageAnalysisSetting;
                    if (ias == null)
                        return null;
                    // The helper is given the setting's MeasureFrame object at the time it is
                    // built and is not updated when the setting's frame is replaced later.
                    am.MeasureFrame = ias.MeasureFrame;
                    am.Viewer = Viewer;
                    analysisFrameViewModel = am;
                }
                return analysisFrameViewModel;
            }
        }

        public bool InActivateFrame
        {
            // Passes the flag through to the frame helper, reading false and writing nothing when
            // the helper is missing.
            get
            {
                if (AnalysisFrameViewModel == null)
                    return false;
                else
                    return AnalysisFrameViewModel.InActivateFrame;
            }
            set
            {
                if (AnalysisFrameViewModel != null)
                    AnalysisFrameViewModel.InActivateFrame = value;
            }
        }

        public MeasureFrame MeasureFrame
        {
            get
            {
                ImageAnalysisSetting ias = ImageAnalysisSetting;
                if (ias != null)
                    return ias.MeasureFrame;
                return null;
            }
        }

        private bool IsActivatedFrame
        {
            get
            {
                return this.IsStepActivated("Frame");
            }
        }

        /// <summary>
        /// Activates the frame setup.
        /// </summary>
        private void ActivateFrame(bool forward)
        {
            // Same save-and-restore pattern as ActivateTiling, using the frame's own zoom fields,
            // with InActivateFrame held true during the setup.
            InActivateFrame = true;
            SetCurrentAnalysisStep("Frame");

            if (AnalysisFrameViewModel != null)
                AnalysisFrameViewModel.Activate();

            if (!isFirstCalledFrame)
            {
                this.UpdateOrgMinZoom();
                Viewer.IsAutoZoom = false;
                oldMinZoomFrame = Viewer.MinZoom;
                oldMaxZoomFrame = Viewer.MaxZoom;
                oldViewPortOriginFrame = new Point(Viewer.Viewport.X, Viewer.Viewport.Y);
                oldZoomFrame = Viewer.Zoom;
                Viewer.IsAutoZoom = true;
            }
            else
            {
                Viewer.SetZoomRange(oldMinZoomFrame, oldMaxZoomFrame);
                if (oldZoomFrame > 0)
                    Viewer.Zoom = oldZoomFrame;
                Viewer.ViewportOrigin = new Point(oldViewPortOriginFrame.X - 1, oldViewPortOriginFrame.Y - 1);
                Viewer.ViewportOrigin = oldViewPortOriginFrame;
            }

            InActivateFrame = false;
            isFirstCalledFrame = true;
        }

        /// <summary>
        /// DeActivates the frame setup.
        /// </summary>
        private void DeactivateFrame(bool forward)
        {
            if (AnalysisFrameViewModel != null)
                AnalysisFrameViewModel.Deactivate();

            // Snapshot taken on leaving, restored by the next ActivateFrame.
            oldMinZoomFrame = Viewer.MinZoom;
            oldMaxZoomFrame = Viewer.MaxZoom;
            oldViewPortOriginFrame = new Point(Viewer.Viewport.X, Viewer.Viewport.Y);
            oldZoomFrame = Viewer.Zoom;
            
            RestoreGraphicLayer();
        }

        #endregion

        #region ViewModels for Tab Interactive
        public UndoStack<UndoItemRegion> UndoStackInteractive
        {
            get { return undoStackInteractive; }
        }

        public bool IsInteractiveEditingEnabled
        {
            get { return isInteractiveEditingEnabled; }
            set
            {
                isInteractiveEditingEnabled = value;
                OnPropertyChanged("IsInteractiveEditingEnabled");
            }
        }

        public AnalysisInteractiveParameterCollection InteractiveParameters
        {
            get { return interactiveParameters; }
            set
            {
                interactiveParameters = value;
                OnPropertyChanged("InteractiveParameters");
            }
        }

        public ObservableCollection<AnalysisInteractiveParameterViewModel> AnalysisInteractiveParameterViewModelCollection
        {
            get { return analysisInteractiveParameterViewModelCollection; }
            private set
            {
                analysisInteractiveParameterViewModelCollection = value;
                OnPropertyChanged("AnalysisInteractiveParameterViewModelCollection");
            }
        }

        public Regions2dCollection RegionsCollectionInteractive
        {
            // Reads come from the wizard's interactive region collection. Assigning writes only
            // the local field.
            get { return AnalyzerWizard.RegionsCollectionInteractive; }
            set { this.regionsCollectionInteractive = value; }
        }

        public string SelectedRegionClassName
        {
            get
            {
                RegionClass rc = AnalyzerData.ImageAnalysisSetting.SelectedRegionClass;
                if (rc == null)
                {
                    return null;
                }
                return rc.Name;
            }
        }

        public Regions2d SelectedRegions
        {
            get
            {
                // Returns the interactive regions of the selected class. It is null when nothing
                // is selected, when there is no interactive collection, or when the class has no
                // entry in it.
                RegionClass rc = AnalyzerData.ImageAnalysisSetting.SelectedRegionClass;
                if (rc == null)
                {
                    return null;
                }
                if (RegionsCollectionInteractive == null)
                {
                    return null;
                }
                if (!RegionsCollectionInteractive.Contains(rc.Name))
                {
                    return null;
                }
                Regions2d regions = RegionsCollectionInteractive[rc.Name];
                return regions;
            }
        }

        private bool IsActivatedInteractive
        {
            get
            {
                return this.IsStepActivated("Interactive");
            }
        }

        /// <summary>
        /// Sets up region editing: the select mode, the "Edit" layer on top, tables and measurement
        /// off, and dimensions usable only in run mode. It then has the wizard start interactive
        /// segmentation, shows the result, seeds the undo stack and builds the tool list for the
        /// selected class.
        /// </summary>
        public void ActivateInteractive(bool forward)
        {            
            SetCurrentAnalysisStep("Interactive");
            Viewer.IsEmbeddedInWizard = true;
            this.Viewer.ShapeHitEnable = false;
            this.Viewer.IsMeasurementEnabled = false;
            Viewer.SetModeSelect();
     
            GetGraphicLayer();

            // Place editing layer at the top of layer list,
            GraphicLayer editLayer = Viewer.Overlay.Layers.EnsureLayer("Edit");
            // Removing and re-adding the "Edit" layer moves it to the end of the layer list, above
            // the other layers.
            if (editLayer != null)
            {
                Viewer.Overlay.Layers.Remove(editLayer);
                Viewer.Overlay.Layers.Add(editLayer);
            }
            Overlay.StrokeZoomWithImage = false;
            if (Viewer != null)
            {
                Viewer.Overlay.IsActiveLayerAutomaticSet = false;
                Viewer.IsTableEnabled = false;
            }
            Viewer.Overlay.IsMeasureEnabled = false;
            // Run mode keeps dimension navigation usable so other image positions can be edited.
            // Teach mode locks it.
            if (!IsTeach)
            {
                Viewer.IsEnabledDimensions = true;
            }
            else
            {
                Viewer.IsEnabledDimensions = false;
            }
            if (Viewer != null)
            {
                Viewer.Overlay.IsActiveLayerAutomaticSet = false;
                Viewer.CreateTablesEnabled = false;
                Viewer.IsTableEnabled = false;
            }

            // While this is set, a selected-class change on this page also resets and seeds the
            // interactive undo stack.
            isActivated = true;

            SetCurrentAnalysisStep("Interactive");
            Analyzer2dResult anares;
            using (OverrideCursor oc = new OverrideCursor(Cursors.Wait))
            {
                // The wizard's interactive result is displayed first. The undo baseline is then
                // taken from the regions just produced.
                anares = AnalyzerWizard.ActivateInteractiveSegmentation();
                UpdateMeasurementData(anares);
                UndoResetInteractive();
                PushUndoInteractive();
            }

            if (Viewer != null)
            {
                // Remove-then-add keeps a single image-accessor handler. The handler acts only in
                // run mode.
                Viewer.PreCurrentImageAccessorChanged -= RegionClassViewModel_PreCurrentImageAccessorChanged_Interactive;
                Viewer.PreCurrentImageAccessorChanged += RegionClassViewModel_PreCurrentImageAccessorChanged_Interactive;
            }

            if (!IsTeach)
            {
                GetGraphicLayer();
                if (Viewer != null)
                {
                    Viewer.Overlay.IsActiveLayerAutomaticSet = false;
                    Viewer.IsTableEnabled = false;
                }
            }
            if (!IsTeach)
            {
                // In run mode with an original minimum zoom on record, the viewer may zoom out to
                // that minimum again. The previous range is saved into the frame zoom fields.
                if (OrgMinZoom > 0.0)
                {
                    oldMinZoomFrame = Viewer.MinZoom;
                    oldMaxZoomFrame = Viewer.MaxZoom;
                    Viewer.SetZoomRange(OrgMinZoom, Viewer.MaxZoom);
                }
            }

            // The tool list and the editing flag both follow the current selection.
            UpdateInteractiveParameters(SelectedRegionClass);
            UpdateIsInteractiveEditingEnabled();
        }

        private static void ActivateAnalysisView(ImageAnalysisSetting ias)
        {
            // Works on the application's current document rather than on ImageDocument. The
            // "Regions" layer of its analysis viewer is made visible and active, the first region
            // class is selected, the document is marked modified, and the analysis view becomes
            // the current view.
            ImageDocument imageDocument = DocumentContainerArea.Instance.CurrentDocument as ImageDocument;
            DocumentContainer dc = DocumentContainerArea.Instance.ContainerFromDocument(imageDocument);
            if ((dc != null) && (dc.ViewInfos != null) && (dc.ViewInfos.CurrentItem != null))
            {
                ImageAnalysis2dView av = dc.ViewInfos.CurrentItem.Viewer as ImageAnalysis2dView;
                if (av != null)
                {
                    GraphicLayerCollection glc = av.Overlay.Layers;
                    if (glc != null)
                    {
                        GraphicLayer layer = glc.FindFirstLayer("Regions");
                        if (layer != null)
                        {
                            layer.Visibility = Visibility.Visible;
                            av.Overlay.ActiveLayer = layer;
                        }
                    }
                }
            }
            if (ias != null)
                ias.SelectFirstRegionClass();
            imageDocument.IsModified = true;
            if ((dc != null) && (dc.ViewInfos != null) && (dc.ViewInfos.Contains(typeof(ImageAnalysis2dView))))
            {
                imageDocument.MeasurementDataValid = true;
                dc.ViewInfos.CurrentItem = dc.ViewInfos[typeof(ImageAnalysis2dView)];
            }
        }

        public void DeactivateInteractive(bool forward)
        {
            
            // Removes the active layer's elements from the overlay before the tools are reset.
            Viewer.Overlay.RemoveElements(Overlay.ActiveLayer.Elements);

            // Clears the remembered tool and resets every tool view model, then discards the undo
            // history.
            Reset();
            UndoResetInteractive();

            isActivated = false;

            RestoreGraphicLayer();

            ResetCurrentAnalysisStep();
            Viewer.IsEnabledDimensions = true;
            DisconnectInteractiveParameters();
            AnalysisInteractiveParameterViewModelCollection = null;
            collectionView = null;

            if (Viewer != null)
            {
                Viewer.PreCurrentImageAccessorChanged -= RegionClassViewModel_PreCurrentImageAccessorChanged_Interactive;
            }

            // Both modes save the regions of the last image accessor. Run mode first also marks
            // the document's measurement data as valid.
            if (!IsTeach)
            {
                ImageDocument.MeasurementDataValid = true;
                AnalyzerWizard.SaveLastImageAccessorRegions();
            }
            else
            {
                AnalyzerWizard.SaveLastImageAccessorRegions();
            }
            if (!IsTeach)
            {
                // In run mode the viewer state on leaving is stored into the segmentation zoom
                // fields.
                oldMinZoomSegmentation = Viewer.MinZoom;
                oldMaxZoomSegmentation = Viewer.MaxZoom;
                oldViewPortOriginSegmentation = new Point(Viewer.Viewport.X, Viewer.Viewport.Y);
                oldZoomSegmentation = Viewer.Zoom;
            }

            this.Viewer.ShapeHitEnable = true;
            this.Viewer.IsMeasurementEnabled = true;

            Viewer.IsEmbeddedInWizard = false;
        }

        public void UndoInteractive()
        {
            // Undo and redo both replay the snapshot through DodoInteractive, which ignores null
            // when the stack is empty.
            UndoItemRegion item = undoStackInteractive.Undo();
            DodoInteractive(item);
        }

        public void RedoInteractive()
        {
            UndoItemRegion item = undoStackInteractive.Redo();
            DodoInteractive(item);
        }

        /// <summary>
        /// In run mode only: when the viewed image position changes, the wizard is switched to the
        /// current accessor, the last accessor's regions are saved and the current accessor's
        /// regions loaded and shown. The "Edit" layer is then moved back on top and made active,
        /// and the undo history is restarted for those regions.
        /// </summary>
        private void RegionClassViewModel_PreCurrentImageAccessorChanged_Interactive(object sender, EventArgs e)
        {
            if (IsTeach)
                return;

            AnalyzerWizard.SetImageAccessor(Viewer.CurrentImageAccessor, MaskImageDocument);
            AnalyzerWizard.SaveLastImageAccessorRegions();
            Analyzer2dResult anares = AnalyzerWizard.LoadCurrentImageAccessorRegions();
            UpdateMeasurementData(anares);

            GraphicLayer arLayer = Viewer.Overlay.Layers.FindFirstLayer("Edit");
            if (arLayer != null)
            {
                Viewer.Overlay.Layers.Remove(arLayer);
                Viewer.Overlay.Layers.Add(arLayer);
                Viewer.Overlay.ActiveLayer = arLayer;
            }
            UndoResetInteractive();
            PushUndoInteractive();

            OnSelectedRegionClassChangedInteractive();
        }

        private void DeselectCursor()
        {
            // Selects the first element of the "Regions" layer, if there is one, and clears any
            // other selection.
            GraphicLayer layer = Viewer.Overlay.Layers.FindFirstLayer("Regions");
            if ((layer != null) && (layer.Elements.Count > 0))
            {
                ShapeGraphics sg = layer.Elements[0] as ShapeGraphics;
                Viewer.Overlay.SelectedElements.Clear();
                Viewer.Overlay.SelectedElements.Add(sg);
            }
        }

        private void OnSelectedRegionClassChangedInteractive()
        {
            RegionClass rc = SelectedRegionClass;
            if (rc == null)
                return;

            OnSelectedRegionClassChangedBase();
            // The undo history is restarted only while the interactive page is active, because
            // snapshots belong to one class's regions.
            if (this.isActivated)
            {
                UndoResetInteractive();
                PushUndoInteractive();
            }

            this.OnPropertyChanged("SelectedRegionClass");
            UpdateIsInteractiveEditingEnabled();
            UpdateInteractiveParameters(rc);
        }

        private void UpdateIsInteractiveEditingEnabled()
        {
            RegionClass rc = AnalyzerData.ImageAnalysisSetting.SelectedRegionClass;
            if (rc == null)
            {
                IsInteractiveEditingEnabled = false;
                return;
            }

            // Only a plain RegionClass can be edited interactively. Collections and a missing
            // selection disable editing.
            switch (rc.RegionClassType)
            {
                case RegionClassType.Single:
                    IsInteractiveEditingEnabled = true;
                    break;
                default:
                    IsInteractiveEditingEnabled = false;
                    break;
            }
        }

        internal void PushUndoInteractive()
        {
            // Snapshots the selected class's interactive regions together with the class name. It
            // does nothing when those regions do not exist.
            Regions2d rs2d = SelectedRegions;
            if (rs2d == null)
                return;
            UndoItemRegion item = new UndoItemRegion(rs2d, SelectedRegionClassName);
            undoStackInteractive.PushUndo(item);
        }

        internal void ShowRegions()
        {
            // The active layer is cleared and rebuilt from a result that wraps the wizard's
            // interactive regions and the parameter's image offsets. No segmentation is re-run.
            GraphicLayer layer = Overlay.ActiveLayer;
            layer.Elements.Clear();

            RegionClass rc = AnalyzerData.ImageAnalysisSetting.SelectedRegionClass;
            AnalyzerData.ImageAnalysisSetting.GetRegionClassColor(rc.Name);

            Analyzer2dParameter anapara = AnalyzerWizard.AnalyzerParameter;

            anapara.RegionsCollection = AnalyzerWizard.RegionsCollectionInteractive;
            Analyzer2dResult res = new Analyzer2dResult();

            res.RegionsCollection = anapara.RegionsCollection;
            res.ImageOffset = anapara.ImageOffset;
            res.ImageOffsetW = anapara.ImageOffsetW;

            // Show the regions
            UpdateMeasurementData(res);
        }
        /// <summary>
        /// A snapshot replaces the class's entry in the interactive collection. The regions are
        /// re-bound to the current setting first, then the entry is removed and re-added, and the
        /// display is rebuilt.
        /// </summary>
        private void DodoInteractive(UndoItemRegion item)
        {
            if (item == null)
                return;
            string rcName;
            Regions2d regions;
            item.Get(out rcName, out regions);
            regions.ImageAnalysisSetting = AnalyzerData.ImageAnalysisSetting;
            RegionsCollectionInteractive.Remove(rcName);
            RegionsCollectionInteractive.AddOrReplace(regions);

            ShowRegions();
        }

        private void UndoResetInteractive()
        {
            undoStackInteractive.Reset();
        }

        /// <summary>
        /// Rebuilds the tool list for the selected class. Old tools are deactivated and the
        /// parameter list is cleared, and collection classes or a missing accessor, setting or
        /// parameter set leave the list null. Otherwise each parameter gets the channel's pixel
        /// properties and a view model, and the last used tool is made current again.
        /// </summary>
        private void UpdateInteractiveParameters(RegionClass rc)
        {
            DisconnectInteractiveParameters();
            AnalysisInteractiveParameterViewModelCollection = null;
            rc = AnalyzerData.ImageAnalysisSetting.SelectedRegionClass;
            if (rc == null)
                return;

            if (rc.RegionClassType == RegionClassType.Collection)
            {
                return;
            }

            AnalysisInteractiveParameterCollection aipc = rc.InteractiveParameters;
            if (aipc == null)
                return;

            ImageAccessor ia = Viewer.CurrentImageAccessor;
            if (ia == null)
                return;

            ImageAnalysisSetting ias = AnalyzerData.ImageAnalysisSetting;
            if (ias == null)
                return;

            string src = rc.ImageChannelName;
            // Color, pixel type and valid bits come from the class's source channel at the current
            // accessor and are copied into every interactive parameter.
            ImageAnalysisSettingHelper.GetImageProperties(ia, ias.ImageAccessorDimension, src, ref this.isColor, ref this.pixelType, ref this.validBits);

            foreach (AnalysisInteractiveParameterBase aip in aipc)
            {
                aip.IsColor = this.isColor;
                aip.PixelType = this.pixelType;
                aip.ValidBits = this.validBits;
                InteractiveParameters.Add(aip);
            }

            InteractiveParameters.ItemChanged -= InteractiveParameters_ItemChanged;
            InteractiveParameters.ItemChanged += InteractiveParameters_ItemChanged;

            // The old view's current-item handlers are detached before the list is replaced.
            if (collectionView != null)
            {
                collectionView.CurrentChanged -= CollectionView_CurrentChanged;
                collectionView.CurrentChanging -= CollectionView_CurrentChanging;
            }

            AnalyzingFunction analyzingFunctionInteractiveSemi = null;
            AnalysisInteractiveParameterViewModelCollection = new ObservableCollection<AnalysisInteractiveParameterViewModel>();
            foreach (AnalysisInteractiveParameterBase aip in InteractiveParameters)
            {
                AnalysisInteractiveParameterEdit aipm = aip as AnalysisInteractiveParameterEdit;
                // Cache key is class name plus parameter key, for example class "Nuclei" with key
                // "Draw" gives "NucleiDraw". Edit parameters get an edit view model, and all
                // others a semi view model.
                string key = rc.Name + aip.Key;
                AnalysisInteractiveParameterViewModel acvm;
                if (!createdViewModels.ContainsKey(key))
                {
                    if (aipm != null)
                        acvm = new AnalysisInteractiveParameterEditViewModel();
                    else
                        acvm = new AnalysisInteractiveParameterSemiViewModel();
                    createdViewModels[key] = acvm;
                }
                else
                {
                    acvm = createdViewModels[key];
                }
                // Cached view models are re-bound to the current viewer, class and parameter on
                // every rebuild.
                acvm.Viewer = Viewer;
                acvm.ClassViewModel = this;
                acvm.SelectedRegionClass = SelectedRegionClass;
                acvm.AnalysisInteractiveParameter = aip;

                if (acvm is AnalysisInteractiveParameterSemiViewModel)
                {
                    int sizeX = ia.Bounds.SizeX;
                    int sizeY = ia.Bounds.SizeY;
                    // Semi tools are offered only when the larger image side is below 6000. A 4000
                    // x 5000 image qualifies, while 4000 x 7000 gives 7000 and the semi tool is
                    // left out of the list.
                    int maxSize = Math.Max(sizeX, sizeY);
                    if (maxSize < 6000)
                    {
                        // Only activate Semi if image size is < 6000 elements
                        if (analyzingFunctionInteractiveSemi == null)
                        {
                            // The semi images are prepared once per rebuild, on the first
                            // qualifying semi tool, and that AnalyzingFunction is shared by every
                            // semi tool in the list.
                            analyzingFunctionInteractiveSemi = new AnalyzingFunction(ias);
                            Zenlelio.Micro.Analyzing.Processing.AnalyzerWizardBase.CreateSemiImages(ia, ias, analyzingFunctionInteractiveSemi.AnalyzerData);
                        }
                        acvm.AnalyzingFunction = analyzingFunctionInteractiveSemi;
                        acvm.RegionsCollection = AnalyzerWizard.RegionsCollectionInteractive;
                        AnalysisInteractiveParameterViewModelCollection.Add(acvm);
                    }
                }
                else
                {
                    acvm.AnalyzingFunction = AnalyzerWizard.AnalyzingFunction; // All use the same AnalyzingFunction
                    // Edit tools share the wizard's AnalyzingFunction. In run mode they edit the
                    // interactive regions, and in teach mode the analyzer data's regions.
                    if (!IsTeach)
                        acvm.RegionsCollection = AnalyzerWizard.RegionsCollectionInteractive;
                    else
                        acvm.RegionsCollection = AnalyzerWizard.AnalyzerData.RegionsCollection;
                    AnalysisInteractiveParameterViewModelCollection.Add(acvm);
                }
            }

            // The new list's default view is wired so that moving the current item deactivates the
            // old tool and activates the new one.
            collectionView = CollectionViewSource.GetDefaultView(this.AnalysisInteractiveParameterViewModelCollection) as CollectionView;
            collectionView.CurrentChanging += CollectionView_CurrentChanging;
            collectionView.CurrentChanged += CollectionView_CurrentChanged;

            if (this.AnalysisInteractiveParameterViewModelCollection.Count > 0)
            {
                // Reselects the previously used tool by key when it is still present, and falls
                // back to the first entry otherwise. With lastParaName "Erase" at index 2,
                // position 2 becomes current.
                int pos = 0;
                if (!string.IsNullOrEmpty(this.lastParaName))
                {
                    for (int i = 0; i < collectionView.Count; i++)
                    {
                        AnalysisInteractiveParameterViewModel x = collectionView.GetItemAt(i) as AnalysisInteractiveParameterViewModel;
                        if (x.AnalysisInteractiveParameter.Key == this.lastParaName)
                        {
                            pos = i;
                            break;
                        }
                    }
                }
                collectionView.MoveCurrentToPosition(pos);
                // The chosen tool is also activated directly, after it has been made current.
                this.AnalysisInteractiveParameterViewModelCollection[pos].Activate();
            }
        }

        private void DisconnectInteractiveParameters()
        {
            if (this.AnalysisInteractiveParameterViewModelCollection != null)
            {
                foreach (AnalysisInteractiveParameterViewModel aipvm in this.AnalysisInteractiveParameterViewModelCollection)
                {
                    // Every tool is deactivated before the parameter list is cleared and the
                    // view's handlers are detached.
                    aipvm.Deactivate();
                }
            }
            InteractiveParameters.ItemChanged -= InteractiveParameters_ItemChanged;
            InteractiveParameters.Clear();
            if (collectionView != null)
            {
                collectionView.CurrentChanged -= CollectionView_CurrentChanged;
                collectionView.CurrentChanging -= CollectionView_CurrentChanging;
                collectionView = null;
            }
        }

        private void Reset()
        {
            this.lastParaName = string.Empty;
            if (this.AnalysisInteractiveParameterViewModelCollection != null)
            {
                foreach (AnalysisInteractiveParameterViewModel aipvm in AnalysisInteractiveParameterViewModelCollection)
                {
                    aipvm.Reset();
                }
            }
        }

        private void InteractiveParameters_ItemChanged(object sender, PropertyChangedEventArgs e)
        {
            // When a parameter changes, the view model wrapping it becomes the current item, which
            // through the view's handlers switches the active tool.
            AnalysisInteractiveParameterBase aipb = sender as AnalysisInteractiveParameterBase;
            if (aipb == null)
                return;
            if (collectionView == null)
                return;
            foreach (object o in collectionView)
            {
                AnalysisInteractiveParameterViewModel aipvm = o as AnalysisInteractiveParameterViewModel;
                if (aipvm.AnalysisInteractiveParameter == aipb)
                {
                    collectionView.MoveCurrentTo(o);
                    break;
                }
            }
        }

        private void CollectionView_CurrentChanging(object sender, CurrentChangingEventArgs e)
        {
            ListCollectionView listCollectionView = sender as ListCollectionView;
            // The outgoing current tool is deactivated before the view moves on.
            AnalysisInteractiveParameterViewModel acvm = listCollectionView.CurrentItem as AnalysisInteractiveParameterViewModel;
            if (acvm == null)
                return;
            acvm.Deactivate();
        }

        private void CollectionView_CurrentChanged(object sender, EventArgs e)
        {
            ListCollectionView listCollectionView = sender as ListCollectionView;
            AnalysisInteractiveParameterViewModel acvm = listCollectionView.CurrentItem as AnalysisInteractiveParameterViewModel;
            if (acvm == null)
                return;
            acvm.Activate();
            // The new current tool is activated and remembered by key for the next rebuild.
            this.lastParaName = acvm.AnalysisInteractiveParameter.Key;
            SetSemiMethod();
        }
        private void SetSemiMethod()
        {
            // For semi tools, the viewer returns to select mode while keeping the overlay's
            // shape-selection setting as it was.
            AnalysisInteractiveParameterSemiViewModel acvm = collectionView.CurrentItem as AnalysisInteractiveParameterSemiViewModel;
            if (acvm != null)
            {
                bool keepshape = Viewer.Overlay.IsShapeSelectionKept;
                Viewer.SetModeSelect();
                Viewer.Overlay.IsShapeSelectionKept = keepshape;
            }
        }
        #endregion ViewModels for Tab Interactive

        #region Measure Page
        private bool IsActivatedMeasure
        {
            get
            {
                return this.IsStepActivated("Measure");
            }
        }

        /// <summary>
        /// This method performs the measurements on the current image.
        /// </summary>
        public void Measure()
        {
            // The wizard's measurement result is shown, and then the setting's selected-class
            // notification is raised.
            Analyzer2dResult anares = AnalyzerWizard.Measure();
            UpdateMeasurementData(anares);
            AnalyzerData.ImageAnalysisSetting.RaiseSelectedRegionClassChanged();
        }

        private bool FeatureCheck()
        {
            List<ImageChannelInformation> icis = ImageChannelInformations;
            string missingChannel;
            // Checks that every channel used by the features exists in the channel list, which
            // includes additional channels. A missing channel is logged through LocalEventLog and
            // blocks the measurement.
            bool found = ImageAnalysisSettingHelper.ImagesChannelOfFeaturesCheck(AnalyzerData.ImageAnalysisSetting, icis, out missingChannel);
            if (!found)
            {
                string channelsString;
                ImageAnalysisSettingHelper.GetChannelNamesString(ImageDocument, out channelsString);
                string msgBoxText = Localizer.Instance.GetStringFormat("ImageAnalysisWizard_RunImageChannelFeatureCheck", "The channel {0} doesn't exist in the image (Channels {1}). Please modify.", missingChannel, channelsString);

                UserInformation msg = new UserInformation();
                msg.MessageType = UserInformationType.Error;
                msg.Title = ApplicationInfo.Instance.Title;
                msg.Message = msgBoxText;

                LocalEventLog.Instance.Add(msg);

                return false;
            }
            return true;
        }

        private void ActivateMeasure()
        {
            ImageDocument.MeasurementDataValid = true;
            SetCurrentAnalysisStep("Measure");
            GetGraphicLayer();
            Viewer.SetModeSelect();
            // Run mode keeps dimensions usable, shows persisted results per image position and
            // enables table creation. Teach mode locks dimensions, shows the table without
            // creating new ones, and starts a debounced measurement.
            if (!IsTeach)
            {
                Viewer.IsEnabledDimensions = true;
                this.Viewer.PreCurrentImageAccessorChanged -= RegionClassViewModel_PreCurrentImageAccessorChanged_Measure;
                this.Viewer.PreCurrentImageAccessorChanged += RegionClassViewModel_PreCurrentImageAccessorChanged_Measure;
                if (Viewer != null)
                {
                    Viewer.CreateTablesEnabled = true;
                    Viewer.IsTableEnabled = true;
                }
            }
            else
            {
                if (Viewer != null)
                {
                    Viewer.CreateTablesEnabled = false;
                    Viewer.IsTableEnabled = true;
                }
                Viewer.IsEnabledDimensions = false;
                TriggerMeasure();
            }

            this.Viewer.ShapeHitEnable = true;
            this.Viewer.IsMeasurementEnabled = true;
        }

        private void DeactivateMeasure()
        {
            if (Viewer != null)
            {
                Viewer.PreCurrentImageAccessorChanged -= RegionClassViewModel_PreCurrentImageAccessorChanged_Measure;
            }
            RestoreGraphicLayer();
            Viewer.IsEnabledDimensions = true;
            ImageDocument.MeasurementDataValid = true;
            this.Viewer.ShapeHitEnable = false;
            // The measurement timer's tick handler is removed and the field cleared, so the next
            // activation creates a fresh timer.
            if (this.dispatcherTimerMeasure != null)
            {
                bool measurePending = this.dispatcherTimerMeasure.IsEnabled;
                this.dispatcherTimerMeasure.Stop();
                this.dispatcherTimerMeasure.Tick -= MeasureEvent;
                this.dispatcherTimerMeasure = null;
                if (measurePending)
                    Measure();
            }
            this.Viewer.ShapeHitEnable = true;
            this.Viewer.IsMeasurementEnabled = true;

            ImageAnalysis2dView viewer = Viewer;
            if (viewer != null)
            {
                Analyzer2dResult anares = viewer.AnalyzerResult;
                if (anares != null)
                {
                    // On leaving, the shapes and tables are stripped from the displayed result and
                    // the regions are redrawn without them.
                    anares.ShapesData = null;
                    anares.TableDocumentCollection = null;
                    UpdateMeasurementData(anares);
                }
            }
        }

        private void RegionClassViewModel_PreCurrentImageAccessorChanged_Measure(object sender, EventArgs e)
        {
            if (!IsTeach)
            {
                ImageAccessor ia = Viewer.CurrentImageAccessor;
                // Run mode only: the result persisted on ImageDocument for the new accessor's
                // bounds is loaded, each region set is re-bound to the current setting, and the
                // result is displayed. Without a persisted result the display is left alone.
                Analyzer2dResult anares = Analyzer2dPersister.GetAnalyzer2dResult(ImageDocument, ia.Bounds);

                if (anares != null)
                {
                    Regions2dCollection regionsCollection = anares.RegionsCollection;
                    if (regionsCollection != null)
                    {
                        foreach (Regions2d regions in regionsCollection)
                        {
                            regions.ImageAnalysisSetting = AnalyzerData.ImageAnalysisSetting;
                        }
                    }
                    UpdateMeasurementData(anares);
                }
            }
        }

        /// <summary>
        /// Trigger mesaurement.
        /// </summary>
        private void TriggerMeasure()
        {
            // A failed feature-channel check stops the measurement before any timer starts.
            // Otherwise each call restarts a 250 ms one-shot interval.
            if (!FeatureCheck())
                return;

            if (dispatcherTimerMeasure == null)
            {
                dispatcherTimerMeasure = new DispatcherTimer();
                dispatcherTimerMeasure.Tick += MeasureEvent;
            }
            dispatcherTimerMeasure.Stop();
            dispatcherTimerMeasure.Interval = new TimeSpan(0, 0, 0, 0, 250);
            dispatcherTimerMeasure.Start();
        }

        private void MeasureEvent(object sender, EventArgs e)
        {
            // Measures under a wait cursor and stops the timer, so one measurement runs per burst
            // of triggers.
            using (OverrideCursor oc = new OverrideCursor(Cursors.Wait))
            {
                Measure();
            }
            dispatcherTimerMeasure.Stop();
        }

        #endregion

        #region ViewModels for Tab Segmentation
        public ObservableCollection<AnalysisParameterViewModel> AnalysisParametersViewModel
        {
            get
            {
                // Built on the first read after DisconnectParameters cleared it. The list is empty
                // when there is no setting, no selection, a collection class, or a class not
                // segmented from its source. Otherwise it holds one view model per class
                // parameter, followed by one per common parameter.
                if (acvmSegmentationList == null)
                {
                    acvmSegmentationList = new ObservableCollection<AnalysisParameterViewModel>();
                    ImageAnalysisSetting ias = ImageAnalysisSetting;
                    if (ias == null)
                    {
                        return acvmSegmentationList;
                    }
                    RegionClass rc = ias.SelectedRegionClass;
                    if (rc == null)
                        return acvmSegmentationList;
                    if (rc.RegionClassType == RegionClassType.Collection)
                    {
                        return acvmSegmentationList;
                    }
                    if (rc.SegmentSourceType != SegmentSourceType.ImageChannel)
                    {
                        return acvmSegmentationList;
                    }
                    ImageAccessor ia = Viewer.CurrentImageAccessor;
                    string src = rc.ImageChannelName;
                    // The channel's pixel properties are copied into every parameter that is
                    // listed.
                    ImageAnalysisSettingHelper.GetImageProperties(ia, ias.ImageAccessorDimension, src, ref this.isColor, ref this.pixelType, ref this.validBits);

                    AnalysisParameters ap = rc.Parameters;
                    if (ap == null)
                    {
                        return acvmSegmentationList;
                    }
                    foreach (AnalysisParameterBase apb in ap)
                    {
                        // The run wizard lists only interactive parameters, while teach lists all
                        // of them.
                        if (!IsTeach && !apb.IsInteractive)
                            continue;
                      
                        //Define ROI image parameter
                        apb.IsColor = this.isColor;
                        apb.PixelType = this.pixelType;
                        apb.ValidBits = this.validBits;

                        AnalysisParameterThresholdHistogram ativ = apb as AnalysisParameterThresholdHistogram;
                        // A Gray32Float channel never gets the histogram threshold view and falls
                        // through to the plain parameter view.
                        if (pixelType == PixelType.Gray32Float)
                            ativ = null;

                        if (ativ != null)
                        {
                            ativ.ValidBits = validBits;
                            PixelType newPixelType = pixelType;
                            // For a color image the threshold works on the color variant of the
                            // pixel type.
                            if (isColor)
                                newPixelType = pixelType.GetColorPixelType();
                            ativ.PixelType = newPixelType;
                            ThresholdInteractiveViewModel tivm = new ThresholdInteractiveViewModel(ativ);
                            ativ.ViewModel = tivm;
                            PixelType histogramPixelType = pixelType;
                            if (isColor)
                            {
                                // The histogram type for color images maps Gray8 to Bgr24 and
                                // Gray16 to Bgr48. Any other pixel type stays unchanged.
                                switch (pixelType)
                                {
                                    case PixelType.Gray8:
                                        histogramPixelType = PixelType.Bgr24;
                                        break;
                                    case PixelType.Gray16:
                                        histogramPixelType = PixelType.Bgr48;
                                        break;
                                }
                            }
                            tivm.SelectedRegionClass = rc;
                            tivm.PixelType = histogramPixelType;
                            // The histogram range is the valid bit count as text, so 12 valid bits
                            // gives "12".
                            tivm.Range = validBits.ToString();

                            AnalysisParameterThresholdHistogramViewModel atvm = new AnalysisParameterThresholdHistogramViewModel();
                            atvm.Segment += new EventHandler<SegmentEventArgs>(vm_Segment);
                            atvm.AnalysisParameter = apb;
                            atvm.ViewModel = tivm;
                            atvm.Viewer = Viewer;
                            acvmSegmentationList.Add(atvm);
                            // If several threshold parameters exist, the last one built is the one
                            // that SegmentImage feeds with histograms.
                            this.AnalysisParameterThresholdHistogramViewModel = atvm;
                        }
                        else
                        {
                            AnalysisParameterBaseInteractive apbl = apb as AnalysisParameterBaseInteractive;
                            if (apbl != null)
                            {
                                AnalysisParameterViewModel aprom = new AnalysisParameterViewModel();
                                aprom.Segment += new EventHandler<SegmentEventArgs>(vm_Segment);
                                aprom.AnalysisParameter = apb;
                                aprom.Viewer = Viewer;
                                aprom.SelectedRegionClass = rc;
                                // Interactive parameters keep the overlay's shape selection and
                                // route viewer clicks to themselves. The last interactive
                                // parameter becomes the one that receives OnClick.
                                Viewer.Overlay.IsShapeSelectionKept = true;
                                acvmSegmentationList.Add(aprom);
                                analysisParameterBaseInteractiveSeg = apbl;
                                Viewer.MouseDown -= Viewer_MouseDownSegmentation;
                                Viewer.MouseDown += Viewer_MouseDownSegmentation;
                            }
                            else
                            {
                                AnalysisParameterViewModel aprom = new AnalysisParameterViewModel();
                                aprom.Segment += new EventHandler<SegmentEventArgs>(vm_Segment);
                                aprom.AnalysisParameter = apb;
                                acvmSegmentationList.Add(aprom);
                            }
                        }
                        // In teach mode every listed parameter is marked as having modified data.
                        if (IsTeach)
                            apb.IsDataModified = true;
                    }
                    // Common parameters of the setting follow the class parameters under the same
                    // filtering. Interactive ones are activated immediately.
                    foreach (AnalysisParameterBase apb in ias.CommonParameters)
                    {
                        if (!IsTeach && !apb.IsInteractive)
                            continue;

                        apb.IsColor = isColor;
                        apb.PixelType = pixelType;
                        apb.ValidBits = validBits;

                        AnalysisParameterBaseInteractive apbl = apb as AnalysisParameterBaseInteractive;
                        if (apbl != null)
                        {
                            AnalysisParameterViewModel aprom = new AnalysisParameterViewModel();
                            aprom.Segment += new EventHandler<SegmentEventArgs>(vm_Segment);
                            aprom.AnalysisParameter = apb;
                            aprom.Viewer = Viewer;
                            aprom.SelectedRegionClass = rc;
                            Viewer.Overlay.IsShapeSelectionKept = true;                            
                            acvmSegmentationList.Add(aprom);
                            analysisParameterBaseInteractiveSeg = apbl;
                            Viewer.MouseDown -= Viewer_MouseDownSegmentation;
                            Viewer.MouseDown += Viewer_MouseDownSegmentation;

                            aprom.Activate();
                        }
                        else
                        {
                            AnalysisParameterViewModel aprom = new AnalysisParameterViewModel();
                            aprom.Segment += new EventHandler<SegmentEventArgs>(vm_Segment);
                            aprom.AnalysisParameter = apb;
                            acvmSegmentationList.Add(aprom);
                        }
                        if (IsTeach)
                            apb.IsDataModified = true;
                    }
                }
                return acvmSegmentationList;
            }
        }

        private bool IsActivatedSegmentation
        {
            get
            {
                return this.IsStepActivated("Segmentation");
            }
        }

        private AnalysisParameterThresholdHistogramViewModel AnalysisParameterThresholdHistogramViewModel
        {
            get { return analysisParameterThresholdHistogramViewModel; }
            set { analysisParameterThresholdHistogramViewModel = value; }
        }

        private double OrgMinZoom
        {
            // The minimum zoom recorded when a tiling, frame or segmentation step was first
            // entered.
            get { return orgMinZoom; }
        }

        private void ActivateSegmentation()
        {
            // Missing phase channels abort activation, with a message box, before the step becomes
            // current. No handlers or timers are attached in that case.
            bool found = PhaseChannelCheck(true);
            if (!found)
                return;

            Viewer.IsTableEnabled = false;
            this.Viewer.ShapeHitEnable = false;
            this.Viewer.IsMeasurementEnabled = false;
            Viewer.SetModeSelect();
            Viewer.OperationMode = ViewOperationModes.Select;

            SetCurrentAnalysisStep("Segmentation");
            this.GetGraphicLayer();
            
            // Each subscription is removed before it is added, so repeated activation leaves one
            // handler each for viewport, accessor and overlay changes.
            Viewer.PropertyChanged -= Viewer_PropertyChangedSegmentation;
            Viewer.PropertyChanged += Viewer_PropertyChangedSegmentation;

            Viewer.PreCurrentImageAccessorChanged -= RegionClassViewModel_PreCurrentImageAccessorChanged_Segmentation;
            Viewer.PreCurrentImageAccessorChanged += RegionClassViewModel_PreCurrentImageAccessorChanged_Segmentation;

            Viewer.Overlay.PropertyChanged -= Overlay_PropertyChangedSegmentation;
            Viewer.Overlay.PropertyChanged += Overlay_PropertyChangedSegmentation;

            // Drops any cached parameter list and notifies, so the list is rebuilt for the current
            // class.
            this.UpdateParameters();

            Viewer.IsNavigatorVisible = true;
            Viewer.IsEnabledDimensions = true;

            if (Viewer != null)
            {
                Viewer.CreateTablesEnabled = false;
                Viewer.IsTableEnabled = false;
            }

            // Adjust max zoom and pan
            ImageAccessor ia = Viewer.CurrentImageAccessor;
            
            // Maximum zoom
            int sizeX = ia.Bounds.SizeX;
            // The image width is compared against the setting's MaxDisplaySize to decide whether
            // zooming out is limited.
            int sizeY = ia.Bounds.SizeY;
            int maxDisplaySize = ImageAnalysisSetting.MaxDisplaySize;

            // On first entry, an image wider than MaxDisplaySize is forced to the limited minimum
            // zoom with the origin at (0, 0), and that state is stored. A narrower image keeps the
            // viewer's state, which is recorded.
            if (!isFirstCalledSegmentation)
            {
                this.UpdateOrgMinZoom();

                if (sizeX > maxDisplaySize)
                {
                    // With MaxDisplaySize 2000 the minimum zoom is 1500 / 2000 = 0.75, and the
                    // viewer is set to that zoom.
                    double newMinZoom1 = ControlWidth / maxDisplaySize;
                    oldMinZoomSegmentation = newMinZoom1;
                    oldMaxZoomSegmentation = Viewer.MaxZoom;
                    oldViewPortOriginSegmentation = new Point(0, 0);
                    if (newMinZoom1 > 0)
                    {
                        oldZoomSegmentation = newMinZoom1;
                    }
                    Viewer.SetZoomRange(newMinZoom1, oldMaxZoomSegmentation);
                    if (oldZoomSegmentation > 0)
                    {
                        Viewer.Zoom = newMinZoom1;
                    }
                    Viewer.ViewportOrigin = new Point(oldViewPortOriginSegmentation.X - 1, oldViewPortOriginSegmentation.Y - 1);
                    Viewer.ViewportOrigin = oldViewPortOriginSegmentation;
                }
                else
                {
                    oldMinZoomSegmentation = Viewer.MinZoom;
                    oldMaxZoomSegmentation = Viewer.MaxZoom;
                    oldViewPortOriginSegmentation = new Point(Viewer.Viewport.X, Viewer.Viewport.Y);
                    oldZoomSegmentation = Viewer.Zoom;
                }
            }
            else
            {
                // Later entries restore the stored range and origin. A wide image always gets the
                // limited minimum zoom, and a narrow one gets its stored zoom when one was
                // recorded.
                if (sizeX > maxDisplaySize)
                {
                    double minZoom = ControlWidth / maxDisplaySize;
                    Viewer.SetZoomRange(minZoom, oldMaxZoomSegmentation);
                    if (oldZoomSegmentation > 0)
                        Viewer.Zoom = minZoom;
                    Viewer.ViewportOrigin = new Point(oldViewPortOriginSegmentation.X - 1, oldViewPortOriginSegmentation.Y - 1);
                    Viewer.ViewportOrigin = oldViewPortOriginSegmentation;
                }
                else
                {
                    Viewer.SetZoomRange(oldMinZoomSegmentation, oldMaxZoomSegmentation);
                    if (oldZoomSegmentation > 0)
                        Viewer.Zoom = oldZoomSegmentation;
                    Viewer.ViewportOrigin = new Point(oldViewPortOriginSegmentation.X - 1, oldViewPortOriginSegmentation.Y - 1);
                    Viewer.ViewportOrigin = oldViewPortOriginSegmentation;
                }
            }

            // The measure frame's shapes are copied onto the "Edit" layer so the user sees them
            // while segmenting.
            AddFrameGraphicSegmentation();

            // Change frame mode to anywhere
            frameOld = ImageAnalysisSetting.MeasureFrame;
            // Segmentation works on an anywhere-mode clone of the frame. The original is kept in
            // frameOld, and the setting is given it back on deactivation.
            MeasureFrame ameasureFrame = ImageAnalysisSetting.MeasureFrame.Clone() as MeasureFrame;
            ameasureFrame.FrameMode = FrameMode.InsideOn;
            ImageAnalysisSetting.MeasureFrame = ameasureFrame;
            // A debounced segmentation of the current view is queued.
            TriggerSegment();

            isFirstCalledSegmentation = true;
        }

        private void DeactivateSegmentation()
        {
            if (!IsActivatedSegmentation)
                return;

            // The original frame goes back into the setting first, before anything else is torn
            // down.
            ImageAnalysisSetting.MeasureFrame = frameOld;

            // Remove events
            Viewer.Overlay.PropertyChanged -= Overlay_PropertyChangedSegmentation;

            Viewer.PropertyChanged -= Viewer_PropertyChangedSegmentation;

            Viewer.IsNavigatorVisible = false;
            RestoreGraphicLayer();

            // The viewer state is captured so the next activation can restore it.
            oldMinZoomSegmentation = Viewer.MinZoom;
            oldMaxZoomSegmentation = Viewer.MaxZoom;
            oldViewPortOriginSegmentation = new Point(Viewer.Viewport.X, Viewer.Viewport.Y);
            oldZoomSegmentation = Viewer.Zoom;
            Viewer.IsEnabledDimensions = true;
            oldViewPortOriginSegmentation = new Point(Viewer.Viewport.X, Viewer.Viewport.Y);
            oldZoomSegmentation = Viewer.Zoom;
            Viewer.PreCurrentImageAccessorChanged -= RegionClassViewModel_PreCurrentImageAccessorChanged_Segmentation;

            // Drops the parameter view models, their Segment handlers and the click handler.
            DisconnectParameters();

            // The pending segmentation timer is stopped and dropped, so it cannot fire after the
            // page is left.
            if (dispatcherTimerSegment != null)
            {
                dispatcherTimerSegment.Stop();
                dispatcherTimerSegment.Tick -= SegmentEvent;
                dispatcherTimerSegment = null;
            }

            // Update regions
            if (!segmentationExecuted)
            {
                // If the last requested segmentation never ran, it is done now, synchronously, for
                // all classes.
                this.SegmentImage(null);
            }
            this.Viewer.ShapeHitEnable = true;
            this.Viewer.IsMeasurementEnabled = true;
            Overlay.IsShapeSelectionKept = false;

            // Removes the frame shapes from the "Edit" layer, clears the selection and resets that
            // layer's flags to none.
            RemoveFrameGraphicSegmentation();
        }

        private void DisconnectParameters()
        {
            if (analysisParameterBaseInteractiveSeg != null)
            {
                Viewer.MouseDown -= Viewer_MouseDownSegmentation;
                analysisParameterBaseInteractiveSeg = null;
            }
            if (acvmSegmentationList != null)
            {
                foreach (AnalysisParameterViewModel apvm in acvmSegmentationList)
                {
                    apvm.Segment -= vm_Segment;
                    apvm.Disconnect();
                    apvm.Deactivate();
                }
                acvmSegmentationList.Clear();
                acvmSegmentationList = null;
            }
            this.AnalysisParameterThresholdHistogramViewModel = null;
        }

        private void Overlay_PropertyChangedSegmentation(object sender, PropertyChangedEventArgs e)
        {
            // Whenever anything changes IsShapeSelectionKept during segmentation, it is forced
            // back to true.
            if (e.PropertyName == "IsShapeSelectionKept")
            {
                Viewer.Overlay.IsShapeSelectionKept = true;
            }
        }

        private void UpdateParameters()
        {
            DisconnectParameters();
            this.OnPropertyChanged("AnalysisParametersViewModel");
        }

        /// <summary>
        /// A class change rebuilds the parameter list and queues a segmentation for that class.
        /// </summary>
        private void RegionClassChangedSegmentation()
        {
            if (SelectedRegionClass == null)
                return;

            OnSelectedRegionClassChangedBase();
            UpdateParameters();

            TriggerSegment(SelectedRegionClass);
        }

        private void Viewer_PropertyChangedSegmentation(object sender, PropertyChangedEventArgs e)
        {
            // Panning or zooming changes the viewport and re-segments the visible area after the
            // debounce delay.
            if (e.PropertyName == "Viewport")
            {
                TriggerSegment();
                return;
            }

            if (e.PropertyName == "CurrentViewName")
            {
                // When the current view changes, the image-accessor handler is attached to the
                // viewer again, without duplication.
                Viewer.PreCurrentImageAccessorChanged -= RegionClassViewModel_PreCurrentImageAccessorChanged_Segmentation;
                Viewer.PreCurrentImageAccessorChanged += RegionClassViewModel_PreCurrentImageAccessorChanged_Segmentation;
            }
        }

        private void RegionClassViewModel_PreCurrentImageAccessorChanged_Segmentation(object sender, EventArgs e)
        {
            TriggerSegment();
        }

        private void vm_Segment(object sender, SegmentEventArgs e)
        {
            // Parameter view models request a segmenter update, a segmenter reset or a plain
            // re-segmentation. All three end in a debounced segmentation.
            switch (e.Type)
            {
                default:
                    break;
                case SegmentEventType.UpdateSegmenter:
                    UpdateSegmenter();
                    TriggerSegment();
                    break;
                case SegmentEventType.ResetSegmenter:
                    this.ResetSegmenter();
                    TriggerSegment();
                    break;
                case SegmentEventType.Segment:
                    TriggerSegment();
                    break;
            }
        }

        private void AddFrameGraphicSegmentation()
        {
            GraphicLayer measLayer = Overlay.Layers.FindFirstLayer("Edit");

            if (measLayer == null)
                return;
            // The layer's flags are replaced outright with an editable, measurable set that zooms
            // with the image. The frame shapes are then added, filled semi-transparent red with
            // their measurements hidden.
            measLayer.LayerFlags = GraphicLayerFlags.FillStrokeZoomWithImage | GraphicLayerFlags.EditEntireObject
                | GraphicLayerFlags.Select | GraphicLayerFlags.Move | GraphicLayerFlags.Rotate |
                GraphicLayerFlags.Resizable | GraphicLayerFlags.Measure | GraphicLayerFlags.AutomaticAddMeasurements | GraphicLayerFlags.AutomaticDeleteMeasurements;

            if (this.MeasureFrame != null)
            {
                foreach (GraphicElement ge in MeasureFrame.GraphicLayer.Elements)
                {
                    ge.IsMeasurementVisible = false;
                    ge.FillStyle = FillStyle.Solid;
                    ge.Fill = new SolidColorBrush(Color.FromRgb(255, 0, 0));
                    ge.Opacity = 0.3;
                    measLayer.Elements.Add(ge);
                }
            }
        }

        private void RemoveFrameGraphicSegmentation()
        {
            GraphicLayer gl = Viewer.Overlay.Layers.FindFirstLayer("Edit");
            if (gl == null)
                return;
            Viewer.Overlay.RemoveElements(gl.Elements);
            if (Viewer.Overlay.SelectedElements != null)
            {
                Viewer.Overlay.SelectedElements.Clear();
            }
            gl.LayerFlags = GraphicLayerFlags.None;
        }

        private void UpdateOrgMinZoom()
        {
            // Records the viewer's present minimum zoom as the original one, for later use by
            // ActivateInteractive.
            orgMinZoom = Viewer.MinZoom;
        }

        private void ResetSegmenter()
        {
            AnalyzerWizard.ResetSegmenter();
        }

        private void UpdateSegmenter()
        {
            ImageAccessor imageAccessor = Viewer.CurrentImageAccessor;
            Rect rect = Viewer.Viewport;
            // The viewport is rounded to whole pixels by adding 0.5 and truncating. A left edge of
            // 10.4 becomes 10 and one of 10.6 becomes 11.
            Int32Rect viewport = new Int32Rect((int)(rect.Left + 0.5), (int)(Viewer.Viewport.Top + 0.5), (int)(Viewer.Viewport.Width + 0.5), (int)(Viewer.Viewport.Height + 0.5));

            ImageAccessor maskImageAccessor = imageAccessor;
            AnalyzerWizard.SetImageAccessor(maskImageAccessor, MaskImageDocument);
            // The segmenter is retrained from the active layer's drawn elements within the visible
            // area, and the display is then cleared by passing a null result.
            AnalyzerWizard.UpdateSegmenter(maskImageAccessor, viewport, null, Viewer.Overlay.ActiveLayer.Elements);
            UpdateMeasurementData(null);
        }
        /// <summary>
        /// Segments the visible area of the current accessor, for one class or for all when rc is
        /// null. It then updates the threshold histogram view, if one exists, with the new
        /// histogram images and ROI, and shows the result.
        /// </summary>
        private void SegmentImage(RegionClass rc)
        {
            ImageAccessor ia = Viewer.CurrentImageAccessor;
            Rect rect = Viewer.Viewport;
            Int32Rect viewport = new Int32Rect((int)(rect.Left + 0.5), (int)(Viewer.Viewport.Top + 0.5), (int)(Viewer.Viewport.Width + 0.5), (int)(Viewer.Viewport.Height + 0.5));

            ImageAccessor maskImageAccessor = ia;
            AnalyzerWizard.SetImageAccessor(maskImageAccessor, MaskImageDocument);

            // The mask accessor is taken from the analyzer parameter after SetImageAccessor has
            // configured the wizard.
            ImageAccessor maskAthresholdImageAccessor = AnalyzerWizard.AnalyzerParameter.InputMaskImageAccessor;

            Analyzer2dResult anares = AnalyzerWizard.AutoSegment(ia, maskAthresholdImageAccessor, viewport, rc);
            if (AnalysisParameterThresholdHistogramViewModel != null)
            {
                Image2d[] hi = AnalyzerWizard.GetHistogramImages();
                AnalysisParameterThresholdHistogramViewModel.SetHistogramImages(hi);

                Int32Rect roi = AnalyzerWizard.GetRoi();
                AnalysisParameterThresholdHistogramViewModel.SetRoi(roi);
            }
            UpdateMeasurementData(anares);
        }

        private void Viewer_MouseDownSegmentation(System.Windows.Point p, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clicks are forwarded only while an interactive parameter is registered, the left
            // button is down and the viewer is in ROI-select mode. The point is truncated to whole
            // pixels.
            if (analysisParameterBaseInteractiveSeg == null)
                return;
            if (e.LeftButton != MouseButtonState.Pressed)
                return;
            if (Viewer.OperationMode != ViewOperationModes.RoiMode)
                return;
            RegionClass rc = AnalyzerData.ImageAnalysisSetting.SelectedRegionClass;
            if (rc == null)
                return;
            int x = (int)p.X;
            int y = (int)p.Y;
            analysisParameterBaseInteractiveSeg.OnClick(AnalyzerData, rc, x, y);
        }

        private void TriggerSegment(RegionClass rc = null)
        {
            // Marks the segmentation as pending, so DeactivateSegmentation can finish it if the
            // timer never fires. Each call restarts a 150 ms one-shot interval, and the class is
            // stored in Tag only when the timer is first created.
            segmentationExecuted = false;

            if (dispatcherTimerSegment == null)
            {
                dispatcherTimerSegment = new DispatcherTimer();
                dispatcherTimerSegment.Tick += SegmentEvent;
                dispatcherTimerSegment.Tag = rc;
            }
            dispatcherTimerSegment.Stop();
            dispatcherTimerSegment.Interval = new TimeSpan(0, 0, 0, 0, 150);
            dispatcherTimerSegment.Start();
        }

        private void SegmentEvent(object sender, EventArgs e)
        {
            // Segments for the class held in the timer's Tag, where null means all classes, then
            // stops the timer and marks the segmentation as done.
            using (OverrideCursor oc = new OverrideCursor(Cursors.Wait))
            {
                DispatcherTimer dt = sender as DispatcherTimer;
                if (dt != null)
                {
                    RegionClass rc = dt.Tag as RegionClass;
                    SegmentImage(rc);
                }
            }
            dispatcherTimerSegment.Stop();
            segmentationExecuted = true;
        }
        #endregion

        #region Start Page

        private bool IsActivatedStart
        {
            get
            {
                return this.IsStepActivated("Start");
            }
        }

        /// <summary>
        /// Activates common information requests.
        /// </summary>
        private void ActivateStart(bool forward)
        {
            // The start page keeps the viewer in select mode with tables, shape hits and
            // measurement disabled.
            SetCurrentAnalysisStep("Start");

            Viewer.SetModeSelect();
            if (Viewer != null)
            {
                Viewer.CreateTablesEnabled = false;
                Viewer.IsTableEnabled = false;
            }
            // On forward entry, the last used setting, whose name is kept in the initialization
            // settings, is reopened from the settings folder. A missing name, a missing file or a
            // failure while opening creates and saves a default setting instead.
            if (forward)
            {
                string settingName = Zenlelio.Micro.InitializationSettings.Instance.GetValue("Measurement", "LastImageAnalysisSetting", string.Empty);
                if (settingName.Length > 0)
                {
                    string fn = GetFullFileName(settingName);
                    ImageAnalysisSetting ias = new ImageAnalysisSetting();
                    if (File.Exists(fn))
                    {
                        // Any exception while opening falls back to a new default setting.
                        try
                        {
                            ias.Open(fn);
                            string name = ias.FileInfo.Name;
                            ImageAnalysisSettingCollection.Add(ias);
                            ImageAnalysisSetting = ias;
                        }
                        catch
                        {
                            this.CreateDefaultImageAnalysisSetting();
                        }
                    }
                    else
                    {
                        this.CreateDefaultImageAnalysisSetting();
                    }
                }
                else
                {
                    this.CreateDefaultImageAnalysisSetting();
                }
            }

            // Watches for new drawings so their layer's element list can be observed.
            Overlay.PropertyChanged -= Overlay_PropertyChanged;
            Overlay.PropertyChanged += Overlay_PropertyChanged;
            this.Viewer.ShapeHitEnable = false;
            this.Viewer.IsMeasurementEnabled = false;
        }

        private void DeactivateStart()
        {
            // Detaches from the active layer's element list and the overlay, and then records the
            // chosen setting's file name as the last one used.
            GraphicLayer layer = Overlay.ActiveLayer;
            ObservableCollection<GraphicElement> k = layer.Elements;
            if (k != null)
            {
                k.CollectionChanged -= Particle_CollectionChanged;
            }
            Overlay.PropertyChanged -= Overlay_PropertyChanged;
            RestoreGraphicLayer();
            this.Viewer.ShapeHitEnable = true;
            this.Viewer.IsMeasurementEnabled = true;

            this.SaveLastSettingName();
        }

        private void CreateDefaultImageAnalysisSetting()
        {
            // The new setting is named "Setting", made current, saved at once into the settings
            // folder, and recorded as the last one used. Nothing happens if the collection cannot
            // create an item.
            ImageAnalysisSetting newItem = ImageAnalysisSettingCollection.CreateNewItem();
            if (newItem == null)
                return;

            newItem.Name = "Setting";
            ImageAnalysisSetting = newItem;

            string fn = GetFullFileName(newItem.Name);
            newItem.SaveAs(fn);
            this.SaveLastSettingName();
        }

        private void SaveLastSettingName()
        {
            ImageAnalysisSetting ias = ImageAnalysisSetting;
            if (ias != null)
            {
                // The current modification count becomes the baseline, so AskSave sees no pending
                // changes.
                ias.LastModificationCount = ias.ModificationCount;
            }
            // The file name is recorded only when a setting exists and the collection is
            // non-empty. Otherwise the entry is cleared, so the next start creates a default.
            if ((ias != null) && (ImageAnalysisSettingCollection.Count != 0))
            {
                if (ias.FileInfo != null)
                {
                    string settingName = ias.FileInfo.Name;
                    Zenlelio.Micro.InitializationSettings.Instance.SetValue("Measurement", "LastImageAnalysisSetting", settingName);
                }
            }
            else
            {
                Zenlelio.Micro.InitializationSettings.Instance.SetValue("Measurement", "LastImageAnalysisSetting", string.Empty);
            }
        }

        private string GetFullFileName(string fileName)
        {
            IDocumentCollection idc = ImageAnalysisSettingCollection;
            if (idc == null)
                return string.Empty;
            // Builds a path under the user home folder in the collection's subfolder.
            // ChangeExtension forces the settings extension, replacing any existing one, so
            // "Setting" and "Setting.xml" both end in ".czias". The subfolder is created as a side
            // effect.
            string filePath = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.Application), idc.SubFolder + Path.DirectorySeparatorChar + fileName);
            filePath = Path.ChangeExtension(filePath, ".czias");
            ApplicationEnvironment.Instance.CreateDirectory(SpecialFolder.Application, ImageAnalysisSettingCollection.SubFolder);
            return filePath;
        }

        private void Overlay_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only while NewGraphicElementDrawn is true. The active layer's element list is
            // then observed, with remove-then-add keeping a single handler.
            if (e.PropertyName == "NewGraphicElementDrawn")
            {
                LayersViewModel lv = sender as LayersViewModel;
                if (lv == null)
                    return;
                if (!lv.NewGraphicElementDrawn)
                    return;
                GraphicLayer layer = Overlay.ActiveLayer;
                ObservableCollection<GraphicElement> k = layer.Elements;

                if (k != null)
                {
                    k.CollectionChanged -= Particle_CollectionChanged;
                    k.CollectionChanged += Particle_CollectionChanged;
                }
            }
        }

        private void Particle_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            GraphicLayer layer = Overlay.ActiveLayer;

            // Added elements get one property-change handler each, and removed elements lose
            // theirs.
            if ((e.Action == NotifyCollectionChangedAction.Add) && (e.NewItems != null))
            {
                foreach (object o in e.NewItems)
                {
                    GraphicElement ge = o as GraphicElement;
                    ge.PropertyChanged -= Ge_PropertyChanged;
                    ge.PropertyChanged += Ge_PropertyChanged;
                }
            }
            if ((e.Action == NotifyCollectionChangedAction.Remove) && (e.OldItems != null))
            {
                foreach (object o in e.OldItems)
                {
                    GraphicElement ge = o as GraphicElement;
                    ge.PropertyChanged -= Ge_PropertyChanged;
                }
            }
        }

        private void Ge_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            GraphicElement ge = sender as GraphicElement;
            if (ge == null)
                return;
            if ((e.PropertyName == "Width") ||
                (e.PropertyName == "Height") ||
                (e.PropertyName == "RadiusX") ||
                (e.PropertyName == "RadiusY"))
            {
            }
        }
        #endregion // Start Page

        #region Inner Helping Class
        /// <summary>
        /// Created view models.
        /// </summary>
        private class CreatedViewModels : Dictionary<string, AnalysisInteractiveParameterViewModel>
        {
        }
        #endregion
    }
}
#endregion Class ClassViewModel
