using Zenlelio.Micro;
using Zenlelio.Micro.Interfaces;

namespace CyriTix
{
  /// <summary>
  /// Base for items kept in a CustomStorage; the items are identified by Name.
  /// </summary>
  public abstract class CustomStorageItem
  {
    private string name;

    protected CustomStorageItem(string storageName)
    {
      name = storageName;
    }

    public string Name
    {
      get { return name; }
      set { name = value; }
    }
  }

  /// <summary>
  /// Custom storage element list
  /// </summary>
  public class CustomStorage : CustomStorageItem, IPrepareSave
  {
    private CustomStorageItemCollection storageItems;

    public CustomStorage()
      : base("CustomStorage")
    {
    }

    /// <summary>
    /// Returns list objects to be persisted
    /// </summary>
    public CustomStorageItemCollection StorageItems
    {
      // The collection is created on first access, which PrepareSave avoids by reading the field.
      get { return storageItems ?? (storageItems = new CustomStorageItemCollection()); }
    }

    #region Implementation of IPrepareSave

    /// <summary>
    /// IPrepareSave implementation
    /// </summary>
    /// <param name="document">document instance calling this
    /// <see cref="CustomStorage" /> instance
    /// </param>
    public void PrepareSave(Zenlelio.Micro.Document.DocumentBase document)
    {
      if (storageItems != null)
      {
        foreach (var storageItem in storageItems)
        {
          // Only items that implement IPrepareSave take part; the others are left alone.
          var prepareSave = storageItem as IPrepareSave;
          if (prepareSave != null)
          {
            prepareSave.PrepareSave(document);
          }
        }
      }
    }

    #endregion
  }

  /// <summary>
  /// Collection of custom storage items
  /// </summary>
  public class CustomStorageItemCollection : FreezableObservableCollection<CustomStorageItem>
  {
    /// <summary>
    /// Returns the first item with the given name, null if there is none.
    /// </summary>
    public CustomStorageItem Find(string name)
    {
      foreach (var item in this)
      {
        // Names are compared by ordinal string equality, so they are case-sensitive.
        if (item.Name == name)
        {
          return item;
        }
      }

      return null;
    }
  }
}
