/*
 * Keyed collection of DataItem objects, each indexed by its own Key string.
 */
using System;
using Zenlelio.Micro.Core;

namespace Zenlelio.Micro.Data
{
    public class DataItemCollection : ObservableKeyedCollection<string, DataItem>
    {
        protected override String GetKeyForItem(DataItem item)
        {
            return item.Key;
        }
    }
}
