using System.ComponentModel;

namespace Zenlelio.Micro;

/// <summary>
/// Represents a component that can notify listeners about property changes.
/// </summary>
public interface INotifyOnlyWeakPropertyChanged
{
    /// <summary>
    /// Allows listeners to subscribe for notificaition about property changes using a weak reference
    /// to the listener.
    /// </summary>
    event PropertyChangedEventHandler WeakPropertyChanged;
}
