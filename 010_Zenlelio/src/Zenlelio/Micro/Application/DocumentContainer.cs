/*
 * One open document of the document area: the document, the views that show it (ViewInfos, the
 * current one is the view on screen), what kind of image it holds, whether that image is still
 * being acquired, and its activity state. Close raises BeforeClosing, then Closing, closes the
 * document and, once the document is closed, raises Closed; a document whose close is cancelled
 * stays open in its container.
 */
using System;
using System.ComponentModel;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.UI.Configuration;

namespace Zenlelio.Micro.Application
{
    public partial class DocumentContainer : INotifyPropertyChanged, IDisposable
    {
        private readonly DocumentBase document;
        private readonly ViewInfoCollection viewInfos = new ViewInfoCollection();
        private ImageDocumentType containedImageType = ImageDocumentType.Main;
        private bool isContainedImageUpdating;
        private DocumentActiveState activeState = DocumentActiveState.IsIdle;
        private object content;
        private bool isClosed;
        private readonly UIDocumentWindowTemplate documentWindowTemplate;

        public DocumentContainer(DocumentBase document)
        {
            this.document = document;
        }

        /// <summary>
        /// A container whose window is built from the given document window template (panes and
        /// view options area) instead of the one of its document type (wizards show their own).
        /// </summary>
        public DocumentContainer(DocumentBase document, UIDocumentWindowTemplate documentWindowTemplate)
            : this(document)
        {
            this.documentWindowTemplate = documentWindowTemplate;
        }

        /// <summary>
        /// Whether the document of a container is being acquired (active), halted (paused) or
        /// neither (idle).
        /// </summary>
        public enum DocumentActiveState
        {
            IsIdle,
            IsActive,
            IsPaused,
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised first when the container closes, before its document is asked to close.
        /// </summary>
        public event EventHandler BeforeClosing;

        /// <summary>
        /// Raised when the container closes, right before its document is asked to close.
        /// </summary>
        public event EventHandler Closing;

        /// <summary>
        /// Raised once the container and its document are closed.
        /// </summary>
        public event EventHandler Closed;

        public DocumentBase Document
        {
            get { return this.document; }
        }

        /// <summary>
        /// Gets the template the container's window is built from; null: the one of its document type.
        /// </summary>
        public UIDocumentWindowTemplate DocumentWindowTemplate
        {
            get { return this.documentWindowTemplate; }
        }

        /// <summary>
        /// Gets the views of the document; the current item is the view on screen.
        /// </summary>
        public ViewInfoCollection ViewInfos
        {
            get { return this.viewInfos; }
        }

        /// <summary>
        /// Gets or sets the element that shows the container (e.g. its tab).
        /// </summary>
        public object Content
        {
            get { return this.content; }
            set
            {
                if (this.content != value)
                {
                    this.content = value;
                    this.OnPropertyChanged("Content");
                }
            }
        }

        /// <summary>
        /// Gets or sets the document control that shows the container's views (set by that
        /// control when it takes the container; typed object so that this class needs no WPF).
        /// </summary>
        public object DocumentControl { get; set; }

        public ImageDocumentType ContainedImageType
        {
            get { return this.containedImageType; }
            set
            {
                if (this.containedImageType != value)
                {
                    this.containedImageType = value;
                    this.OnPropertyChanged("ContainedImageType");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the contained image is still being updated (a running live or
        /// continuous acquisition).
        /// </summary>
        public bool IsContainedImageUpdating
        {
            get { return this.isContainedImageUpdating; }
            set
            {
                if (this.isContainedImageUpdating != value)
                {
                    this.isContainedImageUpdating = value;
                    this.OnPropertyChanged("IsContainedImageUpdating");
                }
            }
        }

        public DocumentActiveState ActiveState
        {
            get { return this.activeState; }
            set
            {
                if (this.activeState != value)
                {
                    this.activeState = value;
                    this.OnPropertyChanged("ActiveState");
                }
            }
        }

        /// <summary>
        /// Gets whether the container has been closed.
        /// </summary>
        public bool IsClosed
        {
            get { return this.isClosed; }
        }

        /// <summary>
        /// Closes the container and its document; a handler of the document's Closing event may
        /// cancel.
        /// </summary>
        /// <returns>True when the container is closed.</returns>
        public bool Close()
        {
            return this.Close(false);
        }

        /// <summary>
        /// Closes the container and its document.
        /// </summary>
        /// <param name="ignoreCancel">True to close the document even when a handler cancels.</param>
        /// <returns>True when the container is closed.</returns>
        public bool Close(bool ignoreCancel)
        {
            if (this.isClosed)
            {
                return true;
            }

            this.BeforeClosing?.Invoke(this, EventArgs.Empty);
            this.Closing?.Invoke(this, EventArgs.Empty);

            if (this.document != null && !this.document.IsClosed)
            {
                this.document.Close(ignoreCancel);
                if (!this.document.IsClosed)
                {
                    return false;
                }
            }

            this.isClosed = true;
            this.Closed?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Closes the container (and its document) if it is still open, and lets go of its views.
        /// </summary>
        public void Dispose()
        {
            this.Close(true);
            this.viewInfos.Clear();
        }

        /// <summary>
        /// Gets the name of the contained document, by which views find their slots of a container
        /// that has been closed and removed.
        /// </summary>
        public string FinalizeInfo => this.document?.Name;

        public override string ToString()
        {
            return this.document != null ? this.document.Name : base.ToString();
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
