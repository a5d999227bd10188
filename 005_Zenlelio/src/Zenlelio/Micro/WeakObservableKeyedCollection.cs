using System.Collections.Specialized;

namespace Zenlelio.Micro;

/// <summary>
/// Observable keyed collection that offers, besides its usual collection change event, a weakly
/// referencing one.
/// </summary>
/// <typeparam name="TKey">The key type.</typeparam>
/// <typeparam name="TItem">The element type.</typeparam>
public abstract class WeakObservableKeyedCollection<TKey, TItem> : ObservableKeyedCollection<TKey, TItem>, INotifyWeakCollectionChanged
{
    private readonly WeakObservableCollectionEventsource collectionChanged = new WeakObservableCollectionEventsource();

    /// <summary>
    /// Initializes a new instance of the <see cref="WeakObservableKeyedCollection{TKey, TItem}"/> class.
    /// </summary>
    protected WeakObservableKeyedCollection()
    {
        CollectionChanged += (s, e) => collectionChanged.Raise(s, e);
    }

    /// <summary>
    /// Occurs when the collection changes; the listener is held weakly.
    /// </summary>
    public event NotifyCollectionChangedEventHandler WeakCollectionChanged
    {
        add => collectionChanged.Add(value);
        remove => collectionChanged.Remove(value);
    }
}
