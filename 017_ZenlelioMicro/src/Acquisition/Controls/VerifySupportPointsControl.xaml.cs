/*
 * Keeps the support point list's multi-selection and a VerifySupportPointsViewModel in step in
 * both directions. When the DataContext changes, the control unhooks the previous view model and
 * hooks the new one. It then pushes the current list selection into that view model and drops grid
 * columns according to its verify kind. Later list selection changes are copied into
 * SelectedSupportPoints. A CurrentPoint change in the view model scrolls to and selects that
 * point, and a double-click on a row hands that row's point to the view model.
 */
namespace Zenlelio.Micro.Acquisition.Controls
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	using Zenlelio.Micro.Acquisition.ViewModels;
	using Zenlelio.Micro.CoreControls;

	#endregion Using Directives

	/// <summary>
	/// Interaction logic for VerifySupportPointsControl.xaml
	/// </summary>
	public partial class VerifySupportPointsControl
	{
		#region Private Fields

		/// <summary>
		/// The view model the handlers are attached to, kept so it can be unhooked when the
		/// DataContext changes or the control unloads; null whenever the DataContext is not a
		/// VerifySupportPointsViewModel.
		/// </summary>
		private VerifySupportPointsViewModel verifySupportPointsViewModel;

		/// <summary>
		/// The grid's full column set as first seen, restored before columns are dropped for a
		/// verify kind.
		/// </summary>
		private List<GridViewColumn> allColumns;

		#endregion Private Fields

		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="VerifySupportPointsControl"/> class.
		/// </summary>
		public VerifySupportPointsControl()
		{
			this.InitializeComponent();
			// All wiring to the view model and to the list's selection happens in this handler
			// rather than in the constructor.
			this.DataContextChanged += new DependencyPropertyChangedEventHandler(this.VerifySupportPointsControl_DataContextChanged);
			this.Loaded += new RoutedEventHandler(this.VerifySupportPointsControl_Loaded);
		}

		#endregion Construction

		#region Event Handlers

		#region VerifySupportPointsControl Events

		/// <summary>
		/// Handles the DataContextChanged event of the VerifySupportPointsControl control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
		private void VerifySupportPointsControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Detached first and re-attached only when a suitable view model is found below, so a
			// DataContext of another type stops selection forwarding and repeated changes never
			// stack subscriptions.
			this.supportPointsListView.SelectionChanged -= this.SupportPointsListView_SelectionChanged;

			if (this.verifySupportPointsViewModel != null)
			{
				this.verifySupportPointsViewModel.PropertyChanged -= this.VerifySupportPointsViewModel_PropertyChanged;
			}

			// The as cast yields null for any other DataContext type, which leaves the control
			// detached.
			this.verifySupportPointsViewModel = this.DataContext as VerifySupportPointsViewModel;
			if (this.verifySupportPointsViewModel != null)
			{
				// Removing before adding keeps exactly one subscription even if the same view
				// model instance arrives again.
				this.verifySupportPointsViewModel.PropertyChanged -= this.VerifySupportPointsViewModel_PropertyChanged;
				this.verifySupportPointsViewModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.VerifySupportPointsViewModel_PropertyChanged);
				this.supportPointsListView.SelectionChanged += new SelectionChangedEventHandler(this.SupportPointsListView_SelectionChanged);

				// Writes the list's existing selection into the new view model at once, so its
				// SelectedSupportPoints matches what is shown before the user changes anything.
				this.UpdateSelectedSupportPoints();

				GridView gridView = this.supportPointsListView.View as GridView;
				if (gridView != null)
				{
					// The full column set is restored first, so columns dropped for an earlier
					// DataContext come back. For example, LocalSupportPoints keeps the tile region
					// column and drops name, container and array.
					if (this.allColumns == null)
					{
						this.allColumns = new List<GridViewColumn>(gridView.Columns);
					}
					else
					{
						gridView.Columns.Clear();
						foreach (GridViewColumn column in this.allColumns)
						{
							gridView.Columns.Add(column);
						}
					}

					switch (this.verifySupportPointsViewModel.CurrentVerifyKind)
					{
						case VerifySupportPointsKind.SingleTileRegion:
							// remove Tile Region and Container columns
							gridView.Columns.Remove(this.tileRegionColumn);
							gridView.Columns.Remove(this.containerColumn);
							break;
						case VerifySupportPointsKind.LocalSupportPoints:
							// remove Name, Container and Array columns
							gridView.Columns.Remove(this.nameColumn);
							gridView.Columns.Remove(this.containerColumn);
							gridView.Columns.Remove(this.arrayColumn);
							break;
						case VerifySupportPointsKind.GlobalSupportPoints:
							// remove Name, Tile Region and Array columns
							gridView.Columns.Remove(this.nameColumn);
							gridView.Columns.Remove(this.tileRegionColumn);
							gridView.Columns.Remove(this.arrayColumn);
							break;
					}
				}
			}
		}

		/// <summary>
		/// Re-attaches the handlers detached by OnUnloaded when the control is loaded again.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void VerifySupportPointsControl_Loaded(object sender, RoutedEventArgs e)
		{
			this.DataContextChanged -= this.VerifySupportPointsControl_DataContextChanged;
			this.DataContextChanged += new DependencyPropertyChangedEventHandler(this.VerifySupportPointsControl_DataContextChanged);
			this.VerifySupportPointsControl_DataContextChanged(this, new DependencyPropertyChangedEventArgs());
		}

		/// <summary>
		/// Called when [unloaded] event.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			// Detaches every handler this control attached, including DataContextChanged, which
			// is added again when the control is loaded.
			if (this.verifySupportPointsViewModel != null)
			{
				this.verifySupportPointsViewModel.PropertyChanged -= this.VerifySupportPointsViewModel_PropertyChanged;
			}

			this.supportPointsListView.SelectionChanged -= this.SupportPointsListView_SelectionChanged;
			this.DataContextChanged -= this.VerifySupportPointsControl_DataContextChanged;
		}

		/// <summary>
		/// handles the double click event of a support point item.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
		private void SupportPointItem_DoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Acts only when the DataContext is the view model, the sender is a ListViewItem and
			// its content is a VerifiableSupportPoint; any other double-click is ignored.
			VerifySupportPointsViewModel viewModel = this.DataContext as VerifySupportPointsViewModel;

			if (viewModel != null)
			{
				ListViewItem item = sender as ListViewItem;

				if (item != null)
				{
					VerifiableSupportPoint point = item.Content as VerifiableSupportPoint;

					if (point != null)
					{
						// Any CurrentPoint change raised by the view model comes back through
						// VerifySupportPointsViewModel_PropertyChanged, which scrolls to and
						// selects the point.
						viewModel.SetCurrentPointAndMove(point);
					}
				}
			}
		}

		/// <summary>
		/// Handles the SelectionChanged event of the SupportPointsListView control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
		private void SupportPointsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			this.UpdateSelectedSupportPoints();
		}

		#endregion VerifySupportPointsControl Events

		#region VerifySupportPointsViewModel Events

		/// <summary>
		/// Handles the PropertyChanged event of the VerifySupportPointsViewModel control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
		private void VerifySupportPointsViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only CurrentPoint is handled; every other property name is ignored.
			switch (e.PropertyName)
			{
				case "CurrentPoint":
					VerifiableSupportPoint curreentPoint = this.verifySupportPointsViewModel.CurrentPoint;
					if (curreentPoint != null)
					{
						// Scrolling first brings the row into view; setting SelectedItem then
						// raises SelectionChanged, so UpdateSelectedSupportPoints writes the new
						// selection back to the view model.
						this.supportPointsListView.ScrollIntoView(curreentPoint);
						this.supportPointsListView.SelectedItem = curreentPoint;
					}

					break;

				default:
					return;
			}
		}

		#endregion VerifySupportPointsViewModel Events

		#endregion Event Handlers

		#region Non Public Methods

		#region Support Point Selection

		/// <summary>
		/// Updates the selected support points.
		/// </summary>
		private void UpdateSelectedSupportPoints()
		{
			if (this.verifySupportPointsViewModel != null)
			{
				// Builds a new list sized to the selection; the foreach casts every selected item
				// to VerifiableSupportPoint. An empty selection gives an empty list, not null.
				IList<VerifiableSupportPoint> selection = new List<VerifiableSupportPoint>(this.supportPointsListView.SelectedItems.Count);
				foreach (VerifiableSupportPoint item in this.supportPointsListView.SelectedItems)
				{
					selection.Add(item);
				}

				// A fresh list instance is assigned on every call, so the view model never shares
				// the list view's own SelectedItems collection.
				this.verifySupportPointsViewModel.SelectedSupportPoints = selection;
			}
		}

		#endregion Support Point Selection

		#endregion Non Public Methods
	}
}
