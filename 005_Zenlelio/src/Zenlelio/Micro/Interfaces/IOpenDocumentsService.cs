/*
 * Tracks the open documents and the current one, raising collection-change and current-document
 * events, and looks documents up by key string, by name within a document type, or by file name.
 */
using System;
using System.Collections.ObjectModel;
using Zenlelio.Micro.Document;
using System.Collections.Specialized;

namespace Zenlelio.Micro.Interfaces
{
    public interface IOpenDocumentsService : IService
    {
        ReadOnlyCollection<DocumentBase> OpenDocuments { get; }
        DocumentBase CurrentDocument { get; set; }
        void AddDocument(DocumentBase documentBase);
        void RemoveDocument(DocumentBase documentBase);
        event NotifyCollectionChangedEventHandler CollectionChanged;
        event EventHandler CurrentDocumentChanged;
        DocumentBase TryFindItemByDocumentToStringKey(string documentKey);
        DocumentBase TryFindItemByName(string documentType, string name);
        DocumentBase TryFindItemByFileName(string filename);
    }
}
