/*
 * KeyedCollection base that adds collection and property notifications plus freezing. Every
 * mutation goes through InsertItem, RemoveItem, ClearItems or SetItem. Each is bracketed by
 * WritePreamble and WritePostscript on a shared FreezableSupport and raises CollectionChanged.
 * Unfrozen IFreezable items have their Changed event wired to OnChildChanged, so an edit inside an
 * item is reported as a write to the collection. Freeze goes through FreezableSupport, which
 * receives FreezeCore to freeze the contained items. Event handlers are added and removed with
 * lock-free compare-exchange loops.
 */
namespace Purl.Net.Exeml {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Threading;

    public abstract class FreezableKeyedCollection<TKey, TItem> : KeyedCollection<TKey, TItem>, INotifyCollectionChanged, INotifyPropertyChanged, IFreezable {

        /// <summary>
        /// Subclasses supply the copy; the explicit IFreezable.Clone forwards to it.
        /// </summary>
        public abstract FreezableKeyedCollection<TKey, TItem> Clone();

        protected FreezableKeyedCollection()
          : base() {
            // The helper receives this collection together with the FreezeCore and OnChanged
            // callbacks.
            this.freeze = new FreezableSupport(this, this.FreezeCore, this.OnChanged);
        }

        protected FreezableKeyedCollection(IEqualityComparer<TKey> comparer)
          : base(comparer) {
            this.freeze = new FreezableSupport(this, this.FreezeCore, this.OnChanged);
        }

        /// <summary>
        /// As in KeyedCollection, the key lookup dictionary is built only once the count exceeds
        /// dictionaryCreationThreshold.
        /// </summary>
        protected FreezableKeyedCollection(IEqualityComparer<TKey> comparer, int dictionaryCreationThreshold)
          : base(comparer, dictionaryCreationThreshold) {
            this.freeze = new FreezableSupport(this, this.FreezeCore, this.OnChanged);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged {
            add {
                NotifyCollectionChangedEventHandler current = this.collectionChanged;
                NotifyCollectionChangedEventHandler expected;
                // If another thread changed the field between the read and the swap,
                // CompareExchange returns the newer delegate, and the loop retries by combining
                // with it.
                do {
                    expected = current;
                    NotifyCollectionChangedEventHandler updated = (NotifyCollectionChangedEventHandler)Delegate.Combine(expected, value);
                    current = Interlocked.CompareExchange<NotifyCollectionChangedEventHandler>(ref this.collectionChanged, updated, expected);
                } while ((object)current != expected);
            }
            remove {
                NotifyCollectionChangedEventHandler current = this.collectionChanged;
                NotifyCollectionChangedEventHandler expected;
                // Same retry loop as add, but removing the handler.
                do {
                    expected = current;
                    NotifyCollectionChangedEventHandler updated = (NotifyCollectionChangedEventHandler)Delegate.Remove(expected, value);
                    current = Interlocked.CompareExchange<NotifyCollectionChangedEventHandler>(ref this.collectionChanged, updated, expected);
                } while ((object)current != expected);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged {
            add {
                PropertyChangedEventHandler current = this.propertyChanged;
                PropertyChangedEventHandler expected;
                do {
                    expected = current;
                    PropertyChangedEventHandler updated = (PropertyChangedEventHandler)Delegate.Combine(expected, value);
                    current = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.propertyChanged, updated, expected);
                } while ((object)current != expected);
            }
            remove {
                PropertyChangedEventHandler current = this.propertyChanged;
                PropertyChangedEventHandler expected;
                do {
                    expected = current;
                    PropertyChangedEventHandler updated = (PropertyChangedEventHandler)Delegate.Remove(expected, value);
                    current = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.propertyChanged, updated, expected);
                } while ((object)current != expected);
            }
        }

        /// <summary>
        /// Subscribers are stored in FreezableSupport, not in a field of this class.
        /// </summary>
        public event EventHandler Changed {
            add { this.freeze.Changed += value; }
            remove { this.freeze.Changed -= value; }
        }

        public bool IsFrozen {
            get { return this.freeze.IsFrozen; }
        }

        public void Freeze() {
            this.freeze.Freeze();
            // IsFrozen is announced after the helper has frozen.
            this.OnPropertyChanged("IsFrozen");
        }

        IFreezable IFreezable.Clone() {
            return this.Clone();
        }

        protected virtual void FreezeCore() {
            // Only contained items that are IFreezable and not yet frozen are frozen; other items
            // are ignored.
            foreach (var freezable in this.OfType<IFreezable>().Where(f => !f.IsFrozen)) freezable.Freeze();
        }

        protected void WritePostscript() {
            this.freeze.WritePostscript();
        }

        protected void WritePreamble() {
            this.freeze.WritePreamble();
        }

        /// <summary>
        /// Empty hook that FreezableSupport calls back; subclasses may override it.
        /// </summary>
        protected virtual void OnChanged() {
        }

        protected override void InsertItem(int index, TItem item) {
            this.WritePreamble();
            // KeyedCollection throws here on a duplicate key, before any notification or
            // subscription.
            base.InsertItem(index, item);
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
            var collected = item as IFreezable;
            // Frozen items cannot change, so only unfrozen ones are subscribed.
            if (collected != null && !collected.IsFrozen) collected.Changed += this.OnChildChanged;
            this.WritePostscript();
        }

        protected override void RemoveItem(int index) {
            this.WritePreamble();
            // The item is captured before removal so it can be reported and unsubscribed.
            var removedItem = this[index];
            var removedFreezable = removedItem as IFreezable;
            base.RemoveItem(index);
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedItem, index));
            if (removedFreezable != null && !removedFreezable.IsFrozen) removedFreezable.Changed -= this.OnChildChanged;
            this.WritePostscript();
        }

        protected override void ClearItems() {
            this.WritePreamble();
            // The items are snapshotted first because they are gone after base.ClearItems. A Reset
            // notification carries no items, so listeners must re-read the collection.
            var removedFreezables = this.OfType<IFreezable>().ToList();
            base.ClearItems();
            this.OnCollectionReset();
            foreach (var removedFreezable in removedFreezables.Where(f => !f.IsFrozen)) removedFreezable.Changed -= this.OnChildChanged;
            this.WritePostscript();
        }

        protected override void SetItem(int index, TItem item) {
            this.WritePreamble();
            var oldItem = this[index];
            base.SetItem(index, item);
            if (index < this.Count) {
                var changed = oldItem as IFreezable;
                if (changed != null && !changed.IsFrozen) changed.Changed -= this.OnChildChanged;
            }
            var newFreezable = item as IFreezable;
            // The replacement item is subscribed like an inserted one. A Replace keeps Count
            // unchanged, so no Count notification follows.
            if (newFreezable != null && !newFreezable.IsFrozen) newFreezable.Changed += OnChildChanged;
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, oldItem, index));
            this.WritePostscript();
        }

        protected virtual void OnPropertyChanged(string info) {
            // The delegate is copied to a local so a concurrent unsubscribe cannot null it between
            // the check and the call.
            var handlers = this.propertyChanged;
            if (handlers != null) handlers(this, new PropertyChangedEventArgs(info));
        }

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs args) {
            if (args == null) throw new ArgumentNullException("args");
            var handlers = this.collectionChanged;
            if (handlers != null) handlers(this, args);
            // Replace leaves Count unchanged, so it is not announced.
            if (args.Action != NotifyCollectionChangedAction.Replace) this.OnPropertyChanged("Count");
        }

        protected void OnCollectionReset() {
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// A child's change is treated as a write to this collection.
        /// </summary>
        private void OnChildChanged(object sender, EventArgs e) {
            this.WritePostscript();
        }

        /// <summary>
        /// Holds the frozen state and the Changed subscribers.
        /// </summary>
        private readonly FreezableSupport freeze;
        private NotifyCollectionChangedEventHandler collectionChanged;
        private PropertyChangedEventHandler propertyChanged;
    }
}
