/*
 * Fills the objective area of a preview scan panel the first time it loads. It takes the objective
 * changer from the shared TilesViewModel, wraps it in an ObjectiveViewModel and shows it through a
 * CompactChangerControl. The check on the container's content keeps later Loaded events from
 * building a second control.
 */
using System.Windows;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Devices.Mtb.ViewModels;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for PreviewScanControl.xaml
    /// </summary>
    public partial class PreviewScanControl : ExtendedUserControl
    {
        private TilesViewModel tilesViewModel = null;

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="PreviewScanControl"/> class.
        /// </summary>
        public PreviewScanControl()
        {
            InitializeComponent();
        }

        #endregion Constructors

        /// <summary>
        /// Fetched once from TilesViewModelHelper and then cached; if the helper returns null, the
        /// next read tries again.
        /// </summary>
        private TilesViewModel TilesViewModel
        {
            get
            {
                if (this.tilesViewModel == null)
                {
                    this.tilesViewModel = TilesViewModelHelper.GetTilesViewModelFromObjectNamespace();
                }
                return this.tilesViewModel;
            }
        }
        /// <summary>
        /// Handles any tasks to be completed by the control when it is loaded.
        /// </summary>
        /// <param name="sender">The object sending this event.</param>
        /// <param name="e">Event arguments passed with this event.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // If the content of this control's objective control container is null, create a new one
            if (this.objectiveControlContainer.Content == null)
            {
                // The changer comes from the shared tiles model, so this control shows the same
                // device the rest of tile acquisition uses.
                ObjectiveChanger objChanger = this.TilesViewModel.ObjectiveChanger;
                ObjectiveViewModel viewModel = new ObjectiveViewModel { Device = objChanger };
                CompactChangerControl control = new CompactChangerControl();
                control.DataContext = viewModel;
                // The Uid is built from the device's ComponentId; for example, a ComponentId of
                // "Obj" gives "PreviewScan_ObjChangerUid".
                control.Uid = "PreviewScan_" + viewModel.Device.ComponentId + "ChangerUid";

                // If the viewmodel associated with the control is not null, set it as the content for this control's objective control container
                if (control.DataContext != null)
                {
                    this.objectiveControlContainer.Content = control;
                }
            }
        }
    }
}
