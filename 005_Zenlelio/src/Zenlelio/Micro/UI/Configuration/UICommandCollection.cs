using System.Collections.ObjectModel;
using System.Xml.Serialization;
using Zenlelio.Micro.Core;
using Zenlelio.Micro.Interface;

namespace Zenlelio.Micro.UI.Configuration {
  /// <summary>
  /// Defines a collection of UICommand objects that are used to represent a pre-defined
  /// user interface command that can be wired by using the key to a control in the UI.
  /// </summary>
  public class UICommandCollection : KeyedCollection<string, UICommand>, IZisConfigure {
    private ConfigNode configNode = new ConfigNode();
    /// <summary>
    /// Makes use of the UICommand.Key property to locate the UICommand within the collection
    /// </summary>
    /// <param name="item">Item inside collection to use</param>
    /// <returns>Returns UICommand.Key as key for collection item</returns>
    protected override string GetKeyForItem(UICommand item) {
      return item.Key;
    }

    #region Implementation of IZisConfigure

    public object GetConfigNode() {
      return configNode;
    }


    /// <summary>
    /// Clears first, so a null, non-ConfigNode or child-less node leaves the collection empty
    /// instead of keeping earlier commands. A non-ConfigNode argument also makes GetConfigNode
    /// return null afterwards.
    /// </summary>
    public void Initialize(object configNode) {
      Clear();

      this.configNode = configNode as ConfigNode;
      if (this.configNode == null || this.configNode.ChildNodes == null) {
        return;
      }

      // Each child node becomes one command. Add throws if two nodes yield the same Key, because
      // KeyedCollection rejects duplicate keys.
      foreach (ConfigNode node in this.configNode.ChildNodes) {
        UICommand command = new UICommand();
        command.Initialize(node);
        Add(command);
      }

      return;
    }

    #endregion
  }
}
