using System;
using System.Collections.Generic;

namespace Zenlelio.Micro;

/// <summary>
/// Event source that holds its subscribers by weak references, so that a subscription does not keep
/// the subscriber alive.
/// </summary>
/// <typeparam name="TEventArgs">The type of the event data.</typeparam>
public class WeakEventSource<TEventArgs> where TEventArgs : EventArgs
{
    private readonly List<WeakHandler> handlers = new List<WeakHandler>();

    /// <summary>
    /// Gets whether a live subscriber is registered.
    /// </summary>
    public bool HasListeners => WeakHandler.HasAny(handlers);

    /// <summary>
    /// Subscribes a handler.
    /// </summary>
    public void Add(EventHandler<TEventArgs>? handler) => WeakHandler.Add(handlers, handler);

    /// <summary>
    /// Unsubscribes a handler.
    /// </summary>
    public void Remove(EventHandler<TEventArgs>? handler) => WeakHandler.Remove(handlers, handler);

    /// <summary>
    /// Raises the event for every live subscriber.
    /// </summary>
    public void Raise(object? sender, TEventArgs e) => WeakHandler.Raise(handlers, sender, e);
}
