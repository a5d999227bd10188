using Zenlelio.Micro.Document;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.UI;
using System.Windows.Controls;

namespace Zenlelio.Micro
{
    /// <summary>
    /// The document manager.
    /// </summary>
    public class DocumentManager
    {
        private DocumentContainerArea documentDisplay;
        private DocumentFactory documentFactory = new DocumentFactory();
        private DocumentCollection openDocuments = new DocumentCollection();

        /// <summary>
        /// Field initializers run before this body, so openDocuments already exists here. The
        /// display gets that same collection instance, so it follows additions and removals.
        /// </summary>
        public DocumentManager()
        {
            this.documentDisplay = new DocumentContainerArea(this.OpenDocuments);
        }

        /// <summary>
        /// Get collection of open documents. 
        /// </summary>
        public DocumentCollection OpenDocuments
        {
            get
            {
                return this.openDocuments;
            }
        }

        /// <summary>
        /// Gets the document display.
        /// </summary>
        /// <value>The document display.</value>
        public DocumentContainerArea DocumentDisplay
        {
            get
            {
                return this.documentDisplay;
            }
        }

        /// <summary>
        /// The application document factory.
        /// </summary>
        public DocumentFactory DocumentFactory
        {
            get
            {
                return this.documentFactory;
            }
        }
    }
}
