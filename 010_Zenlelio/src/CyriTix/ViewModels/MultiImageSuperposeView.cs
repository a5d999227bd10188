/*
 * Keeps several overlaid image viewers in step with whichever viewer is active. A multi-image
 * document supplies an arranged-document collection, and the viewer of its active arranged
 * document becomes the active image viewer. Property changes of that viewer arrive through
 * OnObservedObjectPropertyChanged and are pushed to every other viewer: viewport moves shifted by
 * a stored offset, zoom and other named properties copied by reflection, positions in non-spatial
 * dimensions, and merged display settings. Listening starts in OnActivated and stops in
 * OnDeactivated. Turning IsSynchronized off stops listening to the active viewer, so the other
 * viewers are left alone.
 */
using Zenlelio.Micro;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using CyriTix.View;
using Zenlelio.Micro.Reflection;

namespace CyriTix.ViewModels
{
    [DataContextEntry("MultiImageSuperposeView")]
    public class MultiImageSuperposeView : ViewerBase
    {
        private MultiImageDocument multiImage;
        private ArrangedDocumentCollection arrangedDocuments;
        private ArrangedDocument activeArrangedDocument;
        private Image2dViewModel activeImageViewer;
        private DisplaySetting activeDisplaySetting;
        /// <summary>
        /// Distance of the other viewers' viewports from the active one. GetCurrentOffset captures
        /// it and SynchronizeViewport adds it, so the overlaid images keep their relative
        /// placement.
        /// </summary>
        private double offsetX;
        private double offsetY;
        /// <summary>
        /// True only between OnActivated and OnDeactivated. While it is false, observed property
        /// changes are dropped before they reach the base handler.
        /// </summary>
        private bool isVisible;
        /// <summary>
        /// Synchronization starts enabled, so an active view mirrors the active viewer until
        /// IsSynchronized is cleared.
        /// </summary>
        private bool isSynchronized = true;

        public MultiImageSuperposeView()
            : base(true)
        {
            this.SetViewerSubType("Superpose");
        }

        public ArrangedDocument ActiveArrangedDocument
        {
            get { return this.activeArrangedDocument; }
            // Setting this directly only replaces the field; moving the listeners is done by
            // UpdateActiveArrangedDocument.
            set { this.activeArrangedDocument = value; }
        }

        public ArrangedDocumentCollection ArrangedDocuments
        {
            get
            {
                return this.arrangedDocuments;
            }
            set
            {
                if (this.arrangedDocuments != value)
                {
                    // The handler is unsubscribed from the old collection before the swap, so its
                    // active-document events no longer reach this view. The active document and
                    // viewer are then refreshed before the new collection is subscribed.
                    if (this.arrangedDocuments != null)
                    {
                        this.arrangedDocuments.ActiveArrangedDocumentChanged -= this.OnActiveDocumentChanged;
                    }

                    this.arrangedDocuments = value;
                    this.UpdateActiveArrangedDocument();
                    this.UpdateActiveImageViewer();
                    this.OnPropertyChanged("ArrangedDocuments");

                    if (this.arrangedDocuments != null)
                    {
                        this.arrangedDocuments.ActiveArrangedDocumentChanged += this.OnActiveDocumentChanged;
                    }
                }
            }
        }

        public object ActiveImageViewer
        {
            get
            {
                return this.activeImageViewer;
            }
            set
            {
                if (!ReferenceEquals(this.activeImageViewer, value))
                {
                    // A value that is not an Image2dViewModel is stored as null. The same viewer
                    // becomes the data context of the Dimensions, Display and Player option
                    // panels, so those panels act on the active image.
                    this.activeImageViewer = value as Image2dViewModel;
                    this.OptionsDataContexts.RegisterDataContext("Dimensions", this.activeImageViewer);
                    this.OptionsDataContexts.RegisterDataContext("Display", this.activeImageViewer);
                    this.OptionsDataContexts.RegisterDataContext("Player", this.activeImageViewer);
                    this.OnPropertyChanged("ActiveImageViewer");
                }
            }
        }

        public bool IsSynchronized
        {
            get
            {
                return this.isSynchronized;
            }
            set
            {
                if (this.isSynchronized != value)
                {
                    this.isSynchronized = value;
                    // When synchronization is switched on, the offsets are measured first, so the
                    // current relative placement of the images is the one that is kept.
                    if (this.isSynchronized)
                    {
                        this.GetCurrentOffset();
                    }

                    // Listening to the active viewer is always removed first. It resumes only when
                    // synchronization is on, followed by SynchronizeAll, so the other viewers
                    // catch up with changes made while it was off.
                    this.StopListening(this.activeImageViewer);
                    if (this.activeImageViewer != null)
                    {
                        this.InternalSetDisplaySetting(this.activeImageViewer.DisplaySetting);
                        if (this.isSynchronized)
                        {
                            this.StartListening(this.activeImageViewer);
                            this.SynchronizeAll();
                        }
                    }

                    this.OnPropertyChanged("IsSynchronized");
                }
            }
        }

        /// <summary>
        /// Measures how far the other viewers' viewports sit from the active one. Example: an
        /// active viewport at (100, 50) and another at (130, 40) give an offset of (30, -10). Every
        /// non-active viewer writes the same two fields, so with several of them the last one
        /// visited sets the offset. Nothing changes when there is no active arranged document or
        /// its viewer is not an Image2dViewModel.
        /// </summary>
        internal void GetCurrentOffset()
        {
            if (this.ActiveArrangedDocument == null)
            {
                return;
            }

            Image2dViewModel activeViewer = this.ActiveArrangedDocument.Viewer as Image2dViewModel;
            if (activeViewer == null)
            {
                return;
            }

            Rect activeViewport = activeViewer.Viewport;
            foreach (ArrangedDocument arrangedDocument in this.arrangedDocuments.Items)
            {
                if (arrangedDocument != this.activeArrangedDocument)
                {
                    Image2dViewModel viewer = arrangedDocument.Viewer as Image2dViewModel;
                    if (viewer != null)
                    {
                        this.offsetX = viewer.Viewport.X - activeViewport.X;
                        this.offsetY = viewer.Viewport.Y - activeViewport.Y;
                    }
                }
            }
        }

        internal void AddDocument(ImageDocument document)
        {
            // The collection is created through the property setter, so the event subscription and
            // the active-document refresh take place.
            if (this.arrangedDocuments == null)
            {
                this.ArrangedDocuments = new ArrangedDocumentCollection();
            }

            this.arrangedDocuments.Add(document, false);
            // ArrangedDocuments is raised again because adding changes the contents without
            // replacing the reference, and the setter only reports replacements.
            this.OnPropertyChanged("ArrangedDocuments");
        }

        protected override void OnDataChanged(object oldData, object newData)
        {
            base.OnDataChanged(oldData, newData);
            // The data is used only if it is a MultiImageDocument; data of any other type clears
            // the arranged documents.
            this.InitializeInternalDocument(newData as MultiImageDocument);
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            // IsActive is set before UpdateActiveImageViewer, which listens to the viewer only
            // while the view is active and synchronized. The active document and viewer are
            // re-read because their events were not received while the view was deactivated.
            this.IsActive = true;
            this.isVisible = true;
            this.StartListening(this.activeImageViewer);
            this.StartListening(this.activeArrangedDocument);
            this.StartListening(this.multiImage);
            if (this.arrangedDocuments != null)
            {
                this.arrangedDocuments.ActiveArrangedDocumentChanged += this.OnActiveDocumentChanged;
            }

            this.UpdateActiveArrangedDocument();
            this.UpdateActiveImageViewer();
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();
            // Clearing visibility and stopping every listener means the viewers are not
            // synchronized while the view is inactive.
            this.isVisible = false;
            this.IsActive = false;
            this.StopListening(this.activeImageViewer);
            this.StopListening(this.activeArrangedDocument);
            this.StopListening(this.multiImage);
            this.StopListening(this.activeDisplaySetting);
            if (this.arrangedDocuments != null)
            {
                this.arrangedDocuments.ActiveArrangedDocumentChanged -= this.OnActiveDocumentChanged;
            }
        }

        /// <summary>
        /// Dispatches a change by sender identity. The active arranged document, active viewer,
        /// active display setting and multi-image document each have their own handler, and any
        /// other sender gets only the base handling.
        /// </summary>
        protected override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!this.isVisible)
            {
                return;
            }

            base.OnObservedObjectPropertyChanged(sender, e);
            if (sender == null)
            {
                return;
            }

            if (ReferenceEquals(sender, this.activeArrangedDocument))
            {
                this.OnActiveArrangedDocumentPropertyChanged(e.PropertyName);
            }
            else if (ReferenceEquals(sender, this.activeImageViewer))
            {
                this.OnActiveImageViewerPropertyChanged(e.PropertyName);
            }
            else if (ReferenceEquals(sender, this.activeDisplaySetting))
            {
                this.OnActiveDisplaySettingPropertyChanged(e.PropertyName);
            }
            else if (ReferenceEquals(sender, this.multiImage))
            {
                this.OnMultiImagePropertyChanged(e.PropertyName);
            }
        }

        /// <summary>
        /// All three option panels resolve to the active viewer, which is null when there is none;
        /// other names fall through to the base.
        /// </summary>
        protected override object GetOptionsDataContext(string name)
        {
            if (name == "Dimensions")
            {
                return this.activeImageViewer;
            }

            if (name == "Display")
            {
                return this.activeImageViewer;
            }

            if (name == "Player")
            {
                return this.activeImageViewer;
            }

            return base.GetOptionsDataContext(name);
        }

        /// <summary>
        /// Maps each viewer property change to the matching synchronization, comparing exact,
        /// case-sensitive names. A new DisplaySetting only swaps the tracked setting and does not
        /// merge it into the other viewers.
        /// </summary>
        private void OnActiveImageViewerPropertyChanged(string propertyName)
        {
            if (propertyName.Equals("Viewport", StringComparison.Ordinal))
            {
                this.SynchronizeViewport();
            }
            else if (propertyName.Equals("Zoom", StringComparison.Ordinal))
            {
                this.SynchronizeProperty("Zoom");
            }
            else if (propertyName.Equals("ImageAccessorBounds", StringComparison.Ordinal))
            {
                this.SynchronizeImageAccessorBounds();
            }
            else if (propertyName.Equals("DisplaySetting", StringComparison.Ordinal))
            {
                this.InternalSetDisplaySetting(this.activeImageViewer.DisplaySetting);
            }
        }

        private void OnActiveDisplaySettingPropertyChanged(string propertyName)
        {
            // Only a ModificationId change triggers the merge; other display-setting notifications
            // are not pushed to the other viewers.
            if (propertyName.Equals("ModificationId", StringComparison.Ordinal))
            {
                this.SynchronizeDisplaySetting();
            }
        }

        private void OnMultiImagePropertyChanged(string propertyName)
        {
            if (propertyName.Equals("ArrangedDocuments", StringComparison.Ordinal))
            {
                this.ArrangedDocuments = this.multiImage.ArrangedDocuments;
            }
        }

        private void OnActiveArrangedDocumentPropertyChanged(string propertyName)
        {
            if (propertyName.Equals("Viewer", StringComparison.Ordinal))
            {
                this.UpdateActiveImageViewer();
            }
            else if (propertyName.Equals("Document", StringComparison.Ordinal) &&
                     this.activeArrangedDocument.Document == null)
            {
                // A Document set to null means the image is gone. The arranged document is copied
                // to a local so every detach step acts on the same object: its listeners and
                // viewer are detached before it is removed from the collection.
                ArrangedDocument removedDocument = this.activeArrangedDocument;
                this.StopListening(removedDocument);
                this.StopListening(this.activeDisplaySetting);
                this.StopListening(removedDocument.Viewer as Image2dViewModel);
                removedDocument.Viewer = null;
                this.arrangedDocuments.Remove(removedDocument);
            }
        }

        /// <summary>
        /// Stops listening to the previous display setting and records the new one as the source
        /// that SynchronizeDisplaySetting merges; the new one is listened to while the view is
        /// synchronized and active.
        /// </summary>
        private void InternalSetDisplaySetting(DisplaySetting displaySetting)
        {
            this.StopListening(this.activeDisplaySetting);
            this.activeDisplaySetting = displaySetting;
            if (this.activeDisplaySetting != null && this.isSynchronized && this.IsActive)
            {
                this.StartListening(this.activeDisplaySetting);
            }
        }

        /// <summary>
        /// Handles the collection's active-document event: it moves to the new active arranged
        /// document, then to its viewer, and then announces ActiveDocument.
        /// </summary>
        private void OnActiveDocumentChanged(object sender, EventArgs e)
        {
            this.UpdateActiveArrangedDocument();
            this.UpdateActiveImageViewer();
            this.OnPropertyChanged("ActiveDocument");
        }

        /// <summary>
        /// Detaches from the previous multi-image document before replacing it. A null document
        /// clears the arranged documents, and the property setter then also unsubscribes from the
        /// old collection.
        /// </summary>
        private void InitializeInternalDocument(MultiImageDocument multiImageDocument)
        {
            this.StopListening(this.multiImage);
            this.multiImage = multiImageDocument;
            if (this.multiImage != null)
            {
                this.ArrangedDocuments = this.multiImage.ArrangedDocuments;
                this.StartListening(this.multiImage);
            }
            else
            {
                this.ArrangedDocuments = null;
            }
        }

        /// <summary>
        /// Without a collection, the current active arranged document is left as it is. Otherwise
        /// the listener moves from the old active document to the new one.
        /// </summary>
        private void UpdateActiveArrangedDocument()
        {
            if (this.arrangedDocuments != null)
            {
                this.StopListening(this.activeArrangedDocument);
                this.activeArrangedDocument = this.arrangedDocuments.ActiveArrangedDocument;
                this.StartListening(this.activeArrangedDocument);
            }
        }

        /// <summary>
        /// Listening to the old viewer always stops first. The new viewer's display setting is
        /// tracked whenever there is a viewer, but the viewer itself is listened to only while the
        /// view is synchronized and active, so changes made otherwise stay local.
        /// </summary>
        private void UpdateActiveImageViewer()
        {
            this.StopListening(this.activeImageViewer);
            if (this.activeArrangedDocument != null)
            {
                this.ActiveImageViewer = this.activeArrangedDocument.Viewer;
                if (this.activeImageViewer != null)
                {
                    this.InternalSetDisplaySetting(this.activeImageViewer.DisplaySetting);
                    if (this.isSynchronized && this.IsActive)
                    {
                        this.StartListening(this.activeImageViewer);
                    }
                }
            }
            else
            {
                this.ActiveImageViewer = null;
            }
        }

        /// <summary>
        /// Reads the named property from the active viewer by reflection and writes its value to
        /// each other Image2dViewModel. GetProperty gives null for an unknown name, so the name
        /// must exist on both viewer types.
        /// </summary>
        private void SynchronizeProperty(string propertyName)
        {
            PropertyInfo sourceProperty = this.activeImageViewer.GetType().GetProperty(propertyName);
            object value = sourceProperty.GetValue(this.activeImageViewer, null);
            foreach (ArrangedDocument arrangedDocument in this.arrangedDocuments.Items)
            {
                if (arrangedDocument != null)
                {
                    Image2dViewModel viewer = arrangedDocument.Viewer as Image2dViewModel;
                    if (viewer != null && viewer != this.activeImageViewer)
                    {
                        PropertyInfo targetProperty = viewer.GetType().GetProperty(propertyName);
                        targetProperty.SetValue(viewer, value, null);
                        viewer.Zoom = this.activeImageViewer.Zoom;
                    }
                }
            }
        }

        private void SynchronizeAll()
        {
            // Without an active viewer or a collection, nothing is pushed.
            if (this.activeImageViewer == null || this.arrangedDocuments == null)
            {
                return;
            }

            this.SynchronizeViewport();
            this.SynchronizeImageAccessorBounds();
            this.SynchronizeDisplaySetting();
            this.SynchronizeProperty("Zoom");
            this.SynchronizeProperty("IsInterpolationEnabled");
            this.SynchronizeProperty("IsAutoZoom");
        }

        /// <summary>
        /// Moves each other viewer's origin to the active viewport's top-left corner plus the
        /// stored offset. Continuing the offset example: an offset of (30, -10) and an active
        /// top-left of (200, 80) place the other origin at (230, 70).
        /// </summary>
        private void SynchronizeViewport()
        {
            Rect viewport = this.activeImageViewer.Viewport;
            Point origin = new Point(viewport.Left, viewport.Top);
            foreach (ArrangedDocument arrangedDocument in this.arrangedDocuments.Items)
            {
                if (arrangedDocument != null)
                {
                    Image2dViewModel viewer = arrangedDocument.Viewer as Image2dViewModel;
                    if (viewer != null && viewer != this.activeImageViewer)
                    {
                        viewer.ViewportOrigin = new Point(origin.X + this.offsetX, origin.Y + this.offsetY);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the active viewer's start positions in non-spatial dimensions to the other
        /// viewers. X, Y and C are skipped, as is any dimension missing from a viewer's view
        /// aspect. An index beyond the target's size is ignored: a Z start of 7 is applied to a
        /// viewer whose Z size is 10 but not to one whose Z size is 5.
        /// </summary>
        private void SynchronizeImageAccessorBounds()
        {
            SubsetBounds bounds = this.activeImageViewer.ImageAccessorBounds;
            foreach (ArrangedDocument arrangedDocument in this.arrangedDocuments.Items)
            {
                if (arrangedDocument != null)
                {
                    Image2dViewModel viewer = arrangedDocument.Viewer as Image2dViewModel;
                    if (viewer != null && viewer != this.activeImageViewer)
                    {
                        foreach (ImageDimensionRange range in bounds)
                        {
                            ImageDimension dimension = range.Dimension;
                            if (dimension != ImageDimension.X &&
                                dimension != ImageDimension.Y &&
                                dimension != ImageDimension.C &&
                                viewer.ViewAspect.Dimensions.Contains(dimension.ToString()))
                            {
                                int index = range.Start;
                                if (index < viewer.ImageDocumentBounds.GetSize(dimension))
                                {
                                    viewer.ViewAspect.SetCurrentIndex(dimension, index);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Merges the tracked display setting into each other viewer's own setting instead of
        /// replacing it. Nothing happens until a display setting has been recorded.
        /// </summary>
        private void SynchronizeDisplaySetting()
        {
            if (this.activeDisplaySetting == null)
            {
                return;
            }

            foreach (ArrangedDocument arrangedDocument in this.arrangedDocuments.Items)
            {
                if (arrangedDocument != null)
                {
                    Image2dViewModel viewer = arrangedDocument.Viewer as Image2dViewModel;
                    if (viewer != null && viewer != this.activeImageViewer)
                    {
                        viewer.DisplaySetting.Merge(this.activeDisplaySetting, true, true);
                    }
                }
            }
        }
    }
}
