/*
 * Lets the user pick a data source for the active layer and applies it. The source comes either
 * from a definition or from the layer's recently used list. Both add paths build a cloned
 * MetadataListItem and add it to the layer's frequent list when no item there has the same value.
 * They then push it to the front of the recently used list, which is capped at five entries, and
 * set the layer's DataSource to the item's value string. The recently used list lives on the
 * layer, so the cached collection view is rebuilt whenever the layer changes.
 */
using System.Windows.Data;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.ViewModels
{
    public class GraphicsDataSourceSelectionViewModel : ViewModelBase 
    {
        private LayersViewModel activeLayer;

        private CollectionView recentlyUsedDataSourceCollectionView;

        private DataSourceDefinition selectedDataSource;

        private string dataSourceSearchText = string.Empty;

        public GraphicsDataSourceSelectionViewModel() 
        {
            InitializeRecentlyUsedCollection();
        }

        public GraphicsDataSourceSelectionViewModel(LayersViewModel layer)
        {
            activeLayer = layer;
            InitializeRecentlyUsedCollection();
        }

        /// <summary>
        /// Replacing the layer rebuilds the cached view, so the recently used selection follows the
        /// new layer's list and not the old one.
        /// </summary>
        public LayersViewModel ActiveLayer { get { return activeLayer; } set { activeLayer = value;InitializeRecentlyUsedCollection(); } }

        public MetadataListItemCollection RecentlyUsedDataSource
        {
            get
            {
                if(activeLayer != null)
                {
                    return activeLayer.RecentlyUsedDataSourceListItems;
                }
                return null;
            }
        }

        public DataSourceDefinition SelectedDataSource { get { return selectedDataSource; } set { selectedDataSource = value; OnPropertyChanged("SelectedDataSource"); } }

        public bool CanAddSelectedRecentlyUsedDataSource 
        {
            get {
                return recentlyUsedDataSourceCollectionView != null && recentlyUsedDataSourceCollectionView.CurrentItem != null;
            }
        }

        public void AddSelectedDataSource()
        {
            if (selectedDataSource != null)
            {
                // The item's value is the definition's ValuePath when it has one, otherwise its
                // Id.
                var newMetadataItem = new MetadataListItem(selectedDataSource.ValuePath != null ? selectedDataSource.ValuePath : selectedDataSource.Id,selectedDataSource.Text,selectedDataSource.LocalizeId);
                newMetadataItem = (MetadataListItem)newMetadataItem.Clone();

                // Duplicates are found by value only, and the DataSourceList notification is
                // raised only when an item was actually added.
                var existingItem = activeLayer.FrequentDataSourceListItems.GetAtValue(newMetadataItem.Value);
                if(existingItem == null)
                {
                    activeLayer.FrequentDataSourceListItems.Add(newMetadataItem);
                    activeLayer.RaisePropertyChanged("DataSourceList");
                }

               
                RecentlyUsedDataSource.Insert(0, newMetadataItem);
                // Caps the list at five: with five entries the insert makes six, and the entry at
                // index 5, the oldest, is dropped.
                if(RecentlyUsedDataSource.Count >= 6)
                {
                    RecentlyUsedDataSource.RemoveAt(5);
                }

                activeLayer.DataSource = newMetadataItem.Value.ToString();
            }
        }

        public void AddSelectedRecentlyUsedDataSource()
        {
            if (recentlyUsedDataSourceCollectionView != null && recentlyUsedDataSourceCollectionView.CurrentItem != null)
            {
                // The current item comes from the collection's default view, the same view that
                // WPF bindings to this collection use.
                var newMetadataItem = (MetadataListItem)((MetadataListItem)recentlyUsedDataSourceCollectionView.CurrentItem).Clone();

                var existingItem = activeLayer.FrequentDataSourceListItems.GetAtValue(newMetadataItem.Value);
                if (existingItem == null)
                {
                    activeLayer.FrequentDataSourceListItems.Add(newMetadataItem);
                    activeLayer.RaisePropertyChanged("DataSourceList");
                }

                RecentlyUsedDataSource.Insert(0, newMetadataItem);
                if (RecentlyUsedDataSource.Count >= 6)
                {
                    RecentlyUsedDataSource.RemoveAt(5);
                }

                activeLayer.DataSource = newMetadataItem.Value.ToString();
            }
          
        }

        private void InitializeRecentlyUsedCollection()
        {
            // With no active layer the source is null, so there is no view,
            // CanAddSelectedRecentlyUsedDataSource is false and AddSelectedRecentlyUsedDataSource
            // does nothing.
            recentlyUsedDataSourceCollectionView = CollectionViewSource.GetDefaultView(RecentlyUsedDataSource) as CollectionView;
        }
    }
}
