using System.Collections.Generic;
using System.ComponentModel;

namespace Zenlelio.Micro;

/// <summary>
/// Source of a weakly referencing <see cref="PropertyChangedEventHandler"/> event.
/// </summary>
public class WeakPropertyChangedSource
{
    private readonly List<WeakHandler> handlers = new List<WeakHandler>();

    /// <summary>
    /// Creates a source that is raised by its owner through <see cref="Raise"/>.
    /// </summary>
    public WeakPropertyChangedSource()
    {
    }

    /// <summary>
    /// Creates a source that passes on every <see cref="INotifyPropertyChanged.PropertyChanged"/>
    /// event of <paramref name="source"/> to its weak subscribers.
    /// </summary>
    /// <param name="source">The object whose property changes are passed on.</param>
    public WeakPropertyChangedSource(INotifyPropertyChanged source)
    {
        source.PropertyChanged += Raise;
    }

    /// <summary>
    /// Gets whether a live subscriber is registered.
    /// </summary>
    public bool HasListeners => WeakHandler.HasAny(handlers);

    /// <summary>
    /// Subscribes a handler.
    /// </summary>
    public void Add(PropertyChangedEventHandler? handler) => WeakHandler.Add(handlers, handler);

    /// <summary>
    /// Unsubscribes a handler.
    /// </summary>
    public void Remove(PropertyChangedEventHandler? handler) => WeakHandler.Remove(handlers, handler);

    /// <summary>
    /// Raises the event for every live subscriber.
    /// </summary>
    public void Raise(object? sender, PropertyChangedEventArgs e) => WeakHandler.Raise(handlers, sender, e);
}
