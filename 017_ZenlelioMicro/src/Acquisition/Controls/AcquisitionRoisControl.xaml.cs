/*
 * Keeps a list of acquisition ROI graphic elements in step with an overlay's selection, and lets
 * the user recolour an ROI's stroke through a popup. A two-way binding ties SelectedElements to
 * Overlay.SelectedElements on the data context. When the overlay's selection changes, the list
 * selection is rebuilt from it. When the user changes the list selection, a new collection is
 * pushed back to the overlay. The handled flag stops these two paths from feeding each other in a
 * loop.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Acquisition.Controls
{
	/// <summary>
	/// Interaction logic for AcquisitionRoisControl.xaml
	/// </summary>
    [Zenlelio.Micro.Reflection.SupportsAdvancedMode(true)]
    public partial class AcquisitionRoisControl : Zenlelio.Micro.CoreControls.ExtendedUserControl
	{
		// flag to omit listView_SelectionChanged event handling
		bool handled = false;

		// static dependency properties
		public static readonly DependencyProperty SelectedElementsProperty = 
			DependencyProperty.Register("SelectedElements", 	// name 
										typeof(Object),		    // type
										typeof(AcquisitionRoisControl),// container 
										new UIPropertyMetadata(null, new PropertyChangedCallback(SelectedElements_Changed))); // propertymetadata

		public AcquisitionRoisControl()
		{
			this.InitializeComponent();

			// The path is relative to the DataContext, so the control needs a data context that
			// exposes Overlay.SelectedElements; TwoWay lets list clicks write back to the overlay.
			Binding b = new Binding("Overlay.SelectedElements");
			b.Mode = BindingMode.TwoWay;
            this.SetBinding(AcquisitionRoisControl.SelectedElementsProperty, b);
		}

		/// <summary>
		/// SelectedElements
		/// </summary>
		public Object SelectedElements
		{
			get { return GetValue(SelectedElementsProperty); }
			set { SetValue(SelectedElementsProperty, value); }
		}

		/// <summary>
		/// Static callback required by the property metadata, forwarding to the instance; it runs
		/// both for overlay changes arriving through the binding and for this control's own
		/// assignment in ListView_SelectionChanged.
		/// </summary>
		static void SelectedElements_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			Zenlelio.Micro.Acquisition.Controls.AcquisitionRoisControl ctl = d as AcquisitionRoisControl;
			ctl.SelectedElementsChanged();
		}

		private void SelectedElementsChanged()
		{
			// A null selection leaves the list's current selection as it is rather than clearing
			// it.
			if (SelectedElements == null)
                return;

			// Set before UnselectAll so that the SelectionChanged events raised by the following
			// changes are ignored and not written back as a new selection.
			handled = true;
			this.listView.UnselectAll();

			foreach (Zenlelio.Micro.Graphics.GraphicElement elm in SelectedElements as Zenlelio.Micro.Graphics.GraphicElementCollection)
			{
				// ContainerFromItem gives null for items that have no generated container, so
				// those elements stay unselected in the view.
				ListViewItem item = this.listView.ItemContainerGenerator.ContainerFromItem(elm) as ListViewItem;
				if (item != null)
					item.IsSelected = true;
			}

			handled = false;
		}

		private void ColorChooser_Click(object sender, RoutedEventArgs e)
		{
            System.Windows.Controls.Button btn = sender as System.Windows.Controls.Button;
			if (btn == null)
                return;

            if (SelectedElements == null)
				return;

			// An empty collection counts as no selection and opens nothing.
			if (SelectedElements is Zenlelio.Micro.Graphics.GraphicElementCollection && ((SelectedElements as Zenlelio.Micro.Graphics.GraphicElementCollection).Count < 1))
				return;

            Zenlelio.Micro.Controls.ColorChooserPopup popup = new Zenlelio.Micro.Controls.ColorChooserPopup();

            //open popup
            popup.Closed += new EventHandler(ColorChooser_Closed);
            popup.PlacementTarget = btn;
            // The view model comes from a global ObjectNamespaceDictionary entry holding an
            // ObjectDataProvider, not from this control's DataContext.
            Zenlelio.Micro.Acquisition.ViewModels.TransactedExperimentViewModel Vm = (Zenlelio.Micro.Acquisition.ViewModels.TransactedExperimentViewModel)((System.Windows.Data.ObjectDataProvider)Zenlelio.Micro.ObjectNamespaceDictionary.Instance["TransactedExperimentViewModel"]).Data;
            System.Windows.Data.CollectionView view = System.Windows.Data.CollectionViewSource.GetDefaultView(Vm.AcquisitionRoisViewModel.RoiElements) as System.Windows.Data.CollectionView;
            // The popup is seeded from the current item of the RoiElements default view, not from
            // SelectedElements.
            Zenlelio.Micro.Graphics.GraphicElement item = view.CurrentItem as Zenlelio.Micro.Graphics.GraphicElement;
            if (item != null)
            {
                popup.Color = (item.Stroke as System.Windows.Media.SolidColorBrush).Color;
            }
            popup.IsOpen = true;
		}

		/// <summary>
		/// Subscribed on each open; the same current-item lookup is repeated here, so the colour
		/// goes to whichever item is current at close time.
		/// </summary>
		private void ColorChooser_Closed(object sender, EventArgs e)
		{
			Zenlelio.Micro.Controls.ColorChooserPopup popup = sender as ColorChooserPopup;
			if (popup == null)
				return;

			if (popup.PlacementTarget == null)
				return;

			System.Windows.Controls.Button btn = popup.PlacementTarget as System.Windows.Controls.Button;
			if (btn == null)
				return;

            Zenlelio.Micro.Acquisition.ViewModels.TransactedExperimentViewModel Vm = (Zenlelio.Micro.Acquisition.ViewModels.TransactedExperimentViewModel)((System.Windows.Data.ObjectDataProvider)Zenlelio.Micro.ObjectNamespaceDictionary.Instance["TransactedExperimentViewModel"]).Data;
            System.Windows.Data.CollectionView view = System.Windows.Data.CollectionViewSource.GetDefaultView(Vm.AcquisitionRoisViewModel.RoiElements) as System.Windows.Data.CollectionView;
            Zenlelio.Micro.Graphics.GraphicElement item = view.CurrentItem as Zenlelio.Micro.Graphics.GraphicElement;
            if (item == null)
                return;
            // A new brush replaces the stroke on every close, even when the colour was not
            // changed.
            item.Stroke = new SolidColorBrush(popup.Color);
		}

		private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Ignores selection changes caused by SelectedElementsChanged itself.
			if (handled)
				return;

			// Clearing the list entirely never pushes an empty selection to the overlay.
			if (listView.SelectedItems.Count > 0)
			{
				Zenlelio.Micro.Graphics.GraphicElementCollection c = new Zenlelio.Micro.Graphics.GraphicElementCollection();

				foreach (Zenlelio.Micro.Graphics.GraphicElement selectedItem in listView.SelectedItems)
				{
					c.Add(selectedItem);
				}

				Zenlelio.Micro.Graphics.GraphicElementCollection current = SelectedElements as Zenlelio.Micro.Graphics.GraphicElementCollection;
				// Compared as sets by count plus membership: for example, a current {A,B} and a
				// new {B,A} are equal, so nothing is assigned and no callback round trip follows.
				bool equal = current != null && current.Count == c.Count;

				if (equal)
				{
					foreach (Zenlelio.Micro.Graphics.GraphicElement selectedItem in c)
					{
						if (!current.Contains(selectedItem))
						{
							equal = false;
							break;
						}
					}
				}
				// Assigning raises SelectedElements_Changed, which reselects the same items while
				// handled is set.
				if (!equal)
					SelectedElements = c;
			}
		}
	}
}
