/*
 * Wraps a sequence of filter set records as FiltersetViewModel objects, kept both in an
 * ObservableCollection for binding and in a dictionary keyed by record Id. Each set's view model
 * is built together with a FilterCollectionViewModel supplied by the caller. SetData rebuilds both
 * collections, and Clear empties them together.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Zenlelio.Micro.Devices;
namespace Zenlelio.Micro.SmartSetup.ViewModels
{
    public class FiltersetCollectionViewModel : ViewModelBase
    {
        #region private fields

        IEnumerable<FiltersetRecord> filtersets;
        Dictionary<string, FiltersetViewModel> index = new Dictionary<string, FiltersetViewModel>();
        ObservableCollection<FiltersetViewModel> items = new ObservableCollection<FiltersetViewModel>();

        #endregion

        #region Constructors (1)

        public FiltersetCollectionViewModel()
        {
        }

        #endregion

        #region Public Properties

        public Dictionary<string, FiltersetViewModel> Index
        {
            get { return index; }
        }

        public ObservableCollection<FiltersetViewModel> Items
        {
            get { return items; }
        }

        #endregion

        #region Public Methods

        public void Clear()
        {
            index.Clear();
            items.Clear();
        }

        #endregion

        #region Internal Methods

        internal void SetData(IEnumerable<FiltersetRecord> filtersets, FilterCollectionViewModel filters)
        {
            // Clears first, so each call replaces the previous sets; a null sequence leaves both
            // collections empty.
            Clear();

            this.filtersets = filtersets;
            if (filtersets == null) { return; }
            foreach (FiltersetRecord fs in filtersets)
            {
                FiltersetViewModel fsvm = new FiltersetViewModel();
                // Every set view model receives the same FilterCollectionViewModel instance that
                // is passed to this method.
                fsvm.SetData(fs, filters);
                // A repeated Id overwrites the earlier Index entry, but both view models stay in
                // Items.
                index[fs.Id] = fsvm;
                items.Add(fsvm);
            }
        }

        #endregion
    }
}
