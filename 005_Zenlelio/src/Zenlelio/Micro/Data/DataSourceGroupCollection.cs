using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Data
{
  /// <summary>
  /// Provides a collection of <see cref="DataSourceGroup"/> objects. It has a fixed key string accessor
  /// using the value of <see cref="DataSourceGroup.Id"/>.
  /// </summary>
  public class DataSourceGroupCollection : KeyedCollection<string, DataSourceGroup>, IXPersistable
  {
    /// <inheritdoc/>
    public void LoadFromXml(IXStorage st)
    {
      var elements = st.GetElements();
      foreach (var e in elements)
      {
        var id = e.GetAttributeValue("Id", string.Empty);
        DataSourceGroup? definition = null;
        // Existing groups are reloaded in place, which fully replaces their reference list.
        if (this.Contains(id))
        {
          definition = this[id];
          // If the XML lacks an Id the group's Id becomes empty while its collection key stays the
          // old one.
          definition.LoadFromXml(e);
        }
        else
        {
          definition = new DataSourceGroup(id);
          definition.LoadFromXml(e);

          this.Add(definition);
        }
      }
    }

    /// <inheritdoc/>
    public void SaveToXml(IXStorage st)
    {
      st.RemoveNodes();
      foreach (var definition in this)
      {
        var node = st.AddElement("DataSourceGroup");
        definition.SaveToXml(node);
      }
    }

    /// <summary>
    /// Gets the key for an item.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns>The item identifier.</returns>
    protected override string GetKeyForItem(DataSourceGroup item)
    {
      // The Id must stay stable while the group is in the collection.
      return item.Id;
    }
  }
}
