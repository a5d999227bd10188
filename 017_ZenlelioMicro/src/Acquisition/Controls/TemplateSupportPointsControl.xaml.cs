/*
 * Keeps the support point list's multi-selection and a TilesSampleHolderTemplateViewModel's
 * SelectedSupportPoints in step in both directions. Each side unhooks the other's handler while it
 * writes, so a change is never echoed back. Handlers are attached on Loaded and removed on
 * Unloaded, so a reloaded control wires itself up again. ReinitializeTemplateViewModel moves the
 * PropertyChanged subscription whenever the DataContext changes. A double-click moves the stage
 * and focus to the rotated position of a support point, but only while IsStageControlEnabled is
 * true. The hint visibility property is forwarded to the hint text element.
 */
namespace Zenlelio.Micro.Acquisition.Controls
{
	#region Using Directives

	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	using Zenlelio.Micro.Acquisition.ViewModels;
	using Zenlelio.Micro.CoreControls;

	#endregion Using Directives

	/// <summary>
	/// Interaction logic for TemplateSupportPointsControl.xaml
	/// </summary>
	public partial class TemplateSupportPointsControl
	{
		#region Dependency Properties

		/// <summary>
		/// Identifies the Dependency Property of the IsStageControlEnabled property.
		/// </summary>
		public static readonly DependencyProperty IsStageControlEnabledProperty =
			DependencyProperty.Register("IsStageControlEnabled", typeof(bool), typeof(TemplateSupportPointsControl), new UIPropertyMetadata());

		/// <summary>
		/// Identifier for the <see cref="EditSelectedTemplateHintVisibilityProperty"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty EditSelectedTemplateHintVisibilityProperty =
			DependencyProperty.Register("EditSelectedTemplateHintVisibility", typeof(Visibility), typeof(TemplateSupportPointsControl), new UIPropertyMetadata(Visibility.Collapsed, EditSelectedTemplateHintVisibilityChanged));

		#endregion Dependency Properties

		#region Private Fields

		/// <summary>
		/// The view model the PropertyChanged handler is attached to; null when the DataContext is
		/// not a TilesSampleHolderTemplateViewModel.
		/// </summary>
		private TilesSampleHolderTemplateViewModel templateViewModel;

		#endregion Private Fields

		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="TemplateSupportPointsControl"/> class.
		/// </summary>
		public TemplateSupportPointsControl()
		{
			this.InitializeComponent();
		}
		#endregion Construction

		#region Properties

		/// <summary>
		/// Determines if StageControl is enabled.
		/// </summary>
		public bool IsStageControlEnabled
		{
			get { return (bool)this.GetValue(IsStageControlEnabledProperty); }
			set { this.SetValue(IsStageControlEnabledProperty, value); }
		}

		/// <summary>
		/// Gets or sets the visibility of edit selected template hint.
		/// </summary>
		public Visibility EditSelectedTemplateHintVisibility
		{
			get { return (Visibility)this.GetValue(EditSelectedTemplateHintVisibilityProperty); }
			set { this.SetValue(EditSelectedTemplateHintVisibilityProperty, value); }
		}

		#endregion Properties
		
		#region Event Handlers

		#region EditSelectedTemplateHintVisibility

		/// <summary>
		/// Edits the selected template hint visibility changed.
		/// </summary>
		/// <param name="d">The d.</param>
		/// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
		private static void EditSelectedTemplateHintVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// The callback is registered only for this control type, so the cast holds.
			TemplateSupportPointsControl control = (TemplateSupportPointsControl)d;

			// Copies the new value onto the hint text element. The callback runs only on a change
			// from the Collapsed default, so until then the element keeps the visibility set in
			// its XAML.
			control.editTemplateHintText.Visibility = control.EditSelectedTemplateHintVisibility;
		}

		#endregion EditSelectedTemplateHintVisibility

		#region thisTemplateSupportPointsControl

		/// <summary>
		/// Handle the OnLoaded event.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Remove-then-add keeps a single subscription when Loaded fires again after Unloaded.
			this.DataContextChanged -= this.OnDataContextChanged;
			this.DataContextChanged += this.OnDataContextChanged;

			this.supportPointsListView.SelectionChanged -= this.SupportPointsListView_SelectionChanged;
			this.supportPointsListView.SelectionChanged += this.SupportPointsListView_SelectionChanged;

			// Picks up a DataContext set before loading, because DataContextChanged is not hooked
			// until this point.
			this.ReinitializeTemplateViewModel();
		}

		/// <summary>
		/// Handles the OnUnloaded event.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			if (this.templateViewModel != null)
			{
				this.templateViewModel.PropertyChanged -= this.TemplateViewModel_PropertyChanged;
			}

			this.supportPointsListView.SelectionChanged -= this.SupportPointsListView_SelectionChanged;
			this.DataContextChanged -= this.OnDataContextChanged;
		}

		/// <summary>
		/// Handles the OnDataContextChanged event.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			this.ReinitializeTemplateViewModel();
		}

		#endregion thisTemplateSupportPointsControl

		#region TilesSampleHolderTemplateViewModel

		/// <summary>
		/// Handles the PropertyChanged event of the TemplateViewModel control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
		private void TemplateViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "SelectedSupportPoints":
					// Unhooked while the selection is rebuilt; otherwise UnselectAll and each Add
					// would raise SelectionChanged and write partial selections back into the view
					// model.
					this.supportPointsListView.SelectionChanged -= this.SupportPointsListView_SelectionChanged;
					// A null SelectedSupportPoints leaves the list with nothing selected.
					this.supportPointsListView.UnselectAll();
					if (this.templateViewModel.SelectedSupportPoints != null)
					{
						foreach (SupportPoint item in this.templateViewModel.SelectedSupportPoints)
						{
							this.supportPointsListView.SelectedItems.Add(item);
						}

						if (this.templateViewModel.SelectedSupportPoints.Count > 0)
						{
							// Only the first selected point is scrolled into view.
							this.supportPointsListView.ScrollIntoView(this.templateViewModel.SelectedSupportPoints[0]);
						}
					}

					// Re-hooked on every path through this case, including the null case.
					this.supportPointsListView.SelectionChanged += this.SupportPointsListView_SelectionChanged;
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Handles the SelectionChanged event of the SupportPointsListView control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs" /> instance containing the event data.</param>
		private void SupportPointsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this.templateViewModel != null)
			{
				// Stays null when nothing is selected, so the view model sees null rather than an
				// empty collection. For example, two selected rows give a collection of two, and
				// clearing the selection gives null.
				ObservableCollection<SupportPoint> points = null;

				if (this.supportPointsListView.SelectedItems.Count > 0)
				{
					points = new ObservableCollection<SupportPoint>();

					// The foreach casts every selected item to SupportPoint.
					foreach (SupportPoint point in this.supportPointsListView.SelectedItems)
					{
						points.Add(point);
					}
				}

				// Detaching around the assignment stops the view model's change notification for
				// SelectedSupportPoints from being applied back to the list while the selection is
				// still changing.
				this.templateViewModel.PropertyChanged -= this.TemplateViewModel_PropertyChanged;
				this.templateViewModel.SelectedSupportPoints = points;
				this.templateViewModel.PropertyChanged += this.TemplateViewModel_PropertyChanged;
			}
		}

		/// <summary>
		/// handles the double click event of a support point item.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
		private void SupportPointItem_DoubleClick(object sender, MouseButtonEventArgs e)
		{
			// IsStageControlEnabled has no explicit default in its metadata, so it is false and
			// double-clicks do nothing until it is set.
			if (this.IsStageControlEnabled)
			{
				if (this.templateViewModel != null)
				{
					ListViewItem listViewItem = sender as ListViewItem;

					if (listViewItem != null)
					{
						SupportPoint supportPoint = listViewItem.Content as SupportPoint;

						if (supportPoint != null)
						{
							// X and Y come from the template's rotated position for the point,
							// while Z is taken from the support point itself.
							Point position = this.templateViewModel.Template.GetRotatedSupportPointPosition(supportPoint);
							TilesViewModelHelper.MoveStageAndFocusToPosition(position.X, position.Y, supportPoint.Z);
						}
					}
				}
			}
		}

		/// <summary>
		/// Reinitializes the template view model.
		/// </summary>
		private void ReinitializeTemplateViewModel()
		{
			// Unhooks the previous view model first, so it no longer drives this control's
			// selection.
			if (this.templateViewModel != null)
			{
				this.templateViewModel.PropertyChanged -= this.TemplateViewModel_PropertyChanged;
			}

			// Becomes null for any other DataContext type, and then no handler is attached.
			this.templateViewModel = this.DataContext as TilesSampleHolderTemplateViewModel;

			if (this.templateViewModel != null)
			{
				this.templateViewModel.PropertyChanged += this.TemplateViewModel_PropertyChanged;
			}
		}

		#endregion TilesSampleHolderTemplateViewModel

		#endregion Event Handlers
	}
}
