using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Zenlelio.Micro
{
    /// <summary>
    /// A read-only observable collection that offers weak collection and property change events.
    /// </summary>
    /// <typeparam name="T">the element type of the collection</typeparam>
    /// <remarks>
    /// The class System.Windows.Data.ListCollectionView - as implementation of
    /// interface ICollectionView - calls AddHandler on the ReadOnlyObservableCollection causing a
    /// memory leak. This workaround forces the usage of weak events for ListCollectionView
    /// listeners attached to the ReadOnlyObservableCollection.
    /// </remarks>
    public class WeakReadOnlyObservableCollection<T> : ReadOnlyObservableCollection<T>, INotifyWeakPropertyChanged, INotifyOnlyWeakPropertyChanged, INotifyWeakCollectionChanged
    {
        private readonly WeakPropertyChangedSource propertyChanged = new WeakPropertyChangedSource();
        private readonly WeakObservableCollectionEventsource collectionChanged =
            new WeakObservableCollectionEventsource();

        /// <summary>
        /// Initializes a new instance of the <see cref="WeakReadOnlyObservableCollection{T}"/> class.
        /// </summary>
        /// <param name="list">the list contained in the collection</param>
        public WeakReadOnlyObservableCollection(ObservableCollection<T> list)
            : base(list)
        {
        }

        /// <summary>
        /// Occurs when the collection changes, either by adding or removing an item.
        /// </summary>
        public event NotifyCollectionChangedEventHandler WeakCollectionChanged
        {
            add => collectionChanged.Add(value);
            remove => collectionChanged.Remove(value);
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler WeakPropertyChanged
        {
            add => propertyChanged.Add(value);
            remove => propertyChanged.Remove(value);
        }

        /// <summary>
        /// Occurs when the collection changes.
        /// </summary>
        protected override event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add
            {
                // Routing is decided per listener by the delegate's target object, so a static
                // handler (null Target) always goes to the strong base event.
                if (ForceWeakEventForThisListener(value.Target))
                {
                    // A ListCollectionView listener is held only weakly here, so the view can be
                    // collected while this collection is still alive.
                    WeakCollectionChanged += value;
                }
                else
                {
                    base.CollectionChanged += value;
                }
            }

            remove
            {
                // Remove must take the same routing decision as add, otherwise the handler is
                // looked for in the wrong list and stays attached.
                if (ForceWeakEventForThisListener(value.Target))
                {
                    WeakCollectionChanged -= value;
                }
                else
                {
                    base.CollectionChanged -= value;
                }
            }
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        protected override event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Same routing as for CollectionChanged: list views get the weak source, all other
                // listeners the strong base event.
                if (ForceWeakEventForThisListener(value.Target))
                {
                    WeakPropertyChanged += value;
                }
                else
                {
                    base.PropertyChanged += value;
                }
            }

            remove
            {
                // Must mirror the add branch so the handler is removed from the list it was added
                // to.
                if (ForceWeakEventForThisListener(value.Target))
                {
                    WeakPropertyChanged -= value;
                }
                else
                {
                    base.PropertyChanged -= value;
                }
            }
        }

        /// <summary>
        ///     Overrides the base event raise and additionally raises the weak collection changed event.
        /// </summary>
        /// <param name="args">the event arguments</param>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            // The weak listeners are raised before the strong base listeners; each listener is in
            // only one of the two lists, so nobody is notified twice.
            collectionChanged.Raise(this, args);
            base.OnCollectionChanged(args);
        }

        /// <summary>
        ///     Overrides the base event raise and additionally raises the weak property changed event.
        /// </summary>
        /// <param name="args">the event arguments</param>
        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            propertyChanged.Raise(this, args);
            base.OnPropertyChanged(args);
        }

        /// <summary>
        /// Decides whether weak event is forced or not.
        /// </summary>
        /// <param name="listener">the event listener object</param>
        /// <returns><c>true</c> if weak events are forced, <c>false</c> otherwise</returns>
        protected virtual bool ForceWeakEventForThisListener(object listener)
        {
            return listener is System.Windows.Data.ListCollectionView;
        }
    }
}
