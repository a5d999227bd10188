// Stand-in for the wizard framework of the absent application assembly: one step of a wizard, entered and left by its WizardBase.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Zenlelio.Micro.Application.Wizards
{
    public class WizardStepBase : INotifyPropertyChanged
    {
        private bool isEnabled = true;
        private bool isCurrentStep;
        private bool canMoveToNextStep = true;
        private bool canMoveToPreviousStep = true;
        private string helpId;
        private object viewModel;

        public WizardStepBase(WizardBase parentWizard, Type control, string title)
        {
            this.ParentWizard = parentWizard;
            this.ControlType = control;
            this.Title = title;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public WizardBase ParentWizard { get; private set; }

        /// <summary>The type of the control that shows this step.</summary>
        public Type ControlType { get; private set; }

        // Steps may extend their title once they know what they calibrate (MultiShapePositionsCalibrationWizardStep).
        public string Title { get; protected set; }

        public virtual string Name
        {
            get { return this.Title; }
        }

        public string HelpId
        {
            get { return this.helpId; }
            set { this.SetProperty(ref this.helpId, value); }
        }

        public bool IsEnabled
        {
            get { return this.isEnabled; }
            set
            {
                if (this.SetProperty(ref this.isEnabled, value) && this.ParentWizard != null)
                {
                    this.ParentWizard.OnStepStateChanged();
                }
            }
        }

        public bool IsCurrentStep
        {
            get { return this.isCurrentStep; }
            internal set { this.SetProperty(ref this.isCurrentStep, value); }
        }

        /// <summary>True when no enabled step follows this one.</summary>
        public bool IsLastEnabledStep
        {
            get { return this.ParentWizard == null || this.ParentWizard.GetNextEnabledStep(this) == null; }
        }

        public bool CanMoveToNextStep
        {
            get { return this.canMoveToNextStep; }
            set
            {
                if (this.SetProperty(ref this.canMoveToNextStep, value) && this.ParentWizard != null)
                {
                    this.ParentWizard.OnStepStateChanged();
                }
            }
        }

        public bool CanMoveToPreviousStep
        {
            get { return this.canMoveToPreviousStep; }
            set
            {
                if (this.SetProperty(ref this.canMoveToPreviousStep, value) && this.ParentWizard != null)
                {
                    this.ParentWizard.OnStepStateChanged();
                }
            }
        }

        /// <summary>The view model of the step's control, made once by GetViewModelCore.</summary>
        public object ViewModel
        {
            get
            {
                if (this.viewModel == null)
                {
                    this.viewModel = this.GetViewModelCore();
                }

                return this.viewModel;
            }
        }

        internal EndWizardStepResult OnEndingStep(WizardStepOptions stepOptions)
        {
            return this.OnEndingStepCore(stepOptions) ?? new EndWizardStepResult();
        }

        internal void BeginStep(WizardStepOptions stepOptions)
        {
            this.IsCurrentStep = true;
            this.BeginStepCore(stepOptions);
        }

        internal void EndStep(WizardStepOptions stepOptions)
        {
            this.EndStepCore(stepOptions);
            this.IsCurrentStep = false;
        }

        protected virtual object GetViewModelCore()
        {
            return null;
        }

        protected virtual void BeginStepCore(WizardStepOptions stepOptions)
        {
            this.SetAllowedStepDirections();
        }

        protected virtual void EndStepCore(WizardStepOptions stepOptions)
        {
        }

        protected virtual EndWizardStepResult OnEndingStepCore(WizardStepOptions stepOptions)
        {
            return new EndWizardStepResult();
        }

        /// <summary>Allows going back unless this is the first enabled step, and forward unless it is the last one.</summary>
        protected virtual void SetAllowedStepDirections()
        {
            if (this.ParentWizard == null)
            {
                return;
            }

            this.CanMoveToPreviousStep = this.ParentWizard.GetPreviousEnabledStep(this) != null;
            this.CanMoveToNextStep = !this.IsLastEnabledStep;
        }

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            this.OnPropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(propertyName);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
