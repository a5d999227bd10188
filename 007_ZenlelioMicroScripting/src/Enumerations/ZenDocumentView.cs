namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// The type of a document view; image views are named "Image" plus the view's name.
    /// </summary>
    public enum ZenDocumentView
    {
        Unknown,
        Table,
    }
}
