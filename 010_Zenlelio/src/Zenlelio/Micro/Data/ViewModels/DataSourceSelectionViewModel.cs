/*
 * Backs a data source picker: a list of groups and, for the selected group, its definition items
 * sorted by Id with their current values. The constructor fills a synthetic "All" group with every
 * definition id in the pool. It lists that group first, then the pool's groups ordered by Id, and
 * selects it, which rebuilds Items. Search text installs a filter on the default collection view
 * of Items. Items is only cleared and refilled, never replaced, so the filter stays in force
 * across group changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Linq;
using Zenlelio.Micro;

namespace Zenlelio.Micro.Data.ViewModels
{
	public class DataSourceSelectionViewModel
		: ViewModelBase
	{
		#region fields
		private ObservableCollection<DataSourceDefinitionViewModel> items          = new ObservableCollection<DataSourceDefinitionViewModel>();
		private DataSourceDefinitionViewModel                       selectedItem;
        private ObservableCollection<DataSourceGroupViewModel>      groupItems     = new ObservableCollection<DataSourceGroupViewModel>();
        /// <summary>
        /// This placeholder wraps its own "All" group object, not allGroup, so the InitItems call
        /// at the start of the constructor never takes the allGroup branch; the real fill happens
        /// when SelectedGroup is assigned.
        /// </summary>
        private DataSourceGroupViewModel                            selectedGroup  = new DataSourceGroupViewModel(new DataSourceGroup("All"));
        private DataSourceGroup                                     allGroup       = new DataSourceGroup("All");
        private string												dataSourceSearchText = string.Empty;
        private CollectionView										dataSourceCollectionView;
		#endregion
		#region c'tor
		public DataSourceSelectionViewModel()
		{
            InitItems();

            foreach (var definition in DataSourcePool.Default.Definitions)
            {
                allGroup.Items.Add(definition.Id);                
            }
            groupItems.Add(new DataSourceGroupViewModel(allGroup));

            foreach (var group in DataSourcePool.Default.Groups.OrderBy(t => t.Id))
            {                
                groupItems.Add(new DataSourceGroupViewModel(group));
            }
            // Assigning the property rather than the field is what runs InitItems with the now
            // populated allGroup.
            SelectedGroup = groupItems[0];
            // The view is captured only here, and a search text change does nothing to filtering
            // until it has been captured.
            InitializeCollections();
    	}
		#endregion
		#region properties
		public ObservableCollection<DataSourceDefinitionViewModel> Items
		{
			get { return items; }
		}
		public DataSourceDefinitionViewModel SelectedItem
		{
			get { return selectedItem; }
			set
			{ 
				selectedItem = value;
				OnPropertyChanged(nameof(SelectedItem));
			}
		}
        public ObservableCollection<DataSourceGroupViewModel> GroupItems
        {
            get { return groupItems; }
        }
        public DataSourceGroupViewModel SelectedGroup
        {
            get { return selectedGroup; }
            // Every group change rebuilds Items and refreshes their values; a null group leaves
            // Items empty.
            set { selectedGroup = value; OnPropertyChanged(nameof(SelectedGroup)); InitItems(); }
        }
        public string DataSourceSearchText
		{
			get { return dataSourceSearchText; }
			set
			{
			    dataSourceSearchText = value;
				OnDataSourceSearchTextChanged();
				OnPropertyChanged(nameof(DataSourceSearchText));
			}
		}
		#endregion
		#region methods
        /// <summary>
        /// Only allGroup, or a group still found in the pool's Groups, is expanded; any other group
        /// leaves Items empty. Each definition is looked up by id in the pool and checked by id
        /// against definitionSet before it is added.
        /// </summary>
        private void InitItems()
		{
			Items.Clear();
            if (selectedGroup != null)
            {
                var definitionSet = new DataSourceDefinitionCollection();
                
                DataSourceGroup dataSourceGroup = null;
                if (selectedGroup.Model == allGroup)
                {
                    dataSourceGroup = allGroup;
                }
                else if (DataSourcePool.Default.Groups.Contains(SelectedGroup.Model))
                {
                    dataSourceGroup = selectedGroup.Model;
                }
                if (dataSourceGroup != null)
                {
                    foreach (var definitionId in dataSourceGroup.Items)
                    {
                        if (!definitionSet.Contains(definitionId))
                        {
                            definitionSet.Add(DataSourcePool.Default.Definitions[definitionId]);
                        }
                    }
                    foreach (var definition in definitionSet.OrderBy(t => t.Id))
                    {
                        var item = new DataSourceDefinitionViewModel(definition);
                        items.Add(item);
                    }
                }
			}
            UpdateItemValues(null);
		}
        private void UpdateItemValues(object root)
		{
            foreach (var item in Items)
            {
                item.UpdateValue(root);
            }
        }
        /// <summary>
        /// The current text is captured in the closure, and assigning Filter refreshes the view at
        /// once. An empty text lets every item through. Otherwise an item passes when its Text,
        /// ValuePath or Id contains the text, ignoring case, so "temp" matches an Id like
        /// "StageTemperature".
        /// </summary>
        private void OnDataSourceSearchTextChanged()
		{
			var searchText = DataSourceSearchText;
			if (dataSourceCollectionView != null)
			{
				dataSourceCollectionView.Filter = obj =>
				{
					if (string.IsNullOrEmpty(searchText))
					{
						return true;
					}
					var item = obj as DataSourceDefinitionViewModel;
					if (item == null)
					{
						return false;
					}
                    if (   !string.IsNullOrEmpty(item.Text) && item.Text.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0
                        || !string.IsNullOrEmpty(item.Model.ValuePath) && item.Model.ValuePath.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0
                            || item.Model.Id.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return true;
                    }
                    return false;
				};
			}
		}
		private void InitializeCollections()
		{
			dataSourceCollectionView = CollectionViewSource.GetDefaultView(Items) as CollectionView;
		}
		#endregion
	}
}
