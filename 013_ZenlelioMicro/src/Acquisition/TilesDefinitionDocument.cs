/*
 * An image document typed "TilesDefinition" and named "Tiles Definition" that refuses both
 * synchronous and asynchronous saving and does not track modifications.
 */
using Zenlelio.Micro.Document;
using CyriTix;

namespace Zenlelio.Micro.Acquisition
{
    public class TilesDefinitionDocument : ImageDocument
    {
        public TilesDefinitionDocument()
            : base()
        {
            SetDocumentType("TilesDefinition");
            IsModifiedHandlingEnabled = false;
            Name = "Tiles Definition";
        }

        protected override bool CanSaveCore()
        {
            return false;
        }

        protected override bool CanSaveAsyncCore()
        {
            return false;
        }

        /// <summary>
        /// When added to a document collection, it goes at the end by default.
        /// </summary>
        protected override DocumentCollectionInsertPosition GetDefaultInsertPositionCore()
        {
            return DocumentCollectionInsertPosition.Last;
        }
    }
}
