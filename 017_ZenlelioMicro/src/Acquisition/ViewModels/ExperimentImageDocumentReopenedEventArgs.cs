using System;
using CyriTix;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// Tells that the image document of a running experiment shows the data written so far, and
    /// whether the experiment has finished writing it.
    /// </summary>
    public class ExperimentImageDocumentReopenedEventArgs : EventArgs
    {
        public ExperimentImageDocumentReopenedEventArgs(ImageDocument imageDocument, bool isFinished)
        {
            this.ImageDocument = imageDocument;
            this.IsFinished = isFinished;
        }

        public ImageDocument ImageDocument { get; private set; }

        /// <summary>
        /// True for the last notification of a document, when the experiment no longer writes it.
        /// </summary>
        public bool IsFinished { get; private set; }
    }
}
