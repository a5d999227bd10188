/*
 * Pairs a document object with a viewer object; both are settable and untyped.
 */
namespace Zenlelio.Micro.Interfaces
{
    public interface IDocumentView
    {
        object Document { get; set; }
        object Viewer { get; set; }
    }
}
