/*
 * Runs a quick calibration inside the window and tracks its progress through a small status
 * machine guarded by a lock. Loading marks the run as Running, subscribes to the view model's
 * Completed event and labels the button Cancel. A click or close while Running asks the control to
 * cancel and records CancelPending. The Completed handler then stores the outcome, relabels the
 * button and closes the window if a cancel was pending.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Zenlelio.Micro.Acquisition.Windows
{
    #region VivaTomeQuickCalibrationWindow

    /// <summary>
    /// Provides a Window that is dedicated to perform a quick calibration procedure.
    /// </summary>
    [Reflection.Window("VivaTomeQuickCalibration", false)]
    public partial class VivaTomeQuickCalibrationWindow : Window
    {
        #region Enumerators

        /// <summary>
        /// Running is set on load and CancelPending after a cancel request. Canceled or Successful
        /// is set when the view model reports completion.
        /// </summary>
        private enum ExecutionStatus
        {
            Running,
            CancelPending,
            Canceled,
            Successful
        }

        #endregion Enumerators

        #region Fields

        /// <summary>
        /// Index 0 holds the OK entry and index 1 the Cancel entry; the button text is read by
        /// position, so the order of the Add calls matters.
        /// </summary>
        private MetadataListItemCollection buttonLabel;
        /// <summary>
        /// Guards status, which the Completed handler and the button and closing handlers read and
        /// replace.
        /// </summary>
        private readonly object localLock = new object();
        private ExecutionStatus status;
        
        #endregion Fields

        #region Initialization

        public VivaTomeQuickCalibrationWindow()
        {
            this.buttonLabel = new MetadataListItemCollection();
            this.buttonLabel.Add(new MetadataListItem(null, "OK", "WindowButtonsControl_OK"));
            this.buttonLabel.Add(new MetadataListItem(null, "Cancel", "WindowButtonsControl_Cancel"));

            this.InitializeComponent();
        }

        #endregion Initialization

        #region Methods

        /// <summary>
        /// Returns true when the window may close now, either because there is no calibration
        /// control or because the run is no longer Running. For a running calibration it requests
        /// cancellation, records CancelPending and returns false, leaving the close to the
        /// Completed handler.
        /// </summary>
        private bool AssureFunctionCompleted()
        {
            if(null == this.quickCalibrationControl)
                return true;

            ExecutionStatus status;
            lock (localLock)
            {
                status = this.status;
            }
            switch (status)
            {
                case ExecutionStatus.Running:
                    this.quickCalibrationControl.CancelAsync();
                    lock (localLock)
                    {
                        this.status = ExecutionStatus.CancelPending;
                    }
                    return false;
                default:
                    return true;
            }
        }

        #endregion Methods

        #region Implementation

        private void ButtonControl_Click(object sender, RoutedEventArgs e)
        {
            if (this.AssureFunctionCompleted())
                this.Close();
        }

        /// <summary>
        /// The result is ignored here; a close while Running only starts the cancel and marks
        /// CancelPending.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.AssureFunctionCompleted();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.status = ExecutionStatus.Running;

            if (null == this.quickCalibrationControl)
                return;

            ObjectDataProvider objectDataProvider = this.quickCalibrationControl.DataContext as ObjectDataProvider;
            if (null != objectDataProvider)
            {
                ViewModels.VivaTomeQuickCalibrationViewModel viewModel = objectDataProvider.Data as ViewModels.VivaTomeQuickCalibrationViewModel;
                if (null != viewModel)
                {
                    // Removing before adding keeps a single subscription if Loaded is raised more
                    // than once.
                    viewModel.Completed -= this.QuickCalibrationControl_Completed;
                    viewModel.Completed += this.QuickCalibrationControl_Completed;
                }
            }

            if (null != this.buttonControl)
            {
                this.buttonControl.Content = this.buttonLabel[1].Text;
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if(null == this.quickCalibrationControl)
                return;

            ObjectDataProvider objectDataProvider = this.quickCalibrationControl.DataContext as ObjectDataProvider;
            if (null != objectDataProvider)
            {
                ViewModels.VivaTomeQuickCalibrationViewModel viewModel = objectDataProvider.Data as ViewModels.VivaTomeQuickCalibrationViewModel;
                if (null != viewModel)
                {
                    viewModel.Completed -= this.QuickCalibrationControl_Completed;
                }
            }
        }

        private void QuickCalibrationControl_Completed(object sender, EventArgs<bool> e)
        {
            // True means success and switches the button to OK; false leaves it reading Cancel.
            // Either way a later click closes, because the status is no longer Running.
            ExecutionStatus status = e.Data ? ExecutionStatus.Successful : ExecutionStatus.Canceled;
            if (null != this.buttonControl)
            {
                this.buttonControl.Content = e.Data ? this.buttonLabel[0].Text : this.buttonLabel[1].Text;
            }

            ExecutionStatus previousStatus;

            lock (localLock)
            {
                previousStatus = this.status;
                this.status = status;
            }

            // For example, a click while Running sets CancelPending and keeps the window open.
            // Completed with false then stores Canceled and closes, and Window_Closing finds
            // Canceled, so it does not cancel again.
            if(ExecutionStatus.CancelPending == previousStatus)
                this.Close();
        }

        #endregion Implementation
    }

    #endregion VivaTomeQuickCalibrationWindow
}
