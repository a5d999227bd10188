/*
 * Shows a histogram chart, the source image and four statistics tables for one image view model.
 * While it is active, it changes the annotation shapes on the shared overlay so that only
 * permitted shapes can be used for measuring. On activation it snapshots every annotation's
 * visibility, measurement, protection and use flags (the last state) and reapplies the flags it
 * left on the previous visit (the current state); on deactivation it records and restores the
 * other way round. It follows view-model and overlay changes through a handler that holds the
 * control only by a weak reference. View-model property names drive everything else: rebuilding
 * the histogram, refreshing tables, appending caliper rows and exporting the chart as a picture or
 * XPS file, which re-colours the chart for the capture and resets it afterwards.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;
using System.Windows.Xps;
using Microsoft.Win32;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Data.Controls;
using Zenlelio.Micro.Data.Views;
using CyriTix;
using CyriTix.ViewModels;
using CyriTix.View;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.ViewModels;
using Zenlelio.Micro.Graphics;
using System.Collections.Generic;
using Zenlelio.Micro;

namespace CyriTix.Controls
{
    /// <summary>
    /// ViewControl for displaying histograms of image documents. 
    /// </summary>
    [ViewControl("ImageHistogramViewModel", typeof(ImageHistogramViewModel))]
    public partial class ImageHistogramViewControl : ViewControl
    {

        #region Constructor

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ImageHistogramViewControl()
            : this(null)
        {
        }

        /// <summary>
        /// Constructor exnteding the ViewControl base class and initializes the XAML's components. 
        /// Furthermore it inits. the Statusbar-DataSources, it needs when the cursor moves over the Image2dViewControl.
        /// </summary>
        /// <param name="viewer">An object that specifies the data for the view.</param>
        public ImageHistogramViewControl(ImageHistogramViewModel viewer)
            : base(viewer)
        {
            // The handler object, not this control, is what the view model and overlay keep alive
            // through their event lists; it must exist before any registration, and the
            // registrations happen later in InternalActivateView.
            weakEventHandler = new WeakEventHandler(this);
            this.InitializeComponent();

            //init. of Statusbar-DataSources the ImageHistogramView needs
            if (ApplicationContext.Current != null)
            {
                // Status-bar sources are looked up by key only when an application context exists,
                // so without one all three stay null and OnMouseMoveImagePane skips them; an entry
                // that isn't an IDataSource also yields null through the as cast.
                statusBarPixelPositionX = ObjectNamespaceDictionary.Instance["StatusBar.PixelPositionX"] as IDataSource;
                statusBarPixelPositionY = ObjectNamespaceDictionary.Instance["StatusBar.PixelPositionY"] as IDataSource;
                statusBarPixelValue = ObjectNamespaceDictionary.Instance["StatusBar.PixelValue"] as IDataSource;
            }
        }

        #endregion // Constructor

        /// <summary>
        /// Shared status-bar outputs for pixel X, pixel Y and pixel value; any of them may be null,
        /// and every write checks first.
        /// </summary>
        private IDataSource statusBarPixelPositionX;
        private IDataSource statusBarPixelPositionY;
        private IDataSource statusBarPixelValue;

        /// <summary>
        /// Implementation of the WeakEventHandler that is needed for the use of the observer pattern to avoid
        /// memory leaks. It uses weak references to unregister callback methods for the events that are raised
        /// by the ViewModel.
        /// </summary>
        private class WeakEventHandler : WeakReference
        {
            /// <summary>
            /// The constructor that calls the target as it's constructor. 
            /// </summary>
            /// <param name="target">The target that contains the definition of the weak reference.</param>
            internal WeakEventHandler(ImageHistogramViewControl target)
                : base(target)
            {
            }

            /// <summary>
            /// It registers the OnViewPropertyChanged-Callback-method to the PropertyChanged-eventhandler of the viewer.
            /// </summary>
            /// <param name="view"> The ViewModel-object that provides data for the ImageHistogramView.</param>
            internal void RegisterToViewPropertyChangedEvents(ViewerBase view)
            {
                // The event source holds a delegate to this handler, while the handler holds the
                // control only weakly, so a view that is no longer referenced elsewhere can still
                // be collected.
                if (view != null)
                    view.PropertyChanged += new PropertyChangedEventHandler(OnViewPropertyChanged);
            }

            /// <summary>
            /// It unregisters the OnViewPropertyChanged-Callback-method from the view, so it won't 
            /// be triggered anymore the view changes one of it's members.
            /// </summary>
            /// <param name="view"> The ViewModel-object that provides data for the ImageHistogramView.</param>
            internal void UnregisterFromViewPropertyChangedEvents(ViewerBase view)
            {
                // Removal works because a new delegate over the same target and method compares
                // equal to the one added; removing one that was never added does nothing, which is
                // why activation can always unregister before registering.
                if (view != null)
                    view.PropertyChanged -= new PropertyChangedEventHandler(OnViewPropertyChanged);
            }

            /// <summary>
            /// It's the callback method for the event that the ViewModel rasies to notify the View that one
            /// of the provided data has changed. It calls the propertyChanged callback method of the
            /// target or unregisters for the PropertyChanged callback.
            /// </summary>
            /// <param name="sender"> The source object of the event (which is the viewer object).</param>
            /// <param name="e">The arguments for the event that contains the changed properties name.</param>
            private void OnViewPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Target is null once the control has been garbage-collected; casting null
                // succeeds and leads to the else branch.
                ImageHistogramViewControl target = (ImageHistogramViewControl)this.Target;
                if (target != null)
                {
                    // Forwards to the control's own handler, which dispatches on the property
                    // name.
                    target.HistogramView_PropertyChanged(sender, e);
                }
                else
                {
                    // The handler removes itself only when the sender is an ImageViewModel; with
                    // any other sender it stays subscribed and ignores the event.
                    ImageViewModel viewModelsender = sender as ImageViewModel;
                    if (viewModelsender != null)
                        viewModelsender.PropertyChanged -= OnViewPropertyChanged;
                }
            }

            /// <summary>
            /// It registers the OnOverlayPropertyChanged-Callback-method to the PropertyChanged-eventhandler 
            /// of the viewers overlays.
            /// </summary>
            /// <param name="overlay"> The overlay-object that provides the shapes (graphical data) for the Image2dViewControl.</param> 
            internal void RegisterToOverlayPropertyChangedEvents(LayersViewModel overlay)
            {
                if (overlay != null)
                {
                    // Besides the overlay's own PropertyChanged, the overlay is asked to hook its
                    // layers' change events; the unregister method undoes both, so the two calls
                    // must stay paired.
                    overlay.PropertyChanged += new PropertyChangedEventHandler(OnOverlayPropertyChanged);
                    overlay.RegisterLayersPropertyChangedEvents(overlay.Layers);
                }
            }

            /// <summary>
            /// It unregisters the OnOverlayPropertyChanged-Callback-method from the overlay, so it won't 
            /// be triggered anymore the overlay changes one of it's members.
            /// </summary>
            /// <param name="overlay"> The overlay-object that provides the shapes (graphical data) for the Image2dViewControl.</param>     
            internal void UnregisterFromOverlayPropertyChangedEvents(LayersViewModel overlay)
            {
                if (overlay != null)
                {
                    overlay.PropertyChanged -= new PropertyChangedEventHandler(OnOverlayPropertyChanged);
                    overlay.UnregisterLayersPropertyChangedEvents(overlay.Layers);
                }
            }

            /// <summary>
            /// It's the callback method for the event that the ViewModel rasies to notify the View that one
            /// of the provided data has changed. It calls the propertyChanged callback method of the
            /// target or unregisters for the PropertyChanged callback.
            /// </summary>
            /// <param name="sender"> The source object of the event (which is the viewer object).</param>
            /// <param name="e">The arguments for the event that contains the changed properties name.</param>
            private void OnOverlayPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Same pattern as OnViewPropertyChanged: forward while the control is alive,
                // otherwise detach from the overlay that raised the event, provided it is a
                // LayersViewModel (a null sender is ignored by the unregister method).
                ImageHistogramViewControl target = (ImageHistogramViewControl)this.Target;
                if (target != null)
                {
                    target.Overlay_PropertyChanged(sender, e);
                }
                else
                {
                    UnregisterFromOverlayPropertyChangedEvents(sender as LayersViewModel);
                }
            }
        }

        /// <summary>
        /// Created once in the constructor and reused for every activation, so subscriptions made
        /// in one activation can be removed in a later one.
        /// </summary>
        private WeakEventHandler weakEventHandler;
        /// <summary>
        /// Receives mouse positions over the image pane and is exposed through the
        /// PixelPositionInfo property.
        /// </summary>
        private PixelPositionInfo pixelPositionInfo = new PixelPositionInfo();

        private GridLength initiallyHistogramRowHeight = new GridLength(-1, GridUnitType.Pixel);
        private GridLength initiallyFrequencyRowHeight = new GridLength(-1, GridUnitType.Pixel);
        private GridLength initiallyStatisticsRowHeight = new GridLength(-1, GridUnitType.Pixel);

        //Histo.State
        /// <summary>
        /// True, when the LastElementsState is recorded.  
        /// </summary>
        private bool lastStateRecorded;

        /// <summary>
        /// True, when the CurrentElementsState is recorded.  
        /// </summary>
        private bool currentStateRecorded;

        /// <summary>
        /// True, when the histogram was built after the control was loaded.
        /// </summary>
        private bool isHistogramBuilt;

        /// <summary>
        /// Dictionary for the last elements state.
        /// </summary>
        private Dictionary<GraphicElement, GraphicElementState> lastElementsState = new Dictionary<GraphicElement, GraphicElementState>();

        /// <summary>
        /// Dictionary for the current (new) elements state.
        /// </summary>
        private Dictionary<GraphicElement, GraphicElementState> currentElementsState = new Dictionary<GraphicElement, GraphicElementState>();


        #region Public members

        /// <summary>
        /// Gets the object that stores the pixel position of the mouse in the image.
        /// </summary>
        public PixelPositionInfo PixelPositionInfo
        {
            get
            {
                return this.pixelPositionInfo;
            }
        }

        /// <summary>
        /// Gets whether the histogram is based on a grayValue image (true) or not (false).
        /// </summary>
        public bool IsSingleChannelGrayValue
        {
            get
            {
                // True only for an ImageDocument with exactly one channel and a non-colour pixel
                // type; any other data, including null, gives false. For example, a three-channel
                // image gives false, and so does a one-channel image whose pixel type PixelHelper
                // reports as colour.
                if (this.InternalViewer.Data != null)
                {
                    ImageDocument doc = this.InternalViewer.Data as ImageDocument;
                    if (doc != null)
                    {
                        if ((doc.Bounds.SizeC != 1) || (PixelHelper.GetIsColor(doc.PixelType)))
                        {
                            return false;
                        }
                        return true;
                    }
                }
                return false;
            }
        }

        #endregion // Public members

        #region Internal members

        /// <summary>
        /// Gets the internally used viewer.
        /// </summary>
        private ImageHistogramViewModel InternalViewer
        {
            get
            {
                // Null whenever the base Viewer is some other view-model type; most members below
                // require it to be set.
                return this.Viewer as ImageHistogramViewModel;
            }
        }

        #endregion // Internal members

        #region Protected members

        /// <summary>
        /// Called, when the histogram's viewer changed.
        /// With use of observerpattern it calls the NewViewer's raisePropertyChanged method and sets the needed
        /// data of the viewer for the histogram.
        /// </summary>
        /// <param name="oldViewer">The old ViewModel, that once provided the Image2dViewControl with data to display.</param>
        /// <param name="newViewer">The new ViewModel, that provides now the Image2dViewControl with needed data.</param>
        protected override void OnViewerChanged(ViewerBase oldViewer, ViewerBase newViewer)
        {
            // The base handling runs first; the rest runs only when the viewer really changed and
            // the new one isn't null.
            base.OnViewerChanged(oldViewer, newViewer);
          
            if (newViewer != oldViewer && newViewer!=null)
            {
                // After Source is set, imagePane.Viewer is cast to Image2dViewModel, and its
                // overlay is shared with the histogram view model so that both work on the same
                // shapes; the cast result must not be null.
                imagePane.Source = newViewer;
                // Measuring is switched off on the pane as a whole; per-shape measurement flags
                // are handled by ChangeShapesVisibility.
                imagePane.IsMeasureEnabled = false;
                imagePane.Overlay = (imagePane.Viewer as Image2dViewModel).Overlay;
                this.InternalViewer.Overlay = (imagePane.Viewer as Image2dViewModel).Overlay;
                // Activation comes before the shape update below, which changes shapes only while
                // InternalViewer.IsActive is true.
                newViewer.Activate();

                //#11012
                ChangeShapesVisibility();
            }

        }

        /// <summary>
        /// Stores a reference to the Image2dViewControl and the Overlayhandler as soon as this view is activated.
        /// </summary>
        protected override void InternalActivateView()
        {
            // Rewires the pane and the shared overlay from the view model's Data each time the
            // view becomes active.
            imagePane.Source = this.InternalViewer.Data;
            imagePane.Overlay = (imagePane.Viewer as Image2dViewModel).Overlay;
            this.InternalViewer.Overlay = (imagePane.Viewer as Image2dViewModel).Overlay;

            // Only the first activation after load, or after a deactivation or unload, takes the snapshot.
            // RecordLastState stores the shapes' original flags, and RestoreCurrentState reapplies
            // the flags from the last visit or turns off measurement on shapes that have none
            // saved. Because RecordLastState sets lastStateRecorded, ChangeShapesVisibility and
            // CreateShapeOverlayCoordinates stop returning early from then on.
            if (!lastStateRecorded)
            {
                currentStateRecorded = false;
                RecordLastState();
                RestoreCurrentState();
            }

            // Runs after the snapshot, so the originals in lastElementsState are taken before any
            // flag is changed here.
            ChangeShapesVisibility();

            if (this.InternalViewer != null)
            {
                // Unregistering first keeps exactly one subscription per source even when
                // activation repeats without a deactivation in between; a second += would deliver
                // every event twice.
                weakEventHandler.UnregisterFromViewPropertyChangedEvents(this.InternalViewer);
                weakEventHandler.UnregisterFromOverlayPropertyChangedEvents(this.InternalViewer.Overlay);

                weakEventHandler.RegisterToViewPropertyChangedEvents(this.InternalViewer);
                weakEventHandler.RegisterToOverlayPropertyChangedEvents(this.InternalViewer.Overlay);
            }
        }
        
        /// <summary>
        /// When deactivated it unregisters itself as listener of the PropertyChanged- and CollectionChanged-events
        /// with the weak-reference pattern.
        /// </summary>
        protected override void InternalDeactivateView()
        {
            // Mirror of activation: store the flags left while this view was active, then put the
            // originals back. The flag is cleared on the next activation or on unload, so a
            // repeated deactivation neither records nor restores.
            if (!currentStateRecorded)
            {
                RecordCurrentState();
                RestoreLastState();
                lastStateRecorded = false;
            }
            
            // Detaches from the base Viewer, the typed view model and its overlay, so a
            // deactivated view no longer reacts to model changes.
            if (this.Viewer != null)
            {
                weakEventHandler.UnregisterFromViewPropertyChangedEvents(this.Viewer);
                weakEventHandler.UnregisterFromViewPropertyChangedEvents(this.InternalViewer);
                weakEventHandler.UnregisterFromOverlayPropertyChangedEvents(this.InternalViewer.Overlay);
            }
        }

        #endregion // Protected members

        /// <summary>
        /// Creates an transparent image out of an rendered RenderTargerBitmap(=image+histogram).
        /// It detects the image extension and creates a transparent tif-file or png-file of the given
        /// RenderTargetBitmap(=image+histogram) with the specified filename.
        /// </summary>
        /// <param name="image">RenderTargetBitmap (=image+histogram)</param>
        /// <param name="filename">filename of the BitmapSource within the Filedialog.</param>
        private static void SaveTransparentImage(RenderTargetBitmap image, string filename)
        {
            // fullpath stays empty when no name is given and the default folder doesn't exist;
            // then neither extension test below matches and nothing is written.
            string fullpath = string.Empty;

            // If no filename is defined, a default name is used.
            if (filename == string.Empty)
            {
                // The default name points to a fixed subfolder of the user's personal documents
                // folder and always uses PNG.
                string defaultFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                string fold = defaultFolder + @"\Carl Zenlelio";
                if (Directory.Exists(fold))
                {
                    fold += @"\HistogramChartImage.png";
                    fullpath = fold;
                }
            }
            else
            {
                fullpath = filename;
            }

            // The extension test ignores case, so .tif and .TIF both match; any extension other
            // than .tif or .png writes no file. PNG and TIFF can both store transparency, which
            // keeps the transparent chart area of the capture.
            if (System.IO.Path.GetExtension(fullpath).ToUpper() == ".TIF")
            {
                TiffBitmapEncoder encoder = new TiffBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(image));
                // File.Create overwrites an existing file, and the using block closes the stream
                // even if encoding throws.
                using (Stream imgFile = File.Create(fullpath))
                {
                    encoder.Save(imgFile);
                }
            }
            else if (System.IO.Path.GetExtension(fullpath).ToUpper() == ".PNG")
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(image));
                using (Stream imgFile = File.Create(fullpath))
                {
                    encoder.Save(imgFile);
                }
            }
        }

        /// <summary>
        /// Eventhandler for changes within the viewer.
        /// </summary>
        /// <param name="sender">The changed viewers object.</param>
        /// <param name="e">The event argument for the HistoData.</param>
        private void HistogramView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The view model signals requests and results through property names; each branch
            // handles one name, and an unknown name does nothing. A CurrentImageAccessor change
            // means new image data, so the histogram is rebuilt and the shape flags are applied
            // again.
            if (e.PropertyName.Equals("CurrentImageAccessor"))//#9337
            {
                // Recalculates the Histogram if image data changed
                this.InternalViewer.BuildHistogram();

                //#11012
                ChangeShapesVisibility();
            }
            else if (e.PropertyName.Equals("HistoData"))//#10263
            {
                // Updates the HistogramChartControl to display histogram data correct, if they were changed within the viewer
                //Arrange
                this.chartControl.ChartData = this.InternalViewer.HistoData;

                //Arrange
                this.chartControl.BinSize = this.InternalViewer.BinSize;
            }
            else if (e.PropertyName.Equals("CreateImageFromHistogram"))//#10354
            {
                // The export request arrives as a property change; CreateImageFromHistogram holds
                // the chosen ImageCreationMode, which decides the formats offered, the panel
                // captured and how the file is written.
                SaveFileDialog saveImageDialog = new SaveFileDialog();
                // The filebrowser shows many different types of extensions.
                CommonFileDialogFilterCollection filterCollection = new CommonFileDialogFilterCollection();

                //The possibility to create a transparent image is available, only when
                //the user has concluded "Histogram only" as culprit for CreateImageFromHistogram.
                if (!this.InternalViewer.CreateImageFromHistogram.Equals(ImageCreationMode.OnlyChart))
                {
                    // BMP and JPEG are added only outside HistogramOnly mode. In HistogramOnly
                    // mode the dialog offers TIFF, PNG and XPS, which matches SaveTransparentImage
                    // handling only .tif and .png.
                    filterCollection.Add(new CommonFileDialogFilter("Windows Bitmap", "*.bmp"));
                    filterCollection.Add(new CommonFileDialogFilter("JPEG files", "*.jpg"));
                }
                filterCollection.Add(new CommonFileDialogFilter("Tagged Image Files", "*.tif"));
                filterCollection.Add(new CommonFileDialogFilter("Portable Network Graphics", "*.png"));
                filterCollection.Add(new CommonFileDialogFilter("XML Paper Specification", "*.xps"));
                saveImageDialog.Filter = filterCollection.ToString();
                saveImageDialog.FilterIndex = 0;

                // Only an explicit true (OK) result goes on; false or null ends the handler
                // without saving.
                bool? result = saveImageDialog.ShowDialog(System.Windows.Application.Current.MainWindow, "ImagePath");
                if (result == true)
                {
                    string filename = saveImageDialog.FileName;
                    // DirectoryInfo is used here only to read the extension of the chosen path,
                    // including the leading dot, for example ".png" for chart.png.
                    DirectoryInfo directory = new DirectoryInfo(filename);
                    string extension = directory.Extension;

                    bool xpsIsSet = false;

                    // Input of the filename and the extension is checked.
                    // Otherwise it wont create an image.
                    switch (extension.ToLowerInvariant())
                    {
                        // This comparison ignores case, so a name typed as chart.PNG is saved as
                        // well.
                        case ".bmp":
                        case ".jpg":
                        case ".tif":
                        case ".png":
                            break;
                        case ".xps":
                            xpsIsSet = true;
                            break;
                        default:
                            return;
                    }

                    // Threshold markers are hidden for the capture, and the previous setting is
                    // put back afterwards so the user's choice survives the export.
                    bool showThresholdsTmp = this.InternalViewer.ShowThresholds;

                    // The Thresholds shouldn't be printed on the histogram; hide them!
                    this.InternalViewer.ShowThresholds = false;

                    // Bitmap formats go through SaveChartAndImage and XPS through
                    // SaveChartAndImageToXPS; both choose the captured panel from the same
                    // creation mode.
                    if (!xpsIsSet)
                    {
                        // A picture will be created, which will be saved on disk.
                        SaveChartAndImage(filename);
                    }
                    else
                    {
                        // An XPS will be saved on disk.
                        SaveChartAndImageToXPS(filename);
                    }

                    // Finally the original mode should be restored.
                    this.InternalViewer.ShowThresholds = showThresholdsTmp;
                }
            }
            else if (e.PropertyName.Equals("FilledFrequencyTable"))//#9703
            {
                // Update of the frequency table, if frequencies were new calculated within the frequency dialog.
                this.frequencyTable.Document = this.InternalViewer.FrequencyTableDoc;
                (this.frequencyTable.Document as TableDocument).RaiseDataChanged();
                
                // The table's Document is replaced with the view model's new table and listeners
                // are notified; the cast requires the document to be a TableDocument.
                return;
            }
            else if (e.PropertyName.Equals("FilledGeneralStatisticTable"))//#9709
            {
                // Update of the general statistic table, if general statistic values were new calculated.
                this.generalStatisticTable.Document = this.InternalViewer.GeneralStatisticTableDoc;
                (this.generalStatisticTable.Document as TableDocument).RaiseDataChanged();
                // Same refresh pattern as the frequency table, for the general statistic values.
                return;
            }
            else if (e.PropertyName.Equals("FilledStatisticTable"))//#9707
            {
                // Update of the statistic (with/without calipers) table, if new statistic values were calculated.
                this.statisticTable.Document = this.InternalViewer.StatisticTableDoc;
                (this.statisticTable.Document as TableDocument).RaiseDataChanged();

                // Same refresh pattern, for the statistic values with or without calipers.
                return;
            }
            else if (e.PropertyName.Equals("AppendRowToAdditionalTable")) //#9758
            {
                // Append caliper values to the end of the Additional table, if Statistic with calipers were newly calculated.
                // This will be initiated by clicking the OK-Button of the HistogramCalculationDialog.
                AppendToAdditionalTable();
                // Whether a row is actually added depends on the chart's current caliper; see
                // AppendToAdditionalTable for the cases that add nothing.
                return;
            }
            else if (e.PropertyName.Equals("InitializedAdditionalTable")) //#9979
            {
                // The AdditionalTable should be first initialized, when the HistogramCalcDialog was opened and
                // the OK-button was clicked the first time. 
                this.additionalTable.Document = this.InternalViewer.AdditionalTableDoc;
            }
            else if (e.PropertyName.Equals("ChannelTransparency"))
            {
                // Passes the per-channel transparency straight to the chart.
                this.chartControl.ChannelTransparency = this.InternalViewer.ChannelTransparency;
            }
        }

        /// <summary>
        /// Hides all annotiation shapes within the overlay and only enables 
        /// the shapes, which are needed for the histogram calculation. This method is needed
        /// for the case, when this view is activated and many shapes are 
        /// not hidden which would be a mistake. The previously recorded shapes are restored.
        /// </summary>
        private void ChangeShapesVisibility()
        {
            // Before RecordLastState has run there are no originals to protect, so nothing is
            // changed; calls from Loaded, Unloaded and the property handlers do nothing until the
            // first activation.
            if (!lastStateRecorded)
            {
                return;
            }

            LayersViewModel overlay = InternalViewer.Overlay;
            // Only layers found under the Annotation usage name are touched; shapes on other
            // layers keep their flags.
            GraphicLayerCollection overlayLayers = overlay.Layers.FindLayers(GraphicLayerUsage.Annotation.ToString());

            if ((overlayLayers == null) || (overlayLayers.Count < 1))
            {
                return;
            }

            foreach (GraphicLayer layer in overlayLayers)
            {
                // Shapes are changed only while the view model is active; an inactive view leaves
                // them alone.
                GraphicElementCollection overlayElements = layer.Elements;
                // Toggle visibility of shapes.
                if ((overlayElements != null) && InternalViewer.IsActive)
                {
                    foreach (GraphicElement overlayElement in overlayElements)
                    {
                        // Shapes added after the snapshot get an original-state entry now, so
                        // RestoreLastState can put them back too; this entry records visibility,
                        // measurement visibility, CanMeasureEnable, protection and use.
                        if ( !lastElementsState.ContainsKey( overlayElement ) )
                        {
                            lastElementsState[overlayElement] = new GraphicElementState();
                            lastElementsState[overlayElement].Visibility = overlayElement.Visibility;
                            lastElementsState[overlayElement].IsMesurementVisible = overlayElement.IsMeasurementVisible;
                            lastElementsState[overlayElement].CanMeasureEnable = overlayElement.CanMeasureEnable;
                            lastElementsState[overlayElement].IsProtected = overlayElement.IsProtected;
                            lastElementsState[overlayElement].Use = overlayElement.Use;
                        }

                        // A shape with a saved current state gets back exactly the flags it had
                        // when this view was last deactivated.
                        if (currentElementsState.ContainsKey(overlayElement))
                        {
                            overlayElement.CanMeasureEnable = currentElementsState[overlayElement].CanMeasureEnable;
                            overlayElement.IsMeasurementVisible = currentElementsState[overlayElement].IsMesurementVisible;
                            overlayElement.Visibility = currentElementsState[overlayElement].Visibility;
                            overlayElement.IsProtected = currentElementsState[overlayElement].IsProtected;
                            overlayElement.Use = currentElementsState[overlayElement].Use;
                        }
                        else 
                        {
                            // EnabledTools is searched for the category wrapped in bars, so only
                            // whole names match. With EnabledTools "|Line|Circle|", a shape of
                            // category Circle stays usable, while one of category Circ or
                            // Rectangle is protected and marked as not in use.
                            if (InternalViewer.EnabledTools != null && !InternalViewer.EnabledTools.Contains("|" + overlayElement.Category + "|"))//#9658
                            {
                                overlayElement.IsProtected = true;
                                overlayElement.Use = false;
                            }

                            // Whatever its category, a shape without a saved state has measurement
                            // turned off here.
                            overlayElement.CanMeasureEnable = false;
                            overlayElement.IsMeasurementVisible = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds caliper values to the end of the AdditionalTable. It will be executed, when caliper
        /// values were newly calculated.
        /// </summary>
        private void AppendToAdditionalTable()
        {
            // Nothing is appended while chart measurement is disabled, when there is no
            // measurement tool, or when the tool isn't a vertical-line caliper.
            if (chartControl.MeasurementMode == ChartMeasurementMode.Normal)
            {
                return;
            }

            // Now each time OK is pressed, a new entry into the datatable is made.
            if (chartControl.MeasurementTool != null)
            {
                bool caliperIsNaN = false;

                if (chartControl.MeasurementTool.MeasurementType == ChartMeasurementType.ChartCaliperX)
                {
                    // Values are rounded by adding 0.5 and truncating.
                    ChartCaliper caliper = (ChartCaliper)chartControl.MeasurementTool;
                    if (caliper != null)
                    {
                        double lowValue = caliper.LowValue;
                        double highValue = caliper.HighValue;

                        // Adding 0.5 and casting to int truncates, which rounds half up for
                        // positive values: 12.49 gives 12 and 12.5 gives 13.
                        int lowValueRounded = (int)(lowValue + 0.5);
                        int highValueRounded = (int)(highValue + 0.5);

                        // If one of the calipers is not a number, no values are added.
                        caliperIsNaN = (caliper == null || double.IsNaN(caliper.LowValue) || double.IsNaN(caliper.HighValue));

                        if (!caliperIsNaN)
                        {
                            // The view model receives the whole-number low value first and the
                            // high value second.
                            this.InternalViewer.AddCaliperX(lowValueRounded, highValueRounded);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called when this control is loaded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageHistogramViewControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Since the loading of something can take more time than drawing, it is necessary to redraw (update)
            // the shapes after a certain point of time.

            // FIX for Bug #8945 OR Bug #9383 (a ObjectDisposed-exeption could be raise) 
            this.ChangeShapesVisibility();
            // Also re-syncs the selection and the measurement flags; like ChangeShapesVisibility,
            // it does nothing before the first snapshot.
            CreateShapeOverlayCoordinates();

            // isHistogramBuilt is never reset, so BuildHistogram runs on the first Loaded only;
            // later rebuilds come from CurrentImageAccessor changes.
            if (!this.isHistogramBuilt)
            {
                this.isHistogramBuilt = true;

                // This way histogram view displays a histogram when opened afterwards.
                // This is also in coordination with the ViewModel, where the histogram 
                // is first built within TheView-Property, if an image document was connected to it.
                this.InternalViewer.BuildHistogram();
            }
        }

        /// <summary>
        /// Unloaded-event-handler of this view, which will be raised, when the view is about to be closed. 
        /// It is important to switch back to the mode, that was at first activated
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageHistogramView_Unloaded(object sender, RoutedEventArgs e)
        {
            //#11012
            ChangeShapesVisibility();

            // Clearing both flags makes the next activation take a fresh snapshot of the original
            // flags and the next deactivation record the current ones again. The dictionaries keep
            // their entries; RecordLastState and RecordCurrentState clear them before refilling.
            lastStateRecorded = false;
            currentStateRecorded = false;
        }

        /// <summary>
        /// Event handler for changes on the overlay.
        /// </summary>
        /// <param name="sender">the source object.</param>
        /// <param name="e">the event arguments.</param>
        private void Overlay_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A selection change and a change to elements both re-run the selection filter and the
            // measurement flags.
            if (e.PropertyName.Equals("SelectedElements") || e.PropertyName.Equals("ChangedElements"))//#9157
            {
                CreateShapeOverlayCoordinates();
            }
        }

        /// <summary>
        /// Converts the calculated Coordinates used by each shape within the overlay of the viewer
        /// into Rect that uses the ShapeOverlayCoordinates used by the Image2dView.
        /// So it makes shapes within the overlay visible that are not registered by ImageHistogramView(because PixelSize of the images is 
        /// different that of the screen), so it duplicates the shapes in PropertyChanged-Event of overlay
        /// and adds them into the GraphicElementCollection.
        /// </summary>
        private void CreateShapeOverlayCoordinates()
        {
            // Same guard as ChangeShapesVisibility: nothing changes before the original flags are
            // recorded.
            if (!lastStateRecorded)
            {
                return;
            }

            LayersViewModel overlay = InternalViewer.Overlay;

            // The copy holds only selected shapes whose category is in EnabledTools, using the
            // same bar-delimited match as ChangeShapesVisibility; the overlay's own selection is
            // left as it is.
            GraphicElementCollection copyOfSelectedElements = new GraphicElementCollection();
            // Preselect the Elements that are allowed to be shown (which are listed 
            // in the viewers EnabledTools-Enum (in xaml)).
            if (overlay.SelectedElements != null)
            {
                foreach (GraphicElement element in overlay.SelectedElements)
                {
                    if (InternalViewer.EnabledTools == null || InternalViewer.EnabledTools.Contains("|" + element.Category + "|"))//#9658
                    {
                        copyOfSelectedElements.Add(element);
                    }
                }
            }

            // The view model's selection is replaced only when IsSelectionChanged reports a
            // difference, so an unchanged selection is not reassigned.
            if (InternalViewer.IsSelectionChanged(copyOfSelectedElements))
            {
                // Change the selection of the viewer depending on the selection on the
                // Image2dviewControl.
                InternalViewer.SelectedGraphicElementCollection = copyOfSelectedElements;
            }

            // Toggle measurement.
            GraphicElementCollection selectedElements = overlay.SelectedElements;
            // Unlike the filter above, this pass covers every selected shape, permitted or not,
            // and runs only while the view model is active: saved flags are reapplied, and other
            // shapes lose measurement.
            if (selectedElements != null && this.InternalViewer.IsActive)
            {
                foreach (GraphicElement element in selectedElements)
                {
                    if (currentElementsState.ContainsKey(element))
                    {
                        element.CanMeasureEnable = currentElementsState[element].CanMeasureEnable;
                        element.IsMeasurementVisible = currentElementsState[element].IsMesurementVisible;
                    }
                    else
                    {
                        element.CanMeasureEnable = false;
                        element.IsMeasurementVisible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the mouse position from the Image2dViewControl and sets X and Y coordinates within pixelPositionInfo.
        /// </summary>
        /// <param name="sender">EventSource.</param>
        /// <param name="args">Aditional MouseArguments that are not used in this method.</param>
        private void OnMouseMoveImagePane(object sender, MouseEventArgs args)
        {
            // The position is measured relative to the pane's inner content element, not the pane
            // itself.
            FrameworkElement innerObject = (imagePane.Content as FrameworkElement);
            Point position = Mouse.GetPosition(innerObject);

            //Image Source: Bug #8886
            this.pixelPositionInfo.SetX(position.X);
            this.pixelPositionInfo.SetY(position.Y);

            //Statusbar-DataSources of the ImageBaseDocument; Bug #10174
            if (statusBarPixelPositionX != null)
            {
                // The cast truncates the stored coordinate, so an X of 12.8 is shown as 12.
                statusBarPixelPositionX.Int32Value = (int)this.pixelPositionInfo.X;
            }
            if (statusBarPixelPositionY != null)
            {
                statusBarPixelPositionY.Int32Value = (int)this.pixelPositionInfo.Y;
            }

            if (statusBarPixelValue != null)
            {
                // This view reports no pixel value, so the value field is cleared on every move.
                statusBarPixelValue.Value = null;
            }
        }

        /// <summary>
        /// Updates the context menu of the data panes at a right mouse click, including an update
        /// (or creation) of the command bindings that act on data objects that are shown
        /// in the associated document.
        /// </summary>
        /// <param name="sender">EventSource.</param>
        /// <param name="e">Aditional MouseArguments.</param>
        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The bindings are assigned on demand.
            RegisterCommands(e);
        }

        /// <summary>
        /// Remove CommandBindings added to this userControl object, when this View is deactivated.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            // The bindings are deleted on demand.
            UnregisterCommands();
        }

        #region UI Events

        /// <summary>
        /// Called when this control is loaded for the first time.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChartControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Raise PropertyChanged-Event for the ChartData (to set e.g. the minimum and maximum tick marks of the chart)      
            InternalViewer.RaisePropertyChanged("HistoData");
            // Removing before adding keeps a single subscription, since Loaded can fire again when
            // the chart is removed from and re-added to the visual tree.
            chartControl.Chart.PropertyChanged -= Chart_PropertyChanged;
            chartControl.Chart.PropertyChanged += Chart_PropertyChanged;
        }

        /// <summary>
        /// Called when the Chart raises the PropertyChanged event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Chart_PropertyChanged(object sender, PropertyChangedEventArgs e)//#9919
        {
            // Without the chart or the view model there is nothing to update.
            if (chartControl == null || InternalViewer == null)
            {
                return;
            }
            switch (e.PropertyName)
            {
                case ("CheckIsMeasurementValid"):
                    // IsMeasurementValid is true only in CaliperX mode, with a ChartCaliper whose low
                    // and high values are both numbers; every other case, including a missing tool
                    // or Normal mode (no measurement), sets it to false.
                    if (chartControl.MeasurementTool != null &&
                        chartControl.MeasurementMode != ChartMeasurementMode.Normal &&
                        chartControl.MeasurementMode == ChartMeasurementMode.CaliperX)
                    {
                        ChartCaliper caliper = chartControl.MeasurementTool as ChartCaliper;
                        if (caliper != null && !double.IsNaN(caliper.LowValue) && !double.IsNaN(caliper.HighValue))
                        {
                            InternalViewer.IsMeasurementValid = true;
                        }
                        else
                        {
                            InternalViewer.IsMeasurementValid = false;
                        }
                    }
                    else
                    {
                        InternalViewer.IsMeasurementValid = false;
                    }
                    break;
            }
        }

        #endregion // UI Events

        #region Commands

        /// <summary>
        /// Enables the context menu bindings if this viewer is active. The context menu is assigned to
        /// the UIElement that is currently under the pointer.
        /// </summary>
        /// <param name="mouseEventArgs"></param>
        private void RegisterCommands(MouseEventArgs mouseEventArgs)
        {
            if (this.InternalViewer == null)
            {
                // Without a histogram view model no context menu is enabled.
                return;
            }
            // If the associated command bindings of this view are already activated,
            // the button bars do re-creation anyway.
            UnregisterCommands();

            // Tables are tested in this order, and only the first one under the pointer gets its
            // context menu enabled; InputHitTest returns null when the point is outside a table,
            // so a click elsewhere leaves all menus reset by the call above.
            if (this.additionalTable.InputHitTest(mouseEventArgs.GetPosition(this.additionalTable)) != null)
            {
                this.additionalTable.ResetContextMenu(true);
                return;
            }
            if (this.frequencyTable.InputHitTest(mouseEventArgs.GetPosition(this.frequencyTable)) != null)
            {
                this.frequencyTable.ResetContextMenu(true);
                return;
            }
            if (this.generalStatisticTable.InputHitTest(mouseEventArgs.GetPosition(this.generalStatisticTable)) != null)
            {
                this.generalStatisticTable.ResetContextMenu(true);
                return;
            }
            if (this.statisticTable.InputHitTest(mouseEventArgs.GetPosition(this.statisticTable)) != null)
            {
                this.statisticTable.ResetContextMenu(true);
            }
        }

        /// <summary>
        /// Removes command bindings from the current context menu of any Control of this view.
        /// </summary>
        private void UnregisterCommands()
        {
            // The inactive state of the command bindings is done by removing them from the
            // context menus. Otherwise the button bar controls may not work correctly.
            
            this.additionalTable.ResetContextMenu(false);
            // Every table is reset, matching the four tables RegisterCommands can enable.
            this.frequencyTable.ResetContextMenu(false);
            this.generalStatisticTable.ResetContextMenu(false);
            this.statisticTable.ResetContextMenu(false);
        }

        #endregion // Commands

        /// <summary>
        /// Creates an image and saves it with an extension of the filedialog.
        /// </summary>
        /// <param name="filename">filename of the BitmapSource within the Filedialog.</param>
        private void SaveChartAndImage(string filename)
        {
            // Value of ImageCreationMode will determine, what will be saved   
            FrameworkElement panel = RepaintForImageCapture();

            // The panel is arranged at its current size from the origin, so it renders at 0,0 in
            // the bitmap; it needs a size of at least one pixel in each direction.
            Size size = new Size(panel.ActualWidth, panel.ActualHeight);

            panel.Arrange(new Rect(size));

            // Width and height are truncated to whole pixels, so a width of 640.7 gives a
            // 640-pixel bitmap.
            RenderTargetBitmap image = new RenderTargetBitmap((int)panel.ActualWidth, (int)panel.ActualHeight, 0, 0, PixelFormats.Default);
            image.Render(panel);

            // The old mode should be restored.
            if (!this.InternalViewer.CreateImageFromHistogram.Equals(ImageCreationMode.OnlyChart))
            {
                // In HistogramOnly mode the transparent chart set up for the capture stays as it
                // is; other modes have their theme brushes replaced by transparent ones again.
                UndoRepaintFromImageCapture();
            }

            ImageDocument imgDoc = new ImageDocument();
            // The rendered bitmap is wrapped in an ImageDocument, which writes the file in every
            // mode except HistogramOnly.
            imgDoc.InitializeFromBitmapSource(image);

            // Saving the documents data on disk.
            if (this.InternalViewer.CreateImageFromHistogram.Equals(ImageCreationMode.OnlyChart))
            {
                // HistogramOnly output goes straight to the PNG or TIFF encoder; any other
                // extension in this mode writes nothing.
                SaveTransparentImage(image, filename);
            }
            else
            {
                imgDoc.SaveAs(filename);
            }

            // Cleanups.
            image.Clear();
        }

        /// <summary>
        /// Creates an image and saves it with an xpscript extension of the filedialog.
        /// It creates an image of the given UIElement.
        /// </summary>
        /// <param name="filename">filename of the BitmapSource within the Filedialog.</param>
        private void SaveChartAndImageToXPS(string filename)
        {
            // Value of ImageCreationMode will determine, what will be saved
            FrameworkElement panel = RepaintForImageCapture();

            Size size = new Size(panel.ActualWidth, panel.ActualHeight);

            panel.Arrange(new Rect(size));

            // FileMode.Create replaces an existing file. The document is closed before its package
            // so that its content is written into the package first.
            Package package = Package.Open(filename, FileMode.Create);
            XpsDocument doc = new XpsDocument(package);
            XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(doc);
            // The panel is written to the XPS page as a visual, not as a rendered bitmap.
            writer.Write(panel);
            doc.Close();
            package.Close();

            // Cleanups.
            UndoRepaintFromImageCapture();
        }

        /// <summary>
        /// Temporary modifications to the histogram in order to create an image with background
        /// different from the normal background of  histogram.
        /// </summary>
        private FrameworkElement RepaintForImageCapture()
        {
            // A background color for the Chart will be prepared. It should also be white or transparent.
            if (!this.InternalViewer.CreateImageFromHistogram.Equals(ImageCreationMode.OnlyChart))
            {
                // Outside HistogramOnly mode the chart and the grid behind it take brushes from
                // application resources by key; FindResource throws when a key can't be found.
                chartControl.Chart.ChartAreaColor = System.Windows.Application.Current.FindResource("Chart_Layer3") as Brush;
                chartControl.Chart.RectBackground = System.Windows.Application.Current.FindResource("Application_Layer3") as Brush;

                chartGrid.Background = System.Windows.Application.Current.FindResource("Application_Layer3") as Brush;
            }
            else if (chartControl.Chart.ChartAreaColor != Brushes.Transparent)
            {
                // In HistogramOnly mode the chart area becomes transparent and the rectangle
                // background is removed; this happens only when the area isn't already
                // transparent.
                chartControl.Chart.ChartAreaColor = Brushes.Transparent;
                chartControl.Chart.RectBackground = null;
            }

            // UpdateLayout applies the new brushes and layout now, so the capture that follows
            // sees them.
            this.UpdateLayout();
            FrameworkElement panel;
            // ImageWithHistogram captures the whole chart grid, with chart and image side by side;
            // every other mode captures the chart alone.
            if (this.InternalViewer.CreateImageFromHistogram.Equals(ImageCreationMode.CurrentView))
            {
                panel = chartGrid;
            }
            else
            {
                panel = chartControl;
            }

            return panel;
        }

        /// <summary>
        /// Cleanup after RepaintForImageCapture() was called.
        /// </summary>
        private void UndoRepaintFromImageCapture()
        {
            // Every brush is set to Transparent, whatever it was before the capture, and the
            // layout is updated again.
            chartControl.Chart.ChartAreaColor = Brushes.Transparent;
            chartControl.Chart.RectBackground = Brushes.Transparent;

            chartGrid.Background = Brushes.Transparent;

            this.UpdateLayout();
        }

        #region Helpers

        /// <summary>
        /// Eventhandler that resets the contextmenu of the GeneralStatisticTable to default and
        /// hides the filtercontrol.
        /// </summary>
        /// <param name="sender">Event sender object that raises the event.</param>
        /// <param name="e">The event arguments.</param>
        private void GeneralStatisticTable_Loaded(object sender, RoutedEventArgs e)
        {
            // Overrrides the second parameter of the ContextmenuEnablingConditions()-function.
            (this.generalStatisticTable.Viewer as DataGridViewModel).HideFilterControl();

            // Deletes bounding boxes to the right and to the bottom of generalStatisticTable
            this.generalStatisticTable.dataGrid.EnableBoundingBoxes = false;
        }

        /// <summary>
        /// Eventhandler that resets the contextmenu of the FrequencyTable to default and
        /// hides the filtercontrol.
        /// </summary>
        /// <param name="sender">Event sender object that raises the event.</param>
        /// <param name="e">The event arguments.</param>
        private void FrequencyTable_Loaded(object sender, RoutedEventArgs e)
        {
            // Overrrides the second parameter of the ContextmenuEnablingConditions()-function.
            (this.frequencyTable.Viewer as DataGridViewModel).HideFilterControl();

            // Deletes bounding boxes to the right and to the bottom of frequencyTable
            this.frequencyTable.dataGrid.EnableBoundingBoxes = false;
        }

        /// <summary>
        /// Eventhandler that resets the contextmenu of the StatisticTable to default and
        /// hides the filtercontrol.
        /// </summary>
        /// <param name="sender">Event sender object that raises the event.</param>
        /// <param name="e">The event arguments.</param>
        private void StatisticTable_Loaded(object sender, RoutedEventArgs e)
        {
            // Overrrides the second parameter of the ContextmenuEnablingConditions()-function.
            (this.statisticTable.Viewer as DataGridViewModel).HideFilterControl();

            // Deletes bounding boxes to the right and to the bottom of statisticTable
            this.statisticTable.dataGrid.EnableBoundingBoxes = false;
        }

        /// <summary>
        /// Eventhandler that resets the contextmenu of the AdditionalTable to default and
        /// hides the filtercontrol.
        /// </summary>
        /// <param name="sender">Event sender object that raises the event.</param>
        /// <param name="e">The event arguments.</param>
        private void AdditionalTable_Loaded(object sender, RoutedEventArgs e)
        {
            // Overrrides the second parameter of the ContextmenuEnablingConditions()-function.
            (this.additionalTable.Viewer as DataGridViewModel).HideFilterControl();
            (this.additionalTable.Viewer as DataGridViewModel).EnableRowDeletion = true;
            (this.additionalTable.Viewer as DataGridViewModel).EnableColumnDeletion = false;

            // Deletes bounding boxes to the right and to the bottom of additionalTable
            this.additionalTable.dataGrid.EnableBoundingBoxes = false;
        }

        /// <summary>
        /// Collects all (GraphicElements) annotations in the GraphicsCollection.
        /// </summary>
        /// <returns>Filled collection with all annotations.</returns>
        private GraphicElementCollection GetAnnotationElements()
        {
            // Always returns a new collection; with no annotation layers it is empty.
            GraphicElementCollection annotations = new GraphicElementCollection();

            LayersViewModel overlay = this.InternalViewer.Overlay;
            GraphicLayerCollection overlayLayers = overlay.Layers.FindLayers(GraphicLayerUsage.Annotation.ToString());

            if (overlayLayers != null)
            {
                foreach (GraphicLayer gl in overlayLayers)
                {
                    // The elements of every annotation layer are copied into the one collection,
                    // so callers iterate a single flat list.
                    gl.Elements.CopyTo(annotations);
                }
            }

            return annotations;
        }

        /// <summary>
        /// Store last element states in dictionary.
        /// </summary>
        private void RecordLastState()
        {
            // Record visibility.
            lastElementsState.Clear();
            // The dictionary is cleared first, so it holds exactly the annotation shapes present
            // now, each with all five flags.
            GraphicElementCollection annotations = GetAnnotationElements();
            foreach (GraphicElement g in annotations)
            {
                 lastElementsState[g] = new GraphicElementState();
                    lastElementsState[g].Visibility = g.Visibility;
                    lastElementsState[g].IsMesurementVisible = g.IsMeasurementVisible;
                    lastElementsState[g].CanMeasureEnable = g.CanMeasureEnable;
                    lastElementsState[g].IsProtected = g.IsProtected;
                    lastElementsState[g].Use = g.Use;
            }

            // This flag lets ChangeShapesVisibility and CreateShapeOverlayCoordinates act, and
            // stops InternalActivateView from taking another snapshot until deactivation or unload.
            lastStateRecorded = true;
        }
        /// <summary>
        /// Store current element states in dictionary.
        /// </summary>
        private void RecordCurrentState()
        {
            // Cleared first, so shapes deleted since the last recording keep no entries.
            currentElementsState.Clear();

            GraphicElementCollection annotations = GetAnnotationElements();
            foreach (GraphicElement g in annotations)
            {
                currentElementsState[g] = new GraphicElementState();
                currentElementsState[g].CanMeasureEnable = g.CanMeasureEnable;
                currentElementsState[g].IsMesurementVisible = g.IsMeasurementVisible;
                currentElementsState[g].Visibility = g.Visibility;
                currentElementsState[g].IsProtected = g.IsProtected;
                currentElementsState[g].Use = g.Use;
            }

            // Stops later deactivations from recording again until the next activation or unload resets the flag.
            currentStateRecorded = true;
        }

        /// <summary>
        /// Restore elements state from dictionary.
        /// </summary>
        private void RestoreLastState()
        {
            // Iterates the recorded shapes, not the current overlay, so a shape present at
            // snapshot time is restored even if it has since left the annotation layers.
            foreach (GraphicElement g in lastElementsState.Keys)
            {
                g.CanMeasureEnable = lastElementsState[g].CanMeasureEnable;
                g.IsMeasurementVisible = lastElementsState[g].IsMesurementVisible;
                g.Visibility = lastElementsState[g].Visibility;
                g.IsProtected = lastElementsState[g].IsProtected;
                g.Use = lastElementsState[g].Use;
            }
        }
        /// <summary>
        /// Restore current elements state from dictionary.
        /// </summary>
        private void RestoreCurrentState()
        {
            // Iterates the current annotations: shapes with saved flags get them all back, while
            // shapes without an entry only lose measurement and keep their other flags.
            GraphicElementCollection annotations = GetAnnotationElements();
            foreach (GraphicElement g in annotations)
            {
                if (currentElementsState.ContainsKey(g))
                {
                    g.CanMeasureEnable = currentElementsState[g].CanMeasureEnable;
                    g.IsMeasurementVisible = currentElementsState[g].IsMesurementVisible;
                    g.Visibility = currentElementsState[g].Visibility;
                    g.IsProtected = currentElementsState[g].IsProtected;
                    g.Use = currentElementsState[g].Use;
                }
                else
                {
                    g.CanMeasureEnable = false;
                    g.IsMeasurementVisible = false;
                }
            }
        }
        #endregion // Helpers
    }
}
