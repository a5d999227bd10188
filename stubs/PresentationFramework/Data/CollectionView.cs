// Stand-in for WPF's System.Windows.Data.CollectionView under Mono (runtime only): a view over a collection with a current item, unsorted, unfiltered and ungrouped.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;

namespace System.Windows.Data
{
    public class CollectionView : ICollectionView
    {
        private readonly IEnumerable collection;
        private int position = -1;

        public CollectionView(IEnumerable collection)
        {
            this.collection = collection;
            // On an empty collection the position stays 0, so IsCurrentBeforeFirst is false; WPF
            // gives -1 with both flags true.
            MoveCurrentToFirst();
        }

        public event EventHandler CurrentChanged;
        public event CurrentChangingEventHandler CurrentChanging;
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public object CurrentItem { get; private set; }
        public int CurrentPosition { get { return position; } }
        public bool IsCurrentBeforeFirst { get { return position < 0; } }
        public bool IsCurrentAfterLast { get { return position >= Count; } }
        public bool IsEmpty { get { return Count == 0; } }
        public IEnumerable SourceCollection { get { return collection; } }
        public CultureInfo Culture { get; set; }
        public bool CanFilter { get { return false; } }
        public Predicate<object> Filter { get { return null; } set { throw new NotSupportedException(); } }
        public bool CanSort { get { return false; } }
        public SortDescriptionCollection SortDescriptions { get { return null; } }
        public bool CanGroup { get { return false; } }
        public ObservableCollection<GroupDescription> GroupDescriptions { get { return null; } }
        public ReadOnlyObservableCollection<object> Groups { get { return null; } }

        private int Count
        {
            get
            {
                int count = 0;
                foreach (object o in collection)
                    count++;
                return count;
            }
        }

        public bool Contains(object item)
        {
            return IndexOf(item) >= 0;
        }

        public bool MoveCurrentTo(object item)
        {
            return MoveCurrentToPosition(IndexOf(item));
        }

        public bool MoveCurrentToFirst() { return MoveCurrentToPosition(0); }
        public bool MoveCurrentToLast() { return MoveCurrentToPosition(Count - 1); }
        public bool MoveCurrentToNext() { return MoveCurrentToPosition(position + 1); }
        public bool MoveCurrentToPrevious() { return MoveCurrentToPosition(position - 1); }

        public bool MoveCurrentToPosition(int newPosition)
        {
            CurrentChanging?.Invoke(this, new CurrentChangingEventArgs(false));
            int count = Count;
            // Positions outside -1..Count are clamped here; WPF throws
            // ArgumentOutOfRangeException.
            position = Math.Max(-1, Math.Min(newPosition, count));
            CurrentItem = null;
            int i = 0;
            foreach (object o in collection)
            {
                if (i++ == position)
                    CurrentItem = o;
            }
            CurrentChanged?.Invoke(this, EventArgs.Empty);
            // A null item at a valid position returns false here; WPF reports whether the position
            // is inside the view.
            return CurrentItem != null;
        }

        public void Refresh()
        {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public IDisposable DeferRefresh()
        {
            // Disposing this deferral refreshes nothing, unlike WPF's.
            return new Deferral();
        }

        public IEnumerator GetEnumerator()
        {
            return collection.GetEnumerator();
        }

        private int IndexOf(object item)
        {
            int i = 0;
            foreach (object o in collection)
            {
                if (Equals(o, item))
                    return i;
                i++;
            }
            return -1;
        }

        private class Deferral : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
