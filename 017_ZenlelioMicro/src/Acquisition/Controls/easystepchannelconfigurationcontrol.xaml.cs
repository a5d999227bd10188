/*
 * Keeps the live, snap and autofocus buttons of the channel-configuration step matched to the
 * wizard's transacted experiment view model. On Loaded it takes that view model from the
 * EasyScanProfileWizard in DataContext, subscribes to PropertyChanged and sets all three buttons
 * once. After that, a change to IsLiveRunning, IsSnapRunning or IsAutofocusRunning updates only
 * the matching button. On Unloaded the subscription and the stored reference are dropped.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for easystepchannelconfigurationcontrol.xaml
    /// </summary>
    public partial class EasyScanProfileWizardStepChannelConfigurationControl
    {
        /// <summary>
        /// The view model currently subscribed to. It is null before Loaded, after Unloaded, and
        /// when DataContext is not an EasyScanProfileWizard.
        /// </summary>
        private TransactedExperimentViewModel transactedExperimentViewModel;

        public EasyScanProfileWizardStepChannelConfigurationControl()
            : base()
        {
            InitializeComponent();

            // The instance is registered only while UI-element tracking is turned on.
            if (ObjectObserver.Instance.TrackUIElements)
            {
                ObjectObserver.Instance.Register(this);
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Detaches from a view model kept from an earlier Loaded, so a changed DataContext
            // leaves no stale subscription behind.
            if (this.transactedExperimentViewModel != null)
            {
                this.transactedExperimentViewModel.PropertyChanged -= TransactedExperimentViewModel_PropertyChanged;
            }

            Wizards.EasyScanProfileWizard wizard = this.DataContext as Wizards.EasyScanProfileWizard;
            this.transactedExperimentViewModel = (wizard != null) ? wizard.TransactedExperimentVM : null;

            if (this.transactedExperimentViewModel != null)
            {
                // Removing the handler before adding it keeps exactly one subscription, even if
                // this handler is already attached to this view model.
                this.transactedExperimentViewModel.PropertyChanged -= TransactedExperimentViewModel_PropertyChanged;
                this.transactedExperimentViewModel.PropertyChanged += TransactedExperimentViewModel_PropertyChanged;

                // PropertyChanged reports only later changes, so the buttons are set here from the
                // current state.
                UpdateLiveButton();
                UpdateSnapButton();
                UpdateAutofocusButton();
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (this.transactedExperimentViewModel != null)
            {
                this.transactedExperimentViewModel.PropertyChanged -= TransactedExperimentViewModel_PropertyChanged;
                this.transactedExperimentViewModel = null;
            }
        }

        private void TransactedExperimentViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // This guards against a notification arriving after OnUnloaded has cleared the
            // reference.
            if (this.transactedExperimentViewModel == null)
            {
                return;
            }

            // Names are compared ordinally against the exact property names. Any other property is
            // ignored.
            if (e.PropertyName.Equals("IsLiveRunning", StringComparison.Ordinal))
            {
                UpdateLiveButton();
            }
            else if (e.PropertyName.Equals("IsSnapRunning", StringComparison.Ordinal))
            {
                UpdateSnapButton();
            }
            else if (e.PropertyName.Equals("IsAutofocusRunning", StringComparison.Ordinal))
            {
                UpdateAutofocusButton();
            }
        }

        /// <summary>
        /// When IsLiveRunning is true, the button gets IsStarted true and the StopLive command, so
        /// the next click stops live. When it is false, the button gets StartLive. The snap and
        /// autofocus methods follow the same pattern.
        /// </summary>
        private void UpdateLiveButton()
        {
            if (this.transactedExperimentViewModel.IsLiveRunning)
            {
                this.liveButton.IsStarted = true;
                this.liveButton.Command = ApplicationCommandManager.Instance.OpenRoutedCommand("StopLive");
            }
            else
            {
                this.liveButton.IsStarted = false;
                this.liveButton.Command = ApplicationCommandManager.Instance.OpenRoutedCommand("StartLive");
            }
        }

        private void UpdateSnapButton()
        {
            if (this.transactedExperimentViewModel.IsSnapRunning)
            {
                this.snapButton.IsStarted = true;
                this.snapButton.Command = ApplicationCommandManager.Instance.OpenRoutedCommand("StopSnap");
            }
            else
            {
                this.snapButton.IsStarted = false;
                this.snapButton.Command = ApplicationCommandManager.Instance.OpenRoutedCommand("StartSnap");
            }
        }

        private void UpdateAutofocusButton()
        {
            if (this.transactedExperimentViewModel.IsAutofocusRunning)
            {
                this.autoFocusButton.IsStarted = true;
                this.autoFocusButton.Command = ApplicationCommandManager.Instance.OpenRoutedCommand("StopAutoFocus");
            }
            else
            {
                this.autoFocusButton.IsStarted = false;
                this.autoFocusButton.Command = ApplicationCommandManager.Instance.OpenRoutedCommand("StartAutoFocus");
            }
        }
    }
}
