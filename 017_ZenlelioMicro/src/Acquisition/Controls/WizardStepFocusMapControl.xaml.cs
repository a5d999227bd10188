/*
 * Keeps the focus-map step's live, snap and autofocus buttons in step with acquisition state for
 * fluorescence wizards. On load it takes the transacted experiment view model from the step in the
 * data context, subscribes to its property changes and sets the buttons. After that, each change
 * of a running flag swaps that button's started look and its start or stop command. Unloading
 * drops the subscription, so the view model stops reaching the control.
 */
using System.Windows;

using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Acquisition.Wizards;

namespace Zenlelio.Micro.Acquisition.Controls
{
    public partial class ScanProfileWizardStepFocusMapControl : ExtendedUserControl
    {
        /// <summary>
        /// Set only while the step's wizard is fluorescence and null otherwise, which turns the
        /// change handler into a no-op.
        /// </summary>
        private TransactedExperimentViewModel transactedExperimentViewModel;

        public ScanProfileWizardStepFocusMapControl()
        {
            InitializeComponent();

            ObjectObserver.Instance.Register(this);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The same control can load more than once, so the old handler is removed before a new
            // one is added; removing a handler that is not attached does nothing.
            if (transactedExperimentViewModel is not null)
            {
                transactedExperimentViewModel.PropertyChanged -= TransactedExperimentViewModel_PropertyChanged;
            }
            ScanProfileWizardStepFocusMap step = this.DataContext as ScanProfileWizardStepFocusMap;
            // A data context of another type, or a wizard that is not fluorescence, leaves the
            // field null and the buttons untouched.
            transactedExperimentViewModel = (step is not null && step.Wizard.IsFluorescense) ? step.Wizard.TransactedExperimentVM : null;
            if (transactedExperimentViewModel is not null)
            {
                transactedExperimentViewModel.PropertyChanged += TransactedExperimentViewModel_PropertyChanged;
                // Brings the buttons to the current state at once instead of waiting for the next
                // change.
                UpdateLiveButton();
                UpdateSnapButton();
                UpdateAutofocusButton();
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (transactedExperimentViewModel is not null)
            {
                // The field is kept, so a later load unsubscribes again before it rebinds.
                transactedExperimentViewModel.PropertyChanged -= TransactedExperimentViewModel_PropertyChanged;
            }
        }

        private void TransactedExperimentViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (transactedExperimentViewModel is null)
            {
                return;
            }
            // Each flag maps to one button, and other property names are ignored. For example,
            // IsSnapRunning turning true makes the snap button show started and bind StopSnap.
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
            // IsStarted and Command always change together, so the button's look and the command
            // it sends agree.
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
    }
}
