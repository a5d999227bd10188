/*
 * Connects an image-analysis session, held as a MeasureFeedback, to WPF. It listens to the
 * analyzer's image, region, selection and property events and renders the shown region sets into
 * one shared RGB display image. It also reacts to mouse input on the current image viewer. When
 * region measuring is on, pointer moves look up the region under the mouse and fill a per-feature
 * value table. When a classifier is on, clicks teach it: the box classifier builds per-feature
 * minimum/maximum ranges that can be turned into script code. Mouse handlers are attached only
 * when UpdateViewer runs, so the mode toggles take effect at its next call. Nested observable
 * collections carry the feature rows and range rows to the UI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Windows.Threading;
using System.Windows.Input;
using CyriTix;
using CyriTix.Primitives;
using CyriTix.ViewModels;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Processing;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Analyzing.Controls;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Analyzing.Extra;
using Zenlelio.Micro.Analyzing.Expression;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;

namespace Zenlelio.Micro.Analyzing.ViewModels
{
    /// <summary>
    /// Holds the state shared by the mouse handlers, the display routines and classifier teaching:
    /// the hooked viewer, the two display modes with their saved copies, the region sets drawn over
    /// the input image, and the feature tables shown to the user.
    /// </summary>
    public class Analyzer2dDataViewModel : ViewModelBase
    {
        #region members

        /// <summary>
        /// Name under which ShowRegions looks up the overlay image and, if absent, creates it, so
        /// every call draws into the same display image.
        /// </summary>
        private const string DisplayImageName = "DisplayImage";
        /// <summary>
        /// Source of images, regions, the measure and the feature vectors. The constructor
        /// subscribes to its events right away, so it must not be null.
        /// </summary>
        private MeasureFeedback analyzerData;



        private Image2dViewModel image2dView;



        /// <summary>
        /// Saved modes used by ToggleDisplayRegionsMode. PushDisplayMode overwrites both of them
        /// whenever DisplayRegionsMode is set.
        /// </summary>
        private DisplayRegionsModes  lastDisplayRegionsMode = DisplayRegionsModes.Contours;
        private DisplayRegionsModes displayRegionsMode;
        private DisplayContoursMode displayContoursMode;
        private DisplayContoursMode lastDisplayContoursMode;

        /// <summary>
        /// Timing text for the UI; holds a placeholder until the first ImageDataUpdated event
        /// copies the event's ExecutionTime in.
        /// </summary>
        private string executionTime;
        private string featureText;

        private CollectionView imagesCollectionView;
        private CollectionView regionsCollectionView;

        /// <summary>
        /// The two region-set collections drawn by ShowRegions and ShowRegions1; Regions and
        /// Regions1 read only their first entry.
        /// </summary>
        private CodeSnippetCollection codeSnippetCollection = new CodeSnippetCollection();
        private Regions2dCollection regionsCollectionShow = new Regions2dCollection();
        /// <summary>
        /// Gets one empty Regions2d in the constructor so Regions1 has an entry for
        /// RegionsCollectionView_CurrentChanged to clear.
        /// </summary>
        private Regions2dCollection regionsCollectionShow1 = new Regions2dCollection();

        /// <summary>
        /// Set while the feature selector dialog is open; its Closed handler unhooks itself and
        /// sets this back to null.
        /// </summary>
        private FeatureSelectorWindowAnalysis featureSelectorWindow = null;

        /// <summary>
        /// Last region under the pointer while measuring, and last clicked region for the NN
        /// classifier. Comparing against them skips repeated work while the pointer stays in one
        /// region; both go back to null when no region is found.
        /// </summary>
        private Region2d lastRegion = null;
        private Region2d lastRegionNN = null;
        /// <summary>
        /// Column name and range that PythonCode2Clipboard turns into a script condition; the
        /// values are kept as text.
        /// </summary>
        private string minTableValue = string.Empty;
        private string maxTableValue = string.Empty;
        private string selectedTableColumnName = string.Empty;
        /// <summary>
        /// A null processor means the next measure or teach call rebuilds its rows from the current
        /// feature descriptors; selection changes, feature edits and resets set these back to null.
        /// </summary>
        private IExpressionProcessor procMeasureRegionI = null;
        private IExpressionProcessor procClassifyBBI = null;
        /// <summary>
        /// Mode toggles checked by the mouse handlers on every event and by UpdateViewer when it
        /// decides which handlers to attach.
        /// </summary>
        private bool classifierNNActive = false;
        private bool classifierBoxActive = false;
        private bool measureRegionActive = false;
        private bool measureTableActive = false;
        /// <summary>
        /// Features chosen in the selector dialog; starts with Area and AcpX and is replaced only
        /// when the dialog is accepted.
        /// </summary>
        private SelectedFeatures selectedFeatures = new SelectedFeatures();
        private CollectionView regionFeaturesCollectionView;
        private MyFeatureCollection regionFeatureCollection = new MyFeatureCollection();
        /// <summary>
        /// Feature row copied by RegionValue2Clipboard; set to null whenever the current item of
        /// the feature view changes.
        /// </summary>
        internal MyFeature CurrentRegionFeature
        {
            get; set;
        }
        /// <summary>
        /// Per-feature values read by index: slot i belongs to the i-th feature descriptor. Indexes
        /// above 255 would throw IndexOutOfRangeException.
        /// </summary>
        private object[] features = new object[256];
        /// <summary>
        /// Paired lists for the box classifier. The first holds the ranges that generate script
        /// code; the second shows the same ranges as text. Both are rebuilt together so their
        /// indexes match.
        /// </summary>
        private FeatureMinMaxCollection featureMinMaxCollection = new FeatureMinMaxCollection();
        private MyMinMaxCollection myMinMaxCollection = new MyMinMaxCollection();
        /// <summary>
        /// Default expression texts; both reset methods replace them with a three-feature text.
        /// </summary>
        private string classifierBoxText = "Area1=Feature.Area1();Perim=Feature.Perimeter();";
        private string classifierNNText = "AreaF=Feature.AreaF();Perim=Feature.Perimeter();";
        private FeatureVectors featureVectorsNN;

        #endregion members

        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Analyzer2dDataViewModel"/> class.
        /// </summary>
        /// <param name="analyzerData">The analyzer data.</param>
        public Analyzer2dDataViewModel(MeasureFeedback analyzerData)
        {
            // Event subscriptions come first, because later steps read AnalyzerData's collections
            // and the handlers must already be attached.
            this.AnalyzerData = analyzerData;
            this.AnalyzerData.RegionsUpdated += new EventHandler<RegionsUpdatedEventArgs>(this.AnalyzerData_RegionsUpdated);
            this.AnalyzerData.PropertyChanged += new PropertyChangedEventHandler(this.AnalyzerData_PropertyChanged);

            // Default display: contours drawn over the input image, in embedded contour style.
            this.displayRegionsMode = DisplayRegionsModes.Contours | DisplayRegionsModes.OverlayInputImage;
            this.displayContoursMode = DisplayContoursMode.Embedded;
            this.executionTime = "executionTime";

            // Default views are shared by every WPF binding to the same collection, so a selection
            // made in the UI raises CurrentChanged here.
            this.imagesCollectionView = CollectionViewSource.GetDefaultView(this.AnalyzerData.Images) as CollectionView;
            this.imagesCollectionView.CurrentChanged += new EventHandler(this.ImagesCollectionView_CurrentChanged);

            this.regionsCollectionView = CollectionViewSource.GetDefaultView(this.AnalyzerData.RegionsCollection) as CollectionView;
            this.regionsCollectionView.CurrentChanged += new EventHandler(RegionsCollectionView_CurrentChanged);

            // Current-item changes in the feature table clear CurrentRegionFeature.
            this.regionFeaturesCollectionView = CollectionViewSource.GetDefaultView(RegionFeatureCollection) as CollectionView;
            this.regionFeaturesCollectionView.CurrentChanged += new EventHandler(RegionFeaturesCollectionView_CurrentChanged);

            this.AnalyzerData.ImageDataUpdated += new EventHandler<ImageDataUpdatedEventArgs>(this.MeasureFeedback_ImageDataUpdated);
            DocumentContainerArea.Instance.CurrentDocumentContainerChanged += new EventHandler(this.DocumentContainerArea_CurrentDocumentContainerChanged);

            // Initial feature selection that the selector dialog starts from.
            this.selectedFeatures.AddFeature("Area");
            this.selectedFeatures.AddFeature("AcpX");

            // One empty entry so Regions1 returns a set from the start.
            this.regionsCollectionShow1.AddOrReplace(new Regions2d("", 0));

            // Builds the fixed script snippet list once, at construction.
            this.InitializeCodeSnippets();
        }

        #endregion constructor

        #region implementation

        private void DocumentContainerArea_CurrentDocumentContainerChanged(object sender, EventArgs e)
        {
            DocumentBase curDocument = DocumentContainerArea.Instance.CurrentDocument;
        }

        /// <summary>
        /// Re-hooks the mouse handlers whenever a viewer reports a change of its IsActive property.
        /// </summary>
        private void CurrentDocumentViewer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsActive")
            {
                Image2dViewModel viewer = sender as Image2dViewModel;
                bool isActive = viewer.IsActive;
                UpdateViewer();
            }
        }

        /// <summary>
        /// Moves the mouse handlers from the stored viewer to the current document viewer. Removing
        /// them first keeps a handler from being attached twice when the current viewer is the same
        /// object. Only the handlers whose mode is on are attached, and the mode setters never call
        /// this, so a changed mode takes effect at the next call.
        /// </summary>
        internal void UpdateViewer()
        {
            if (this.ImageViewer != null)
            {
                this.ImageViewer.MouseDown -= image2dView_MouseDown;
                this.ImageViewer.MouseMove -= image2dView_MouseMove;
            }

            // The cast yields null when the current document viewer is not an image viewer; then
            // no handler is attached.
            this.ImageViewer = DocumentContainerArea.Instance.CurrentDocumentViewer as Image2dViewModel;

            if (this.ImageViewer != null)
            {
                if (this.MeasureRegionActive == true)
                {
                    this.ImageViewer.MouseMove += image2dView_MouseMove;
                }

                // One MouseDown handler serves both classifiers, so it is attached if either is
                // on.
                if (this.ClassifierBoxActive == true || this.ClassifierNNActive == true)
                {
                    this.ImageViewer.MouseDown += image2dView_MouseDown;
                }
            }
        }

        /// <summary>
        /// Measures the region under the pointer while measuring is on. Holding left Ctrl freezes
        /// the table: moves are ignored while it is down. Points outside the current image bounds
        /// return before any region lookup.
        /// </summary>
        private void image2dView_MouseMove(Point p, MouseEventArgs e)
        {
            if (this.MeasureRegionActive == false)
            {
                return;
            }

            if (Keyboard.IsKeyDown(Key.LeftCtrl) == true)
            {
                return;
            }

            if (this.image2dView == null)
            {
                return;
            }

            SubsetBounds bounds = this.image2dView.CurrentImageAccessor.Bounds;
            if (bounds.IntersectsWith(p) == false)
            {
                return;
            }

            MeasureRegion(p);
        }

        /// <summary>
        /// When the box classifier is on, only a left press with left Ctrl held gets past the
        /// checks. When only the NN classifier is on, any button press does. When both are on, the
        /// box condition gates both, and a qualifying click teaches both classifiers in order: box
        /// first, then NN.
        /// </summary>
        private void image2dView_MouseDown(Point p, MouseButtonEventArgs e)
        {
            if (this.ClassifierBoxActive == false && this.ClassifierNNActive == false)
            {
                return;
            }

            if (this.ClassifierBoxActive == true)
            {
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    return;
                }

                if (Keyboard.IsKeyDown(Key.LeftCtrl) == false)
                {
                    return;
                }
            }

            if (this.image2dView == null)
            {
                return;
            }

            // Points outside the image are dropped so ItemAtXY only sees coordinates inside the
            // current image.
            SubsetBounds bounds = this.image2dView.CurrentImageAccessor.Bounds;
            if (bounds.IntersectsWith(p) == false)
            {
                return;
            }

            if (this.ClassifierBoxActive == true)
            {
                TeachClassifierBB(p);
            }

            if (this.ClassifierNNActive == true)
            {
                TeachClassifierNN(p);
            }
        }

        #endregion implementation

        #region properties

        public MeasureFeedback AnalyzerData
        {
            get { return analyzerData; }
            set { analyzerData = value; }
        }

        /// <summary>
        /// The stored viewer is the one UpdateViewer hooked; the mouse handlers read its image
        /// bounds through the backing field.
        /// </summary>
        public Image2dViewModel ImageViewer
        {
            get { return image2dView; }
            set { image2dView = value; }
        }

        public bool MeasureTableActive
        {
            get { return measureTableActive; }
            set
            {
                measureTableActive = value;
                OnPropertyChanged("MeasureTableActive");
            }
        }

        /// <summary>
        /// Setting this neither attaches nor detaches the move handler; UpdateViewer does that. The
        /// handler also rechecks this flag on every event.
        /// </summary>
        public bool MeasureRegionActive
        {
            get { return measureRegionActive; }
            set
            {
                measureRegionActive = value;
                OnPropertyChanged("MeasureRegionActive");
            }
        }

        public string ClassifierNNText
        {
            get { return classifierNNText; }
            set
            {
                classifierNNText = value;
                OnPropertyChanged("ClassifierNNText");
            }
        }

        public bool ClassifierNNActive
        {   
            get { return classifierNNActive; }
            set
            {
                classifierNNActive = value;
                OnPropertyChanged("ClassifierNNActive");
            }
        }

        public string ClassifierBoxText
        {
            get { return classifierBoxText; }
            set
            {
                classifierBoxText = value;
                OnPropertyChanged("ClassifierBoxText");
            }
        }

        public bool ClassifierBoxActive
        {
            get { return classifierBoxActive; }
            set
            {
                classifierBoxActive = value;
                OnPropertyChanged("ClassifierBoxActive");
            }
        }

        /// <summary>
        /// Passes through to the analyzer's feature vectors; clearing them here clears the
        /// analyzer's own collection.
        /// </summary>
        public FeatureVectors FeatureVectors
        {
            get
            {
                return this.AnalyzerData.FeatureVectors;
            }
        }

        /// <summary>
        /// Created on first access, so callers never get null.
        /// </summary>
        public FeatureVectors FeatureVectorsNN
        {
            get
            {
                if (featureVectorsNN == null)
                {
                    featureVectorsNN = new FeatureVectors();
                }

                return featureVectorsNN;
            }
        }

         
        public Regions2dCollection RegionsCollectionShow
        {
            get
            {
                return regionsCollectionShow;
            }

        }

        public Regions2dCollection RegionsCollectionShow1
        {
            get
            {
                return regionsCollectionShow1;
            }

        }

        public AnalysisImage2dCollection Images
        {
            get
            {
                return this.AnalyzerData.Images;
            }
        }

        /// <summary>
        /// The setter saves both current modes before the change and then redraws the overlay. The
        /// save happens even when the value is unchanged, and then the saved modes equal the
        /// current ones.
        /// </summary>
        public DisplayRegionsModes DisplayRegionsMode
        {
            get
            {
                return this.displayRegionsMode;
            }

            set
            {
                this.PushDisplayMode();
                this.displayRegionsMode = value;
                this.ShowRegions();
                this.OnPropertyChanged("DisplayRegionsMode");
            }
        }

        /// <summary>
        /// Only DisplayRegionsMode saves the previous modes, so a change made through this setter
        /// alone is not recorded for ToggleDisplayRegionsMode.
        /// </summary>
        public DisplayContoursMode DisplayContoursMode
        {
            get
            {
                return this.displayContoursMode;
            }

            set
            {
                this.displayContoursMode = value;
                this.ShowRegions();
                this.OnPropertyChanged("DisplayContoursMode");
            }
        }

        /// <summary>
        /// Set from ImageDataUpdated events so the UI shows how long the last step took.
        /// </summary>
        public string ExecutionTime
        {
            get
            {
                return this.executionTime;
            }

            set
            {
                this.executionTime = value;
                this.OnPropertyChanged("ExecutionTime");
            }
        }

        public string FeatureText
        {
            get
            {
                return this.featureText;
            }

            set
            {
                this.featureText = value;
                this.OnPropertyChanged("FeatureText");
            }
        }

        /// <summary>
        /// Min and max are compared and inserted as raw text by PythonCode2Clipboard.
        /// </summary>
        public string MinTableValue
        {
            get
            {
                return this.minTableValue;
            }

            set
            {
                this.minTableValue = value;
                OnPropertyChanged("MinTableValue");
            }
        }

        public string MaxTableValue
        {
            get
            {
                return this.maxTableValue;
            }

            set
            {
                this.maxTableValue = value;
                OnPropertyChanged("MaxTableValue");
            }
        }

        public string SelectedTableColumnName
        {
            get
            {
                return this.selectedTableColumnName;
            }

            set
            {
                this.selectedTableColumnName = value;
                OnPropertyChanged("SelectedTableColumnName");
            }
        }

        #endregion properties

        #region other properties

        /// <summary>
        /// Region sets produced by the analyzer; the constructor watches their default view for
        /// selection changes.
        /// </summary>
        public Regions2dCollection RegionsCollection
        {
            get { return this.AnalyzerData.RegionsCollection; }
        }

        public CodeSnippetCollection CodeSnippets
        {
            get
            {
                return this.codeSnippetCollection;
            }
        }        

        /// <summary>
        /// Range list for the box classifier; its GeneratePythonCode output is what
        /// PythonCode2ClipboardClassifierBB copies.
        /// </summary>
        private FeatureMinMaxCollection FeatureMinMaxCollection
        {
            get
            {
                return featureMinMaxCollection;
            }
        }

        internal MyMinMaxCollection MyFeatureMinMaxCollection
        {
            get
            {
                return myMinMaxCollection;
            }
        }

        internal MyFeatureCollection RegionFeatureCollection
        {
            get
            {
                return regionFeatureCollection;
            }
        }

        /// <summary>
        /// First set of RegionsCollectionShow, or null when the collection is empty. Measuring and
        /// teaching read regions only from here, so they all return early while it is null.
        /// </summary>
        internal Regions2d Regions
        {
            get
            {
                if (this.RegionsCollectionShow.Count < 1)
                return null;
                return this.RegionsCollectionShow[0];
            }
        }

        /// <summary>
        /// First set of RegionsCollectionShow1, or null when that collection is empty.
        /// </summary>
        internal Regions2d Regions1
        {
            get
            {
                if (this.RegionsCollectionShow1.Count < 1)
                    return null;
                return this.RegionsCollectionShow1[0];
            }
        }

        public void PythonCode2ClipboardClassifierNN()
        {

        }

        /// <summary>
        /// Copies the script generated from the learned ranges; the clipboard text replaces
        /// whatever was there.
        /// </summary>
        public void PythonCode2ClipboardClassifierBB()
        {
            string code = FeatureMinMaxCollection.GeneratePythonCode();

            Clipboard.SetText(code);;
        }

        /// <summary>
        /// Builds one script condition from the selected column and the range text.
        /// </summary>
        public void PythonCode2Clipboard()
        {            
            string tableColumnName = this.SelectedTableColumnName;
            string minValue = this.MinTableValue;
            string maxValue = this.MaxTableValue;
            string code = string.Empty;

            // Equal bounds give an equality test; for example column Area with 50 and 50 gives if
            // (Feature.Area()==50). The comparison is on the text, so 5 and 5.0 count as different
            // bounds.
            if (minValue == maxValue)
            {
                code = string.Format("if (Feature.{0}()=={1})\r\n", tableColumnName, minValue);
            }
            else
            {
                // Different bounds give an inclusive range; for example Area with 10 and 20 gives
                // if (10<=Feature.Area() && Feature.Area()<=20).
                code = string.Format("if ({0}<=Feature.{1}() && Feature.{2}()<={3})\r\n", minValue, tableColumnName, tableColumnName, maxValue);
            }

            Clipboard.SetText(code);
        }

        /// <summary>
        /// Copies name==value for the current feature row; for example Area with value 120 gives
        /// Area==120 followed by CRLF. Does nothing without a current row.
        /// </summary>
        public void RegionValue2Clipboard()
        {
            if (this.CurrentRegionFeature == null)
            {             
                return;
            }
            
            string tableColumnName = this.CurrentRegionFeature.Name;          
            string minValue = this.CurrentRegionFeature.Value;
            string code = string.Empty;
            
            code = string.Format("{0}=={1}\r\n", tableColumnName, minValue);
            Clipboard.SetText(code);
        }

        /// <summary>
        /// Restores the saved modes. Setting DisplayRegionsMode first pushes the current modes,
        /// which also overwrites the saved contour mode. For example, from
        /// Contours|OverlayInputImage with Contours saved, the first toggle switches to Contours
        /// and saves Contours|OverlayInputImage. The contour check that follows then compares
        /// against the mode just pushed, so it changes nothing in that call.
        /// </summary>
        public void ToggleDisplayRegionsMode()
        {
            if (this.DisplayRegionsMode != this.lastDisplayRegionsMode)
            {
                this.DisplayRegionsMode = this.lastDisplayRegionsMode;
            }

            if (this.DisplayContoursMode != this.lastDisplayContoursMode)
            {
                this.DisplayContoursMode = this.lastDisplayContoursMode;
            }
        }

        /// <summary>
        /// Removes the shown analysis images through the helper; the region overlay image is not
        /// touched here.
        /// </summary>
        public void ClearDisplay()
        {
            AnalyzerDataHelper.RemoveShownImages(this.Images);
        }

        /// <summary>
        /// Renders the given region sets into the shared RGB display image. The image is found or
        /// created under DisplayImageName and sized like the input, then cleared to black. Each
        /// region set is merged over the input using the selected class's color map and the current
        /// display modes. Afterwards the measure's graphic layer may be attached, and the display
        /// image's container becomes current. Returns without drawing when either argument is null
        /// or no display accessor can be obtained.
        /// </summary>
        public void ShowRegions(Regions2dCollection regss, ImageDocument imageInput)
        {
            if (regss == null)
            {
                return;
             }

            if (imageInput == null)
            {
                return;
            }

            DocumentContainerArea area = DocumentContainerArea.Instance;

            ImageAccessor imageDisplay = null;
            // Looked up by kind and name, so there is only one display image for the whole
            // container area.
            ImageDocument imageDoc = area.TryFindItemByName("Image", DisplayImageName) as ImageDocument;
            if (imageDoc == null)
            {
                imageDoc = new ImageDocument();
                imageDoc.Name = DisplayImageName;
                area.Add(imageDoc);
                // A newly created image is sized like the input right away.
                imageDoc.Initialize(PixelType.Bgr24, new SubsetBounds(imageInput.Bounds.SizeX, imageInput.Bounds.SizeY));
            }

            // A reused display image is reinitialized when its pixel type or size no longer
            // matches the input, for example after an image with a different size is loaded.
            if (imageDoc.PixelType != PixelType.Bgr24
                  || imageDoc.Bounds.SizeX != imageInput.Bounds.SizeX
                  || imageDoc.Bounds.SizeY != imageInput.Bounds.SizeY)
            {
                imageDoc.Initialize(PixelType.Bgr24, new SubsetBounds(imageInput.Bounds.SizeX, imageInput.Bounds.SizeY));
            }

            if (imageDisplay == null)
            {
                // The first accessor of the split is the drawing target; an empty split leaves
                // nothing to draw on, and the method returns below.
                ImageAccessorCollection accColl = imageDoc.CreateAccessor().Split2d();
                if (accColl.Count > 0)
                {
                    imageDisplay = accColl[0];
                }
            }

            if (imageDisplay == null)
            {
                return;
            }

            ImageAccessor imageSource = null;
            // The first accessor of the input's split is the merge source.
            ImageAccessorCollection imageSourceR = imageInput.CreateAccessor().Split2d();
            if (imageSourceR.Count > 0)
            {
                imageSource = imageSourceR[0];
            }

            ImageAnalysisSetting ias = this.AnalyzerData.ImageAnalysisSetting;
            // Colors come from the color mapper of the currently selected region class; yellow is
            // set as the merge color.
            RegionClass rclass = ias.SelectedRegionClass;

            Zenlelio.Micro.Analyzing.Processing.MergeImages mi = new Zenlelio.Micro.Analyzing.Processing.MergeImages();
            mi.Input = imageSource;
            mi.Output = imageDisplay;
            mi.ClassMap = ias.GetColorMapper(rclass.Name).ClassMap;
            mi.Color = System.Windows.Media.Colors.Yellow;
            mi.Measure = this.AnalyzerData.Measure;

            // Clears the whole display image to black before merging, so regions drawn by an
            // earlier call do not remain.
            Zenlelio.Micro.Processing.Fill fill = new Zenlelio.Micro.Processing.Fill();
            fill.UseDirtyHandling = false;
            fill.Red = 0;
            fill.Green = 0;
            fill.Blue = 0;

            fill.Input = imageDoc;
            fill.Output = imageDoc;
            fill.Execute();

            // The same merge object is reused, and each region set is merged into the same display
            // accessor in collection order, with expression and modes refreshed every time.
            foreach (Regions2d regs in regss)
            {
                mi.Expression = this.AnalyzerData.DisplayExpression;
                mi.Regions = regs;
                mi.DisplayRegionsMode = this.DisplayRegionsMode;
                mi.DisplayContoursMode = this.DisplayContoursMode;
                mi.Execute();
            }

            GraphicLayerCollection glc = imageDoc.Metadata.Layers;

            // The measure's layer is added only when the image already has layers and none of them
            // has the HierarchyLayer usage; an image with no layers gets nothing.
            if (glc != null && glc.Count > 0)
            {
                bool found = false;
                for (int i = 0; i < glc.Count; i++)
                {
                    if (glc[i].Usage == "HierarchyLayer")
                    {
                        found = true;
                    }
                }

                if (!found)
                {
                    glc.Add(this.AnalyzerData.Measure.Layer);
                }
            }

            // Makes the display image's container the current one in the container area.
            area.CurrentDocumentContainerCollection.CurrentDocumentContainer = area.ContainerFromDocument(imageDoc);
        }

        /// <summary>
        /// Opens the feature selector as a modal dialog on a clone of the selected features, so
        /// cancelling leaves the selection untouched. The main window is disabled while the dialog
        /// is shown. If the dialog is accepted, the selection is copied back and both processors
        /// are cleared. The box classifier is reset, so the next measure or click rebuilds its
        /// rows, and the table is measured again if table mode is on.
        /// </summary>
        public void EditFeatures()
        {
            if (this.selectedFeatures == null)
            {
                return;
            }

            this.featureSelectorWindow = WindowManager.GetWindow("FeatureSelectorAnalysis") as FeatureSelectorWindowAnalysis;
            if (this.featureSelectorWindow == null)
            {
                // Thrown when the window manager has no window registered under that name.
                throw new InvalidOperationException("no window");
            }

            // reread
            Zenlelio.Micro.ObjectNamespaceDictionary.Instance.Remove("RegionFeaturesSelectionViewModel");
            ObjectDataProvider odp = Zenlelio.Micro.ObjectNamespaceDictionary.Instance["RegionFeaturesSelectionViewModel"] as ObjectDataProvider;
            if (odp != null)
            {
                RegionFeaturesSelectionViewModel dataContext = odp.Data as RegionFeaturesSelectionViewModel;
                if (dataContext != null)
                {
                    this.featureSelectorWindow.DataContext = dataContext;
                    dataContext.SelectedFeatures = this.selectedFeatures.Clone() as SelectedFeatures;
                    // Channel information comes from the document behind the analyzer's input
                    // accessor.
                    dataContext.ImageChannelInformations = ImageChannelInformation.GetImageChannelInformations(this.AnalyzerData.InputImageAccessor.Container as ImageDocument, null);
                    dataContext.SelectedFeatureHierarchy = FeatureHierarchy.Description | FeatureHierarchy.Size | FeatureHierarchy.Parameter | FeatureHierarchy.Morphology;
                    this.featureSelectorWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    // The Closed handler unhooks itself and clears the stored window.
                    this.featureSelectorWindow.Closed += new EventHandler(this.FeatureSelectorWindow_Closed);
                    System.Windows.Application.Current.MainWindow.IsEnabled = false;
                    bool? dlgRes = this.featureSelectorWindow.ShowDialog();
                    System.Windows.Application.Current.MainWindow.IsEnabled = true;
                    // ShowDialog returns a nullable bool; only an explicit true applies the edit.
                    if (dlgRes.HasValue && dlgRes.Value)
                    {
                        this.selectedFeatures.Copy(dataContext.SelectedFeatures);
                        // recalc table
                        this.procMeasureRegionI = null;
                        this.procClassifyBBI = null;
                        this.ResetClassifierBB();

                        if (MeasureTableActive)
                        {
                            MeasureAll();
                         }
                        
                    }
                }
            }
        }

        /// <summary>
        /// Measures the first shown region set; when none is shown, the feature vectors are
        /// emptied.
        /// </summary>
        public void MeasureAll()
        {
            MeasureAll1(this.Regions, true);
        }

        /// <summary>
        /// Finds the region under p by integer pixel position; fractions are truncated, so 10.7
        /// becomes 10. Off-region points blank every row's value but keep the rows. Moving within
        /// the same region returns early. While the processor is null, the rows are rebuilt with
        /// one empty row per feature descriptor.
        /// </summary>
        internal void MeasureRegion(Point p)
        {
            Regions2d regs = this.Regions;
            if (regs == null)
            {
                this.lastRegion = null;
                return;
            }

            Region2d reg = regs.ItemAtXY((int)p.X, (int)p.Y);
            if (reg == null)
            {
                this.lastRegion = null;
               
                // Rows are kept and only their values are blanked, so bindings to the rows stay
                // valid.
                for(int i = 0; i < RegionFeatureCollection.Count; i++)
                {
                    MyFeature mf = RegionFeatureCollection[i];
                    mf.Value = string.Empty;
                }

                return;
            }

            // if same region, don't do anything
            if (reg.Equals(this.lastRegion))
            {
                return;
            }

            // Stored before the measure check, so a missing measure still marks the region as
            // handled, and later moves inside it do nothing.
            this.lastRegion = reg;

            Measure2d meas = AnalyzerData.Measure;
            if (meas == null)
            {
                return;
            }

            if (this.procMeasureRegionI == null)
            {
                // Row i is built from descriptor i, which is also slot i of features.
                RegionFeatureCollection.Clear();

                FeatureVectors fv = this.FeatureVectors;
                for (int i = 0; i < fv.FeatureDescriptors.Count; i++)
                {
                    FeatureDescriptor fd = fv.FeatureDescriptors[i];

                    MyFeature mf = new MyFeature(i, fd.Name, fd.Unit, string.Empty);
                    RegionFeatureCollection.Add(mf);                    
                }
            }

            if (this.procMeasureRegionI != null)
            {
                for (int ir = 0; ir < 1; ir++)
                {                                        
                    // Values are copied by row index from features. Every slot up to the row count
                    // must be non-null, because ToString is called on it.
                    for (int i = 0; i < RegionFeatureCollection.Count; i++)
                    {
                        MyFeature mf = RegionFeatureCollection[i];
                        mf.Value = features[i].ToString();
                    }                 
                }

                // A Reset notification makes bound views re-read every row.
                RegionFeatureCollection.RaiseCollectionChanged();
            }
        }

        /// <summary>
        /// Teaches the box classifier from the region at p. Unlike measuring, clicking the same
        /// region again is not skipped. While the processor is null, both range lists are cleared
        /// and rebuilt with one entry per feature descriptor. Otherwise each range receives the
        /// feature's value through SetValue, and its minimum and maximum are copied as text to the
        /// matching display row.
        /// </summary>
        public void TeachClassifierBB(Point p)
        {
            Regions2d regs = this.Regions;
            if (regs == null)
            {
                return;
            }

            Region2d reg = regs.ItemAtXY((int)p.X, (int)p.Y);
            if (reg == null)
            {                
                return;
            }

            Measure2d meas = AnalyzerData.Measure;
            if (meas == null)
            {
                return;
            }

            if (this.procClassifyBBI == null)
            {
                // Both lists are cleared together so they keep equal length and matching indexes.
                this.FeatureMinMaxCollection.Collection.Clear();
                MyFeatureMinMaxCollection.Clear();
                FeatureVectors fv = this.FeatureVectors;
                for (int i = 0; i < fv.FeatureDescriptors.Count; i++)
                {
                    FeatureDescriptor fd = fv.FeatureDescriptors[i];

                    FeatureMinMax fmm = new FeatureMinMax(fd.Name, fd.Expression);
                    this.FeatureMinMaxCollection.Collection.Add(fmm);

                    // Display rows start empty; Set fills their name and bounds on a later teach.
                    MyMinMax mmm = new MyMinMax();
                    MyFeatureMinMaxCollection.Add(mmm);
                }
            }

            if (this.procClassifyBBI != null)
            {                
                for (int i = 0; i < FeatureMinMaxCollection.Collection.Count; i++)
                {
                    FeatureMinMax fmm = this.FeatureMinMaxCollection.Collection[i];

                    fmm.SetValue(features[i]);

                    MyFeatureMinMaxCollection[i].Set(fmm.Name, fmm.Minimum.ToString(), fmm.Maximum.ToString());
                }
            }
        }

        /// <summary>
        /// Records the clicked region as the last NN region. It is set to null when there are no
        /// regions or the click misses, and a repeated click on the same region returns early.
        /// </summary>
        public void TeachClassifierNN(Point p)
        {
            Regions2d regs = this.Regions;
            if (regs == null)
            {
                this.lastRegionNN = null;
                return;
            }

            Region2d reg = regs.ItemAtXY((int)p.X, (int)p.Y);
            if (reg == null)
            {
                this.lastRegionNN = null;
                return;
            }

            // if same region, don't do anything
            if (reg.Equals(this.lastRegionNN))
            {
                return;
            }

            this.lastRegionNN = reg;            
        }

        /// <summary>
        /// Replaces the expression text with a three-feature default, empties the display rows and
        /// clears the processor. Every range entry is reset but kept. Because the processor is
        /// null, the next teach takes the rebuild path, which restores matching display rows.
        /// </summary>
        public void ResetClassifierBB()
        {
            this.ClassifierBoxText = "AcpX=Feature.AcpX();Area1=Feature.Area1();Perim=Feature.Perimeter();";
            this.MyFeatureMinMaxCollection.Clear();
            this.procClassifyBBI = null;
            for (int i = 0; i < this.FeatureMinMaxCollection.Collection.Count; i++)
            {
                FeatureMinMax fmm = this.FeatureMinMaxCollection.Collection[i];                
                fmm.Reset();
            }
        }

        /// <summary>
        /// Resets the NN feature vectors and sends a Reset notification so bound views refresh.
        /// </summary>
        public void ResetClassifierNN()
        {
            this.ClassifierNNText = "AcpX=Feature.AcpX();Area1=Feature.Area1();Perim=Feature.Perimeter();";
            this.FeatureVectorsNN.Reset();
            this.FeatureVectorsNN.RaiseCollectionChanged();
            
        }

        /// <summary>
        /// Unhooks itself before dropping the reference, so the closed window keeps no delegate
        /// pointing back at this view model.
        /// </summary>
        private void FeatureSelectorWindow_Closed(object sender, EventArgs e)
        {
            this.featureSelectorWindow.Closed -= this.FeatureSelectorWindow_Closed;
            this.featureSelectorWindow = null;
        }

        /// <summary>
        /// With no region set, empties the analyzer's feature vectors and notifies bound views.
        /// </summary>
        private void MeasureAll1(Regions2d regs, bool simple)            
        {
            if (regs == null)
            {
                this.FeatureVectors.Clear();
                this.FeatureVectors.RaiseCollectionChanged();
                return;
            }
        }

        /// <summary>
        /// Called only from the DisplayRegionsMode setter, before the new value is stored.
        /// </summary>
        private void PushDisplayMode()
        {
            this.lastDisplayRegionsMode = this.DisplayRegionsMode;
            this.lastDisplayContoursMode = this.DisplayContoursMode;
        }

        /// <summary>
        /// Draws the primary shown sets over the analyzer's current input image.
        /// </summary>
        private void ShowRegions()
        {
            this.ShowRegions(this.RegionsCollectionShow, this.AnalyzerData.InputImage);
        }

        /// <summary>
        /// Same drawing for the secondary sets.
        /// </summary>
        internal void ShowRegions1()
        {
            this.ShowRegions(this.RegionsCollectionShow1, this.AnalyzerData.InputImage);
        }

        private void AnalyzerData_RegionsUpdated(object sender, RegionsUpdatedEventArgs e)
        {
        }

        /// <summary>
        /// Skipped while the analyzer disables update events. Otherwise it shows the reported
        /// timing and the image named in the event.
        /// </summary>
        private void MeasureFeedback_ImageDataUpdated(object sender, ImageDataUpdatedEventArgs e)
        {
            if (AnalyzerData.DisableUpdateEvent)
            {
                return;
            }

            this.ExecutionTime = e.ExecutionTime;

            AnalyzerDataHelper.ShowImage(this.AnalyzerData.Images[e.Name]);
        }

        /// <summary>
        /// Shows the newly selected image; an empty selection gives null, and nothing is shown.
        /// </summary>
        private void ImagesCollectionView_CurrentChanged(object sender, EventArgs e)
        {
            Image2d item = this.imagesCollectionView.CurrentItem as Image2d;
            if (item == null)
            {
                return;
            }

            AnalyzerDataHelper.ShowImage(item);
        }

        /// <summary>
        /// Any move in the feature table's current item drops the stored row.
        /// </summary>
        private void RegionFeaturesCollectionView_CurrentChanged(object sender, EventArgs e)
        {
            this.CurrentRegionFeature = null;            
        }

        /// <summary>
        /// A new region selection clears everything measured for the old one: the secondary shown
        /// set, the feature vectors and the row table are emptied. Clearing the processor makes the
        /// next hover rebuild the rows from the new descriptors. This relies on the entry added to
        /// RegionsCollectionShow1 in the constructor.
        /// </summary>
        private void RegionsCollectionView_CurrentChanged(object sender, EventArgs e)
        {
            this.Regions1.Clear();
            this.FeatureVectors.Clear();
            this.FeatureVectors.RaiseCollectionChanged();
            RegionFeatureCollection.Clear();
            RegionFeatureCollection.RaiseCollectionChanged();
            this.procMeasureRegionI = null;

        }

        /// <summary>
        /// Re-raises every analyzer property name, so bindings to pass-through properties such as
        /// Images or FeatureVectors refresh.
        /// </summary>
        private void AnalyzerData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnPropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Fills the snippet list with fixed script templates: five Classify snippets that sort
        /// regions by AcpX thresholds in steps of 100, and three Merge snippets that merge classes
        /// 1 up to 3. Clearing first keeps repeated calls from adding duplicates.
        /// </summary>
        private void InitializeCodeSnippets()
        {
            this.CodeSnippets.Clear();

            // Doubled quotes in the verbatim string produce the script's triple quotes. The
            // expression string is passed with meas1 to regs.Classify.
            string code = @"
classExpr = """"""
    if (meas1.AcpX() < 100 )
        return 1;
    else
        return 0;
    """"""
regs.Classify(meas1, classExpr);

";
            this.CodeSnippets.Add(new CodeSnippet("Classify to 1 class", code));

            // Checks run top to bottom; for example AcpX 150 fails <100, passes <200 and gives
            // class 2, while 250 gives 0.
            code = @"
classExpr = """"""
    if (meas1.AcpX() < 100 )
        return 1;
    else if (meas1.AcpX() < 200 )
        return 2;
    else
        return 0;
    """"""
regs.Classify(meas1, classExpr);

";
            this.CodeSnippets.Add(new CodeSnippet("Classify to 2 classes", code));

            code = @"
classExpr = """"""
    if (meas1.AcpX() < 100 )
        return 1;
    else if (meas1.AcpX() < 200 )
        return 2;
    else if (meas1.AcpX() < 300 )
        return 3;
    else
        return 0;
    """"""
regs.Classify(meas1, classExpr);

";
            this.CodeSnippets.Add(new CodeSnippet("Classify to 3 classes", code));

            code = @"
classExpr = """"""
    if (meas1.AcpX() < 100 )
        return 1;
    else if (meas1.AcpX() < 200 )
        return 2;
    else if (meas1.AcpX() < 300 )
        return 3;
    else if (meas1.AcpX() < 400 )
        return 4;
    else
        return 0;
    """"""
regs.Classify(meas1, classExpr);

";
            this.CodeSnippets.Add(new CodeSnippet("Classify to 4 classes", code));

            code = @"
classExpr = """"""
    if (meas1.AcpX() < 100)
        return 1;
    else if (meas1.AcpX() < 200 )
        return 2;
    else if (meas1.AcpX() < 300 )
        return 3;
    else if (meas1.AcpX() < 400 )
        return 4;
    else if (meas1.AcpX() < 500 )
        return 5;
    else
        return 0;
    """"""
regs.Classify(meas1, classExpr);

";
            this.CodeSnippets.Add(new CodeSnippet("Classify to 5 classes", code));

            // Merge expressions return 1 for regions to merge and 0 for the rest; here only class
            // 1 qualifies.
            code = @"
mergeExpr = """"""
    if (meas1.Class() == 1 )
        return 1;
    else
        return 0;
    """"""
regs.Merge(meas1, mergeExpr);

";
            this.CodeSnippets.Add(new CodeSnippet("Merge 1 class", code));

            code = @"
mergeExpr = """"""
    if (meas1.Class() == 1 || 
        meas1.Class() == 2 )
        return 1;
    else
        return 0;
    """"""
regs.Merge(meas1, mergeExpr);

";

            this.CodeSnippets.Add(new CodeSnippet("Merge 2 classes", code));

            code = @"
mergeExpr = """"""
    if (meas1.Class() == 1 || 
        meas1.Class() == 2 || 
        meas1.Class() == 3 )
        return 1;
    else
        return 0;
    """"""
regs.Merge(meas1, mergeExpr);

";
            this.CodeSnippets.Add(new CodeSnippet("Merge 3 classes", code));
        }

        #endregion

        /// <summary>
        /// Feature rows for the region table; RaiseCollectionChanged sends Reset so views reload
        /// every item after values change in place.
        /// </summary>
        internal class MyFeatureCollection : ObservableCollection<MyFeature>
        {
            public void RaiseCollectionChanged()
            {
                base.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// One feature row with its index, name and unit. Only Value raises change notifications.
        /// </summary>
        internal class MyFeature : INotifyPropertyChanged
        {
            private string value1;
            public event PropertyChangedEventHandler PropertyChanged;

            public MyFeature(int index, string name, string unit, string value)
            {
                this.Index = index;
                this.Name = name;
                this.Unit = unit;
                this.Value = value;
            }

            public int Index
            {
                get;
                set;
            }

            public string Name
            {
                get;
                set;
            }

            public string Unit
            {
                get;
                set;
            }

            public string Value
            {
                get
                {
                    return this.value1;
                }

                set
                {
                    // Ordinal string comparison: assigning the same text raises nothing.
                    if (this.value1 != value)
                    {
                        this.value1 = value;
                        this.OnPropertyChanged("Value");
                    }
                }
            }

            protected void OnPropertyChanged(string name)
            {
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }
        }

        /// <summary>
        /// Range rows for the box classifier display, with the same Reset helper as the feature
        /// rows.
        /// </summary>
        internal class MyMinMaxCollection : ObservableCollection<MyMinMax>
        {
            public void RaiseCollectionChanged()
            {
                base.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// Text form of one feature's learned range. The parameterless constructor leaves every
        /// value null until Set is called.
        /// </summary>
        internal class MyMinMax : INotifyPropertyChanged
        {
            private string minimum;
            private string maximum;

            public event PropertyChangedEventHandler PropertyChanged;

            public MyMinMax()
            {
            }

            public MyMinMax(int index, string name, string minimum, string maximum)
            {
                this.Set(name, minimum, maximum);
            }

            /// <summary>
            /// Name is assigned without a notification; Minimum and Maximum notify only when their
            /// text changes.
            /// </summary>
            public void Set(string name, string minimum, string maximum)
            {
                this.Name = name;
                this.Minimum = minimum;
                this.Maximum = maximum;
            }

            public string Name
            {
                get;
                set;
            }

            public string Minimum
            {
                get
                {
                    return this.minimum;
                }

                set
                {
                    if (this.minimum != value)
                    {
                        this.minimum = value;
                        this.OnPropertyChanged("Minimum");
                    }
                }
            }

            public string Maximum
            {
                get
                {
                    return this.maximum;
                }

                set
                {
                    if (this.maximum != value)
                    {
                        this.maximum = value;
                        this.OnPropertyChanged("Maximum");
                    }
                }
            }

            private void OnPropertyChanged(string info)
            {
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(info));
                }
            }
        }
    }
}
