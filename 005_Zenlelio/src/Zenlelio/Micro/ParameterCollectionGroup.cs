/*
 * Keeps an ordered list of parameter collections, looked up by name or by component id, and adds
 * change notification, merging, XML persistence and a freeze. Mutating paths call WritePreamble,
 * which throws once Freeze has run. Item-level changes go through the overridden InsertItem,
 * RemoveItem, SetItem and ClearItems, which subscribe to or unsubscribe from each child's
 * PropertyChanged. While event routing is on, child property changes are raised again from the
 * group as routed changes that carry the source collection and its id. FreezeEvents separately
 * mutes all notifications but does not block changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro
{
    [DebuggerDisplay("ParameterCollectionGroup: {Name}")]
    public class ParameterCollectionGroup
        : Collection<ParameterCollection>,
            IXPersistable,
            IPropertyChangedHandler,
            INotifyCollectionChanged,
            INotifyPropertyChanged,
            IFreezeEvents
    {
        /// <summary>
        /// Off by default: collections added while it is off are not subscribed, and their property
        /// changes are not raised again from the group.
        /// </summary>
        private bool isEventRoutingEnabled;
        /// <summary>
        /// While true, this group raises no PropertyChanged or CollectionChanged, but its contents
        /// can still change. It is set through FreezeEvents.
        /// </summary>
        private bool areEventsFrozen;
        /// <summary>
        /// Set by Freeze and never cleared here; from then on WritePreamble makes each guarded
        /// mutation throw.
        /// </summary>
        private bool isFrozen;

        #region Constructors

        public ParameterCollectionGroup()
        {
        }

        public ParameterCollectionGroup(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The collection is added while routing is still off, so the group does not subscribe to
        /// it.
        /// </summary>
        public ParameterCollectionGroup(ParameterCollection parameters)
        {
            Add(parameters);
        }

        [Obsolete("This constructor has been deprecated and will be removed soon")]
        public ParameterCollectionGroup(ParameterCollection parameters, bool isPassive)
        {
            // isPassive is the inverse of routing. It is set before Add, so InsertItem subscribes
            // to the added collection when routing is on.
            IsEventRoutingEnabled = !isPassive;
            Add(parameters);
        }

        [Obsolete("This constructor has been deprecated and will be removed soon")]
        public ParameterCollectionGroup(bool isPassive)
        {
            IsEventRoutingEnabled = !isPassive;
        }

        [Obsolete("This constructor has been deprecated and will be removed soon")]
        public ParameterCollectionGroup(ComponentId id, Parameter parameter, bool isPassive)
        {
            IsEventRoutingEnabled = !isPassive;
            Add(id, parameter);
        }

        #endregion

        #region Events

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        public string Name { get; set; }

        public bool IsEventRoutingEnabled
        {
            get => isEventRoutingEnabled;
            set
            {
                // Only a real change does anything, so setting the current value on a frozen group
                // does not throw; a second Freeze call depends on this.
                if (isEventRoutingEnabled != value)
                {
                    WritePreamble();
                    isEventRoutingEnabled = value;
                    // The flag is pushed to each child here, and SetListeningState sets it again
                    // while it rebuilds the subscriptions.
                    foreach (var list in this)
                    {
                        list.IsEventRoutingEnabled = value;
                    }

                    SetListeningState();
                }
            }
        }

        /// <summary>
        /// Unlike the id indexer, a missing name throws ArgumentOutOfRangeException instead of
        /// returning null.
        /// </summary>
        public ParameterCollection this[string name]
        {
            get
            {
                var item = Find(name);

                if (item == null)
                {
                    throw new ArgumentOutOfRangeException("name", "index was not found in the collection");
                }

                return item;
            }
        }

        /// <summary>
        /// Returns null when no collection has the id.
        /// </summary>
        public ParameterCollection this[ComponentId id]
        {
            get
            {
                return Find(id);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Routing is switched on before isFrozen is set, because the setter calls WritePreamble
        /// and would throw afterwards. Each child is frozen too.
        /// </summary>
        public void Freeze()
        {
            IsEventRoutingEnabled = true;
            foreach (var list in this)
            {
                list.Freeze();
            }

            isFrozen = true;
        }

        public bool Contains(ComponentId id)
        {
            var item = Find(id);
            return item != null;
        }

        /// <summary>
        /// Returns false when the id has no collection; otherwise returns whether that collection
        /// finds the parameter name.
        /// </summary>
        public bool Contains(ComponentId id, string parameterName)
        {
            var item = Find(id);
            if (item == null)
            {
                return false;
            }

            return item.Find(parameterName) != null;
        }

        /// <summary>
        /// Linear scan that returns the first collection whose Name is equal under ordinal string
        /// comparison, or null if none matches.
        /// </summary>
        public ParameterCollection Find(string name)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Name == name)
                {
                    return this[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Compares the inner Id of each ComponentId rather than the ComponentId objects
        /// themselves; the first match wins.
        /// </summary>
        public ParameterCollection Find(ComponentId id)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Id.Id == id.Id)
                {
                    return this[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Two-level lookup that returns null if either the collection or the parameter is missing;
        /// the id overload below works the same way.
        /// </summary>
        public Parameter Find(string name, string parameterName)
        {
            var item = Find(name);
            if (item == null)
            {
                return null;
            }

            return item.Find(parameterName);
        }

        public Parameter Find(ComponentId id, string parameterName)
        {
            var item = Find(id);
            if (item == null)
            {
                return null;
            }

            return item.Find(parameterName);
        }

        [Obsolete("Not used anymore?")]
        public void SetParameterValue(ComponentId id, string parameterName, string value, bool createWhenMissing)
        {
            WritePreamble();
            // With createWhenMissing, both the collection and the parameter are opened and created
            // as needed; otherwise a missing one leaves everything unchanged.
            if (createWhenMissing)
            {
                var item2 = OpenById(id);
                var item3 = item2.Open(parameterName);
                item3.Value = value;
            }
            else
            {
                var item = Find(id, parameterName);
                if (item != null)
                {
                    item.Value = value;
                }
            }
        }

        public void Add(ComponentId id, Parameter parameter)
        {
            // A missing collection is created with the group's routing flag. base.Add passes
            // through InsertItem, which subscribes to it when routing is on and raises Add.
            var item = Find(id);
            if (item == null)
            {
                item = new ParameterCollection(id);
                item.IsEventRoutingEnabled = isEventRoutingEnabled;
                base.Add(item);
            }

            item.Add(parameter);
        }

        /// <summary>
        /// Hides the inherited Insert in order to reject duplicate ids: a null argument is ignored
        /// and an id already present throws InvalidOperationException. The inherited Add makes no
        /// such check.
        /// </summary>
        public new void Insert(int index, ParameterCollection parameters)
        {
            WritePreamble();
            if (parameters == null)
            {
                return;
            }

            var item = Find(parameters.Id);
            if (item != null)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "A parameter collection with the Id={0} exists in this collection group.", parameters.Id));
            }

            base.Insert(index, parameters);
        }

        /// <summary>
        /// Removes only the first collection with the name; a missing name is ignored.
        /// </summary>
        public new void Remove(string name)
        {
            WritePreamble();
            var item = Find(name);
            if (item != null)
            {
                base.Remove(item);
            }
        }

        public void Remove(ComponentId id)
        {
            WritePreamble();
            var item = Find(id);
            if (item != null)
            {
                base.Remove(item);
            }
        }

        /// <summary>
        /// Entry point for forwarded child changes, filtered on routing. The private handler checks
        /// routing again because it is also subscribed to the children directly.
        /// </summary>
        void IPropertyChangedHandler.OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsEventRoutingEnabled)
            {
                OnObservedObjectPropertyChanged(sender, e);
            }
        }

        public void Remove(ComponentId id, string parameterName)
        {
            WritePreamble();
            var item = Find(id);
            if (item != null)
            {
                item.Remove(parameterName);
                // A collection left empty is dropped from the group. Example: removing the only
                // parameter of id A leaves no collection for A, and Contains(A) becomes false.
                if (item.Count == 0)
                {
                    base.Remove(item);
                }
            }
        }

        public void Merge(ComponentId id, Parameter parameter)
        {
            WritePreamble();
            var item = Find(id);
            if (item == null)
            {
                item = new ParameterCollection(id) { parameter.Clone() };
                item.IsEventRoutingEnabled = IsEventRoutingEnabled;
                // The group stores a clone of this freshly built collection, made by
                // Merge(ParameterCollection), not the instance itself.
                Merge(item);
            }
            else
            {
                // The existing collection merges a clone, so this call does not store the caller's
                // parameter.
                item.Merge(parameter.Clone());
            }
        }

        /// <summary>
        /// An existing id is merged in place. A new id is added as a clone, so the caller's
        /// collection is not shared with the group.
        /// </summary>
        public void Merge(ParameterCollection otherParameters)
        {
            WritePreamble();
            var item = Find(otherParameters.Id);
            if (item != null)
            {
                item.Merge(otherParameters);
            }
            else
            {
                base.Add(otherParameters.Clone());
            }
        }

        /// <summary>
        /// Same as the one-argument overload, with isDirtyIncluded passed to the child merge; a new
        /// id is still added as a plain clone.
        /// </summary>
        public void Merge(ParameterCollection otherParameters, bool isDirtyIncluded)
        {
            WritePreamble();
            var item = Find(otherParameters.Id);
            if (item != null)
            {
                item.Merge(otherParameters, isDirtyIncluded);
            }
            else
            {
                base.Add(otherParameters.Clone());
            }
        }

        public void Merge(ParameterCollectionGroup other)
        {
            WritePreamble();
            // Merges the other group's collections whatever their activation state.
            Merge(other, false);
        }

        public void Merge(ParameterCollectionGroup other, bool activeOnly)
        {
            WritePreamble();
            foreach (var otherList in other)
            {
                // With activeOnly, a collection whose IsActivated is false is skipped entirely,
                // even when a collection with the same id exists here.
                if (!activeOnly || otherList.IsActivated)
                {
                    var list = Find(otherList.Id);
                    if (list == null)
                    {
                        var newList = new ParameterCollection
                            {
                                IsEventRoutingEnabled = IsEventRoutingEnabled,
                                Name = otherList.Name,
                                Id = otherList.Id,
                            };
                        list = newList;
                        // This explicit subscription covers the case where routing is off; when it
                        // is on, InsertItem subscribes during base.Add. In both cases the new list
                        // has one subscription, and OnObservedObjectPropertyChanged drops its
                        // changes while routing is off.
                        if (!IsEventRoutingEnabled)
                        {
                            StartListening(newList);
                        }

                        base.Add(newList);
                    }

                    // The new or existing list merges a clone of the other list, with true and
                    // activeOnly passed on to the child's Merge.
                    list.Merge(otherList.Clone(), true, activeOnly);
                }
            }
        }

        /// <summary>
        /// A missing id gets a clone; an existing id is expanded from the other list itself, not
        /// from a clone.
        /// </summary>
        public void Expand(ParameterCollectionGroup other)
        {
            WritePreamble();
            foreach (var otherList in other)
            {
                var list = Find(otherList.Id);
                if (list == null)
                {
                    Add(otherList.Clone());
                }
                else
                {
                    list.Expand(otherList);
                }
            }
        }

        public bool IsEqual(ParameterCollectionGroup other, bool considerValue)
        {
            return IsEqual(other, considerValue, false);
        }

        public bool IsEqual(ParameterCollectionGroup other, bool considerValue, bool considerStatus)
        {
            // The comparison ignores order. Counts must match, and each collection here must find
            // one with the same id in other that passes IsEqual with the same flags. Example: [A,
            // B] and [B, A] are equal when the matching children are.
            if (Count != other.Count)
            {
                return false;
            }

            foreach (var list in this)
            {
                var otherList = other.Find(list.Id);
                if (otherList == null)
                {
                    return false;
                }

                if (!list.IsEqual(otherList, considerValue, considerStatus))
                {
                    return false;
                }
            }

            return true;
        }

        public ParameterCollectionGroup Clone()
        {
            // Name and routing flag are copied before the cloned children are added, so Add
            // subscribes to them when routing is on. The frozen state and the event muting are not
            // copied.
            var newGroup = new ParameterCollectionGroup(Name);
            newGroup.IsEventRoutingEnabled = IsEventRoutingEnabled;
            foreach (var item in this)
            {
                newGroup.Add(item.Clone());
            }

            return newGroup;
        }

        public ParameterCollection Open(string name)
        {
            // Find-or-create by name. WritePreamble runs only when a collection is created, so a
            // frozen group still returns existing collections; OpenById behaves the same way.
            var item = FindByName(name);
            if (item == null)
            {
                WritePreamble();
                item = new ParameterCollection(name) { IsEventRoutingEnabled = IsEventRoutingEnabled };
                base.Add(item);
            }

            return item;
        }

        public ParameterCollection OpenById(ComponentId id)
        {
            var item = Find(id);
            if (item == null)
            {
                WritePreamble();
                item = new ParameterCollection(id);
                item.IsEventRoutingEnabled = IsEventRoutingEnabled;
                base.Add(item);
            }

            return item;
        }

        public void ActivateAll()
        {
            // Throws on a frozen group, then sets IsActivated on each collection; DeactivateAll
            // below clears it the same way.
            WritePreamble();
            foreach (var parameterCollection in this)
            {
                parameterCollection.IsActivated = true;
            }
        }

        public void DeactivateAll()
        {
            WritePreamble();
            foreach (var parameterCollection in this)
            {
                parameterCollection.IsActivated = false;
            }
        }

        #endregion

        #region Overrides

        public void LoadFromXml(IXStorage st)
        {
            LoadFromXmlCore(st);
        }

        public void SaveToXml(IXStorage st)
        {
            SaveToXmlCore(st);
        }

        /// <summary>
        /// When freezing, no events will be raised from now on.
        /// </summary>
        /// <param name="freeze"></param>
        /// <returns>The previous state.</returns>
        public bool FreezeEvents(bool freeze)
        {
            // Example: FreezeEvents(true) returns false the first time, and passing that result
            // back later restores the earlier state.
            return FreezeCore(freeze);
        }

        protected virtual bool FreezeCore(bool freeze)
        {
            // The children are muted or unmuted first; then the group's own flag is swapped and
            // its old value returned.
            foreach (var item in this)
            {
                item.FreezeEvents(freeze);
            }

            var result = areEventsFrozen;
            areEventsFrozen = freeze;

            return result;
        }

        protected virtual void LoadFromXmlCore(IXStorage st)
        {
            WritePreamble();
            foreach (var itemStorage in st.GetElements(null))
            {
                var name = itemStorage.Name;
                // Existing collections are reused and loaded over, not cleared first. An element
                // with a non-empty Id attribute is matched by id, any other by its element name,
                // and the collection is created when missing.
                var id = ComponentId.FromString(itemStorage.GetAttributeValue("Id", string.Empty));
                ParameterCollection item = null;
                if (!ComponentId.IsNullOrEmpty(id))
                {
                    item = OpenById(id);
                }
                else
                {
                    item = Open(name);
                }

                // LoadElementData fills the chosen collection from this element.
                itemStorage.LoadElementData(item);
            }
        }

        protected virtual void SaveToXmlCore(IXStorage st)
        {
            // Existing nodes are removed first, so the storage holds only what this save writes.
            st.RemoveNodes();
            var activeOnly = false;
            // Only a UserState that contains the activeOnly marker limits saving to activated
            // collections; any other user state saves them all.
            var userState = st.UserState as UserState;
            if (userState != null)
            {
                activeOnly = userState.ContainsState("activeOnly");
            }

            for (var i = 0; i < Count; i++)
            {
                var list = this[i];
                if (!activeOnly || list.IsActivated)
                {
                    // Each collection is written as an element named after its Name. There is no
                    // WritePreamble here, so a frozen group can still be saved.
                    st.SaveAddElementData(list.Name, list);
                }
            }
        }

        protected override void InsertItem(int index, ParameterCollection item)
        {
            // Collection<T>.Add and Insert both end here, so the freeze guard and the subscription
            // are applied in one place.
            WritePreamble();
            CheckReentrancy();
            base.InsertItem(index, item);

            if (isEventRoutingEnabled)
            {
                StartListening(item);
            }

            // Count and the indexer name Item[] are reported as changed, then CollectionChanged
            // with Add, the item and its index.
            if (!areEventsFrozen)
            {
                OnPropertyChanged("Count");
                OnPropertyChanged("Item[]");
                if (CollectionChanged != null)
                {
                    OnCollectionChanged(NotifyCollectionChangedAction.Add, item, index);
                }
            }
        }

        protected override void ClearItems()
        {
            WritePreamble();
            CheckReentrancy();
            // Unsubscribes before base.ClearItems, because afterwards the children can no longer
            // be enumerated. A Reset is raised because no single item describes the change.
            foreach (var list in this)
            {
                StopListening(list);
            }

            base.ClearItems();

            if (!areEventsFrozen)
            {
                OnPropertyChanged("Count");
                OnPropertyChanged("Item[]");
                if (CollectionChanged != null)
                {
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
            }
        }

        protected override void RemoveItem(int index)
        {
            WritePreamble();
            CheckReentrancy();
            // The item is captured before removal so it can be unsubscribed and reported in the
            // Remove event with its former index.
            var item = this[index];
            StopListening(item);

            base.RemoveItem(index);

            if (!areEventsFrozen)
            {
                OnPropertyChanged("Count");
                OnPropertyChanged("Item[]");
                OnCollectionChanged(NotifyCollectionChangedAction.Remove, item, index);
            }
        }

        protected override void SetItem(int index, ParameterCollection item)
        {
            WritePreamble();
            CheckReentrancy();
            // The replaced collection is always unsubscribed, and the new one is subscribed only
            // when routing is on. Count does not change, so only Item[] is reported.
            var originalItem = this[index];
            StopListening(originalItem);

            base.SetItem(index, item);

            if (IsEventRoutingEnabled)
            {
                StartListening(item);
            }

            if (!areEventsFrozen)
            {
                OnPropertyChanged("Item[]");
                if (CollectionChanged != null)
                {
                    OnCollectionChanged(NotifyCollectionChangedAction.Replace, originalItem, item, index);
                }
            }
        }

        #endregion

        #region INotifyPropertyChanged and INotifyCollectionChanged Helpers

        protected void OnPropertyChanged(string name)
        {
            if (!areEventsFrozen)
            {
                // Checks for subscribers before allocating the event args.
                var copy = PropertyChanged;
                if (copy != null)
                {
                    OnPropertyChanged(new PropertyChangedEventArgs(name));
                }
            }
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!areEventsFrozen)
            {
                // The delegate is copied to a local, so a handler removed between the check and
                // the call cannot cause a null invocation.
                var copy = PropertyChanged;
                copy?.Invoke(this, e);
            }
        }

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!areEventsFrozen)
            {
                var copy = CollectionChanged;
                copy?.Invoke(this, e);
            }
        }

        /// <summary>
        /// The event-args constructor takes the new item before the old one, the reverse of this
        /// method's parameter order.
        /// </summary>
        private void OnCollectionChanged(NotifyCollectionChangedAction action, object oldItem, object newItem, int index)
        {
            if (!areEventsFrozen)
            {
                if (CollectionChanged != null)
                {
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, newItem, oldItem, index));
                }
            }
        }

        private void OnCollectionChanged(NotifyCollectionChangedAction action, object item, int index)
        {
            if (!areEventsFrozen)
            {
                if (CollectionChanged != null)
                {
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, item, index));
                }
            }
        }

        private void CheckReentrancy()
        {
        }

        #endregion

        #region Private Methods

        private void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!IsEventRoutingEnabled)
            {
                return;
            }

            // Routed args have already come up from a deeper level and are passed on unchanged. A
            // plain change from a ParameterCollection is wrapped with that collection as source
            // and its Id as user state.
            var routedEvent = e as RoutedPropertyChangedEventArgs;
            if (routedEvent == null)
            {
                var list = sender as ParameterCollection;
                if (list != null)
                {
                    OnPropertyChanged(e.PropertyName, list, list.Id);
                }
                else
                {
                    // A sender that is not a ParameterCollection is reported as a plain change
                    // with the same property name.
                    OnPropertyChanged(e.PropertyName);
                }
            }
            else
            {
                OnPropertyChanged(routedEvent.PropertyName, routedEvent.OriginalSource, routedEvent.UserState);
            }
        }

        private void OnPropertyChanged(string propertyName, object originalSource, object userState)
        {
            if (!areEventsFrozen)
            {
                if (PropertyChanged != null)
                {
                    // The routed args go out through the ordinary PropertyChanged path, so muting
                    // and the delegate copy apply to them too.
                    OnPropertyChanged(new RoutedPropertyChangedEventArgs(propertyName, originalSource, userState));
                }
            }
        }

        /// <summary>
        /// Uses the same first-match rule as Find(string).
        /// </summary>
        private ParameterCollection FindByName(string name)
        {
            for (var i = 0; i < Count; i++)
            {
                if (this[i].Name == name)
                {
                    return this[i];
                }
            }

            return null;
        }

        private void SetListeningState()
        {
            foreach (var list in this)
            {
                list.IsEventRoutingEnabled = IsEventRoutingEnabled;
                // Stop before Start keeps exactly one subscription per child; += alone would
                // attach a second handler when one is already attached.
                if (isEventRoutingEnabled)
                {
                    StopListening(list);
                    StartListening(list);
                }
                else
                {
                    StopListening(list);
                }
            }
        }

        private void StartListening(INotifyPropertyChanged source)
        {
            if (source != null)
            {
                source.PropertyChanged += OnObservedObjectPropertyChanged;
            }
        }

        private void StopListening(INotifyPropertyChanged source)
        {
            if (source != null)
            {
                // Removing a handler that is not attached has no effect, so this can be called
                // without knowing whether StartListening ran.
                source.PropertyChanged -= OnObservedObjectPropertyChanged;
            }
        }

        private void WritePreamble()
        {
            // Guard shared by the mutators; it throws InvalidOperationException once Freeze has
            // set isFrozen.
            if (isFrozen)
            {
                throw new InvalidOperationException("Cannot modify frozen object");
            }
        }

        #endregion
    }
}
