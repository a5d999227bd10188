// Stand-in for the wizard framework of the absent application assembly: a wizard that holds its steps, walks them and closes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Application.Wizards
{
    public abstract class WizardBase : INotifyPropertyChanged
    {
        private readonly ObservableCollection<WizardStepBase> steps = new ObservableCollection<WizardStepBase>();
        private WizardStepBase currentStep;
        private bool isFinishEnabled;
        private bool isProgressVisible;
        private string progressMessage;
        private string helpId;
        private WizardProgressMode progressMode;
        private WizardStepSelectionMode stepSelectionMode;
        private WizardStepsPresentationMode stepsPresentationMode;

        protected WizardBase(Type mainControl, string title)
        {
            this.MainControl = mainControl;
            this.Title = title;
            this.Steps = new ReadOnlyObservableCollection<WizardStepBase>(this.steps);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raised once the wizard has finished or was canceled.</summary>
        public event EventHandler<WizardClosedEventArgs> Closed;

        /// <summary>The type of the control that shows the wizard.</summary>
        public Type MainControl { get; private set; }

        public string Title { get; private set; }

        /// <summary>The data that the caller handed to the wizard when starting it.</summary>
        public object CustomData { get; private set; }

        public ReadOnlyObservableCollection<WizardStepBase> Steps { get; private set; }

        public bool IsInitialized { get; private set; }

        public bool IsClosed { get; private set; }

        public WizardStepBase CurrentStep
        {
            get { return this.currentStep; }
            private set
            {
                if (this.SetProperty(ref this.currentStep, value))
                {
                    this.OnStepStateChanged();
                }
            }
        }

        public string HelpId
        {
            get { return this.helpId; }
            set { this.SetProperty(ref this.helpId, value); }
        }

        public bool IsFinishEnabled
        {
            get { return this.isFinishEnabled; }
            set { this.SetProperty(ref this.isFinishEnabled, value); }
        }

        public bool IsNextEnabled
        {
            get { return this.CurrentStep != null && this.CurrentStep.CanMoveToNextStep && this.GetNextEnabledStep(this.CurrentStep) != null; }
        }

        public bool IsPreviousEnabled
        {
            get { return this.CurrentStep != null && this.CurrentStep.CanMoveToPreviousStep && this.GetPreviousEnabledStep(this.CurrentStep) != null; }
        }

        public WizardProgressMode ProgressMode
        {
            get { return this.progressMode; }
            set { this.SetProperty(ref this.progressMode, value); }
        }

        public WizardStepSelectionMode StepSelectionMode
        {
            get { return this.stepSelectionMode; }
            set { this.SetProperty(ref this.stepSelectionMode, value); }
        }

        public WizardStepsPresentationMode StepsPresentationMode
        {
            get { return this.stepsPresentationMode; }
            set { this.SetProperty(ref this.stepsPresentationMode, value); }
        }

        public bool IsProgressVisible
        {
            get { return this.isProgressVisible; }
            private set { this.SetProperty(ref this.isProgressVisible, value); }
        }

        public string ProgressMessage
        {
            get { return this.progressMessage; }
            private set { this.SetProperty(ref this.progressMessage, value); }
        }

        /// <summary>
        /// Runs InitializeCore with the caller's data; unless it asks the caller for something, the
        /// wizard enters its initial step (the first enabled step when the result names none).
        /// </summary>
        public InitializeWizardResult Initialize(object customData)
        {
            this.CustomData = customData;
            InitializeWizardResult result = this.InitializeCore() ?? new InitializeWizardResult();
            if (result.CallerHint != WizardCallerHint.None && result.CallerHint != WizardCallerHint.ShowMessage && result.CallerHint != WizardCallerHint.NoAbortionRequired)
            {
                return result;
            }

            this.IsInitialized = true;
            WizardStepBase first = result.InitialWizardStep ?? this.GetNextEnabledStep(null);
            if (first != null)
            {
                this.EnterStep(first, new WizardStepOptions { StepDirection = WizardStepDirection.Forward, FollowingStep = first });
            }

            return result;
        }

        public void ShowProgress(string message)
        {
            this.ProgressMessage = message;
            this.IsProgressVisible = true;
        }

        public void HideProgress()
        {
            this.IsProgressVisible = false;
            this.ProgressMessage = null;
        }

        public bool MoveToNextStep()
        {
            WizardStepBase next = this.GetNextEnabledStep(this.CurrentStep);
            return next != null && this.MoveToStep(next, WizardStepDirection.Forward);
        }

        public bool MoveToPreviousStep()
        {
            WizardStepBase previous = this.GetPreviousEnabledStep(this.CurrentStep);
            return previous != null && this.MoveToStep(previous, WizardStepDirection.Backward);
        }

        /// <summary>Moves to the given step if the current step lets itself be left.</summary>
        public bool TryMoveToWizardStep(WizardStepBase step)
        {
            if (step == null || !this.steps.Contains(step) || !step.IsEnabled)
            {
                return false;
            }

            if (step == this.CurrentStep)
            {
                return true;
            }

            WizardStepDirection direction = this.CurrentStep == null || this.steps.IndexOf(step) > this.steps.IndexOf(this.CurrentStep)
                ? WizardStepDirection.Forward
                : WizardStepDirection.Backward;
            return this.MoveToStep(step, direction);
        }

        /// <summary>Leaves the current step, runs FinishWizardCore and closes the wizard unless one of them cancels.</summary>
        public bool FinishWizard()
        {
            WizardStepOptions options = new WizardStepOptions { StepDirection = WizardStepDirection.Forward, IsFinishPending = true };
            if (!this.Validate() || (this.CurrentStep != null && this.CurrentStep.OnEndingStep(options).Cancel))
            {
                return false;
            }

            FinishWizardResult result = this.FinishWizardCore() ?? new FinishWizardResult();
            if (result.Cancel)
            {
                return false;
            }

            this.LeaveCurrentStep(options);
            this.Close(false);
            return true;
        }

        /// <summary>Closes the wizard as canceled, unless ValidateCancelCore refuses.</summary>
        public bool CancelWizard()
        {
            if (!this.ValidateCancelCore())
            {
                return false;
            }

            this.LeaveCurrentStep(new WizardStepOptions { StepDirection = WizardStepDirection.Backward, IsCancelPending = true });
            this.Close(true);
            return true;
        }

        internal WizardStepBase GetNextEnabledStep(WizardStepBase step)
        {
            int start = step == null ? 0 : this.steps.IndexOf(step) + 1;
            for (int i = start; i < this.steps.Count; i++)
            {
                if (this.steps[i].IsEnabled)
                {
                    return this.steps[i];
                }
            }

            return null;
        }

        internal WizardStepBase GetPreviousEnabledStep(WizardStepBase step)
        {
            int start = step == null ? this.steps.Count - 1 : this.steps.IndexOf(step) - 1;
            for (int i = start; i >= 0; i--)
            {
                if (this.steps[i].IsEnabled)
                {
                    return this.steps[i];
                }
            }

            return null;
        }

        internal void OnStepStateChanged()
        {
            this.OnPropertyChanged("IsNextEnabled");
            this.OnPropertyChanged("IsPreviousEnabled");
        }

        protected void AddStep(WizardStepBase step)
        {
            if (step == null)
            {
                throw new ArgumentNullException("step");
            }

            this.steps.Add(step);
            this.OnStepStateChanged();
        }

        protected virtual InitializeWizardResult InitializeCore()
        {
            return new InitializeWizardResult();
        }

        protected virtual FinishWizardResult FinishWizardCore()
        {
            return new FinishWizardResult();
        }

        /// <summary>The outcome of the last validation before a forward step change or finishing; null before the first.</summary>
        public ValidationResult LastValidationResult { get; private set; }

        /// <summary>Validates the wizard's data before it moves forward or finishes; the base accepts all.</summary>
        protected virtual ValidationResult ValidateCore()
        {
            return new ValidationResult();
        }

        protected virtual bool ValidateCancelCore()
        {
            return true;
        }

        protected virtual void OnWizardClosing(WizardCloseOptions closeOptions)
        {
        }

        protected virtual void OnWizardClosed(WizardCloseOptions closeOptions)
        {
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

        /// <summary>Raises PropertyChanged for a property of the wizard (steps call it for the wizard's properties they change).</summary>
        public void RaisePropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(propertyName);
        }

        /// <summary>The enabled step after the current one; null when there is none.</summary>
        public WizardStepBase GetNextWizardStep()
        {
            return this.GetNextEnabledStep(this.CurrentStep);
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

        private bool Validate()
        {
            this.LastValidationResult = this.ValidateCore() ?? new ValidationResult();
            return this.LastValidationResult.IsValid;
        }

        private bool MoveToStep(WizardStepBase target, WizardStepDirection direction)
        {
            WizardStepOptions options = new WizardStepOptions { StepDirection = direction, FollowingStep = target };
            if (direction == WizardStepDirection.Forward && !this.Validate())
            {
                return false;
            }

            if (this.CurrentStep != null)
            {
                if (this.CurrentStep.OnEndingStep(options).Cancel)
                {
                    return false;
                }

                this.LeaveCurrentStep(options);
            }

            this.EnterStep(target, options);
            return true;
        }

        private void EnterStep(WizardStepBase step, WizardStepOptions options)
        {
            this.CurrentStep = step;
            step.BeginStep(options);
            this.OnStepStateChanged();
        }

        private void LeaveCurrentStep(WizardStepOptions options)
        {
            if (this.CurrentStep != null)
            {
                this.CurrentStep.EndStep(options);
            }
        }

        private void Close(bool wasCanceled)
        {
            if (this.IsClosed)
            {
                return;
            }

            WizardCloseOptions closeOptions = new WizardCloseOptions(wasCanceled);
            this.OnWizardClosing(closeOptions);
            this.IsClosed = true;
            this.CurrentStep = null;
            this.OnWizardClosed(closeOptions);
            EventHandler<WizardClosedEventArgs> handler = this.Closed;
            if (handler != null)
            {
                handler(this, new WizardClosedEventArgs(this, wasCanceled));
            }
        }
    }
}
