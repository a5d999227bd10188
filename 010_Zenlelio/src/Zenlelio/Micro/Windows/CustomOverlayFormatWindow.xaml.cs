/*
 * Code-behind of the dialog that formats the active custom graphic of a CustomGraphicsViewModel,
 * which the caller places in Tag. On load the dialog clones the active element, so one cancel
 * button can restore its earlier format, while the other cancel button only refreshes the
 * graphics. Two buttons either save the element as the default for its category or remove the
 * stored default for that category. Both then refresh the graphics and frequent annotations.
 * Choosing the '...' entry in the data source list hands over to the separate data source
 * selection window.
 */
using System.Windows;
using System.Windows.Input;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.GUI;
using Zenlelio.Micro.GUI.ViewModels;
using Zenlelio.Micro.GUI.Windows;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.Windows
{
    [Window("CustomOverlayFormatWindow", true)]
    public partial class CustomOverlayFormatWindow
    {
        /// <summary>
        /// Snapshot taken in the Loaded handler; it stays null when no view model or active element
        /// was present at load.
        /// </summary>
        private GraphicElement oldFormat;

        public CustomOverlayFormatWindow()
        {
            InitializeComponent();
        }

        private void CustomOverlayFormatWindowKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        private void StrokeZoomWithImageCheckBoxClick(object sender, RoutedEventArgs e)
        {
            // An indeterminate click state is turned into unchecked, so the box only ends up true
            // or false.
            if (StrokeZoomWithImage_CheckBox.IsChecked.HasValue == false)
            {
                StrokeZoomWithImage_CheckBox.IsChecked = false;
            }
        }

        private void SetAsDefaultButtonClick(object sender, RoutedEventArgs e)
        {
            var viewModel = Tag as CustomGraphicsViewModel;
            var graphic = viewModel.ActiveCustomElement;
            graphic.SetAsDefault();
            viewModel.UpdateGraphics();
            viewModel.UpdateFrequentAnnotations();
        }

        private void ResetDefaultButtonClick(object sender, RoutedEventArgs e)
        {
            var hasDefaultGraphic = false;
            var viewModel = Tag as CustomGraphicsViewModel;
            if (viewModel != null)
            {
                var graphic = viewModel.ActiveCustomElement;
                GraphicElement removingGraphic = null;
                // Only the first stored default whose category matches the active element is
                // removed, because the loop stops at the first match.
                foreach (var element in ConfigurationManager.Instance.DefaultGraphics.Graphics)
                {
                    if (element.Category == graphic.Category)
                    {
                        removingGraphic = element;
                        hasDefaultGraphic = true;
                        break;
                    }
                }
                if (hasDefaultGraphic)
                {
                    // When no default matches, the collection is left as it is, but the view model
                    // is still refreshed.
                    ConfigurationManager.Instance.DefaultGraphics.Graphics.Remove(removingGraphic);
                }
                viewModel.UpdateFrequentAnnotations();
                viewModel.UpdateGraphics();
            }
        }

        private void CancelFormatCustomGraphicButtonClick(object sender, RoutedEventArgs e)
        {
            var viewModel = Tag as CustomGraphicsViewModel;
            if (viewModel != null && viewModel.ActiveCustomElement != null)
            {
                // Stroke is copied explicitly before the general property copy from the snapshot.
                viewModel.ActiveCustomElement.Stroke = oldFormat.Stroke;
                viewModel.ActiveCustomElement.CopyAllPropertiesFrom(oldFormat);
            }
            Close();
        }

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            var viewModel = Tag as CustomGraphicsViewModel;
            if (viewModel != null)
            {
                // The snapshot is not used here; only UpdateGraphics is called before closing.
                viewModel.UpdateGraphics();
            }

            Close();
        }

        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CustomOverlayFormatWindowLoaded(object sender, RoutedEventArgs e)
        {
            var viewModel = Tag as CustomGraphicsViewModel;
            if (viewModel != null && viewModel.ActiveCustomElement != null)
            {
                oldFormat = viewModel.ActiveCustomElement.Clone();
            }
        }

        private void DataSourceComboBoxSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var control = sender as System.Windows.Controls.ComboBox;
            if (control != null && control.SelectedValue != null)
            {
                var selectedItem = control.SelectedItem as MetadataListItem;
                if (selectedItem != null)
                {
                    // Only the item whose value is '...' opens the data source picker; other
                    // selections are not handled in this method.
                    if (selectedItem.Value != null && selectedItem.Value.ToString() =="...")
                    {
                        var window = WindowManager.GetWindow("DataSourceSelection") as DataSourceSelectionWindow;
                        // The picker window's existing view model is reused when it is a
                        // GraphicsDataSourceSelectionViewModel, so its state carries over between
                        // openings.
                        GraphicsDataSourceSelectionViewModel viewModel = window.DataContext as GraphicsDataSourceSelectionViewModel;
                        if (viewModel == null)
                        {
                            viewModel = new GraphicsDataSourceSelectionViewModel();
                        }
                        CustomGraphicsViewModel customOverlayViewModel = this.Tag as CustomGraphicsViewModel;
                        // Setting ActiveLayer rebuilds the picker's recently used view for this
                        // layer.
                        viewModel.ActiveLayer = customOverlayViewModel.ActiveLayer;
                        viewModel.ActiveLayer.SelectedElements = null;
                        // The layer's DataSource is set to the value of the previously selected
                        // item, taken from RemovedItems, so the layer keeps its earlier source and
                        // not '...'; with no such item it is cleared.
                        if (e.RemovedItems.Count > 0 && e.RemovedItems[0] is MetadataListItem && (e.RemovedItems[0] as MetadataListItem).Value != null)
                        {
                            viewModel.ActiveLayer.DataSource = (e.RemovedItems[0] as MetadataListItem).Value.ToString();
                        }
                        else
                        {
                            viewModel.ActiveLayer.DataSource = null;
                        }
                        window.DataContext = viewModel;
                        WindowManager.Show("DataSourceSelection");
                    }
                   
                }
            }
           
        }

    }
}
