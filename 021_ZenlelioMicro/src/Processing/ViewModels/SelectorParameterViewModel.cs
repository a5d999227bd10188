/*
 * Backs a combo box for parameters chosen from a fixed list. The list comes from list metadata on
 * the parameter or, for enum types, is built from the enum. The items are kept in a snapshot
 * collection that Update compares with the live metadata list, replacing it wholesale and raising
 * a Reset when they differ. SelectedIndex is not stored but derived each time by finding the item
 * whose Value equals the parameter value, and writing it stores that item's Value. A short-lived
 * flag lets a -1 written by the binding stand until the dispatcher comes back round to it.
 */
namespace Zenlelio.Micro.Processing.ViewModels
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;
    using System.Windows.Threading;
    using Zenlelio.Micro.Processing.Reflection;
    using Zenlelio.Micro.Reflection;

    public class SelectorParameterViewModel : SingleFunctionParameterViewModel
    {
        private readonly SelectorItemsCollection itemsSource;
        /// <summary>
        /// Set when the view writes -1 and cleared by a queued dispatcher callback; while it is
        /// set, SelectedIndex reports -1 whatever Value holds.
        /// </summary>
        private bool someOneWantsMinusOne;

        public SelectorParameterViewModel(IFunctionProperty functionProperty, MetadataListItemCollection metadata)
            : base(functionProperty)
        {
            if (metadata is null)
            {
                throw new ArgumentNullException("metadata");
            }

            this.itemsSource = new SelectorItemsCollection(this, metadata);
        }

        public IList<MetadataListItem> ItemsSource
        {
            get { return this.itemsSource; }
        }

        public int SelectedIndex
        {
            get
            {
                var innerItemSource = this.itemsSource;
                var numItems = innerItemSource.Count;
                if (this.someOneWantsMinusOne || numItems == 0)
                {
                    return -1;
                }

                var selectedValue = this.Value;
                // Counts items until the first one whose Value equals the current value, which
                // gives that item's index: if the value matches the third item, the result is 2.
                var selectedIndex = innerItemSource.TakeWhile(item => !Equals(item.Value, selectedValue)).Count();
                if (selectedIndex == numItems)
                {
                    // No item matched, so the count equals numItems; since numItems is at least 1
                    // here, this always picks 0, the first item.
                    selectedIndex = Math.Min(0, numItems - 1);
                }

                return selectedIndex;
            }

            set
            {
                // The comparison uses the derived index, so writing the index that is already
                // shown does nothing.
                if (this.SelectedIndex != value)
                {
                    if (value >= 0 && value < this.ItemsSource.Count)
                    {
                        Value = this.ItemsSource[value].Value;
                    }
                    else
                    {
                        // Any other out-of-range index, such as -2 or Count, is ignored and leaves
                        // Value unchanged.
                        if (value == -1)
                        {
                            this.someOneWantsMinusOne = true;

                            // The flag holds the -1 the binding just wrote until this callback
                            // runs later on the current thread's dispatcher. The callback then
                            // raises SelectedIndex so the view reads back the index derived from
                            // Value, which was never changed.
                            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
                            {
                                this.someOneWantsMinusOne = false;
                                this.OnPropertyChanged("SelectedIndex");
                            });
                        }
                    }
                }
            }
        }

        public override void Update()
        {
            if (this.Visibility == Visibility.Collapsed)
            {
                // If we are invisible, then
                // wait until we are visible to do anything.
                this.OnPropertyChanged("Visibility");
            }
            else
            {
                // If we're visible, then update the ItemsSource.
                this.itemsSource.Update();
                // The items are refreshed before base.Update. While the selector is collapsed
                // neither runs, so a hidden selector keeps its old items.
                base.Update();
            }
        }

        /// <summary>
        /// An empty list disables the selector, in step with SelectedIndex returning -1 for it.
        /// </summary>
        public override bool IsEnabled => base.IsEnabled && this.ItemsSource.Count != 0;

        public string Uid
        {
            get { return "FuncProps_" + this.Name + "_ComboUID"; }
        }

        public static IFunctionPropertyViewModelFactory GetFactory()
        {
            return factory.Value;
        }

        private static readonly Lazy<Factory> factory = new Lazy<Factory>();

        [UsedImplicitly]
        private class Factory : IFunctionPropertyViewModelFactory
        {
            #region IFunctionPropertyViewModelFactory Members

            public bool CanCreateViewModel(IFunctionProperty functionProperty)
            {
                var canCreate = functionProperty.IsParameter();
                if (canCreate)
                {
                    canCreate = functionProperty.Metadata.ValueMetadata is MetadataListItemCollection || functionProperty.PropertyType.IsEnum;
                }

                return canCreate;
            }

            public FunctionPropertyViewModel TryCreateViewModel(IFunctionProperty functionProperty)
            {
                SingleFunctionParameterViewModel viewModel = null;

                if (this.CanCreateViewModel(functionProperty))
                {
                    // List metadata wins; ForEnum is used only for enum types that lack it.
                    var metadata = functionProperty.Metadata.ValueMetadata as MetadataListItemCollection ?? MetadataListItemCollection.ForEnum(functionProperty.PropertyType);
                    viewModel = new SelectorParameterViewModel(functionProperty, metadata);
                }

                return viewModel;
            }

            #endregion IFunctionPropertyViewModelFactory Members
        }

        /// <summary>
        /// A ReadOnlyCollection over a private List copy, so the view sees a stable list that
        /// changes only inside Update.
        /// </summary>
        private class SelectorItemsCollection : ReadOnlyCollection<MetadataListItem>, INotifyCollectionChanged
        {
            [NotNull]
            private static readonly NotifyCollectionChangedEventArgs collectionReset = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);

            private readonly SelectorParameterViewModel owner;
            private readonly MetadataListItemCollection wrappedList;

            public SelectorItemsCollection(SelectorParameterViewModel owner, [NotNull] MetadataListItemCollection list)
                : base(list.ToList())
            {
                this.owner = owner;
                this.wrappedList = list;
            }

            public event NotifyCollectionChangedEventHandler CollectionChanged;

            public void Update()
            {
                // Compares item by item, using the default equality of MetadataListItem.
                if (!this.wrappedList.SequenceEqual(this))
                {
                    var oldCount = this.Count;
                    // The cast holds because the constructor passed the List built by ToList to
                    // the base.
                    var items = (List<MetadataListItem>)this.Items;
                    items.Clear();
                    items.AddRange(this.wrappedList);
                    // Raised only when the list shrank, for example from 5 items to 3, because an
                    // index derived from Value may have moved.
                    if (oldCount > this.Count)
                    {
                        // selected index could have changed in case when item was deleted or moved
                        this.owner.OnPropertyChanged("SelectedIndex");
                    }

                    CollectionChanged?.Invoke(this, collectionReset);
                }
            }
        }
    }
}
