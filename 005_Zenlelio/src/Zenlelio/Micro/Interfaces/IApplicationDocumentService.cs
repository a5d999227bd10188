/*
 * Service exposing the application's document categories as one get-only collection set.
 */
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Interfaces
{
    public interface IApplicationDocumentService: IService
    {
        DocumentCollectionSet Categories { get; }
    }
}
