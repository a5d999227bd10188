/*
 * Builds pyramids for one image document through a PyramidHandler and saves the document once they
 * are done. ProcessDocument records the document and passes it to the handler. The completion
 * handler then reacts only to that same document, and only once.
 */
using System;
using CyriTix;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    class PyramidSaveHandlerWrapper
    {
        private readonly PyramidHandler handler;
        private ImageDocument document = null;

        public PyramidSaveHandlerWrapper(PyramidHandler handler)
        {
            this.handler = handler;
            this.handler.PyramidImageCompleted += OnPyramidCompleted;
        }

        public void ProcessDocument(ImageDocument doc)
        {
            if (doc == null)
                throw new ArgumentNullException("doc");

            this.document = doc;
            handler.ProcessDocument(doc);
        }

        private void OnPyramidCompleted(object sender, PyramidImageFinishedEventArgs e)
        {
            ImageDocument doc = (e.Document) as ImageDocument;

            // Completions for other documents are ignored. The check is by reference, not by
            // equality.
            if (object.ReferenceEquals(document, doc))
            {
                // Unsubscribing here makes the wrapper react to a single completion. Any later
                // completions are no longer seen.
                handler.PyramidImageCompleted -= OnPyramidCompleted;
                if (e.WasPyramized)
                {
                  // Saving happens only if pyramids were actually built, and it writes only the
                  // newly added sub-blocks.
                  document.Save(null, new ImageSavingOptions { AppendNewSubBlocksOnly=true});
                }
            }
        }
    }
}
