/*
 * Lets the user pick features for a region condition: it mirrors the valid-features list's
 * selection and the search text into the data context through bindings, and it changes the
 * selected-feature set only by running named application commands. A drag starts in the preview
 * mouse handlers. These record the source list and its live selection, then run a blocking
 * DoDragDrop once the mouse has moved past the system drag distance. The drop handlers check the
 * custom data format and the drop position before running the add command. A faint adorner built
 * from the dragged names follows the pointer and is removed when DoDragDrop returns. A boolean
 * parameter control with change notification shares the file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Printing;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Analyzing.Controls
{
  public partial class RegionConditionSelectionControl : ExtendedUserControl
  {
		/// <summary>
		/// Receives the valid list's live SelectedItems collection, and the OneWayToSource binding
		/// in the constructor pushes it to the data context.
		/// </summary>
		public static readonly DependencyProperty ValidFeaturesSelectionProperty = 
			DependencyProperty.Register ("ValidFeaturesSelection", typeof (IList), typeof (RegionConditionSelectionControl), new UIPropertyMetadata (null));

		/// <summary>
		/// Bound TwoWay, so a new list from the data context runs SelectedFeatursSelection_Changed.
		/// </summary>
		public static readonly DependencyProperty SelectedFeaturesSelectionProperty = 
			DependencyProperty.Register ("SelectedFeaturesSelection", typeof (IList), typeof(RegionConditionSelectionControl),
			new UIPropertyMetadata (null, SelectedFeatursSelection_Changed));

		/// <summary>
		/// Written from the search box on every keystroke and pushed one way to the data context,
		/// which does the filtering.
		/// </summary>
		public static readonly DependencyProperty FeatureSearchTextProperty = 
			DependencyProperty.Register ("FeatureSearchText", typeof (string), typeof(RegionConditionSelectionControl),
			new UIPropertyMetadata (null));

		public static readonly DependencyProperty SelectedFeaturesCountProperty = 
			DependencyProperty.Register ("SelectedFeaturesCount", typeof (int), typeof(RegionConditionSelectionControl), 
			new UIPropertyMetadata(0, SelectedFeaturesCount_Changed));

		/// <summary>
		/// Raised after a double-click has run the add command; the argument is always true.
		/// </summary>
		public event EventHandler<EventArgs<bool>> DblClicked;

		#region private members

		/// <summary>
		/// A registered custom format name, set by DoDragDrop and checked in OnDragOver and OnDrop,
		/// so only drags that carry this name are accepted as Move.
		/// </summary>
		private DataFormat format = DataFormats.GetDataFormat("FeatureSelectionFormat");


		/// <summary>
		/// Where the left button went down, in this control's coordinates; null means no drag is
		/// pending.
		/// </summary>
		private Point? dragStartPoint = null;
		private bool dragging = false;
		private ListView dragSource = null;
		private ListView dragTarget = null;
		/// <summary>
		/// The list being dragged, normally the valid list's live SelectedItems, so later selection
		/// changes show up in it.
		/// </summary>
		private object dragData = null;
		private DragAdorner dragAdorner = null;
		/// <summary>
		/// Every adorner added during one drag, so all of them can be taken off the layer when
		/// DoDragDrop returns.
		/// </summary>
		List<Adorner> dragAdorners = new List<Adorner >();
		#endregion

		#region constructor/destructor

		public RegionConditionSelectionControl() : base ()
		{
			// Must come first, because validFeaturesList and the other named elements are assigned
			// here.
			InitializeComponent();
			this.Unloaded +=new RoutedEventHandler(OnUnloaded);
			this.Loaded += new RoutedEventHandler(OnLoaded);

			System.ComponentModel.PropertyDescriptor pd = System.ComponentModel.TypeDescriptor.GetProperties (validFeaturesList)["ItemsSource"]; 
			// The ItemsSource descriptor lets the name column re-fit whenever the list gets a new
			// source; OnUnloaded removes the handler again.
			pd.AddValueChanged (validFeaturesList, OnValidFeaturesListItemsSourceChanged);

			// setup data bindings
			Binding validFeaturesSelectionSelectionBinding = new Binding("ValidFeaturesSelection");
			validFeaturesSelectionSelectionBinding.Mode = BindingMode.OneWayToSource;
			// A binding with no source resolves against the DataContext, so each of these
			// properties follows the matching view-model property.
			BindingOperations.SetBinding(this, 
        RegionConditionSelectionControl.ValidFeaturesSelectionProperty, 
        validFeaturesSelectionSelectionBinding);

			Binding selectedFeaturesSelectionBinding = new Binding ("SelectedFeaturesSelection");
			selectedFeaturesSelectionBinding.Mode = BindingMode.TwoWay;
			BindingOperations.SetBinding(this, RegionConditionSelectionControl.SelectedFeaturesSelectionProperty, selectedFeaturesSelectionBinding);


			Binding selectedFeaturesCountControl = new Binding("SelectedFeaturesCount");
			selectedFeaturesCountControl.Mode = BindingMode.TwoWay;
			BindingOperations.SetBinding(this, 
        RegionConditionSelectionControl.SelectedFeaturesCountProperty, 
        selectedFeaturesCountControl);

			Binding featureSearchTextControl = new Binding("FeatureSearchText");
			featureSearchTextControl.Mode = BindingMode.OneWayToSource;
			BindingOperations.SetBinding(this, 
        RegionConditionSelectionControl.FeatureSearchTextProperty, 
        featureSearchTextControl);
      dragTarget = null;
		}
		#endregion

		#region properties
		public IList ValidFeaturesSelection
		{
			get { return (IList)GetValue(ValidFeaturesSelectionProperty); }
			set { SetValue(ValidFeaturesSelectionProperty, value); }
		}

    public IList SelectedFeaturesSelection 
    {
      get { return (IList)GetValue(SelectedFeaturesSelectionProperty); }
			set { SetValue(SelectedFeaturesSelectionProperty, value); }
    }

		public string FeatureSearchText
		{
			get {return (string)GetValue (FeatureSearchTextProperty);}
			set {SetValue (FeatureSearchTextProperty, value);}
		}

		public int SelectedFeaturesCount
		{
			get { return (int)GetValue(SelectedFeaturesCountProperty); }
			set { SetValue(SelectedFeaturesCountProperty, value); }
		}


		public SelectedFeatures SelectedFeatures {get; set;}
		#endregion

		#region mouse/keyboard

    protected override void OnPreviewMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
    {
			// The preview stage sees the press before the ListViewItem handles it, so the
			// selection can be captured for a drag.
			base.OnPreviewMouseLeftButtonDown (e);
			Visual visual = e.OriginalSource as Visual;
			if (visual == null)
				return;
			ListViewItem selectedListViewItem = ExtendedVisualTreeHelper.FindVisualParent (visual, typeof(ListViewItem), false) as ListViewItem;
			if (selectedListViewItem == null)
				return;

			ListView draggedListView = ExtendedVisualTreeHelper.FindVisualParent (visual, typeof(ListView), false) as ListView;

			// Only the valid list provides drag data; a press on another list's item records the
			// start point and clears the drag data.
			if (draggedListView == validFeaturesList)
			{
				dragSource = validFeaturesList;
				dragData = GetSelectedItemsFromValidFeatureList ();
			}
			else
			{
				dragSource = draggedListView;
				dragData = null;
			}

			dragStartPoint = new Point? (e.GetPosition (this));
    }

    protected override void OnPreviewMouseMove(MouseEventArgs e)
    {
			base.OnPreviewMouseMove (e);
			if (dragData == null)
				return;

			// Leaves out releases, drags already running, and moves without a recorded press.
			if (e.LeftButton != MouseButtonState.Pressed || dragging || !dragStartPoint.HasValue)
				return;

			// only drag when user moves the mouse by a reasonable amount.
			Point position = e.GetPosition (this);
			double horizontalDistance = Math.Abs (position.X - dragStartPoint.Value.X);
			double verticalDistance = Math.Abs (position.Y - dragStartPoint.Value.Y);
			// For example, a move from (10,10) to (12,25) is 2 horizontally and 15 vertically, so
			// only the vertical test can start the drag.
			if (horizontalDistance > SystemParameters.MinimumHorizontalDragDistance ||
					verticalDistance > SystemParameters.MinimumVerticalDragDistance)


        {
				// Hit-tests the press point rather than the current one, so the list is the one
				// where the press happened.
				DependencyObject hit = this.InputHitTest (dragStartPoint.Value) as DependencyObject;
				if (hit == null)
					return;

				ListView container = ExtendedVisualTreeHelper.FindVisualParent (hit, typeof(ListView), false) as ListView;
				if (container == null)
					return;

				dragging = true;

				AdornerLayer dragger = InitializeAdornerLayer (container);

				DataObject data = new DataObject ();
				data.SetData (format.Name, dragData);
				// Blocks until the drop or the cancel, so the lines after it run once the drag has
				// ended.
				DragDrop.DoDragDrop (dragSource, data, DragDropEffects.Move);

				dragging = false;

				dragStartPoint = null;
				// dragger is null when there was no drag data or no adorner layer, and then there
				// is nothing to remove.
				if (dragger != null)
				{
					dragAdorner = null;
					foreach (Adorner adorner in dragAdorners)
						dragger.Remove (adorner);
					dragAdorners.Clear ();
				}
			}
    }

    protected override void OnPreviewMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
    {
			base.OnPreviewMouseLeftButtonUp (e);

			// A plain click that never passed the drag threshold also ends here, which clears the
			// pending start point.
			dragging = false;
			dragStartPoint = null;
    }
		#endregion

		#region Property changed
		private static void SelectedFeatursSelection_Changed(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
			RegionConditionSelectionControl control = o as RegionConditionSelectionControl;
			if (control != null)
				control.OnSelectedFeatursSelectionChanged ();
    }

		private static void SelectedFeaturesCount_Changed(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
			RegionConditionSelectionControl control = o as RegionConditionSelectionControl;
			if (control != null)
				control.OnSelectedFeatursCountChanged ();
    }

		private void OnSelectedFeatursSelectionChanged()
		{
			// The new value comes from the TwoWay binding.
			ResetSelectedFeatureList (SelectedFeaturesSelection);
		}

		private void OnSelectedFeatursCountChanged()
		{
		}
		#endregion

        protected virtual void OnDblClicked()
    {
			if (DblClicked != null)
				DblClicked (this, new EventArgs<bool> (true));
    }

    private void OnValidFeaturesListMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
			// Runs the add command with the current selection, then tells listeners through
			// DblClicked.
			AddValidFeaturesToSelectedList (validFeaturesList.SelectedItems);
     
      OnDblClicked();
    }
		#region search text

		private void OnSearchFeatureNameTextChanged(object sender, TextChangedEventArgs e)
		{
			FeatureSearchText = searchFeatureName.Text;
		}

		private void OnDisplayHeaderMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Clicking the column header runs the DisplaySelectedFeatures command; an unknown
			// command name gives null and nothing happens.
			RoutedCommand cmd = ApplicationCommandManager.Instance.OpenRoutedCommand("DisplaySelectedFeatures");
			if (cmd != null)
				cmd.Execute(null, null);
		}

		#endregion

    private void OnAvailableElementsListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
			// Re-fits the name column to its content after the selection changes.
			ResizeGridViewColumn (validFeatureNameColumn);
    }

      private void OnUnloaded(object sender, RoutedEventArgs e)
    {
			System.ComponentModel.PropertyDescriptor pd = System.ComponentModel.TypeDescriptor.GetProperties (validFeaturesList)["ItemsSource"]; 
			// AddValueChanged holds a strong reference to the handler, so it is removed here so
			// the descriptor does not keep the control alive.
			pd.RemoveValueChanged (validFeaturesList, OnValidFeaturesListItemsSourceChanged);
    }

      private void OnLoaded(object sender, RoutedEventArgs e)
    {
			System.ComponentModel.PropertyDescriptor pd = System.ComponentModel.TypeDescriptor.GetProperties (validFeaturesList)["ItemsSource"]; 
			pd.RemoveValueChanged (validFeaturesList, OnValidFeaturesListItemsSourceChanged);
			pd.AddValueChanged (validFeaturesList, OnValidFeaturesListItemsSourceChanged);
    }

      private void OnValidFeaturesListItemsSourceChanged (object sender, EventArgs e)
    {
			ResizeGridViewColumn (validFeatureNameColumn);
    }

		private void OnValidFeaturesListSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Each change pushes the selection to the data context and, while the valid list is
			// the drag source, to the data that the next drag carries.
			ValidFeaturesSelection =  GetSelectedItemsFromValidFeatureList ();
			if (dragSource == validFeaturesList)
				dragData = ValidFeaturesSelection;
		}
    private void OnSelectedFeaturesListSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
    }

    private void OnSelectedFeaturesListPreviewKeyDown(object sender, KeyEventArgs e)
    {
      switch (e.Key)
      {
        case Key.Up:
          {
            RoutedCommand cmd = ApplicationCommandManager.Instance.OpenRoutedCommand ("MoveUpSelectedFeatures");
            if (cmd != null)
              cmd.Execute (null, null);
						// Marking the key handled keeps the list from moving its own selection
						// after the command has reordered the features.
						e.Handled = true;
            return;
          }
        case Key.Down:
          {
            RoutedCommand cmd = ApplicationCommandManager.Instance.OpenRoutedCommand ("MoveDownSelectedFeatures");
            if (cmd != null)
              cmd.Execute (null, null);

						e.Handled = true;
            return;
          }
        case Key.Right:
        default:
          // Any other key goes to the control's own preview key handling.
          this.OnPreviewKeyDown(e);
          break;
      }
    }
    private void AddValidFeaturesToSelectedList(IList validFeatures)
    {
      // The list is only tested for null; the AddCondition command gets no parameter, so what it
      // adds depends on the command.
      if (validFeatures != null)
      {
				RoutedCommand cmd = ApplicationCommandManager.Instance.OpenRoutedCommand ("AddCondition");
				if (cmd != null)
					cmd.Execute (null, null);

        //enforce scroll into view
        validFeaturesList.ScrollIntoView(validFeaturesList.SelectedItem);
      }
    }     
    private void RemoveSelectedFeaturesFromList(IList selectedFeatureInfos)
    {       
      if (selectedFeatureInfos != null)   
			{
				RoutedCommand cmd = ApplicationCommandManager.Instance.OpenRoutedCommand ("DeleteSelectedFeatures");
				if (cmd != null)
					cmd.Execute (null, null);
			}      
    }
    /// <summary>
    /// Setting NaN when Width is already NaN changes nothing, so Width is first fixed at
    /// ActualWidth; setting NaN again then makes the column auto-size to its content.
    /// </summary>
    private static void ResizeGridViewColumn(GridViewColumn column)
    {
      if (Double.IsNaN(column.Width))
        column.Width = column.ActualWidth;

      column.Width = Double.NaN; 
    }
    private IList GetSelectedItemsFromValidFeatureList()
    {
			return validFeaturesList.SelectedItems;
    }

    private IList GetSelectedItemsFromSelectedFeatureList()
    {
			return null;
    }

    private IList GetSelectedItemsFromSelectedFeatureList(IList<int> selectedItemsIndexes)
    {
			return null;
    }
    private void ResetSelectedFeatureList(IList selectedItems)
    {
    }

		private void OnDragEnter(object sender, System.Windows.DragEventArgs e)
		{
			// Records the list under the pointer; OnDrop uses it to check where the drop happened.
			dragTarget = sender as ListView;
			OnDragOver (sender, e);
			if (dragAdorner != null)
				dragAdorner.Visibility = Visibility.Visible;
			e.Handled = true;
		}

		private void OnDragLeave(object sender, System.Windows.DragEventArgs e)
		{
			// Updates the effect and the adorner position, then hides the adorner until the
			// pointer enters a list again.
			OnDragOver (sender, e);
			if (dragAdorner != null)
				dragAdorner.Visibility = Visibility.Hidden;
			e.Handled = true;
		}

		private void OnDragOver(object sender, System.Windows.DragEventArgs e)
		{
			if (e.Data.GetDataPresent (format.Name))
				e.Effects = DragDropEffects.Move;
			else
				e.Effects = DragDropEffects.None;
			// The position is in this control's coordinates; UpdateDragAdornerLocation converts it
			// for the adorned list.
			UpdateDragAdornerLocation (e.GetPosition (this));
			e.Handled = true;
		}

		private void OnDrop(object sender, System.Windows.DragEventArgs e)
		{
			if ((e.AllowedEffects & DragDropEffects.Move) != DragDropEffects.Move)
				return;

			dragging = false;
			dragStartPoint = null;
			e.Handled = true;
			if (dragTarget == null)
				return;
			Point local = e.GetPosition (dragTarget);
			// A drop outside the target's bounds is ignored. For example, with a target 200 wide,
			// local X = 210 fails the test.
			if (local.X < 0.0 || local.X > dragTarget.ActualWidth ||
					local.Y < 0.0 || local.Y > dragTarget.ActualHeight)
				return;
			object data = e.Data.GetData (format.Name);
			if (data == null)
				return;
			if (dragSource == validFeaturesList)
			{
				AddValidFeaturesToSelectedList (data as IList);
			}
		}

		private void UpdateDragAdornerLocation(Point moveTo)
		{
			if (dragAdorner != null)
			{
				Point wip = dragStartPoint.Value;
			}
			if (dragAdorner == null)
				return;

			// Adorner offsets are measured from the adorned list, so the point is converted from
			// this control's coordinates.
			Point p = TranslatePoint (moveTo, dragAdorner.AdornedElement);
			dragAdorner.SetOffsets (p.X, p.Y);
		}

		private AdornerLayer InitializeAdornerLayer(FrameworkElement adornedElement)
		{
			if (dragData == null)
				return null;

			// The layer is taken from this control, while the adorner is attached to the list that
			// holds the pressed item.
			AdornerLayer adorners = AdornerLayer.GetAdornerLayer (this);

			if (adorners == null)
				return null;

			ExtendedListBox listbox = new ExtendedListBox ();
			listbox.HorizontalAlignment = HorizontalAlignment.Left;
			listbox.VerticalAlignment = VerticalAlignment.Center;

			List<string> srcStrings = new List<string> ();

			double maxWidth = 1.0;

			IList selectedValidFeatures = dragData as IList;
			if (selectedValidFeatures != null && selectedValidFeatures.Count > 0)
			{
				foreach (object dragItem in selectedValidFeatures)
				{
					// Each item's Name is read by reflection; items without a Name property are
					// left out of the preview.
					PropertyInfo pi = dragItem.GetType ().GetProperty ("Name");
					if (pi != null)
					{
						object name = pi.GetValue (dragItem, null);
						string str = name.ToString ();
						srcStrings.Add (str);
						// maxWidth ends up as the length of the longest name in characters, or 1
						// if there are no names.
						maxWidth = maxWidth > str.Length ? maxWidth : str.Length;
					}
				}
			}

			FormattedText ftext = new FormattedText ("A",
				CultureInfo.CurrentUICulture,
				FlowDirection.LeftToRight,
				new Typeface (ApplicationOptions.FontFamily),
				FontSize,
				Foreground);
			// Turns characters into pixels using the width of "A". For example, the names Area and
			// Perimeter give 9, and at 7 pixels per "A" the width is 63.
			maxWidth *= ftext.Width;

			listbox.ItemsSource = srcStrings;
			// Lays out the list now, so the VisualBrush has rendered content to paint.
			listbox.UpdateLayout ();

			VisualBrush brush = new VisualBrush (listbox);

			dragAdorner = new DragAdorner (
				adornedElement,
				new Size (maxWidth, ftext.Height * srcStrings.Count),
				brush);
			dragAdorner.Opacity = 0.3;

			adorners.Add (dragAdorner);
			// Also kept in dragAdorners so OnPreviewMouseMove can remove it when the drag ends.
			dragAdorners.Add (dragAdorner);

			return adorners;
		}

  }

  [AnalysisParameterControlAttribute("Boolean", typeof(AnalysisParameterBoolean), typeof(AnalysisParameterBooleanControl))]
  public partial class AnalysisParameterBooleanControl : ExtendedUserControl, System.ComponentModel.INotifyPropertyChanged
  {
    public AnalysisParameterBooleanControl ()
    {
      InitializeComponent ();
    }

    #region INotifyPropertyChanged Members

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises PropertyChanged with the given property name; when there are no subscribers, nothing
    /// happens.
    /// </summary>
    protected void OnPropertyChanged(string name)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
    }


    #endregion
  }
}
