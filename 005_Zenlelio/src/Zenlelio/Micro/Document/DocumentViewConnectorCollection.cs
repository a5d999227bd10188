namespace Zenlelio.Micro.Document {
  using System.Windows;
  using System.Collections.ObjectModel;

  using Zenlelio.Micro.Utilities;

  /// <summary>
  /// Define collection to hold document view connectors
  /// </summary>
  public class DocumentViewConnectorCollection : ObservableCollection<DocumentViewConnector> {


  }
}
