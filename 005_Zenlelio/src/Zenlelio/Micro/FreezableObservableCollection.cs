using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro
{
    /// <summary>
    /// An observable collection whose change notifications can be frozen: while its events are
    /// frozen, CollectionChanged and PropertyChanged are not raised.
    /// </summary>
    /// <typeparam name="T">The item type.</typeparam>
    public class FreezableObservableCollection<T> : ObservableCollection<T>, IFreezeEvents
    {
        /// <summary>
        /// Gets whether the events of this collection are frozen.
        /// </summary>
        public bool AreEventsFrozen { get; private set; }

        /// <summary>
        /// Freezes or unfreezes the events of this collection.
        /// </summary>
        /// <param name="freeze">Whether to freeze the events.</param>
        /// <returns>Whether the events were frozen before.</returns>
        public bool FreezeEvents(bool freeze)
        {
            bool wasFrozen = this.AreEventsFrozen;
            if (wasFrozen != freeze)
            {
                this.AreEventsFrozen = freeze;
                this.FreezeEventsCore(freeze);
            }

            return wasFrozen;
        }

        /// <summary>
        /// Called after the events have been frozen or unfrozen.
        /// </summary>
        /// <param name="freeze">Whether the events are frozen now.</param>
        protected virtual void FreezeEventsCore(bool freeze)
        {
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!this.AreEventsFrozen)
            {
                base.OnCollectionChanged(e);
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!this.AreEventsFrozen)
            {
                base.OnPropertyChanged(e);
            }
        }
    }
}
