/*
 * Builds a measurement table from the shapes on the layers of an image view whose usage matches
 * MeasureLayerUsage, and keeps it in step with that view. One shared weak property listener and
 * one shared collection listener observe the view, its overlay, the subset overlay, each matching
 * layer's element collection and every element in it, and the two handler interfaces send each
 * event to a handler by sender type. Some handlers start a rebuild at once. Bursts of element
 * changes are first batched behind one-shot 10 ms dispatcher timers. Every rebuild stores its
 * Parameters, cancels any busy worker and starts a new BackgroundWorkerWithProgress that calls
 * MeasureItemsCreator.CreateMeasureItems; the completed collection is swapped into the item field
 * under updateLock and UpdateMeasurementsDocument is called. A view, layer usage and origin must
 * first be set through CreateMeasurementsDocument or CreateMeasurementsDocumentAsync.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Threading;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.ViewModels;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.Analyzing.ViewModels
{
    /// <summary>
    /// Abstract base whose table hooks do nothing by default: UpdateMeasurementsDocument(bool) is
    /// empty, GetMeasureItemFromTableRowIndex returns null and GetTableRowIndexFromMeasureItem adds
    /// no rows, so a subclass must override them before the table fills or selections map.
    /// </summary>
    public abstract class MeasurementsDocumentCreator : IPropertyChangedHandler, ICollectionChangedHandler, INotifyPropertyChanged, IDisposable
    {
        #region Constructors

        /// <summary>
        /// Does nothing; all starting state comes from the field initializers, such as the layer
        /// usage defaulting to the Measurement usage name.
        /// </summary>
        protected MeasurementsDocumentCreator( )
        {
        }

        #endregion // Constructors

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion // INotifyPropertyChanged implementation

        #region Public properties

        /// <summary>
        /// Raises PropertyChanged only when a different instance is assigned; assigning the
        /// instance already held raises nothing.
        /// </summary>
        public TableDocument MeasurementsDocument
        {
            get
            {
                return this.measurementsDocument;
            }
            set
            {
                if (this.measurementsDocument != value)
                {
                    this.measurementsDocument = value;
                    OnPropertyChanged("MeasurementsDocument");
                }
            }
        }

        /// <summary>
        /// A new value clears the current rows and starts a background rebuild for that origin, and
        /// assigning the current value does nothing. Inititalize writes the field directly, so
        /// setting the origin there starts no rebuild.
        /// </summary>
        public DataOrigin DataOrigin
        {
            get
            {
                return this.dataOrigin;
            }
            set
            {
                if (this.dataOrigin != value)
                {
                    this.dataOrigin = value;
                    OnDataOriginChanged(value);
                }
            }
        }

        /// <summary>
        /// The getter never returns null: a null field, left by the setter or by a worker result
        /// that was not a collection, is replaced with an empty collection on the next read.
        /// </summary>
        public MeasureItemCollection MeasureItems 
        { 
           get 
           {
                if (this.measureItems == null)
                {
                    this.measureItems = new MeasureItemCollection();
                }
                return this.measureItems;
           }
           set
           {
               this.measureItems = value;
           }
        }
        #endregion // Public properties

        #region Protected properties

        /// <summary>
        /// The view is held only through a WeakReference, so the getter returns null when no view
        /// was ever set or the view has been collected. The setter detaches listeners from the old
        /// view before attaching them to the new one, so events from the old view stop arriving.
        /// </summary>
        protected ImageViewModel View
        {
            get
            {
                if (this.viewReference == null)
                {
                    return null;
                }
                return this.viewReference.Target as ImageViewModel;
            }
            set
            {
                if (View != value)
                {
                    UnregisterPropertyChangedEvents(View);
                    this.viewReference = new WeakReference(value);
                    RegisterPropertyChangedEvents(value);
                }
            }
        }

        /// <summary>
        /// Passed to FindLayers to choose which overlay layers are observed and measured.
        /// </summary>
        protected string MeasureLayerUsage
        {
            get
            {
                return this.measureLayerUsage;
            }
            set
            {
                this.measureLayerUsage = value;
            }
        }

        /// <summary>
        /// Holds the progress name, origin and enforce flag of the latest async rebuild request, in
        /// that order; a later request overwrites it.
        /// </summary>
        protected Tuple<string, DataOrigin, bool> Parameters { get; set; }

        #endregion // Protected properties

        #region Public methods

        /// <summary>
        /// Uses no subset bounds, all views and no worker, so the build runs synchronously on the
        /// calling thread.
        /// </summary>
        public TableDocument CreateMeasurementsDocument(GraphicElementCollection elements, ImageDocument imageDocument)
        {
            return CreateMeasurementsDocument(elements, imageDocument, null, DataOrigin.AllViews, null);
        }
        /// <summary>
        /// Builds items straight from the given elements without touching View or any listener,
        /// then returns whatever MeasurementsDocument holds after the update hook has run.
        /// </summary>
        public TableDocument CreateMeasurementsDocument(GraphicElementCollection elements, ImageDocument imageDocument, SubsetBounds currentSubsetBounds, DataOrigin dataOrigin, BackgroundWorker worker)
        {
            MeasureItems = MeasureItemsCreator.CreateMeasureItems(elements, imageDocument, currentSubsetBounds, dataOrigin, worker);
            this.UpdateMeasurementsDocument();

            return MeasurementsDocument;
        }
        /// <summary>
        /// A null view returns null and changes no state. Otherwise the build runs synchronously,
        /// and updatable decides whether listeners are attached for later automatic refreshes.
        /// </summary>
        public TableDocument CreateMeasurementsDocument(ImageViewModel view, string graphicLayerUsage, DataOrigin dataOrigin, bool updatable, BackgroundWorker worker)
        {
            if (view != null)
            {
                Inititalize(view, graphicLayerUsage, dataOrigin, updatable);
                return this.CreateMeasurementsDocumentCore(worker);
            }

            return null;
        }
        public TableDocument CreateMeasurementsDocument(ImageViewModel view, string graphicLayerUsage, DataOrigin dataOrigin, bool updatable)
        {
            return CreateMeasurementsDocument(view, graphicLayerUsage, dataOrigin, updatable, null);
        }

        /// <summary>
        /// Returns at once; the table is refreshed only when the background worker completes. A
        /// null view does nothing.
        /// </summary>
        public void CreateMeasurementsDocumentAsync(ImageViewModel view, string graphicLayerUsage, DataOrigin dataOrigin, bool updatable)
        {
            if (view != null)
            {
                Inititalize(view, graphicLayerUsage, dataOrigin, updatable);
                CreateMeasurementsDocumentAsync("CreateMeasurementsDocment", dataOrigin, false);
            }
        }
        /// <summary>
        /// Detaches the overlay and its matching layers and elements, then cancels a busy worker.
        /// The view and the subset overlay are detached through
        /// UnregisterPropertyChangedEvents(ImageViewModel).
        /// </summary>
        public void Uninitialize(LayersViewModel overlay)
        {
            UnregisterPropertyChangedEvents(overlay);
            CancelBackgroundWorker();
        }

        /// <summary>
        /// Each shape is first matched to the measure item shown in the current view, then the
        /// subclass hook appends that item's row indices. A shape with no match passes a null item
        /// to the hook. Null arguments return without change.
        /// </summary>
        public void GetTableRowIndexFromSelectedElements(GraphicElementCollection selectedElements, IList<int> rowIds)
        {
            if (selectedElements == null || rowIds == null)
            {
                return;
            }

            foreach (var element in selectedElements)
            {
                var item = GetMeasureItemFromSelectedElementInCurrentView(element);
                GetTableRowIndexFromMeasureItem(item, rowIds);
            }
        }

        /// <summary>
        /// The subclass resolves each row to an item. When exactly one row is selected, the view
        /// moves to the item's first slice or time point according to DataOrigin; for example, with
        /// AllZstacks and StartZ 4, Z becomes 4 and T stays as it is. Then every element with the
        /// item's ClassId is added to selectedElements.
        /// </summary>
        public void GetSelectedElementsFromTableRowSelection(List<int> selectedTableRows, GraphicElementCollection selectedElements)
        {
            if (selectedTableRows == null || selectedTableRows.Count == 0 || selectedElements == null)
            {
                return;
            }

            foreach (var selectedRow in selectedTableRows)
            {
                MeasureItem measureItem = GetMeasureItemFromTableRowIndex(selectedRow);
                if (measureItem != null)
                {
                    // Only a single selection moves the view, since several selected rows can lie
                    // on different slices or time points.
                    if (selectedTableRows.Count == 1)
                    {
                        SubsetBounds itemBounds = measureItem.SubsetBounds;
                        switch (DataOrigin)
                        {
                            case DataOrigin.CurrentView:
                                break;
                            case DataOrigin.AllZstacks:
                                View.ViewAspect.Z = itemBounds.StartZ;
                                break;
                            case DataOrigin.AllTime:
                                View.ViewAspect.T = itemBounds.StartT;
                                break;                            
                            case DataOrigin.AllViews:
                                View.ViewAspect.Z = itemBounds.StartZ;
                                View.ViewAspect.T = itemBounds.StartT;
                                break;
                            default:
                                break;
                        }
                    }


                    // Searches every overlay layer, not only the layers matching
                    // MeasureLayerUsage.
                    foreach (var layer in View.Overlay.Layers)
                    {
                        var itemElements = layer.Elements.FindElements(measureItem.ClassId);
                        if (itemElements != null)
                        {
                            foreach (var currentElement in itemElements)
                            {
                                selectedElements.Add(currentElement);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Attaches to the view for Scaling, to the overlay for Layers and LayersSource, to the
        /// subset overlay for OverlayOperationDimension, and to each matching layer's element
        /// collection and elements. The overlay parts are skipped when the view has no overlay.
        /// </summary>
        public void RegisterPropertyChangedEvents(ImageViewModel view)
        {
            if (view != null)
            {
                StartListening(view);
                if (view.Overlay != null)
                {
                    StartListening(view.Overlay);
                    StartListening(view.Overlay.SubsetOverlayViewModel);
                    RegisterPropertyChangedEvents(GetMeasureLayersFrom(view.Overlay));
                }
            }
        }

        /// <summary>
        /// Mirror of RegisterPropertyChangedEvents(ImageViewModel): it detaches the same sources,
        /// again skipping the overlay parts when there is none.
        /// </summary>
        public void UnregisterPropertyChangedEvents(ImageViewModel view)
        {
            if (view != null)
            {
                StopListening(view);
                if (view.Overlay != null)
                {
                    StopListening(view.Overlay);
                    StopListening(view.Overlay.SubsetOverlayViewModel); 
                    UnregisterPropertyChangedEvents(GetMeasureLayersFrom(view.Overlay));
                }
            }
        }

        /// <summary>
        /// Releases only the current worker. Uninitialize is the call that detaches listeners and
        /// cancels running work.
        /// </summary>
        public void Dispose()
        {
            if (backgroundWorkerWithProgress != null)
            {
                backgroundWorkerWithProgress.Dispose();
            }
        }

        /// <summary>
        /// Public refresh entry; it always passes createNew false, while the incremental add and
        /// remove paths pass true.
        /// </summary>
        public virtual void UpdateMeasurementsDocument( )
        {
            UpdateMeasurementsDocument(false);
        }

        #endregion // Public methods

        #region IPropertyChangedHandler implementation

        /// <summary>
        /// Single callback for the shared property listener; senders of any other type are ignored.
        /// </summary>
        void IPropertyChangedHandler.OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is ImageViewModel)
            {
                OnViewPropertyChanged(sender, e);
            }
            else if (sender is LayersViewModel)
            {
                OnOverlayPropertyChanged(sender, e);
            }
            else if (sender is SubsetOverlayViewModel)
            {
                OnSubsetOverlayPropertyChanged(sender, e);
            }
            else if (sender is GraphicElement)
            {
                OnElementPropertyChanged(sender, e);
            }
        }

        #endregion // IPropertyChangedHandler implementation

        #region ICollectionChangedHandler implementation

        /// <summary>
        /// Only element collections are observed for collection changes, so every other sender is
        /// ignored.
        /// </summary>
        void ICollectionChangedHandler.OnObservedObjectCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (sender is GraphicElementCollection)
            {
                OnElementsCollectionChanged(sender, e);
            }
        }

        #endregion // ICollectionChangedHandler implementation

        #region Protected static methods

        /// <summary>
        /// True as soon as one item has valid time bounds; for example, three items of which only
        /// the third has ValidT gives true. A null or empty list gives false.
        /// </summary>
        protected static bool IsTimeLapse(IList<MeasureItem> measureItems)
        {
            if (measureItems == null || measureItems.Count < 1)
            {
                return false;
            }

            foreach (MeasureItem item in measureItems)
            {
                if (item.SubsetBounds.ValidT)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same scan as IsTimeLapse, but over the z bounds; a null or empty list gives false.
        /// </summary>
        protected static bool IsZStack(IList<MeasureItem> measureItems)
        {
            if (measureItems == null || measureItems.Count < 1)
            {
                return false;
            }

            foreach( MeasureItem item in measureItems)
            {
                if (item.SubsetBounds.ValidZ)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds a column only when its name is new, so calling twice with the same name leaves one
        /// column. The unit is written to the TableConfigView column of the same name, which must
        /// exist once the column is added. A null document does nothing.
        /// </summary>
        protected static void AddTableColumn(TableDocument tableDocument, string columnName, string columnCaption, Type columnDataType, string columnUnit)
        {
            if (tableDocument != null && !tableDocument.Columns.Contains(columnName))
            {
                var column = tableDocument.Columns.Add(columnName);
                column.Caption = columnCaption;
                column.ColumnName = columnName;
                column.DataType = columnDataType;
                tableDocument.TableConfigView.Columns[columnName].ColumnUnit = columnUnit;
            }
        }

        #endregion // Protected static methods

        #region Protected methods

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        /// <summary>
        /// Reads View, DataOrigin and MeasureLayerUsage, so Inititalize must run first. The worker
        /// may be null, in which case the build reports no progress through it.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0")]
        protected virtual TableDocument CreateMeasurementsDocumentCore(BackgroundWorker worker)
        {
            MeasureItems = MeasureItemsCreator.CreateMeasureItems(View, DataOrigin, this.MeasureLayerUsage, worker);
            this.UpdateMeasurementsDocument();

            return MeasurementsDocument;
        }

        /// <summary>
        /// Builds with no worker.
        /// </summary>
        protected virtual TableDocument CreateMeasurementsDocumentCore()
        {
            return CreateMeasurementsDocumentCore(null);
        }

        /// <summary>
        /// Update hook for subclasses. The base does nothing, so the table stays as it is unless
        /// this is overridden.
        /// </summary>
        protected virtual void UpdateMeasurementsDocument(bool createNew)
        {
        }

        /// <summary>
        /// Per-element hook; the base version updates nothing and returns false.
        /// </summary>
        protected virtual bool UpdateMeasurementsDocument(GraphicElement element)
        {
            return false;
        }

        /// <summary>
        /// Compares each row's "Name" column with the element's Name followed by its Id; for
        /// example, Name "Line" and Id 3 match the cell "Line3". Every matching row index is
        /// appended, so several rows can match. MeasurementsDocument must already be set when both
        /// arguments are non-null.
        /// </summary>
        protected virtual void GetTableRowIndexFromMeasureElement(GraphicElement measureElement, List<int> tableRowIds)
        {
            // find row index of table based on element ID
            if (measureElement != null && tableRowIds != null)
            {
                var document = MeasurementsDocument.AccessDataView;

                for (int rowIndex = 0; rowIndex < document.RowCount; rowIndex++)
                {                      
                    List<object> docColumns = document.GetRowValues(rowIndex);
                    List<string> colNames = document.GetColumnNames();

                    for (int c = 0; c < colNames.Count; c++)
                    {
                        if (colNames[c] == "Name" && docColumns[c] as string == measureElement.Name + measureElement.Id)
                        {
                            tableRowIds.Add(rowIndex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Base returns null, so row selections select no shapes unless a subclass overrides this.
        /// </summary>
        protected virtual MeasureItem GetMeasureItemFromTableRowIndex(int rowId)
        {
            return null;
        }

        /// <summary>
        /// Base adds no indices, so shape selections select no rows unless a subclass overrides
        /// this.
        /// </summary>
        protected virtual void GetTableRowIndexFromMeasureItem(MeasureItem measureItem, IList<int> tableRowIds)
        {
        }


        #endregion // Protected methods

        #region Private methods

        /// <summary>
        /// Always creates and starts a new timer and writes it back through ref, so the caller's
        /// field points to it. DispatcherTimer ticks on the dispatcher of the thread that created
        /// it, so the handlers run there. Each tick handler stops its timer after the first tick,
        /// making every timer one-shot.
        /// </summary>
        private static void SetTimer(ref DispatcherTimer timer, double secondInterval, EventHandler tickEventHandler)
        {
            timer = new DispatcherTimer();
            timer.Tag = "measureText";
            timer.Interval = TimeSpan.FromSeconds(secondInterval);
            timer.Tick += tickEventHandler;
            timer.Start();
        }

        /// <summary>
        /// An updatable request goes through the View setter, which attaches listeners. Otherwise
        /// only the weak reference is stored, so no listener is added and the table is not
        /// refreshed automatically. The origin field is written directly so that no rebuild starts.
        /// </summary>
        private void Inititalize(ImageViewModel view, string graphicLayerUsage, DataOrigin dataOrigin, bool updatable)
        {
            if( view != null)
            {
                UnregisterPropertyChangedEvents(View);
                this.viewReference = null;
                this.measureLayerUsage = graphicLayerUsage;
                if (updatable)
                {
                    View = view;
                }
                else
                {
                    this.viewReference = new WeakReference(view);
                }
                
                this.dataOrigin = dataOrigin;
            }
        }

        /// <summary>
        /// A shape with no subset bounds is treated as lying in the current view's bounds. The
        /// first item with the same Name and ClassId whose bounds intersect both the view and the
        /// shape is returned, so a shape on z-slice 2 matches the item for slice 2 and not a
        /// same-named item on slice 5. A null element or no match gives null.
        /// </summary>
        private MeasureItem GetMeasureItemFromSelectedElementInCurrentView(GraphicElement element)
        {
            if (element != null)
            {
                SubsetBounds elementBounds = SubsetOverlayOperation.GetSubsetBounds(element);
                SubsetBounds viewBounds = View.CurrentImageAccessor.Bounds;

                if (elementBounds == null)
                {
                    elementBounds = viewBounds;
                }

                foreach (MeasureItem measureItem in MeasureItems)
                {
                    if (measureItem.Name == element.Name && measureItem.ClassId == element.ClassId &&
                        measureItem.SubsetBounds.IntersectsWith(viewBounds) && measureItem.SubsetBounds.IntersectsWith(elementBounds))
                    {
                        return measureItem;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Filters the overlay's layers by MeasureLayerUsage; a null overlay gives null.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0")]
        private GraphicLayerCollection GetMeasureLayersFrom(LayersViewModel overlay)
        {
            if (overlay != null)
            {
                return overlay.Layers.FindLayers(this.MeasureLayerUsage);
            }

            return null;
        }

        /// <summary>
        /// Same filter applied to a given layer collection, used with the overlay's old layers;
        /// null gives null.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0")]
        private GraphicLayerCollection GetMeasureLayersFrom(GraphicLayerCollection layers)
        {
            if (layers != null)
            {
                return layers.FindLayers(this.MeasureLayerUsage);
            }
            return null;
        }

        /// <summary>
        /// Detaches the overlay itself together with the element collections and elements of its
        /// matching layers; a null overlay does nothing.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0")]
        private void UnregisterPropertyChangedEvents(LayersViewModel overlay)
        {
            if (overlay != null)
            {
                GraphicLayerCollection graphicLayers = GetMeasureLayersFrom(overlay);
                StopListening(overlay);
                UnregisterPropertyChangedEvents(graphicLayers);
            }
        }

        /// <summary>
        /// Attaches to every layer in the given collection; null does nothing.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0")]
        private void RegisterPropertyChangedEvents(GraphicLayerCollection graphicLayers )
        {
            if (graphicLayers != null)
            {
                foreach (GraphicLayer graphicLayer in graphicLayers)
                {
                    RegisterPropertyChangedEvents(graphicLayer);
                }
            }
        }

        /// <summary>
        /// Detaches from every layer in the given collection; null does nothing.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0")]
        private void UnregisterPropertyChangedEvents(GraphicLayerCollection graphicLayers)
        {
            if (graphicLayers != null)
            {
                foreach (GraphicLayer graphicLayer in graphicLayers)
                {
                    UnregisterPropertyChangedEvents(graphicLayer);
                }
            }
        }

        /// <summary>
        /// The collection listener reports adds, removes and resets, and each existing element
        /// reports MeasurementText changes. Elements added later are attached in
        /// OnElementsCollectionChanged.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0")]
        private void RegisterPropertyChangedEvents(GraphicLayer graphicLayer)
        {
            if (graphicLayer != null)
            {
                StartListening((INotifyCollectionChanged)graphicLayer.Elements);

                foreach (GraphicElement graphicElement in graphicLayer.Elements)
                {
                    StartListening(graphicElement);
                }
            }
        }

        /// <summary>
        /// Detaches the layer's element collection and each element it holds at that moment; a null
        /// layer does nothing.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0")]
        private void UnregisterPropertyChangedEvents(GraphicLayer graphicLayer)
        {
            if (graphicLayer != null)
            {
                StopListening((INotifyCollectionChanged)graphicLayer.Elements);
                
                foreach (GraphicElement graphicElement in graphicLayer.Elements)
                {
                    StopListening(graphicElement);
                }
            }
        }

        /// <summary>
        /// Only a Scaling change starts a rebuild, and it is the only one that passes
        /// updateEnforced true, which reaches CreateMeasureItems as its last argument.
        /// </summary>
        private void OnViewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Scaling")
            {
                CreateMeasurementsDocumentAsync(this.DataOrigin, true);
            }
        }

        /// <summary>
        /// When the overlay's layers are replaced, listeners move from the matching old layers to
        /// the matching new ones. A LayersSource change only cancels a busy worker and starts no
        /// new one.
        /// </summary>
        private void OnOverlayPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Layers")
            {
                LayersViewModel overlay = sender as LayersViewModel;
                UnregisterPropertyChangedEvents(GetMeasureLayersFrom(overlay.OldLayers));
                RegisterPropertyChangedEvents(GetMeasureLayersFrom(overlay));
            }
            else if (e.PropertyName == "LayersSource")
            {
                CancelBackgroundWorker();
            }
        }

        /// <summary>
        /// A change in the subset overlay's operation dimension rebuilds with the current origin.
        /// </summary>
        private void OnSubsetOverlayPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "OverlayOperationDimension")
            {
                CreateMeasurementsDocumentAsync(this.DataOrigin, false);
            }
        }

        /// <summary>
        /// Adds and removes are each batched: the first event of a burst starts a 10 ms timer and
        /// clears its list, and later events within that time join the same batch, so a burst gives
        /// one rebuild. A reset clears every batch and all items and refreshes at once without a
        /// rebuild, which empties the table.
        /// </summary>
        private void OnElementsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                if (this.collectionAddTimer == null || !this.collectionAddTimer.IsEnabled)
                {
                    SetTimer(ref this.collectionAddTimer, 0.01, OnCollectionAddTimerTicked);
                    this.addedElements.Clear();
                }

                foreach (object item in e.NewItems)
                {
                    GraphicElement newElement = item as GraphicElement;
                    //stop listening if object was new element and listening before
                    StopListening(newElement);

                    StartListening(newElement);
                    // Only elements added while a new shape is being drawn are recorded in the add
                    // batch.
                    if (View.Overlay.NewGraphicElementDrawn)
                    {
                        this.addedElements.Add(newElement);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
            {
                // Removed elements stop reporting MeasurementText changes at once, before the
                // batched rebuild runs.
                foreach (object item in e.OldItems)
                {
                    GraphicElement oldElement = item as GraphicElement;
                    StopListening(oldElement);
                }

                if (this.collectionRemoveTimer == null || !this.collectionRemoveTimer.IsEnabled)
                {
                    SetTimer(ref this.collectionRemoveTimer, 0.01, OnCollectionRemoveTimerTicked);
                    this.removedElements.Clear();
                }

                foreach (object item in e.OldItems)
                {
                    GraphicElement oldElement = item as GraphicElement;
                    this.removedElements.Add(oldElement);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                this.changedElements.Clear();
                this.addedElements.Clear();
                this.removedElements.Clear();
                MeasureItems.Clear();
                UpdateMeasurementsDocument();
            }
        }

        /// <summary>
        /// MeasurementText changes share one batch with no duplicates: five changes from one
        /// element within 10 ms add one entry and cause one rebuild.
        /// </summary>
        private void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MeasurementText")
            {
                if (this.elementTimer == null || !this.elementTimer.IsEnabled)
                {
                    SetTimer(ref this.elementTimer, 0.01, OnElementTimerTicked);
                    this.changedElements.Clear();
                }

                GraphicElement element = sender as GraphicElement;
                if (!this.changedElements.Contains(element))
                {
                    this.changedElements.Add(element);
                }
            }
        }

        /// <summary>
        /// One listener, created on first use, serves every observed source and reports back
        /// through IPropertyChangedHandler.
        /// </summary>
        private void StartListening(INotifyPropertyChanged soure)
        {
            if (soure != null)
            {
                if (this.propertyListener == null)
                {
                    this.propertyListener = new WeakPropertyChangedEventListener(this);
                }
                this.propertyListener.StartListening(soure);
            }
        }

        /// <summary>
        /// Before any StartListening call the listener is null, so this does nothing.
        /// </summary>
        private void StopListening(INotifyPropertyChanged source)
        {
            if ((source != null) && (this.propertyListener != null))
            {
                this.propertyListener.StopListening(source);
            }
        }

        /// <summary>
        /// One collection listener, created on first use, serves every observed element collection
        /// and reports back through ICollectionChangedHandler.
        /// </summary>
        private void StartListening(INotifyCollectionChanged source)
        {
            if (source != null)
            {
                if (this.collectionListener == null)
                {
                    this.collectionListener = new WeakCollectionChangedEventListener(this);
                }
                this.collectionListener.StartListening(source);
            }
        }

        /// <summary>
        /// Before any collection was observed the listener is null, so this does nothing.
        /// </summary>
        private void StopListening(INotifyCollectionChanged source)
        {
            if ((source != null) && (this.collectionListener != null))
            {
                this.collectionListener.StopListening(source);
            }
        }

        /// <summary>
        /// Skips elements whose Name and ClassId already match an item; for example, with an item
        /// Circle/7, new elements Circle/7 and Circle/8 pass only Circle/8 on. The rest are
        /// appended and the table is refreshed with createNew true. Null or empty input does
        /// nothing.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0")]
        private void AddMeasureItems(GraphicElementCollection newElements)
        {
            if (newElements != null && newElements.Count > 0)
            {
                GraphicElementCollection filterdElements = new GraphicElementCollection();
                bool found;
                foreach (GraphicElement element in newElements)
                {
                    found = false;
                    foreach (MeasureItem item in MeasureItems)
                    {
                        if (element.Name == item.Name && element.ClassId == item.ClassId)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        filterdElements.Add(element);
                    }
                }
                MeasureItemsCreator.AddNewMeasureItemsFrom(filterdElements, MeasureItems, View, DataOrigin);
                UpdateMeasurementsDocument(true);
            }
        }

        /// <summary>
        /// Copies the elements into a new collection before removing the matching items, then
        /// refreshes with createNew true. Null or empty input does nothing.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0")]
        private void RemoveMeasureItems(GraphicElementCollection oldElements)
        {
            if (oldElements != null && oldElements.Count > 0)
            {
                GraphicElementCollection filterdElements = new GraphicElementCollection();
                oldElements.CopyTo(filterdElements);
                MeasureItemsCreator.RemoveMeasureItems(filterdElements, MeasureItems, View, DataOrigin);
                UpdateMeasurementsDocument(true);
            }
        }

        /// <summary>
        /// Starts one rebuild for the whole batch, then stops and unhooks the timer, so the next
        /// MeasurementText change finds it disabled and starts a new batch.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0"), SuppressMessage("Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "Zenlelio.Micro.Analyzing.ViewModels.MeasurementsDocumentCreator.OnElementTimerTicked(System.Object,System.EventArgs)"), SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0"), SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0")]
        private void OnElementTimerTicked(object sender, EventArgs e)
        {
            CreateMeasurementsDocumentAsync(this.DataOrigin, false);
            DispatcherTimer timer = sender as DispatcherTimer;
            if (timer != null)
            {
                timer.Stop();
                timer.Tick -= OnElementTimerTicked;
                timer = null;
            }
        }

        /// <summary>
        /// Same one-shot pattern as the element timer, for batched adds.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0"), SuppressMessage("Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "Zenlelio.Micro.Analyzing.ViewModels.MeasurementsDocumentCreator.OnCollectionAddTimerTicked(System.Object,System.EventArgs)")]
        private void OnCollectionAddTimerTicked(object sender, EventArgs e)
        {
            CreateMeasurementsDocumentAsync(this.DataOrigin, false);
            DispatcherTimer timer = sender as DispatcherTimer;
            if (timer != null)
            {
                timer.Stop();
                timer.Tick -= OnCollectionAddTimerTicked;
                timer = null;
            }
        }

        /// <summary>
        /// Same one-shot pattern as the element timer, for batched removes.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0"), SuppressMessage("Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "Zenlelio.Micro.Analyzing.ViewModels.MeasurementsDocumentCreator.OnCollectionRemoveTimerTicked(System.Object,System.EventArgs)")]
        private void OnCollectionRemoveTimerTicked(object sender, EventArgs e)
        {
            CreateMeasurementsDocumentAsync(this.DataOrigin, false);
            DispatcherTimer timer = sender as DispatcherTimer;
            if (timer != null)
            {
                timer.Stop();
                timer.Tick -= OnCollectionRemoveTimerTicked;
                timer = null;
            }
        }

        /// <summary>
        /// Old rows are deleted and DataChanged is raised before the rebuild, so the table does not
        /// show rows for the old origin while new ones are computed.
        /// </summary>
        private void OnDataOriginChanged(DataOrigin newDataOrigin)
        {
            if (MeasurementsDocument != null)
            {
                MeasurementsDocument.AccessDataView.DeleteRows();
                MeasurementsDocument.RaiseDataChanged();
            }
            CreateMeasurementsDocumentAsync(newDataOrigin, false);
        }

        /// <summary>
        /// Uses the fixed progress name "Update Measurements".
        /// </summary>
        private void CreateMeasurementsDocumentAsync(DataOrigin newDataOrigin, bool updateEnforced)
        {
            CreateMeasurementsDocumentAsync("Update Measurements", newDataOrigin, updateEnforced);
        }

        /// <summary>
        /// The latest request wins: a busy worker is cancelled and dropped before a new one starts
        /// with these arguments.
        /// </summary>
        private void CreateMeasurementsDocumentAsync(string progressName, DataOrigin newDataOrigin, bool updateEnforced)
        {
            this.Parameters = new Tuple<string, DataOrigin, bool>(progressName, newDataOrigin, updateEnforced);

            CancelBackgroundWorker();

            CreateBackgroundWorker(progressName, newDataOrigin, updateEnforced);
        }

        /// <summary>
        /// Both handlers are hooked before RunWorkerAsync, so the completion of this run is always
        /// handled.
        /// </summary>
        private void CreateBackgroundWorker(string progressName, DataOrigin newDataOrigin, bool updateEnforced)
        {
            this.backgroundWorkerWithProgress = new BackgroundWorkerWithProgress();
            this.backgroundWorkerWithProgress.DoWork += OnBackgroundworkerDoWork;
            this.backgroundWorkerWithProgress.RunWorkerCompleted += OnBackgroundworkerRunWorkerCompleted;

            RunBackgroundWork(progressName, newDataOrigin, updateEnforced);
        }

        /// <summary>
        /// Applies a MeasureItemCollection passed as progress state, under updateLock, and
        /// refreshes; any other state is ignored.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0")]
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0"), SuppressMessage("Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "Zenlelio.Micro.Analyzing.ViewModels.MeasurementsDocumentCreator.OnBackgroundWorkerProgressChanged(System.Object,System.ComponentModel.ProgressChangedEventArgs)")]
        private void OnBackgroundWorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            lock (updateLock)
            {
                var workerMeasureItems = e.UserState as MeasureItemCollection;
                if (workerMeasureItems != null)
                {
                    this.measureItems = workerMeasureItems;
                    UpdateMeasurementsDocument();
                }
            }
        }

        /// <summary>
        /// Does nothing while the current worker is busy. The origin and enforce flag travel as a
        /// tuple that OnBackgroundworkerDoWork unpacks.
        /// </summary>
        private void RunBackgroundWork( string progressName, DataOrigin newDataOrigin, bool updateEnforced)
        {
            if (this.backgroundWorkerWithProgress != null && !this.backgroundWorkerWithProgress.IsBusy)
            {
                this.backgroundWorkerWithProgress.ProgressJobName = progressName;
                this.backgroundWorkerWithProgress.RunWorkerAsync(new Tuple<DataOrigin, bool>(newDataOrigin, updateEnforced));
            }
        }

        /// <summary>
        /// Acts only on a busy worker that supports cancellation. Its handlers are removed before
        /// it is disposed, so a late completion of the old run cannot overwrite the items with a
        /// stale result.
        /// </summary>
        private void CancelBackgroundWorker()
        {
            if (this.backgroundWorkerWithProgress != null && this.backgroundWorkerWithProgress.IsBusy && this.backgroundWorkerWithProgress.WorkerSupportsCancellation)
            {
                this.backgroundWorkerWithProgress.CancelAsync();
                this.backgroundWorkerWithProgress.DoWork -= OnBackgroundworkerDoWork;
                this.backgroundWorkerWithProgress.RunWorkerCompleted -= OnBackgroundworkerRunWorkerCompleted;
                this.backgroundWorkerWithProgress.Dispose();
                this.backgroundWorkerWithProgress = null;
            }
        }

        /// <summary>
        /// Only a run that succeeded and was not cancelled replaces the items. BackgroundWorker
        /// raises this on the context that started the run, and the lock keeps the swap and refresh
        /// together. A result that is not a collection leaves the field null, which MeasureItems
        /// then turns into an empty collection.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0")]
        private void OnBackgroundworkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null && !e.Cancelled)
            {
                MeasureItemCollection completedMeasureItems = e.Result as MeasureItemCollection;

                lock (updateLock)
                {
                    this.measureItems = completedMeasureItems;
                    UpdateMeasurementsDocument();
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread and reads View and MeasureLayerUsage from there. The worker
        /// itself is passed to CreateMeasureItems, and the collection goes back through e.Result; a
        /// missing tuple leaves the result null.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0")]
        private void OnBackgroundworkerDoWork(object sender, DoWorkEventArgs e)
        {
            Tuple<DataOrigin, bool> parameters = e.Argument as Tuple<DataOrigin, bool>;
            if (parameters != null)
            {
                MeasureItemCollection measureItems = MeasureItemsCreator.CreateMeasureItems(View, parameters.Item1, this.MeasureLayerUsage, sender as BackgroundWorker, parameters.Item2);
                e.Result = measureItems;
            }
        }

        #endregion // Private methods

        #region Fields

        /// <summary>
        /// Guards the swap of the item field together with the refresh that follows it.
        /// </summary>
        private readonly object updateLock = new object();
        /// <summary>
        /// Default usage name used to select layers until Inititalize sets another.
        /// </summary>
        private string measureLayerUsage = GraphicLayerUsage.Measurement.ToString();

        private TableDocument measurementsDocument;
        /// <summary>
        /// Weak so the creator does not keep the view alive; it is read only through View.
        /// </summary>
        private WeakReference viewReference;
        /// <summary>
        /// Batch lists for changed, added and removed elements, each cleared when a new timer
        /// starts.
        /// </summary>
        private GraphicElementCollection changedElements = new GraphicElementCollection();
        private GraphicElementCollection addedElements = new GraphicElementCollection();
        private GraphicElementCollection removedElements = new GraphicElementCollection();
        private WeakPropertyChangedEventListener propertyListener;
        private WeakCollectionChangedEventListener collectionListener;
        /// <summary>
        /// Replaced wholesale by background results rather than edited in place.
        /// </summary>
        private MeasureItemCollection measureItems = new MeasureItemCollection();
        private DataOrigin dataOrigin;
        /// <summary>
        /// One one-shot timer for each kind of batched change: element edits, adds and removes.
        /// </summary>
        private DispatcherTimer elementTimer;
        private DispatcherTimer collectionAddTimer;
        private DispatcherTimer collectionRemoveTimer;
        /// <summary>
        /// The current worker; it is null before the first request and after a cancellation.
        /// </summary>
        private BackgroundWorkerWithProgress backgroundWorkerWithProgress;

        #endregion // Fields
    }
}
