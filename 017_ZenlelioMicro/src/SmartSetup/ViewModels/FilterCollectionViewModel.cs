/*
 * Wraps a sequence of filter records as FilterViewModel objects. They are exposed both as an
 * ObservableCollection for list binding and as a dictionary keyed by record Id for lookups.
 * SetData rebuilds both from scratch, and Clear empties them together, so the two always hold the
 * same view models.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.SmartSetup.ViewModels
{
    public class FilterCollectionViewModel : ViewModelBase
    {
        #region private fields

        private IEnumerable<FilterRecord> filters;
        private Dictionary<string, FilterViewModel> index = new Dictionary<string, FilterViewModel>();
        private ObservableCollection<FilterViewModel> items = new ObservableCollection<FilterViewModel>();

        #endregion

        #region Constructors (1)

        public FilterCollectionViewModel()
        {
        }

        #endregion

        #region Public Properties

        public Dictionary<string, FilterViewModel> Index
        {
            get { return index; }
        }

        public ObservableCollection<FilterViewModel> Items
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

        internal void SetData(IEnumerable<FilterRecord> filters)
        {
            // Clears first, so repeated calls replace the contents rather than append to them; a
            // null sequence leaves both collections empty.
            Clear();

            this.filters = filters;
            if (filters == null) { return; }
            foreach (FilterRecord f in filters)
            {
                FilterViewModel fvm = new FilterViewModel();
                fvm.SetData(f);
                // When two records share an Id, the later view model replaces the earlier one in
                // Index, while both remain in Items.
                index[f.Id] = fvm;
                items.Add(fvm);
            }
        }

        #endregion
    }
}
