/*
 * Mirrors acquisition state onto the preview-scan step's live, snap and autofocus buttons when the
 * wizard is fluorescence. It uses the step's transacted experiment view model, which it takes on
 * load and releases on unload. Each change of a running flag flips the matching button between a
 * started look with a stop command and an idle look with a start command. A separate click handler
 * switches the step between prescan setup and region-of-interest definition.
 */
using System.Windows;

using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Acquisition.Wizards;

namespace Zenlelio.Micro.Acquisition.Controls
{
    public partial class ScanProfileWizardStepPreviewScanControl : ExtendedUserControl
    {
        /// <summary>
        /// Non-null only when the data context is a preview-scan step of a fluorescence wizard.
        /// </summary>
        private TransactedExperimentViewModel transactedExperimentViewModel;

        public ScanProfileWizardStepPreviewScanControl()
        {
            InitializeComponent();

            ObjectObserver.Instance.Register(this);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Detaching first stops repeated loads from stacking handlers, which would otherwise
            // refresh the buttons several times for each change.
            if (transactedExperimentViewModel is not null)
            {
                transactedExperimentViewModel.PropertyChanged -= TransactedExperimentViewModel_PropertyChanged;
            }
            ScanProfileWizardStepPreviewScan step = this.DataContext as ScanProfileWizardStepPreviewScan;
            transactedExperimentViewModel = (step is not null && step.Wizard.IsFluorescense) ? step.Wizard.TransactedExperimentVM : null;
            if (transactedExperimentViewModel is not null)
            {
                transactedExperimentViewModel.PropertyChanged += TransactedExperimentViewModel_PropertyChanged;
                // Sets live, snap and autofocus at once; from here on the property-change handler
                // keeps them current.
                UpdateLiveButton();
                UpdateSnapButton();
                UpdateAutofocusButton();
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (transactedExperimentViewModel is not null)
            {
                transactedExperimentViewModel.PropertyChanged -= TransactedExperimentViewModel_PropertyChanged;
            }
        }

        private void TransactedExperimentViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Guards the update methods, which read the view model without checking for null.
            if (transactedExperimentViewModel is null)
            {
                return;
            }
            if (e.PropertyName.Equals(nameof(TransactedExperimentViewModel.IsLiveRunning), System.StringComparison.Ordinal))
            {
                UpdateLiveButton();
                return;
            }
            if (e.PropertyName.Equals(nameof(TransactedExperimentViewModel.IsSnapRunning), System.StringComparison.Ordinal))
            {
                UpdateSnapButton();
                return;
            }
            if (e.PropertyName.Equals(nameof(TransactedExperimentViewModel.IsAutofocusRunning), System.StringComparison.Ordinal))
            {
                UpdateAutofocusButton();
                return;
            }
        }

        private void UpdateLiveButton()
        {
            // For example, IsLiveRunning true marks the button started and binds StopLive, so the
            // next click stops live; false restores StartLive.
            if (transactedExperimentViewModel.IsLiveRunning)
            {
                liveButton.IsStarted = true;
                liveButton.Command = ApplicationCommandManager.Instance.OpenRoutedCommand("StopLive");
            }
            else
            {
                liveButton.IsStarted = false;
                liveButton.Command = ApplicationCommandManager.Instance.OpenRoutedCommand("StartLive");
            }
        }

        private void UpdateSnapButton()
        {
            if (transactedExperimentViewModel.IsSnapRunning)
            {
                snapButton.IsStarted = true;
                snapButton.Command = ApplicationCommandManager.Instance.OpenRoutedCommand("StopSnap");
            }
            else
            {
                snapButton.IsStarted = false;
                snapButton.Command = ApplicationCommandManager.Instance.OpenRoutedCommand("StartSnap");
            }
        }

        private void UpdateAutofocusButton()
        {
            if (transactedExperimentViewModel.IsAutofocusRunning)
            {
                autoFocusButton.IsStarted = true;
                autoFocusButton.Command = ApplicationCommandManager.Instance.OpenRoutedCommand("StopAutoFocus");
            }
            else
            {
                autoFocusButton.IsStarted = false;
                autoFocusButton.Command = ApplicationCommandManager.Instance.OpenRoutedCommand("StartAutoFocus");
            }
        }

        /// <summary>
        /// Both mode buttons share this handler. TriggerSetProfileMode is called only when the
        /// clicked button asks for the mode that is not current. The ROI button acts only in
        /// prescan mode and the prescan button only outside it, so clicking the button of the
        /// active mode does nothing.
        /// </summary>
        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            // Clicks have no effect when the data context does not implement the preview-scan step
            // interface.
            if (this.DataContext is IScanProfileWizardStepPreviewScan dataContext)
            {
                if (sender == buttonDefineROI)
                {
                    if (dataContext.PrescanMode is true)
                    {
                        dataContext.TriggerSetProfileMode();
                    }
                }
                else if (sender == buttonSetupPrescan)
                {
                    if (dataContext.PrescanMode is false)
                    {
                        dataContext.TriggerSetProfileMode();
                    }
                }
            }
        }
    }
}
