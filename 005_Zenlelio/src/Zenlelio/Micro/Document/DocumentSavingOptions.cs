namespace Zenlelio.Micro.Document
{
    /// <summary>
    /// The options of a background save of a document, handed through to
    /// <c>DocumentBase.AsyncSaveWorkerDoWorkCore</c>; documents with saving options of their own
    /// derive from it.
    /// </summary>
    public class DocumentSavingOptions
    {
    }
}
