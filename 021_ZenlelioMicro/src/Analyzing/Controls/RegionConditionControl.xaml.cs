/*
 * Panel showing feature min/max conditions in minMaxList. Double-clicking a valid feature adds a
 * condition through the RegionConditionViewModel held in DataContext. A preview mouse-down
 * anywhere inside the list finds the row that was clicked and makes its data the current item of
 * the list source's default view.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Zenlelio.Micro.Analyzing.Controls
{
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Analyzing.Regions;
    using Zenlelio.Micro.Analyzing.ViewModels;

    /// <summary>
    /// Interaction logic for RegionConditionControl.xaml
    /// </summary>
    public partial class RegionConditionControl : ExtendedUserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(String name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public RegionConditionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the FeatureManager singleton on every get and raises no change notification, so
        /// bindings only see a different collection when they read the property again.
        /// </summary>
        public AvailableMeasurementFeatureInfoCollection ValidFeatures
        {
            get { return Zenlelio.Micro.Analyzing.FeatureManager.Instance.ValidFeatures; }
        }

        /// <summary>
        /// DataContext must be a RegionConditionViewModel. AddCondition takes no arguments, so
        /// which condition is added is decided inside that view model.
        /// </summary>
        private void treeViewValidFeatures_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            (this.DataContext as RegionConditionViewModel).AddCondition();
        }

        private void ExtendedListBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Holds the sender grid's ActualWidth as of its last resize.
        /// </summary>
        double extendedListBoxWidth = 0;
        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Grid theGrid = sender as Grid;
            extendedListBoxWidth = theGrid.ActualWidth;

            ListView listView = theGrid.Children[1] as ListView;
        }

        private void FeatureMinMaxListPreviewMouseDown(object sender, System.Windows.Input.MouseEventArgs e)
        {
            DependencyObject depObj = (DependencyObject)e.OriginalSource;
            if (depObj == null)
                return;

            depObj = ExtendedVisualTreeHelper.FindVisualParent(depObj, typeof(ListBoxItem), false);
            if (depObj == null)
                return;

            ListBoxItem item = depObj as ListBoxItem;
            if (item == null)
                return;

            // If the first ListBoxItem found does not hold a FeatureMinMaxCollection, the search
            // goes on from that item to an enclosing ListBoxItem. If none is found, the click
            // leaves the current item alone.
            FeatureMinMaxCollection cm = item.Content as FeatureMinMaxCollection;
            if (cm == null)
            {
                depObj = ExtendedVisualTreeHelper.FindVisualParent(item, typeof(ListBoxItem), false);
                if (depObj == null)
                    return;

                item = depObj as ListBoxItem;
                if (item == null)
                    return;
            }

            // GetDefaultView returns null for a null ItemsSource, which the check skips. Otherwise
            // the found row's DataContext becomes the view's current item.
            ICollectionView dataView = CollectionViewSource.GetDefaultView(this.minMaxList.ItemsSource);
            if (dataView != null)
            {
                dataView.MoveCurrentTo(item.DataContext);
            }
        }
    }
}
