namespace Zenlelio.Micro.Document
{
    using Zenlelio.Micro.Interfaces;

    /// <summary>
    /// The document categories of the application: one document collection per document type,
    /// found by that type's name without regard to case (see
    /// <see cref="Zenlelio.Micro.Application.DocumentCategories"/>). Parts register their
    /// collections with Add; enumerating the set yields the registered collections.
    /// </summary>
    public class DocumentCollectionSet : CaseInsensitiveObservableKeyedCollection<IDocumentCollection>, IApplicationDocumentService
    {
        /// <summary>
        /// The set itself is the service that <see cref="ApplicationDocumentManager"/> hands out.
        /// </summary>
        public DocumentCollectionSet Categories
        {
            get { return this; }
        }

        /// <summary>
        /// Gets the collection registered for a document type, or null when none is registered.
        /// </summary>
        public new IDocumentCollection this[string category]
        {
            get { return category != null && Contains(category) ? base[category] : null; }
        }

        protected override string GetKeyForItem(IDocumentCollection item)
        {
            return item.DocumentType;
        }
    }
}
