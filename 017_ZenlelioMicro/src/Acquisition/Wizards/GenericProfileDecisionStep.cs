/*
 * Wizard step that presents one FileSelectionDecision and reports its selection changes to the
 * parent SmartScanProfileSelectionWizard. While the step is active, it listens to the decision's
 * PropertyChanged event. The wizard is told when the selected option changes, and is asked to
 * update its option path and whether this is the last decision step.
 */
using System;
using System.ComponentModel;
using Zenlelio.Micro.Application.Wizards;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    public class GenericProfileDecisionStep : WizardStepBase
    {
        #region Fields

        SmartScanProfileSelectionWizard selectionWizard;
        private FileSelectionDecision decision;

        #endregion

        #region Initialization core

        public GenericProfileDecisionStep(WizardBase parentWizard, Type control, string title)
            : base(parentWizard, control, title)
        {
            selectionWizard = parentWizard as SmartScanProfileSelectionWizard;
        }

        #endregion Initialization core

        #region Public properties

        public FileSelectionDecision Decision
        {
            get { return this.decision; }
            set
            {
                if (!Object.ReferenceEquals(this.decision, value))
                {
                    this.decision = value;
                    OnPropertyChanged("Decision");
                }
            }
        }

        #endregion

        #region Protected methods

        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            if (this.decision != null)
            {
                // Removing before adding keeps a single subscription even if the step is entered
                // repeatedly. The removal matches because delegates with the same target and
                // method compare equal.
                this.decision.PropertyChanged -= new PropertyChangedEventHandler(Decision_PropertyChanged);
                this.decision.PropertyChanged += new PropertyChangedEventHandler(Decision_PropertyChanged);

                selectionWizard.UpdateCurrentOptionPath(this);
            }

            // Finish is disabled on every decision step, whether a decision is set or not.
            selectionWizard.IsFinishEnabled = false;
            selectionWizard.UpdateIsCurrentStepLastDecisionStep(this);
        }

        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            if (this.decision != null)
                this.decision.PropertyChanged -= new PropertyChangedEventHandler(Decision_PropertyChanged);
        }

        #endregion

        #region Private methods

        private void Decision_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Matches the property name raised by FileSelectionDecision.SelectedOption; other
            // changes, such as Title, are ignored.
            if (e.PropertyName == "SelectedOption")
            {
                selectionWizard.OnSelectedOptionChanged(this);
            }
        }

        #endregion
    }
}
