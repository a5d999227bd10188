/*
 * Declares a collection of document information groups keyed by string, with its storage behaviour
 * inherited from ObservableKeyedCollection.
 */
using System;
using Zenlelio.Micro.Core;


namespace Zenlelio.Micro
{
    public class DocumentInformationGroupCollection : ObservableKeyedCollection<string, DocumentInformationGroup>
    {
        protected override string GetKeyForItem(DocumentInformationGroup item)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
