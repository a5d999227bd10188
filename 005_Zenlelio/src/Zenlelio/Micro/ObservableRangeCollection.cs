#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.Specialized;

#endregion Using Directives

namespace Zenlelio.Micro
{
    /// <summary>
    /// An observable collection that supports range based operations
    /// </summary>
    /// <typeparam name="T">The underlying item type</typeparam>
    public class ObservableRangeCollection<T> : FreezableObservableCollection<T>
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public ObservableRangeCollection()
            : base()
        {
        }

        #endregion // Construction

        #region Public Methods
        /// <summary>
        /// Adds a range of items to the collection
        /// </summary>
        /// <param name="list">A list of items to add</param>
        /// <remarks>Notifications are suppressed while the items are added; a single
        /// Reset notification is raised afterwards.</remarks>
        public void AddRange(IEnumerable<T> list)
        {
            if (list == null)
                throw new ArgumentNullException("List must not be null.");
            // suppresses notification. expensive - use on bulk operations only.
            base.FreezeEvents(true);
            // Each Add runs while events are frozen; the notification for the whole batch comes
            // from FreezeEventsCore.
            foreach (var item in list)
                Add(item);
            // allow notification. expensive - use on bulk operations only.
            base.FreezeEvents(false);
        }
       #endregion // Methods

        /// <summary>
        /// Raises a Reset notification when the events are unfrozen.
        /// </summary>
        /// <param name="freeze">Whether the events are frozen.</param>
        protected override void FreezeEventsCore(bool freeze)
        {
            base.FreezeEventsCore(freeze);
            if (!freeze)
            {
                // One Reset is raised after each unfreeze, even when nothing was added, because
                // the suppressed per-item events are not replayed.
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }
    }
}
