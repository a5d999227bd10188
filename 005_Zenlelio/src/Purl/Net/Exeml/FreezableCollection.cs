/*
 * A Collection<T> whose writes are checked and reported through a FreezableSupport built with this
 * class's FreezeCore and OnChanged. Each insert, remove, replace or clear first calls
 * WritePreamble, which refuses the write once frozen. It then changes the list, moves the Changed
 * subscription for unfrozen IFreezable items, raises CollectionChanged and the Count and Item[]
 * property changes, and finally calls WritePostscript. A change inside a held item comes back
 * through OnChildChanged as the collection's own Changed event. Freezing first freezes the items,
 * then marks the collection frozen.
 */
namespace Purl.Net.Exeml {
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;

    /// <summary>
    /// List that can be frozen and reports collection, property and Changed events, the list
    /// counterpart of FreezableKeyedCollection. Every mutation is wrapped in WritePreamble and
    /// WritePostscript; a change inside an unfrozen IFreezable item is reported as a change of the
    /// collection.
    /// </summary>
    public class FreezableCollection<T> : Collection<T>, INotifyCollectionChanged, INotifyPropertyChanged, IFreezable {

        public FreezableCollection() {
            // FreezableSupport calls FreezeCore before setting the frozen flag. It calls OnChanged
            // on every WritePostscript.
            this.freeze = new FreezableSupport(this, this.FreezeCore, this.OnChanged);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler Changed {
            add { this.freeze.Changed += value; }
            remove { this.freeze.Changed -= value; }
        }

        public bool IsFrozen {
            get { return this.freeze.IsFrozen; }
        }

        public void Freeze() {
            this.freeze.Freeze();
            this.OnPropertyChanged(new PropertyChangedEventArgs("IsFrozen"));
        }

        /// <summary>
        /// An unfrozen copy; items that are IFreezable are cloned, other items (strings) are shared.
        /// </summary>
        public virtual FreezableCollection<T> Clone() {
            var copy = new FreezableCollection<T>();
            foreach (var item in this) {
                var freezable = item as IFreezable;
                // Add goes through InsertItem, so the copy subscribes to its cloned items. The
                // copy is always a plain FreezableCollection<T>, whatever the runtime type of this
                // list.
                copy.Add(freezable == null ? item : (T)freezable.Clone());
            }
            return copy;
        }

        IFreezable IFreezable.Clone() {
            return this.Clone();
        }

        protected virtual void FreezeCore() {
            // A frozen item is skipped because FreezableSupport.Freeze returns early for it
            // anyway.
            foreach (var freezable in this.OfType<IFreezable>().Where(f => !f.IsFrozen)) freezable.Freeze();
        }

        protected virtual void OnChanged() {
        }

        protected void WritePreamble() {
            this.freeze.WritePreamble();
        }

        protected void WritePostscript() {
            this.freeze.WritePostscript();
        }

        protected override void InsertItem(int index, T item) {
            this.WritePreamble();
            base.InsertItem(index, item);
            // A frozen item is not subscribed to: its FreezableSupport has dropped its Changed
            // listeners and refuses further writes.
            this.Attach(item);
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
            this.WritePostscript();
        }

        protected override void RemoveItem(int index) {
            this.WritePreamble();
            // The item is read before removal so that it can be detached and reported in the
            // event.
            var removedItem = this[index];
            base.RemoveItem(index);
            this.Detach(removedItem);
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedItem, index));
            this.WritePostscript();
        }

        protected override void ClearItems() {
            this.WritePreamble();
            // Items are detached before base.ClearItems empties the list. The Reset event carries
            // no items.
            foreach (var item in this) this.Detach(item);
            base.ClearItems();
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            this.WritePostscript();
        }

        protected override void SetItem(int index, T item) {
            this.WritePreamble();
            var oldItem = this[index];
            base.SetItem(index, item);
            // The old item is detached before the new one is attached, so replacing an item with
            // itself leaves it subscribed once.
            this.Detach(oldItem);
            this.Attach(item);
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, oldItem, index));
            this.WritePostscript();
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args) {
            var handlers = this.PropertyChanged;
            if (handlers != null) handlers(this, args);
        }

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs args) {
            if (args == null) throw new ArgumentNullException("args");
            var handlers = this.CollectionChanged;
            if (handlers != null) handlers(this, args);
            // A replace keeps the count, so only Item[] is reported for it.
            if (args.Action != NotifyCollectionChangedAction.Replace) this.OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            this.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
        }

        private void Attach(T item) {
            var freezable = item as IFreezable;
            if (freezable != null && !freezable.IsFrozen) freezable.Changed += this.OnChildChanged;
        }

        private void Detach(T item) {
            var freezable = item as IFreezable;
            if (freezable != null && !freezable.IsFrozen) freezable.Changed -= this.OnChildChanged;
        }

        private void OnChildChanged(object sender, EventArgs e) {
            // Only the postscript runs: the child has already changed, so the collection reports
            // the change without checking its own frozen state.
            this.WritePostscript();
        }

        private readonly FreezableSupport freeze;
    }
}
