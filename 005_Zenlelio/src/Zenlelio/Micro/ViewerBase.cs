using System;
using System.Windows;
using System.Windows.Media;
using System.Threading;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Diagnostics;
using CyriTix;


namespace Zenlelio.Micro
{
    /// <summary>
    /// Base class for all viewers and editors.
    /// </summary>
    public abstract class ViewerBase : BindableObject, IDisposable
    {
        #region Fields 

        private object data;
        private bool isActive;
        private bool isDisposed;
        private ObjectNamespaceDictionary dataContexts;
        private ObjectNamespaceDictionary optionsVisibilities;
        private string currentViewName;
        private bool hasDocumentDataChangedDuringDeactivation;
        private DataChangeHints changedHintsDuringDeactivation;
        private SubsetBounds changedBoundsDuringDeactivation;
        private string viewerSubType = string.Empty;


        private bool isFocused = true;

        private object syncObject = new object();

        #endregion

        #region Constructors 

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewerBase"/> class.
        /// </summary>
        /// <param name="initiallyActive">
        /// true if the viewer/editor should be active initially, otherweise 
        /// false.
        /// </param>
        protected ViewerBase(bool initiallyActive)
        {
            // The viewer is registered for observation only when UI element tracking is turned on.
            if (ObjectObserver.Instance.TrackUIElements)
            {
                ObjectObserver.Instance.Register(this);
            }

            this.isActive = initiallyActive;
        }
        #endregion
        
        #region Properties 

        /// <summary>
        /// Gets or sets the data the viewer/editor is handling. 
        /// </summary>
        /// 
       public object Data
        {
           get
           {
               return this.data;
           }

           set
           {
               // Once the viewer is disposed, setting Data is silently ignored, so no document can
               // be attached to it again.
               if (this.isDisposed)
               {
                   return;
               }

               var oldData = this.data;
               // The coerced value, not the raw one, is stored and compared, so a value that
               // coerces to the current data raises no event.
               var newData = this.CoerceData(value);

               if (oldData != newData)
               {
                   // The old document is detached before the new one is attached so its events
                   // stop reaching this viewer.
                   this.DetachFromDocument(oldData as DocumentBase);
                   this.data = newData;
                   this.AttachToDocument(newData as DocumentBase);

                   // Subscribers see the change only after the new document's handlers are in
                   // place.
                   this.OnPropertyChanged("Data");
                   this.OnDataChanged(oldData, newData);
               }
           }
       }

        /// <summary>
        /// Gets the dictionary containing data contexts used by the viewer/editor.
        /// </summary>
        public ObjectNamespaceDictionary OptionsDataContexts
        {
            get
            {
                // The dictionary is created on first access, and its lookups are handled by
                // GetOptionsDataContext.
                if (dataContexts == null)
                {
                    this.dataContexts = new ObjectNamespaceDictionary();
                    this.dataContexts.GetNamedObject += DataContexts_GetNamedObject;
                }

                return dataContexts;
            }
        }


        /// <summary>
        /// Gets the dictionary containing visibility flags for the options
        /// used by the viewer/editor.
        /// </summary>
        public ObjectNamespaceDictionary OptionsVisibilities
        {
            get
            {
                if (optionsVisibilities == null)
                {
                    this.optionsVisibilities = new ObjectNamespaceDictionary();
                    this.optionsVisibilities.GetNamedObject += OptionsVisibility_GetNamedObject;
                }

                return this.optionsVisibilities;
            }
        }

        /// <summary>
        /// Gets the visual used when printing the current content (via a print preview for example).
        /// </summary>
        /// <remarks>This property usually returns a <see cref="DrawingVisual"/> instance.</remarks>
        public Visual PrintVisual
        {
            get { return this.GetPrintVisual(); }
        }

        /// <summary>
        /// Gets the viewer sub type. E.g. This is required to find an appropriate viewer
        /// for displaying some application specific content.
        /// </summary>
        public string ViewerSubType { get { return this.viewerSubType; } }

        /// <summary>
        /// Gets or sets whether the viewer/editor is active or not.
        /// </summary>
        /// <remarks>
        /// If a viewer/editor is inactive, it doesn't react to user input 
        /// and is not considered by quick zoom.
        /// </remarks>
        public bool IsActive
        {
            get
            {
                return this.isActive;
            }

            set
            {
                // OnIsActiveChanged runs only on a real change, so deactivating twice raises no
                // second notification.
                if (this.isActive != value)
                {
                    this.isActive = value;
                    this.OnIsActiveChanged();
                }
            }
        }

        /// <summary>
        /// Gets whether the viewer/editor is disposed or not.
        /// </summary>
        public bool IsDisposed
        {
            get { return this.isDisposed; }
        }

        /// <summary>
        /// Gets or sets whether the viewer/editor is focused or not
        /// </summary>
        public bool IsFocused
        {
            get
            {
                return isFocused;
            }

            set
            {
                if (this.isFocused != value)
                {
                    this.isFocused = value;
                    this.OnPropertyChanged("IsFocused");
                }
            }
        }

        /// <summary>
        /// Gets or sets the current view name.
        /// </summary>
        public string CurrentViewName
        {
            get
            {
                return this.currentViewName;
            }

            set
            {
                // Unlike the other setters, this one notifies even when the value is unchanged.
                this.currentViewName = value;
                this.OnCurrentViewNameChanged(this.currentViewName);
                this.OnPropertyChanged("CurrentViewName");
            }
        }
        #endregion

        #region Public Methods 

        /// <summary>
        /// Determines whether this viewer/editor supports the specified document or not.
        /// </summary>
        /// <param name="document">The document to check.</param>
        /// <returns>true, if the viewer/editor supports the specified document, otherwise false.</returns>
        public static bool SupportsDocument(DocumentBase document)
        {
            return document != null;
        }

        /// <summary>
        /// Deactivates the viewer.
        /// </summary>
        /// <remarks>
        /// This method sets the <see cref="IsActive"/> property and calls the
        /// virtual method <see cref="OnDeactivated"/>.
        /// </remarks>
        public void Deactivate()
        {
            // Deactivated handlers run after IsActive is false, so data changes that arrive during
            // them are queued.
            this.IsActive = false;
            this.OnDeactivated();
        }

        /// <summary>
        /// Activates the viewer.
        /// </summary>
        /// <remarks>
        /// This method sets the <see cref="IsActive"/> property and calls the
        /// virtual method <see cref="OnActivated"/>.
        /// </remarks>
        public void Activate()
        {
            // Update document changed events recorded during deactivation.
            UpdateDocumentChangedEventsOnActivation();

            this.IsActive = true;
            this.OnActivated();

        }
        #endregion

        #region CRTP implementations 

        /// <summary>
        /// Releases all resources used.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Gets the visual used when printing the current content (via a print preview for example).
        /// </summary>
        /// <returns>
        /// A <see cref="DrawingVisual"/> instance holding a visual representation of the current content.
        /// </returns>
        protected virtual Visual GetPrintVisual()
        {
            return null;
        }

        public void SetViewerSubType(string viewerSubType)
        {
            this.viewerSubType = viewerSubType;
        }

        #endregion
        #region Overridables

        /// <summary>
        /// Shows the previous Z image.
        /// </summary>
        public virtual void SetPreviousZImage()
        {
        }

        /// <summary>
        /// Shows the next Z image.
        /// </summary>
        public virtual void SetNextZImage()
        {
        }

        /// <summary>
        /// Shows the previous T image.
        /// </summary>
        public virtual void SetPreviousTImage()
        {
        }

        /// <summary>
        /// Shows the next T image.
        /// </summary>
        public virtual void SetNextTImage()
        {
        }

        /// <summary>
        /// Gets the coerced value of the <see cref="Data"/> property.
        /// </summary>  
        /// <param name="value">The value to coerce.</param>
        /// <returns>The coerced value for the <see cref="Data"/> property.</returns>
        /// <remarks>
        /// This method is called when the user calls the setter of the <see cref="Data"/> property.
        /// Override this method to implement viewer or editor specific data coercion.
        /// </remarks>
        protected virtual object CoerceData(object value)
        {
            return value;
        }

        /// <summary>
        /// Called when the viewer/editor is activated.
        /// </summary>
        protected virtual void OnActivated()
        {
        }

        /// <summary>
        /// Called when the viewer/editor is deactivated.
        /// </summary>
        protected virtual void OnDeactivated()
        {
        }

        /// <summary>
        /// Called when the value of the <see cref="IsActive"/> property has changed.
        /// </summary>
        protected virtual void OnIsActiveChanged()
        {
            this.OnPropertyChanged("IsActive");
        }

        /// <summary>
        /// Called when the viewer/editor is disposed.
        /// </summary>
        protected virtual void OnDispose()
        {
        }

        /// <summary>
        /// Called when the viewer/editor is attached to a document.
        /// </summary>
        protected virtual void OnDocumentAttached(DocumentBase document)
        {
        }

        /// <summary>
        /// Called when the viewer/editor is detached from a document.
        /// </summary>
        protected virtual void OnDocumentDetached(DocumentBase document)
        {
        }

        /// <summary>
        /// Releases all resources used by the <see cref="ViewerBase"/> class.
        /// </summary>
        /// <param name="disposing">
        /// true to release managed and unmanaged resources; false to release
        /// only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // isDisposed is set before the work so a second Dispose call, or a Data set during
            // disposal, does nothing.
            if (disposing && !this.isDisposed)
            {
                this.isDisposed = true;
                bool lockWasTaken = false;
                object lockObj = null;
                try
                {
                    // This form of Monitor.Enter sets lockWasTaken, so the lock is released only
                    // if it was actually taken, even when entering throws.
                    Monitor.Enter(lockObj = this.syncObject, ref lockWasTaken);
                    
                    // Detaching here removes the document's references to this viewer so it can be
                    // collected.
                    this.DetachFromDocument(this.Data as DocumentBase);

                    this.OnDispose();
                }
                finally
                {
                    if (lockWasTaken)
                    {
                        Monitor.Exit(lockObj);
                    }
                }
            }
        }

        /// <summary>
        /// Called when the value of the <see cref="Data"/> property has changed.
        /// </summary>
        /// <param name="oldData">The old value of the <see cref="Data"/> property.</param>
        /// <param name="newData">The new value of the <see cref="Data"/> property.</param>
        protected virtual void OnDataChanged(object oldData, object newData)
        {
        }

        /// <summary>
        /// Called when the attached document is closed.
        /// </summary>
        protected virtual void OnDocumentClosed()
        {
        }

        /// <summary>
        /// Called when the attached document is saved.
        /// </summary>
        protected virtual void OnDocumentSaving(DocumentSaveEventArgs e)
        {
        }

        /// <summary>
        /// Called when the attached document changes.
        /// </summary>
        /// <param name="bounds">A <see cref="SubsetBounds"/> object giving the bounds of the modification.</param>
        /// <param name="hints">A combination of hints on the type of modification.</param>
        /// <remarks>
        /// If the bounds are null, this container and the entire subset are considered to be affected.         
        /// </remarks>
        protected virtual void OnDocumentDataChanged(SubsetBounds bounds, DataChangeHints hints)
        {
        }

        /// <summary>
        /// Gets the data context with the specified name.
        /// </summary>
        /// <param name="name">The name of the data context to return.</param>
        /// <returns>The data context associated with the specified name.</returns>
        /// <remarks>
        /// Viewers and editors can provide a data context to change their
        /// Options UI dynamically based on some data. This method is called as soon
        /// as windows (via XAML) try to access the named data context.
        /// </remarks>
        protected virtual object GetOptionsDataContext(string name)
        {
            // By default the viewer serves as its own data context for every name.
            return this;
        }

        protected virtual void OnCurrentViewNameChanged(string viewName) { }

        protected virtual Visibility GetOptionsVisibility(string name)
        {
            return Visibility.Visible;
        }
        #endregion

        #region Event Handlers 

        private void DocumentDataChanged(object sender, EventArgs args)
        {
            // Documents raise DataChanged with plain EventArgs; a change that names no hints counts as a change of all.
            var e = args as DataChangedEventArgs ?? new DataChangedEventArgs(DataChangeHints.All);
            // Inactive viewers do not redraw on changes; they record them for Activate.
            if (this.isActive)
            {
                this.OnDocumentDataChanged(e.Bounds, e.Hints);
            }
            else
            {
                // Remember data changes until the viewer gets activated
                bool isFirstChange = !this.hasDocumentDataChangedDuringDeactivation;
                this.hasDocumentDataChangedDuringDeactivation = true;
                // Hints from all changes are combined with OR, so no kind of change is lost.
                this.changedHintsDuringDeactivation |= e.Hints;
                if (isFirstChange)
                {
                    // The first change's bounds are kept as they are; null means the whole subset.
                    this.changedBoundsDuringDeactivation = e.Bounds;
                }
                else if (!object.Equals(this.changedBoundsDuringDeactivation, e.Bounds))
                {
                    // A change with other bounds (another bounds object), or any change without
                    // bounds, widens the pending update to the whole subset so no changed area is missed.
                    this.changedBoundsDuringDeactivation = null;
                }
            }
        }

        private void UpdateDocumentChangedEventsOnActivation()
        {
            if (this.hasDocumentDataChangedDuringDeactivation)
            {
                try
                {
                    this.OnDocumentDataChanged(
                        this.changedBoundsDuringDeactivation,
                        this.changedHintsDuringDeactivation);
                }
                finally
                {
                    // The pending state is reset even if the handler throws, so the same changes
                    // are never delivered twice.
                    this.hasDocumentDataChangedDuringDeactivation = false;
                    this.changedHintsDuringDeactivation = DataChangeHints.None;
                    this.changedBoundsDuringDeactivation = null;
                }
            }
        }

        private void DocumentClosed(object sender, DocumentCloseEventArgs e)
        {
            // After disposal the handlers are already removed; this guards against a close event
            // that is still on its way.
            if (this.isDisposed)
            {
                return;
            }

            var closedData = this.data;
            this.DetachFromDocument(closedData as DocumentBase);
            this.OnDocumentClosed();
            // Data is set to null after the detach without going through the setter, so the
            // document is not detached again and just the change events are raised.
            this.data = null;
            this.OnPropertyChanged("Data");
            this.OnDataChanged(closedData, null);
        }

        private void DocumentSaving(object sender, DocumentSaveEventArgs e)
        {
            this.OnDocumentSaving(e);
        }

        private void DataContexts_GetNamedObject(object sender, ObjectNamespaceDictionary.GetNamedObjectEventArgs args)
        {
            args.ObjectInstance = GetOptionsDataContext(args.Name);
        }

        private void OptionsVisibility_GetNamedObject(object sender, ObjectNamespaceDictionary.GetNamedObjectEventArgs args)
        {
            args.ObjectInstance = GetOptionsVisibility(args.Name);
        }

        private void AttachToDocument(DocumentBase doc)
        {
            if (doc != null)
            {
                // Removing a handler before adding it keeps one subscription even if the same
                // document is attached again.
                doc.DataChanged -= DocumentDataChanged;
                doc.DataChanged += DocumentDataChanged;
                doc.Closed -= DocumentClosed;
                doc.Closed += DocumentClosed;
                doc.Saving -= DocumentSaving;
                doc.Saving += DocumentSaving;

                this.OnDocumentAttached(doc);
            }
        }

        private void DetachFromDocument(DocumentBase doc)
        {
            if (doc != null)
            {
                doc.DataChanged -= DocumentDataChanged;
                doc.Closed -= DocumentClosed;
                doc.Saving -= DocumentSaving;

                this.OnDocumentDetached(doc);
            }
        }
        #endregion
    }
}
