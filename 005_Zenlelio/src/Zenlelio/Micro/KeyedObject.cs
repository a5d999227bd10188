/*
 * Indexes items by a string or caller-chosen key, so entries can be fetched by key as well as by
 * position; adding an item whose key equals one already present throws ArgumentException.
 */
using System;

namespace Zenlelio.Micro
{
  [Serializable]
  public class KeyedObject
  {
    public string Key { get; set; }
  }

  public class KeyedObjectCollection : System.Collections.ObjectModel.KeyedCollection<string, KeyedObject>
  {
    protected override string GetKeyForItem(KeyedObject item)
    {
      // The key is read when the item is inserted, so changing Key afterwards leaves the lookup by
      // key stale.
      return item.Key;
    }
  }

  public class SimpleKeyedCollection<TKey, TItem> : System.Collections.ObjectModel.KeyedCollection<TKey, TItem>
  {
    private readonly Func<TItem, TKey> getKeyForItem;

    public SimpleKeyedCollection(Func<TItem, TKey> getKeyForItem)
    {
      if (getKeyForItem == null)
      {
        throw new ArgumentNullException("getKeyForItem");
      }

      this.getKeyForItem = getKeyForItem;
    }

    protected override TKey GetKeyForItem(TItem item)
    {
      return this.getKeyForItem(item);
    }
  }
}
