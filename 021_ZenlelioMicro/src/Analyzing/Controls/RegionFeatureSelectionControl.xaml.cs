/*
 * Lets the user pick one measurement feature from a list and hands that choice to a
 * RegionFeatureSelectionViewModel taken from the DataContext. Selecting or double-clicking in
 * validFeaturesList builds a new MeasurementFeatureInfo from the first selected item and stores it
 * on the view model. A double-click also raises DblClicked so a host window can react. Text typed
 * into the search box is copied into FeatureSearchText, which pushes it to the data context. A
 * value-changed hook on the list's ItemsSource, added in the constructor and on Loaded and
 * removed on Unloaded, refits the name column whenever the list gets a new source.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Collections;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Analyzing.ViewModels;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// Interaction logic for RegionFeatureSelectionControl.xaml
    /// </summary>
    public partial class RegionFeatureSelectionControl 
    {
        #region Construction

        /// <summary>
        /// Default constructor.
        /// </summary>
        public RegionFeatureSelectionControl()
        {
            InitializeComponent();

            Unloaded += OnUnloaded;
            Loaded += OnLoaded;

            // The list raises no event when ItemsSource is replaced, so the property descriptor is
            // used to get that callback; OnUnloaded removes the same handler, and the two calls
            // must stay paired.
            var d = System.ComponentModel.TypeDescriptor.GetProperties(validFeaturesList)["ItemsSource"];
	        d.AddValueChanged( validFeaturesList, OnValidFeaturesListItemsSourceChanged );

            // The binding has no Source, so its path resolves against the DataContext;
            // OneWayToSource writes values set on this control into the data context's
            // ValidFeaturesSelection and never reads them back.
            Binding invBinding = new Binding();
            invBinding.Path = new PropertyPath( "ValidFeaturesSelection" );
            invBinding.Mode = BindingMode.OneWayToSource;

            BindingOperations.SetBinding( this, ValidFeaturesSelectionProperty, invBinding );

            // Same pattern for the search text: each assignment made by
            // OnSearchFeatureNameTextChanged is pushed to the data context's FeatureSearchText.
            invBinding = new Binding();
            invBinding.Path = new PropertyPath( "FeatureSearchText" );
            invBinding.Mode = BindingMode.OneWayToSource;

            BindingOperations.SetBinding( this, FeatureSearchTextProperty, invBinding );
        }

        #endregion

        #region Properties

        public IList ValidFeaturesSelection
        {
            get { return (IList)GetValue(ValidFeaturesSelectionProperty); }
            set { SetValue(ValidFeaturesSelectionProperty, value); }
        }
        public static readonly DependencyProperty ValidFeaturesSelectionProperty =
            DependencyProperty.Register("ValidFeaturesSelection", typeof(IList), typeof(RegionFeatureSelectionControl),
            new UIPropertyMetadata(null));

        public string FeatureSearchText
        {
            get { return (string)GetValue(FeatureSearchTextProperty); }
            set { SetValue(FeatureSearchTextProperty, value); }
        }
        public static readonly DependencyProperty FeatureSearchTextProperty =
            DependencyProperty.Register("FeatureSearchText", typeof(string), typeof(RegionFeatureSelectionControl),
            new UIPropertyMetadata(null));
        #endregion

        #region Events

        /// <summary>
        /// Raised only after a double-click, when the clicked feature has already been stored on
        /// the view model; the argument is always true.
        /// </summary>
        public event System.EventHandler<EventArgs<bool>> DblClicked;

        /// <summary>
        /// Callback to raise the DblClicked event.
        /// </summary>
        protected virtual void OnDblClicked()
        {
            if (DblClicked != null)
                DblClicked( this, new EventArgs<bool>( true ) );
        }
        #endregion

        #region Methods

        /// <summary>
        /// Handles when valid list is double clicked.
        /// </summary>
        private void OnValidFeaturesListMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The feature is stored before the event is raised, so a listener that closes the
            // dialog finds the double-clicked feature already on the view model.
            AddValidFeaturesToSelectedList();
            OnDblClicked();
        }

        /// <summary>
        /// Handles a selection changed event on the valid features list.
        /// </summary>
        private void OnValidFeaturesListSelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            AddValidFeaturesToSelectedList();
        }

        /// <summary>
        /// Handles the text changed event for the search feature name text box. 
        /// </summary>
        private void OnSearchFeatureNameTextChanged( object sender, TextChangedEventArgs e )
        {
            FeatureSearchText = searchFeatureName.Text;
        }

        /// <summary>
        /// Executes the display selected features command.
        /// </summary>
        private void OnDisplayHeaderMouseLeftButtonDown( object sender, System.Windows.Input.MouseButtonEventArgs e )
        {
            // The command is looked up by name; if none is registered under that name, the click
            // does nothing.
            RoutedCommand command = ApplicationCommandManager.Instance.OpenRoutedCommand( "DisplaySelectedFeatures" );
            if ( command != null )
            {
                command.Execute(this, null);
            }
        }

        /// <summary>
        /// Handles the loaded event of the view.
        /// </summary>
        private void OnLoaded( object sender, RoutedEventArgs e )
        {
            var d = System.ComponentModel.TypeDescriptor.GetProperties( validFeaturesList )["ItemsSource"];
            d.RemoveValueChanged( validFeaturesList, OnValidFeaturesListItemsSourceChanged );
            d.AddValueChanged( validFeaturesList, OnValidFeaturesListItemsSourceChanged );
        }

        /// <summary>
        /// Handles the unloaded event of the view.
        /// </summary>
        private void OnUnloaded( object sender, RoutedEventArgs e )
        {
            var d = System.ComponentModel.TypeDescriptor.GetProperties( validFeaturesList )["ItemsSource"];
            d.RemoveValueChanged( validFeaturesList, OnValidFeaturesListItemsSourceChanged );
        }

        /// <summary>
        /// Resizes the name column when valid features list items source changes.
        /// </summary>
        private void OnValidFeaturesListItemsSourceChanged( object sender, System.EventArgs e )
        {
            ResizeGridViewColumn( validFeatureNameColumn );
        }

        /// <summary>
        /// Adds valid features to selected features list view model.
        /// </summary>
        private void AddValidFeaturesToSelectedList()
        {
            // Nothing changes when there is no selection, no matching view model or an empty
            // selection; when several items are selected, only the first one is used.
            if (validFeaturesList.SelectedItems == null) return;

            RegionFeatureSelectionViewModel regionFeatureSelectionViewModel = DataContext as RegionFeatureSelectionViewModel;
            if (regionFeatureSelectionViewModel == null) return;

            if (validFeaturesList.SelectedItems.Count < 1) return;

            AvailableMeasurementFeatureInfo selectedFeature = validFeaturesList.SelectedItems[0] as AvailableMeasurementFeatureInfo;
            // A fresh MeasurementFeatureInfo is built on every call, so each selection change
            // replaces the view model's value instead of altering the previous object.
            MeasurementFeatureInfo newFeature = new MeasurementFeatureInfo(selectedFeature);
            regionFeatureSelectionViewModel.MeasurementFeatureInfo = newFeature;
        }

        /// <summary>
        /// Resizes grid view col based on the size of the contents.
        /// </summary>
        private static void ResizeGridViewColumn( System.Windows.Controls.GridViewColumn column )
        {
			// Reset Width, so extension adjusts the column width to the content.
			// If this was already done by the grid view column extension, set the width back to NaN.
			if ( double.IsNaN( column.Width ) )
			{
                // Assigning NaN while Width is already NaN is no change and triggers no
                // re-measure, so Width is first pinned to its current size; for example, NaN
                // becomes 120 (the ActualWidth) and then NaN again, which makes the column fit its
                // content.
                column.Width = column.ActualWidth;
			}
                column.Width = double.NaN;
		}
        #endregion
    }
}
