using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;

namespace Zenlelio.Micro.Data
{
  /// <summary>
  /// Provides a grouping of metadata identifiers.
  /// </summary>
  [DebuggerDisplay("{Id} {Text}")]
  public class DataSourceGroup : IXPersistable
  {
    /// <summary>
    /// Keyed by reference id so duplicate references in XML collapse to one; ordering of Items is
    /// not guaranteed.
    /// </summary>
    private readonly Dictionary<string, string> items = new Dictionary<string, string>();

    /// <summary>
    /// Initializes a new instance of the <see cref="DataSourceGroup"/> class.
    /// </summary>
    /// <param name="id">The group identifier.</param>
    public DataSourceGroup(string id)
    {
      this.Id = id;
    }

    /// <summary>
    /// Gets or sets the group identifier.
    /// </summary>
    /// <value>The identifier.</value>
    public string Id { get; private set; }

    /// <summary>
    /// Gets or sets the localize identifier.
    /// </summary>
    /// <value>The localize identifier.</value>
    public string? LocalizeId { get; set; }

    /// <summary>
    /// Gets or sets the display text.
    /// </summary>
    /// <value>
    /// The text.
    /// </value>
    public string? Text { get; set; }

    /// <summary>
    /// Gets the definition items.
    /// </summary>
    /// <value>
    /// The items.
    /// </value>
    public StringCollection Items
    {
      get
      {
        // Returns a new copy each call, so adding to it does not change the group.
        var result = new StringCollection();
        result.AddRange(this.items.Values.ToArray());
        return result;
      }
    }

    /// <summary>
    /// Loads the object model from a xml storage instance.
    /// </summary>
    /// <param name="st">The storage instance to load from.</param>
    public void LoadFromXml(IXStorage st)
    {
      // Loading replaces the references entirely, unlike the other fields which merge.
      this.items.Clear();

      // A missing Id attribute yields an empty Id, not the one passed to the constructor.
      this.Id = st.GetAttributeValue("Id", string.Empty);
      this.LocalizeId = st.GetElementValue("LocalizeId", this.LocalizeId);
      this.Text = st.GetElementValue("Text", this.Text);

      var node = st.GetElement("Items");
      if (node != null)
      {
        var itemNodes = node.GetElements("DataSourceRef");
        foreach (var itemNode in itemNodes)
        {
          var id = itemNode.GetAttributeValue("Id", string.Empty);
          // References without an Id are dropped.
          if (!string.IsNullOrEmpty(id))
          {
            this.items[id] = id;
          }
        }
      }
    }

    /// <summary>
    /// Saves the object model into the xml storage instance.
    /// </summary>
    /// <param name="st">The storage instance to save data into.</param>
    public void SaveToXml(IXStorage st)
    {
      // Clears the node first so reused storage does not keep stale children.
      st.RemoveNodes();

      st.SetAttributeValue("Id", this.Id);
      st.SetElementValue("LocalizeId", this.LocalizeId);
      st.SetElementValue("Text", this.Text);
      var node = st.AddElement("Items");

      foreach (var item in this.items.Values)
      {
        var itemNode = node.AddElement("DataSourceRef");
        itemNode.SetAttributeValue("Id", item);
      }
    }
  }
}
