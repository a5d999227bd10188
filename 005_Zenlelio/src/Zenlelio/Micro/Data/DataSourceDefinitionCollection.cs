using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Zenlelio.Micro.Data
{
  /// <summary>
  /// Provides a collection of <see cref="DataSourceDefinition"/> objects. It has a fixed key string accessor
  /// using the value of <see cref="DataSourceDefinition.Id"/>. In addition it provides a lookup dictionary
  /// based on <see cref="DataSourceDefinition.ValuePath"/>.
  /// </summary>
  public class DataSourceDefinitionCollection : KeyedCollection<string, DataSourceDefinition>, IXPersistable
  {
    private Dictionary<string, DataSourceDefinition> pathToItemMap =
        new Dictionary<string, DataSourceDefinition>();

    /// <summary>
    /// Gets the data source definition for a <see cref="DataSourceDefinition.ValuePath"/> property value.
    /// </summary>
    /// <param name="valuePath">The value path.</param>
    /// <returns>If no mapping was found for <paramref name="valuePath"/>, <c>null</c> is returned.</returns>
    public DataSourceDefinition? GetItemFromPath(string? valuePath)
    {
      if (string.IsNullOrEmpty(valuePath))
      {
        return null;
      }

      // Several definitions may share a path; the last one inserted wins.
      this.pathToItemMap.TryGetValue(valuePath, out var result);
      return result;
    }

    /// <inheritdoc/>
    public void LoadFromXml(IXStorage st)
    {
      var elements = st.GetElements();
      foreach (var e in elements)
      {
        // Elements without an Id all map to the empty key and merge into one definition.
        var id = e.GetAttributeValue("Id", string.Empty);
        DataSourceDefinition? definition = null;
        if (this.Contains(id))
        {
          definition = this[id];
          // Updating in place can change ValuePath, so the path map is refreshed afterwards.
          var oldPath = definition.ValuePath;
          definition.LoadFromXml(e);
          if (oldPath != definition.ValuePath)
          {
            this.UnmapPath(definition, oldPath);
            if (!string.IsNullOrEmpty(definition.ValuePath))
            {
              this.pathToItemMap[definition.ValuePath!] = definition;
            }
          }
        }
        else
        {
          definition = new DataSourceDefinition(id);
          definition.LoadFromXml(e);

          this.Add(definition);
        }
      }
    }

    /// <summary>
    /// Tries to get the definition for given meta-data identifier.
    /// </summary>
    /// <param name="id">The meta-data identifier.</param>
    /// <param name="definition">The output definition instance.</param>
    /// <returns><c>true</c> if method succeeds; otherwise, <c>false</c></returns>
    public bool TryGetItem(string id, out DataSourceDefinition? definition)
    {
      definition = this.Contains(id) ? this[id] : null;
      return definition != null;
    }

    /// <inheritdoc/>
    public void SaveToXml(IXStorage st)
    {
      // Existing child nodes are removed first so saving never appends to old content.
      st.RemoveNodes();
      foreach (var definition in this)
      {
        var node = st.AddElement("DataSourceDefinition");
        definition.SaveToXml(node);
      }
    }

    /// <summary>
    /// Gets the key for an item.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns>The item identifier.</returns>
    protected override string GetKeyForItem(DataSourceDefinition item)
    {
      // The Id must not change after insertion, or the key lookup goes stale.
      return item.Id;
    }

    /// <inheritdoc/>
    protected override void InsertItem(int index, DataSourceDefinition? item)
    {
      // Definitions without a value path are kept by Id but cannot be found by path.
      if (item != null && !string.IsNullOrEmpty(item.ValuePath))
      {
        this.pathToItemMap[item.ValuePath!] = item;
      }

      base.InsertItem(index, item);
    }

    /// <inheritdoc/>
    protected override void RemoveItem(int index)
    {
      var item = this[index];
      if (item != null && !string.IsNullOrEmpty(item.ValuePath))
      {
        // The path key is only released when this definition owns it.
        this.UnmapPath(item, item.ValuePath);
      }

      base.RemoveItem(index);
    }

    /// <inheritdoc/>
    protected override void SetItem(int index, DataSourceDefinition? item)
    {
      var existingItem = this[index];
      if (existingItem != null && !string.IsNullOrEmpty(existingItem.ValuePath))
      {
        this.UnmapPath(existingItem, existingItem.ValuePath);
      }

      if (item != null && !string.IsNullOrEmpty(item.ValuePath))
      {
        this.pathToItemMap[item.ValuePath!] = item;
      }

      base.SetItem(index, item);
    }

    /// <inheritdoc/>
    protected override void ClearItems()
    {
      this.pathToItemMap.Clear();
      base.ClearItems();
    }

    private void UnmapPath(DataSourceDefinition item, string? path)
    {
      if (string.IsNullOrEmpty(path) || !this.pathToItemMap.TryGetValue(path!, out var mapped) || !ReferenceEquals(mapped, item))
      {
        return;
      }

      this.pathToItemMap.Remove(path!);
      var other = this.LastOrDefault(d => d != null && !ReferenceEquals(d, item) && d.ValuePath == path);
      if (other != null)
      {
        this.pathToItemMap[path!] = other;
      }
    }
  }
}
