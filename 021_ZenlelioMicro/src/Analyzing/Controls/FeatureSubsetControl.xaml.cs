/*
 * Lets the user mark which valid features are used: a search box filters validFeaturesList by
 * name, and each row's check box writes its Valid flag. Clicking a check box on a row inside a
 * multi-selection applies the same state to every selected row. Changing the hierarchy combo box
 * re-fits the name column to its new contents.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Controls
{
    [SupportsAdvancedMode(true)]
    public sealed partial class FeatureSubsetControl : ExtendedUserControl
    {
        #region Constructors

        public FeatureSubsetControl()
        {
            this.InitializeComponent();
        }

        #endregion Constructors

        #region Utilities

        /// <summary>
        /// Re-fits an auto-sized column. Assigning NaN when Width is already NaN changes nothing,
        /// so the width is first pinned to ActualWidth and then reset to NaN, which makes the
        /// column measure its cells again.
        /// </summary>
        private static void ResizeGridViewColumn(GridViewColumn column)
        {
            if (column != null)
            {
                if (double.IsNaN(column.Width))
                {
                    column.Width = column.ActualWidth;
                }

                column.Width = double.NaN;
            }
        }

        #endregion Utilities

        #region UI events

        private void OnSearchFeatureNameTextChanged(object sender, TextChangedEventArgs e)
        {
            var searchText = searchFeatureName.Text;
            if (!string.IsNullOrEmpty(searchText))
            {
                // Upper-casing both the search text and each name makes the substring match
                // case-insensitive, so "are" becomes "ARE" and matches "Area".
                searchText = searchText.ToUpperInvariant();
            }

            ObservableCollection<AvailableMeasurementFeatureInfo> validFeatures = this.validFeaturesList.ItemsSource as ObservableCollection<AvailableMeasurementFeatureInfo>;
            if (validFeatures == null) return;

            var collectionView = CollectionViewSource.GetDefaultView(validFeatures) as CollectionView;
            if (collectionView != null)
            {
                // Each keystroke replaces the filter with one that captures the current text. It
                // is set on the default view, which WPF shares among all controls bound to the
                // same collection.
                collectionView.Filter = obj =>
                {

                    // An empty search shows everything; while searching, non-feature items and
                    // features with an empty name are hidden.
                    if (string.IsNullOrEmpty(searchText))
                        return true;

                    var feature = obj as AvailableMeasurementFeatureInfo;
                    if (feature == null)
                        return false;

                    var featureName = feature.Name;
                    if (!string.IsNullOrEmpty(featureName))
                    {
                        featureName = featureName.ToUpperInvariant();
                        if (featureName.Contains(searchText))
                            return true;
                    }
                    return false;
                };
            }
        }

       

        private void OnFeatureHierarchySelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ResizeGridViewColumn(this.validFeatureNameColumn);
        }

        private void OnCheckBoxClick(object sender, RoutedEventArgs e)
        {
            var cb = sender as CheckBox;
            if (cb != null)
            {
                AvailableMeasurementFeatureInfo selectedItem = null;
                // Finds the row behind the check box by comparing its displayed text with
                // NameLocalized; the first match wins, so two features with the same localized
                // name resolve to the first.
                foreach (AvailableMeasurementFeatureInfo feature in validFeaturesList.ItemsSource)
                {
                    if (cb.Content != null && (feature.NameLocalized == cb.Content.ToString()))
                    {
                        selectedItem = feature;
                        break;
                    }
                }

                if (selectedItem != null)
                {
                    // If the clicked row is among the selected rows, the new state goes to all of
                    // them; otherwise the selection is reduced to the clicked row, and only that
                    // row changes.
                    if (validFeaturesList.SelectedItems != null && validFeaturesList.SelectedItems.Contains(selectedItem))
                    {
                        foreach (AvailableMeasurementFeatureInfo feature in validFeaturesList.SelectedItems)
                        {
                            feature.Valid = cb.IsChecked.Value;
                        }
                    }
                    else
                    {
                        validFeaturesList.UnselectAll();
                        validFeaturesList.SelectedItem = selectedItem;
                        selectedItem.Valid = cb.IsChecked.Value;
                    }
                }
            }
        }

        #endregion UI events
    }
}
