using System;
using CyriTix;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// Follows the image document that a running experiment writes: the document is held under an
    /// update lock of its owner while the experiment writes it; each TriggerReOpen brings its
    /// bounds up to the data written so far and tells the listeners, and OpenFinally releases the
    /// lock and tells them that the document is finished.
    /// </summary>
    public class ExperimentImageDocumentHelper
    {
        private ImageDocument imageDocument;
        private IDisposable updateLock;

        /// <summary>
        /// Raised after each reopen of the followed document.
        /// </summary>
        public event EventHandler<ExperimentImageDocumentReopenedEventArgs> ExperimentImageDocumentReopened;

        /// <summary>
        /// Handed to the document on opening: tiles experiments update their views themselves.
        /// </summary>
        public bool SuppressUpdateForTiles { get; set; }

        public bool UseDownScaledDataOnly { get; set; }

        public bool UseSingleZPlaneOnly { get; set; }

        public bool BlockSharedPixelAccess { get; set; }

        /// <summary>
        /// The document followed now; null when none.
        /// </summary>
        public ImageDocument ImageDocument
        {
            get { return this.imageDocument; }
        }

        public bool IsPreview { get; private set; }

        public bool IsCurrent { get; private set; }

        public bool IsTempFile { get; private set; }

        /// <summary>
        /// Starts following the document of a new experiment run; a document still followed is
        /// finished first.
        /// </summary>
        public void OpenExperimentImageDocumentInitially(ImageDocument imageDocument, object lockOwner, string lockOwnerId, bool isPreview, bool isCurrent, bool isTempFile = false)
        {
            this.OpenFinally();
            if (imageDocument == null)
            {
                return;
            }

            this.imageDocument = imageDocument;
            this.IsPreview = isPreview;
            this.IsCurrent = isCurrent;
            this.IsTempFile = isTempFile;
            imageDocument.SuppressUpdateForTiles = this.SuppressUpdateForTiles;
            this.updateLock = imageDocument.BeginUpdate(lockOwner, lockOwnerId, "Experiment image document");
        }

        /// <summary>
        /// Called when the experiment has written new data into the followed document.
        /// </summary>
        public void TriggerReOpen()
        {
            if (this.imageDocument != null)
            {
                this.Reopen(false);
            }
        }

        /// <summary>
        /// Ends following the document: releases the update lock and reopens it a last time.
        /// </summary>
        public void OpenFinally()
        {
            if (this.imageDocument == null)
            {
                return;
            }

            if (this.updateLock != null)
            {
                this.updateLock.Dispose();
                this.updateLock = null;
            }

            this.Reopen(true);
            this.imageDocument = null;
        }

        private void Reopen(bool isFinished)
        {
            ImageDocument document = this.imageDocument;
            if (!document.IsDisposed)
            {
                document.RecalculateBounds();
            }

            this.ExperimentImageDocumentReopened?.Invoke(this, new ExperimentImageDocumentReopenedEventArgs(document, isFinished));
        }
    }
}
