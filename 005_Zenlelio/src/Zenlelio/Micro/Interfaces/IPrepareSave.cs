/*
 * Lets an object prepare a document before it is saved.
 */
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Interfaces
{
    public interface IPrepareSave
    {
        void PrepareSave(DocumentBase document);
    }
}
