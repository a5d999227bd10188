/*
 * Implements INotifyPropertyChanged for a live-imaging helper, with a private method that raises
 * PropertyChanged for a named property.
 */
using System.ComponentModel;

namespace Zenlelio.Micro.Acquisition.ViewModels {
  /// <summary>
  /// ViewModel class for MultiLiveTool.
  /// Used in Immediate Changes during Live Acquisition.
  /// </summary>

  public class ImmediateLiveHelper : INotifyPropertyChanged {

    #region public Member

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region private Member

    // Notifies when a parameter in the view changes so the view has an update binding

    void OnPropertyChanged(string propertyName) {
      // The local copy keeps the null check and the call on one delegate, so an unsubscribe
      // between them can't cause a null reference.
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null) {
        handler(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    #endregion //private Member
  }
}
