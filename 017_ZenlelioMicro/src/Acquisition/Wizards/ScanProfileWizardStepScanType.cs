/*
 * Wizard step for choosing the scan type; it blocks navigation while the scan manager is busy. On
 * entry it clears the wizard's document container and picks a help id by fluorescence mode. If the
 * scanner is not idle, it also disables both directions, shows a progress message and subscribes
 * to ScanManager property changes. When IsIdle turns true, the handler unsubscribes, hides the
 * progress and enables navigation again; leaving the step unsubscribes as well.
 */
namespace Zenlelio.Micro.Acquisition.Wizards
{
    using System.ComponentModel;

    using Zenlelio.Micro.Application.Wizards;
    using Zenlelio.Micro.Diagnostics;
    using CyriTix;
    using CyriTix.View;
    using CyriTix.ViewModels;

    /// <summary>
    /// implementing the wizard step, which allows to select the scan type for the resulting profile.
    /// </summary>
    public class ScanProfileWizardStepScanType:WizardStepBase
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(ScanProfileWizard));
        private ScanProfileWizard wizscanProfileWizard;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScanProfileWizardStepScanType"/> class.
        /// </summary>
        /// <param name="parentWizard">Parent wizard.</param>
        /// <param name="control">Type of control.</param>
        /// <param name="title">Title of control.</param>
        public ScanProfileWizardStepScanType(WizardBase parentWizard, System.Type control, string title)
            : base(parentWizard, control, title)
        {
            ObjectObserver.Instance.Register(this);
            // Stays null when the parent wizard is not a ScanProfileWizard; BeginStepCore reads it
            // without a check.
            this.wizscanProfileWizard = parentWizard as ScanProfileWizard;

            this.ParentWizard.IsFinishEnabled = true;
            this.CanMoveToNextStep = true;
        }

        /// <summary>
        /// Implements the beginning of  a step.
        /// </summary>
        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            if (log.IsDebugEnabled == true)
            {
                log.Debug("ScanProfileWizardStepScanType: BeginStepCore!");
            }

            this.wizscanProfileWizard.DocumentContainer = null;

            this.wizscanProfileWizard.HelpId = this.wizscanProfileWizard.IsFluorescense ? "9056" : "9050";

            // Wait until the ScanManager is in Idle state.
            if (!ScanManager.Instance.IsIdle)
            {
                // Removing before adding keeps a single subscription when the step is entered
                // again; removing with a new delegate works because delegates for the same method
                // and target compare equal.
                ScanManager.Instance.PropertyChanged -= new PropertyChangedEventHandler(this.ScanManager_PropertyChanged);
                ScanManager.Instance.PropertyChanged += new PropertyChangedEventHandler(this.ScanManager_PropertyChanged);

                // Navigation stays off until the handler sees the scanner become idle; when the
                // scanner is already idle, navigation keeps the state set in the constructor.
                this.CanMoveToNextStep = false;
                this.CanMoveToPreviousStep = false;
                this.ParentWizard.ShowProgress(Zenlelio.Micro.Localizer.Instance.GetString("ScanProfileWizard_Wait4Loading", "Wait for loading..."));
            }
        }

        /// <summary>
        /// Provides access to a view model to display.
        /// </summary>
        /// <returns>Type is unknown/agnostic. Could be <b>null</b>.</returns>
        protected override object GetViewModelCore()
        {
            // Provide wizard scope for observing progress properties.
            return this.ParentWizard;
        }

        /// <summary>
        /// Implements the end of an wizard step.
        /// </summary>
        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            // Unsubscribes in case the step is left before the scanner became idle; removing a
            // handler that is not attached has no effect.
            ScanManager.Instance.PropertyChanged -= new PropertyChangedEventHandler(this.ScanManager_PropertyChanged);
        }

        private void ScanManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only to IsIdle changes that end in the idle state; other property changes and
            // a switch to busy are ignored.
            if (e.PropertyName.Equals("IsIdle", System.StringComparison.Ordinal) && ScanManager.Instance.IsIdle)
            {
                ScanManager.Instance.PropertyChanged -= new PropertyChangedEventHandler(this.ScanManager_PropertyChanged);
                this.ParentWizard.HideProgress();

                this.CanMoveToNextStep = true;
                this.CanMoveToPreviousStep = true;
            }
        }
    }
}
