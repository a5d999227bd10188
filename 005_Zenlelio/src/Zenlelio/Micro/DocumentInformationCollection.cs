using System.Collections.ObjectModel;
using System.Windows;

namespace Zenlelio.Micro {
  /// <summary>
  /// Defines a collection of DocumentInformation objects 
  /// </summary>
  public class DocumentInformationCollection : ObservableCollection<DocumentInformation> {
  }
}
