/*
 * Gives a snapshot-imaging helper change notification through INotifyPropertyChanged, raising
 * PropertyChanged for a given property name only when a handler is attached.
 */
using System.ComponentModel;

namespace Zenlelio.Micro.Acquisition.ViewModels {
  /// <summary>
  /// ViewModel class for MultiSnapTool.
  /// Used in Immediate Changes during Live Acquisition.
  /// </summary>

  public class ImmediateSnapHelper : INotifyPropertyChanged {
    
    public event PropertyChangedEventHandler PropertyChanged;

    // Notifies when a parameter in the view changes so the view has an update binding

    void OnPropertyChanged( string propertyName ) {
      // Reading the event once avoids a race with unsubscribing.
      PropertyChangedEventHandler handler = PropertyChanged;
      if( handler != null ) {
        handler( this, new PropertyChangedEventArgs( propertyName ) );
      }
    }
    }
}
