using System.Collections.Generic;
using System.Collections.Specialized;

namespace Zenlelio.Micro;

/// <summary>
/// Source of a weakly referencing <see cref="NotifyCollectionChangedEventHandler"/> event.
/// </summary>
public class WeakObservableCollectionEventsource
{
    private readonly List<WeakHandler> handlers = new List<WeakHandler>();

    /// <summary>
    /// Gets whether a live subscriber is registered.
    /// </summary>
    public bool HasListeners => WeakHandler.HasAny(handlers);

    /// <summary>
    /// Subscribes a handler.
    /// </summary>
    public void Add(NotifyCollectionChangedEventHandler? handler) => WeakHandler.Add(handlers, handler);

    /// <summary>
    /// Unsubscribes a handler.
    /// </summary>
    public void Remove(NotifyCollectionChangedEventHandler? handler) => WeakHandler.Remove(handlers, handler);

    /// <summary>
    /// Raises the event for every live subscriber.
    /// </summary>
    public void Raise(object? sender, NotifyCollectionChangedEventArgs e) => WeakHandler.Raise(handlers, sender, e);
}
