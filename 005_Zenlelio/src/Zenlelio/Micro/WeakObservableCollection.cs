using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Zenlelio.Micro;

/// <summary>
/// Observable collection that offers, besides its usual events, weakly referencing collection and
/// property change events.
/// </summary>
/// <typeparam name="T">The element type.</typeparam>
public class WeakObservableCollection<T> : ObservableCollection<T>, INotifyWeakPropertyChanged, INotifyWeakCollectionChanged
{
    private readonly WeakPropertyChangedSource propertyChanged = new WeakPropertyChangedSource();
    private readonly WeakObservableCollectionEventsource collectionChanged = new WeakObservableCollectionEventsource();

    /// <summary>
    /// Occurs when the collection changes; the listener is held weakly.
    /// </summary>
    public event NotifyCollectionChangedEventHandler WeakCollectionChanged
    {
        add => collectionChanged.Add(value);
        remove => collectionChanged.Remove(value);
    }

    /// <summary>
    /// Occurs when a property value changes; the listener is held weakly.
    /// </summary>
    public event PropertyChangedEventHandler WeakPropertyChanged
    {
        add => propertyChanged.Add(value);
        remove => propertyChanged.Remove(value);
    }

    /// <inheritdoc />
    protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
        collectionChanged.Raise(this, e);
        base.OnCollectionChanged(e);
    }

    /// <inheritdoc />
    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        propertyChanged.Raise(this, e);
        base.OnPropertyChanged(e);
    }
}
