/*
 * Measurement tool panel for the 3D surface view. The add buttons create a profile, distance,
 * volume or angle measurement through the TopoViewModel and make it the selected edit tool on the
 * ImageTopoViewModel. The list buttons assign the chosen tool to the edit or the summary slot.
 * Both view models are captured on Loaded, and every click handler relies on that having happened
 * with an ImageTopoViewModel context.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

using Zenlelio.Micro.CoreControls;
using CyriTix.ViewModels;

namespace CyriTix.Controls
{
    /// <summary>
    /// Interaction logic for ImageTopoMeasurementOptionsControl.xaml.
    /// </summary>
    public partial class ImageTopoMeasurementOptionsControl : ExtendedUserControl
    {
        private ImageTopoViewModel viewModel;
        private TopoViewModel topoViewModel;

        public ImageTopoMeasurementOptionsControl()
        {
            this.InitializeComponent();
        }

        private void ExtendedUserControlLoaded(Object sender, RoutedEventArgs e)
        {
            if (this.DataContext != null)
            {
                ImageTopoViewModel viewModel = this.DataContext as ImageTopoViewModel;
                if (viewModel != null)
                {
                    this.viewModel = viewModel;
                    this.topoViewModel = viewModel.TopoViewModel;
                }
            }
        }

        private void OnSetToEditClick(Object sender, RoutedEventArgs eventArgs)
        {
            // The ToolList selection is cast directly, so the list must hold TopoMeasurementTool
            // items.
            this.viewModel.SelectedEditTool = (TopoMeasurementTool)this.ToolList.SelectedItem;
        }

        private void OnSetToSummaryClick(Object sender, RoutedEventArgs eventArgs)
        {
            this.viewModel.SelectedSummaryTool = (TopoMeasurementTool)this.ToolList.SelectedItem;
        }

        private void OnClearSelectedClick(Object sender, RoutedEventArgs eventArgs)
        {
            this.viewModel.SelectedEditTool = null;
            this.viewModel.SelectedSummaryTool = null;
        }

        private void OnZoomExtendsClick(Object sender, RoutedEventArgs eventArgs)
        {
            this.topoViewModel.FireZoomExtends();
        }

        private void OnAddProfileMeasurementClick(Object sender, RoutedEventArgs eventArgs)
        {
            // Starts as a line along x from -0.4 to 0.4, at y 0 and z 0.5.
            this.viewModel.SelectedEditTool = this.topoViewModel.AddProfileMeasurement(new Point3D(-0.4, 0, 0.5), new Point3D(0.4, 0, 0.5));
        }

        private void OnAddDistanceMeasurementClick(Object sender, RoutedEventArgs eventArgs)
        {
            // Starts as a line along y from -0.2 to 0.2, at x 0.1 and z 0.5.
            this.viewModel.SelectedEditTool = this.topoViewModel.AddDistanceMeasurement(new Point3D(0.1, -0.2, 0.5), new Point3D(0.1, 0.2, 0.5));
        }

        private void OnAddVolumeMeasurementClick(Object sender, RoutedEventArgs eventArgs)
        {
            this.viewModel.SelectedEditTool = this.topoViewModel.AddVolumeMeasurement(0.4, 0.2, 0.4, new Point3D(0, 0.2, 0.2));
        }

        private void OnAddAngleMeasurementClick(Object sender, RoutedEventArgs eventArgs)
        {
            // Two segments in the y = 0 plane, one at z 0.2 and one at z 0.4, each symmetric about
            // x = 0.
            this.viewModel.SelectedEditTool = this.topoViewModel.AddAngleMeasurement(new Point3D(-0.3, 0, 0.2), new Point3D(0.3, 0, 0.2), new Point3D(-0.2, 0, 0.4), new Point3D(0.2, 0, 0.4));
        }
    }
}
