using System.Collections.ObjectModel;

namespace Zenlelio.Micro
{
    /// <summary>
    /// The document files that a search found; lists bind to it and follow its changes.
    /// </summary>
    public class DocumentInfoCollection : ObservableCollection<DocumentInfo>
    {
    }
}
