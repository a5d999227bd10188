namespace Zenlelio.Micro.Document
{
    using System;
    using Zenlelio.Micro.Interfaces;

    /// <summary>
    /// The document categories of the application: one document collection per document type,
    /// found by that type's name without regard to case (see
    /// <see cref="Zenlelio.Micro.Application.DocumentCategories"/>). It starts with the collections
    /// registered as plug-ins of <see cref="IDocumentCollection"/>; parts register other collections
    /// with Add; enumerating the set yields the registered collections.
    /// </summary>
    public class DocumentCollectionSet : CaseInsensitiveObservableKeyedCollection<IDocumentCollection>, IApplicationDocumentService
    {
        /// <summary>
        /// Adds one instance of each class registered as a plug-in of <see cref="IDocumentCollection"/>
        /// (the first of a document type wins). A collection that cannot be built is reported in
        /// the local event log and left out, as the reflector does with a plug-in it cannot list.
        /// </summary>
        public DocumentCollectionSet()
        {
            Reflection.TypesCollection plugIns = Reflection.AssemblyAttributeReflector.Instance.GetTypesForPlugIn(typeof(IDocumentCollection));
            if (plugIns == null)
            {
                return;
            }

            foreach (Reflection.TypeInformation info in plugIns.Values)
            {
                try
                {
                    var collection = info.CreateInstance() as IDocumentCollection;
                    if (collection != null && collection.DocumentType != null && !Contains(collection.DocumentType))
                    {
                        Add(collection);
                    }
                }
                catch (Exception exception)
                {
                    Diagnostics.LocalEventLog.Instance.Add(Diagnostics.LocalEventType.Warning, string.Format("{0}: {1}", info.TypeName, exception.Message));
                }
            }
        }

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
