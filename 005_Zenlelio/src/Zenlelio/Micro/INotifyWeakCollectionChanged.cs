using System.Collections.Specialized;

namespace Zenlelio.Micro;

/// <summary>
/// Represents a component that can notify listeners about collection changes.
/// </summary>
public interface INotifyWeakCollectionChanged : INotifyCollectionChanged
{
    /// <summary>
    /// Allows listeners to subscribe for notificaition about collection changes using a weak
    /// reference to the listener.
    /// </summary>
    event NotifyCollectionChangedEventHandler WeakCollectionChanged;
}
