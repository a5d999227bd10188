/*
 * Runs a measurement program on a separate view of the current image. The program's tools are
 * offered one after another as the category of the next shape to be drawn. The execution view is
 * built lazily: the View getter creates a container for the current image document and copies
 * clones of the main view's measurement shapes into a fixed "SequenceMeasurement" layer. After
 * that it listens to the overlay and to that layer's element collection. Each drawn shape advances
 * the current tool cyclically and each removed shape steps it back, unless the state is Pause or
 * Undefined. The table of drawn shapes and the overlay selection are mirrored both ways, with two
 * flags stopping each direction from re-triggering the other. Accept writes the drawn shapes back
 * into the main measurement layer before tearing down, while Cancel discards them.
 */
using Zenlelio.Micro.Document;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Data;
using Zenlelio.Micro.Analyzing.InteractiveMeasurement;
using Zenlelio.Micro.Application;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Data.Views;
using Zenlelio.Micro.Graphics;
using CyriTix.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.UI.Configuration;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.ViewModels;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;

namespace Zenlelio.Micro.Analyzing.ViewModels
{
    [DataContextEntry("InteractiveMeasureProgramExecutionViewModel")]
    public class InteractiveMeasureProgramExecutionViewModel : ExtendedViewModelBase, ICollectionChangedHandler
    {
        /// <summary>
        /// Key of the fixed layer the program draws into. The same string is passed to the table
        /// creator as the layer usage.
        /// </summary>
        private const string ActiveLayerUsage = "SequenceMeasurement";
        private DocumentContainer documentContainer;
        private ImageViewModel view;
        private TableDocument tableDocument;
        private MeasurementsDocumentCreator measurementsDocumentCreator;
        private WeakCollectionChangedEventListener collectionListener;
        private ExecutionState state;
        private DataGridViewModel dataGridViewModel;
        private int visibleTableRowIndex;
        /// <summary>
        /// Measurement layer of the main image view, captured in InitializeView. Accept replaces
        /// its elements with the drawn shapes, and Uninitialize makes it active again.
        /// </summary>
        private GraphicLayer cachedLayer;
        /// <summary>
        /// Re-entrancy guards for the two-way selection sync. While one direction is copying a
        /// selection, the other direction's method returns at once, so programmatic grid or overlay
        /// changes don't bounce back.
        /// </summary>
        private bool rowSelectionStarted;
        private bool elementSelectionStarted;
        private bool isOptionsControlCollapsed;

        #region Constructor

        public InteractiveMeasureProgramExecutionViewModel()
        {
        }

        #endregion Constructor

        #region Public properties

        public DocumentContainer DocumentContainer
        {
            get
            {
                // May stay null when the current document is neither "Image" nor "LiveImage". In
                // that case every later access tries to build the container again.
                if (documentContainer == null)
                {
                    InitializeDocumentContainer();
                }
                return documentContainer;
            }
            private set
            {
                documentContainer = value;
                OnPropertyChanged(nameof(DocumentContainer));
            }
        }

        public ImageViewModel View
        {
            get
            {
                // Resolves and initializes the view once. If no ImageViewModel is found,
                // InitializeView does nothing and the next access tries again. The first
                // successful access therefore copies elements and registers listeners as a side
                // effect.
                if (view == null)
                {
                    view = GetCurrentImageViewFromDocumentContainer();
                    InitializeView(view);
                }
                return view;
            }
        }

        public DataGridViewModel DataGridViewModel
        {
            get
            {
                // The instance created here is not subscribed. OnDataGridViewModelPropertyChanged
                // is attached only to grid models assigned through the setter, which also detaches
                // it from the one being replaced.
                if (dataGridViewModel == null)
                {
                    dataGridViewModel = new DataGridViewModel();
                }
                return dataGridViewModel;
            }
            set
            {
                if (dataGridViewModel != value)
                {
                    if (dataGridViewModel != null)
                    {
                        dataGridViewModel.PropertyChanged -= OnDataGridViewModelPropertyChanged;
                    }
                    dataGridViewModel = value;
                    if (dataGridViewModel != null)
                    {
                        dataGridViewModel.PropertyChanged += OnDataGridViewModelPropertyChanged;
                    }
                    OnPropertyChanged(nameof(DataGridViewModel));
                }
            }
        }

        public int VisibleTableRowIndex
        {
            get
            {
                return visibleTableRowIndex;
            }
            set
            {
                if (visibleTableRowIndex != value)
                {
                    visibleTableRowIndex = value;
                    OnPropertyChanged(nameof(VisibleTableRowIndex));
                }
            }
        }

        public ObservableCollection<GraphicElementInfo> MeasureTools
        {
            get
            {
                // The order of this collection is the order in which tools are offered.
                return FeatureSelectionManager.Instance.ActiveMeasureProgram.MeasureTools;
            }
        }

        public GraphicElementInfo CurrentTool
        {
            get
            {
                // The current tool is the current item of the default CollectionView over
                // MeasureTools, so anything bound to that collection sees the same position. It is
                // null if the default view is not a CollectionView.
                CollectionView cv = CollectionViewSource.GetDefaultView(MeasureTools) as CollectionView;
                if (cv != null)
                {
                    return cv.CurrentItem as GraphicElementInfo;
                }
                return null;
            }
            set
            {
                // Returns early when the tool is unchanged (both null, or Equals).
                // OnCurrentToolChanged and the change notification therefore run only on a real
                // change.
                GraphicElementInfo currentTool = CurrentTool;
                if (currentTool == null && value == null)
                {
                    return;
                }
                if (currentTool != null && currentTool.Equals(value))
                {
                    return;
                }

                CollectionView cv = CollectionViewSource.GetDefaultView(MeasureTools) as CollectionView;
                if (cv != null)
                {
                    cv.MoveCurrentTo(value);
                }
                OnCurrentToolChanged();

                OnPropertyChanged(nameof(CurrentTool));
            }
        }

        public bool CanStartInteractiveMeasureProgram
        {
            get
            {
                // Re-resolves the view through the DocumentContainer getter, so reading this can
                // create the container.
                return GetCurrentImageViewFromDocumentContainer() != null && MeasureTools != null && MeasureTools.Count > 0;
            }
        }

        public bool CanPauseInteractiveMeasureProgram
        {
            get
            {
                // Pause, Continue and Stop share one condition: a tool is current and starting is
                // possible. None of them look at the execution state.
                return CurrentTool != null && CanStartInteractiveMeasureProgram;
            }
        }

        public bool CanContinueInteractiveMeasureProgram
        {
            get
            {
                return CurrentTool != null && CanStartInteractiveMeasureProgram;
            }
        }

        public bool CanStopInteractiveMeasureProgram
        {
            get
            {
                return CurrentTool != null && CanStartInteractiveMeasureProgram;
            }
        }

        public TableDocument TableDocument
        {
            get
            {
                if (tableDocument == null)
                {
                    // The creator is subscribed so that every document it publishes later replaces
                    // this property. The view is passed as Image2dViewModel, which is null for
                    // other view types.
                    measurementsDocumentCreator = new MeasurementsListCreator();
                    measurementsDocumentCreator.PropertyChanged += OnMeasurementsDocumentCreatorPropertyChanged;
                    tableDocument = measurementsDocumentCreator.CreateMeasurementsDocument(View as Image2dViewModel, ActiveLayerUsage,
                        DataOrigin.CurrentView, true);
                }
                return tableDocument;
            }
            set
            {
                if (tableDocument != value)
                {
                    tableDocument = value;
                    OnPropertyChanged(nameof(TableDocument));
                }
            }
        }

        public bool IsOptionsControlCollapsed
        {
            get
            {
                return isOptionsControlCollapsed;
            }
            set
            {
                // No change notification is raised for this flag.
                isOptionsControlCollapsed = value;
            }
        }

        #endregion Public properties

        #region Public methods

        public void InitializeDocumentContainer()
        {
            // Clears the backing fields without notification so that the setter below raises a
            // single change for the new container.
            documentContainer = null;
            view = null;

            if (DocumentContainerArea.Instance.CurrentDocument.DocumentType == "Image" ||
                DocumentContainerArea.Instance.CurrentDocument.DocumentType == "LiveImage")
            {
                UIDocumentWindowTemplate documentTemplate = ConfigurationManager.Instance.UIConfiguration.DocumentWindowTemplates["InteractiveMeasureProgramExecution"];

                DocumentContainer = new DocumentContainer(DocumentContainerArea.Instance.CurrentDocument, documentTemplate);

                // The main container's current viewer loses focus here. Uninitialize sets it back.
                if (Application.DocumentContainerArea.Instance.CurrentDocumentContainer.ViewInfos.CurrentItem.Viewer is ViewerBase viewerModel)
                {
                    viewerModel.IsFocused = false;
                }
            }
        }

        public void Accept()
        {
            // Clearing the category first stops further drawing with a program tool while teardown
            // runs.
            View.Overlay.NextNewShapeCategory = null;

            // Listeners go before any element moves. Otherwise the clearing in Uninitialize would
            // reach OnElementsCollectionChanged as removals and step the tool back.
            UnregisterPropertyChangedEvents();

            if (cachedLayer != null)
            {
                if (Application.DocumentContainerArea.Instance.CurrentDocumentContainer.ViewInfos.CurrentItem.Viewer is ImageViewModel imageViewModel)
                {
                    // Clears the main selection, removes the cached layer's old elements, marks
                    // every drawn shape as showing its measurement, and restores the drawn shapes
                    // into the cached layer.
                    imageViewModel.Overlay.SelectedElements = new GraphicElementCollection();
                    imageViewModel.Overlay.RemoveElements(cachedLayer, cachedLayer.Elements);
                    if (View.Overlay.ActiveLayer.Elements != null)
                    {
                        foreach (GraphicElement element in View.Overlay.ActiveLayer.Elements)
                        {
                            element.IsMeasurementVisible = true;
                        }
                    }
                    imageViewModel.Overlay.RestoreElements(cachedLayer, View.Overlay.ActiveLayer.Elements);
                }
            }

            Uninitialize();
        }

        /// <summary>
        /// Leaves the cached layer untouched. The drawn clones are thrown away when Uninitialize
        /// clears the layers.
        /// </summary>
        public void Cancel()
        {
            View.Overlay.NextNewShapeCategory = null;
            UnregisterPropertyChangedEvents();

            Uninitialize();
        }

        public void StartInteractiveMeasureProgram()
        {
            if (View != null && MeasureTools != null && MeasureTools.Count > 0)
            {
                CurrentTool = MeasureTools[0];
                state = ExecutionState.Start;
                View.Overlay.NextNewShapeCategory = CurrentTool.Name;
            }
        }

        /// <summary>
        /// With state Pause, OnElementsCollectionChanged and OnCurrentToolChanged ignore everything
        /// until Continue.
        /// </summary>
        public void PauseInteractiveMeasureProgram()
        {
            if (View != null)
            {
                state = ExecutionState.Pause;
                View.Overlay.NextNewShapeCategory = string.Empty;
            }
        }

        /// <summary>
        /// Resumes with the tool that was current at Pause; it does not restart from the first
        /// tool.
        /// </summary>
        public void ContinueInteractiveMeasureProgram()
        {
            if (View != null && CurrentTool != null)
            {
                state = ExecutionState.Continue;
                View.Overlay.NextNewShapeCategory = CurrentTool.Name;
            }
        }

        /// <summary>
        /// Unlike Pause, the Stop state still lets OnElementsCollectionChanged process additions
        /// and removals.
        /// </summary>
        public void StopInteractiveMeasureProgram()
        {
            if (View != null)
            {
                state = ExecutionState.Stop;
                View.Overlay.NextNewShapeCategory = string.Empty;
            }
        }

        #endregion Public methods

        #region ICollectionChangedHandler members

        /// <summary>
        /// Only GraphicElementCollection senders, such as the active layer's elements, are
        /// forwarded.
        /// </summary>
        void ICollectionChangedHandler.OnObservedObjectCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (sender is GraphicElementCollection)
            {
                OnElementsCollectionChanged(sender, e);
            }
        }

        #endregion ICollectionChangedHandler members

        #region Private methods

        /// <summary>
        /// Only LayersViewModel senders are handled; the overlay is registered in
        /// RegisterPropertyChangedEvents.
        /// </summary>
        protected override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is LayersViewModel)
            {
                OnOverlayPropertyChanged(sender, e);
            }
        }

        private void OnDataGridViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Copies the row selection to the overlay, then scrolls to the first wholly selected
            // row. For example, rows {4, 7} set VisibleTableRowIndex to 4. An empty selection
            // leaves the index unchanged.
            if (e.PropertyName == "SelectedItems")
            {
                SelectElementsFromDataTableRowsSelection(sender as DataGridViewModel);

                List<int> rows = DataGridViewModel.WholeRowsSelected();
                if (rows != null && rows.Count > 0)
                {
                    VisibleTableRowIndex = rows[0];
                }
            }
        }

        private void OnMeasurementsDocumentCreatorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When the creator publishes a new table, it becomes TableDocument and the current
            // shape selection is applied to its rows.
            if (sender is MeasurementsDocumentCreator measurementsDocumentCreator && e.PropertyName == nameof(measurementsDocumentCreator.MeasurementsDocument))
            {
                TableDocument = measurementsDocumentCreator.MeasurementsDocument;

                SelectDataTableRowsFromElementsSelection();
            }
        }

        private void OnOverlayPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            LayersViewModel layers = sender as LayersViewModel;
            // A finished drawing advances the tool. A change of selected shapes is mirrored into
            // the table.
            if (e.PropertyName == nameof(layers.NewGraphicElementDrawn) && layers.NewGraphicElementDrawn)
            {
                if (state != ExecutionState.Pause && state != ExecutionState.Undefined)
                {
                    SetCurrentToolToNext();
                }
            }
            else if (e.PropertyName == nameof(layers.SelectedElements))
            {
                SelectDataTableRowsFromElementsSelection();
            }
        }

        /// <summary>
        /// Uses the view field directly, so this needs an initialized view. That holds because
        /// listening starts only in InitializeView.
        /// </summary>
        private void OnElementsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (state == ExecutionState.Pause || state == ExecutionState.Undefined)
            {
                return;
            }

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        // Only single-item additions are handled. Multi-item adds, and Reset, Move
                        // and Replace actions, change nothing.
                        if (e.NewItems == null || e.NewItems.Count > 1)
                        {
                            return;
                        }

                        // The last new item is the only one here. It gets the current tool's
                        // feature info only if its category equals the tool name and the overlay
                        // has not yet reported the drawing as finished.
                        if (CurrentTool != null && !view.Overlay.NewGraphicElementDrawn)
                        {
                            GraphicElement element = e.NewItems[e.NewItems.Count - 1] as GraphicElement;
                            if (element != null && CurrentTool.Name == element.Category)
                            {
                                element.Metadata.ElementInfo = FeatureSelectionManager.Instance.GetElementFeautreInfo(CurrentTool);
                            }
                        }

                        if (view.Overlay.NewGraphicElementDrawn)
                        {
                            SetCurrentToolToNext();
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    {
                        // A single removal steps back one tool, so deleting the last shape offers
                        // its tool again.
                        if (e.OldItems == null || e.OldItems.Count > 1)
                        {
                            return;
                        }

                        SetCurrentToolToPrevious();
                    }
                    break;

                default:
                    break;
            }
        }

        private void OnCurrentToolChanged()
        {
            // Assumes CurrentTool is not null. The category is set only while the program runs,
            // not in Pause or Undefined.
            if (View != null && state != ExecutionState.Pause && state != ExecutionState.Undefined)
            {
                View.Overlay.NextNewShapeCategory = CurrentTool.Name;
            }
        }

        private ImageViewModel GetCurrentImageViewFromDocumentContainer()
        {
            ImageViewModel currentView = null;

            // Returns null if the container, its view infos, the current item, or an
            // ImageViewModel viewer is missing.
            if (DocumentContainer != null && DocumentContainer.ViewInfos != null && DocumentContainer.ViewInfos.CurrentItem != null)
            {
                currentView = DocumentContainer.ViewInfos.CurrentItem.Viewer as ImageViewModel;
            }

            return currentView;
        }

        private void SetCurrentToolToNext()
        {
            if (CurrentTool != null && MeasureTools != null && MeasureTools.Count > 0)
            {
                int currentToolIndex = MeasureTools.IndexOf(CurrentTool);

                // With a single tool, assigning it again would return early in the CurrentTool
                // setter, so the category is re-applied directly.
                if (currentToolIndex == 0 && MeasureTools.Count == 1)
                {
                    OnCurrentToolChanged();
                    return;
                }

                // Index i moves to (i+1) mod n. With 3 tools, index 2 gives 3 % 3 = 0 and wraps to
                // the first tool. A tool not in the list (IndexOf gives -1) leaves things
                // unchanged.
                if (currentToolIndex >= 0 && currentToolIndex < MeasureTools.Count)
                {
                    CurrentTool = MeasureTools[++currentToolIndex % MeasureTools.Count];
                }
            }
        }

        private void SetCurrentToolToPrevious()
        {
            if (CurrentTool != null && MeasureTools != null && MeasureTools.Count > 0)
            {
                // Index 0 wraps to the last tool. With 3 tools, 0 − 1 = −1, and −1 + 3 = 2. With
                // one tool the same tool is chosen, so the setter returns early.
                int index = MeasureTools.IndexOf(CurrentTool) - 1;
                index = index >= 0 ? index : index + MeasureTools.Count;

                if (index >= 0 && index < MeasureTools.Count)
                {
                    CurrentTool = MeasureTools[index];
                }
            }
        }

        private void InitializeView(ImageViewModel imageView)
        {
            if (imageView != null)
            {
                // Add active layer
                GraphicLayer activeLayer = imageView.Overlay.FixedLayers.EnsureLayer(ActiveLayerUsage);

                // Fixed layers become the source, and automatic layer choice is turned off so the
                // SequenceMeasurement layer stays the active drawing target.
                imageView.Overlay.LayersSource = GraphicLayersSource.FixedLayer;
                imageView.Overlay.IsActiveLayerAutomaticSet = false;
                activeLayer.Active = true;
                imageView.Overlay.ActiveLayer = activeLayer;

                // Cache measurement layer to restore it after the measurement is done
                if (Application.DocumentContainerArea.Instance.CurrentDocumentContainer.ViewInfos.CurrentItem.Viewer is ImageViewModel currentView)
                {
                    cachedLayer = currentView.Overlay.Layers.EnsureLayer(GraphicLayerUsage.Measurement);
                }

                if (cachedLayer != null)
                {
                    // The original measurement layer is taken out of the execution view. Its
                    // shapes appear there only as clones in the active layer, and the originals
                    // stay unchanged until Accept.
                    if (imageView.Overlay.Layers.Contains(cachedLayer))
                    {
                        imageView.Overlay.Layers.Remove(cachedLayer);
                    }

                    // Update measurements before adding them
                    foreach (GraphicElement element in cachedLayer.Elements)
                    {
                        // Each clone receives the original's current measurements. This runs
                        // before the listeners are registered, so these additions neither advance
                        // tools nor get tagged.
                        GraphicElement tempElement = element.Clone();
                        FeatureMeasurer.SetMeasurements(tempElement, FeatureMeasurer.GetMeasurements(element));
                        activeLayer.Elements.Add(tempElement);
                    }
                }

                RegisterPropertyChangedEvents();
            }
        }

        /// <summary>
        /// Drops view, container, table and creator, so the next View access rebuilds from the
        /// then-current document. cachedLayer is not reset here.
        /// </summary>
        private void Uninitialize()
        {
            ClearLayers();
            view.Overlay.IsActiveLayerAutomaticSet = true;

            if (Application.DocumentContainerArea.Instance.CurrentDocumentContainer.ViewInfos.CurrentItem.Viewer is ViewerBase viewerModel)
            {
                viewerModel.IsFocused = true;

                if (viewerModel is ImageViewModel imageViewModel && cachedLayer != null)
                {
                    cachedLayer.Active = true;
                    imageViewModel.Overlay.ActiveLayer = cachedLayer;
                }
            }

            view = null;
            documentContainer = null;
            tableDocument = null;
            measurementsDocumentCreator = null;
        }

        private void ClearLayers()
        {
            if (view != null && view.Overlay != null)
            {
                if (view.Overlay.ActiveLayer != null)
                {
                    // The active layer is emptied and removed before all remaining layers are
                    // cleared.
                    view.Overlay.ActiveLayer.Elements.Clear();
                    view.Overlay.Layers.Remove(view.Overlay.ActiveLayer);
                }

                view.Overlay.Layers.Clear();
            }
        }

        private void RegisterPropertyChangedEvents()
        {
            // Overlay property changes go through the base listener to
            // OnObservedObjectPropertyChanged. Element collection changes go through the local
            // overload to the ICollectionChangedHandler method. Both require
            // View.Overlay.ActiveLayer to be set.
            base.StartListening(view.Overlay);
            StartListening(view.Overlay.ActiveLayer.Elements);
        }

        private void UnregisterPropertyChangedEvents()
        {
            base.StopListening(view.Overlay);
            StopListening(view.Overlay.ActiveLayer.Elements);
        }

        private void StartListening(INotifyCollectionChanged source)
        {
            if (source != null)
            {
                // A single listener object is created on first use and reused for every
                // collection. Null sources are ignored.
                if (collectionListener == null)
                {
                    collectionListener = new WeakCollectionChangedEventListener(this);
                }

                collectionListener.StartListening(source);
            }
        }

        private void StopListening(INotifyCollectionChanged source)
        {
            if (source != null && collectionListener != null)
            {
                collectionListener.StopListening(source);
            }
        }

        private void SelectElementsFromDataTableRowsSelection(DataGridViewModel dataGridViewModel)
        {
            // Also returns while the other direction is in progress, which breaks the
            // grid-to-overlay-to-grid loop. measurementsDocumentCreator must already exist,
            // meaning TableDocument must have been read.
            if (dataGridViewModel == null || rowSelectionStarted || elementSelectionStarted)
            {
                return;
            }

            rowSelectionStarted = true;

            View.Overlay.Layers.EnsureLayer(GraphicLayerUsage.Measurement);
            GraphicElementCollection selectedElements = new GraphicElementCollection();
            List<int> selectedRows = dataGridViewModel.WholeRowsSelected();
            // The creator maps whole selected row indices to their shapes, and the result replaces
            // the overlay selection.
            measurementsDocumentCreator.GetSelectedElementsFromTableRowSelection(selectedRows, selectedElements);
            View.Overlay.SelectedElements = selectedElements;

            rowSelectionStarted = false;
        }

        private void SelectDataTableRowsFromElementsSelection()
        {
            // Does nothing before the table has been created, or while either sync direction is
            // active.
            if (rowSelectionStarted || elementSelectionStarted || measurementsDocumentCreator == null)
            {
                return;
            }

            elementSelectionStarted = true;

            if (DataGridViewModel != null)
            {
                // Rows are deselected first, so shapes that are no longer selected drop out of the
                // grid selection.
                DataGridViewModel.DeselectAll();
                List<int> selectedRows = new List<int>();
                measurementsDocumentCreator.GetTableRowIndexFromSelectedElements(View.Overlay.SelectedElements, selectedRows);
                DataGridViewModel.SelectRows(-1, selectedRows, null);
            }

            elementSelectionStarted = false;
        }

        #endregion Private methods
    }
}
