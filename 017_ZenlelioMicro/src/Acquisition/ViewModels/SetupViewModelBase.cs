/*
 * Base of the view models that edit one setup of the active experiment (z-stack, time series,
 * tiles, tracks, channels, focus and the others). It holds the owning view model, the experiment
 * and the setup, follows the changes of each (the experiment through its PropertyChanged, the owner
 * and the setup as observed objects) and hands them to overridable hooks. Without an override the
 * experiment is the application's active experiment, taken again whenever the owner reports that
 * ActiveExperiment changed. IsActivated switches the setup on and off once CoerceSetupActivation
 * accepts the new value.
 */
using System;
using System.ComponentModel;
using Zenlelio.Micro.Application;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    public class SetupViewModelBase : ExtendedViewModelBase
    {
        private ExtendedViewModelBase ownerViewModel;
        private HardwareExperiment hardwareExperiment;
        private SetupBase setup;

        /// <summary>
        /// Gets or sets the view model that owns this one; setting it moves the listening to the
        /// new owner and runs OnOwnerViewModelChanged.
        /// </summary>
        public ExtendedViewModelBase OwnerViewModel
        {
            get { return this.ownerViewModel; }
            set
            {
                if (this.ownerViewModel != null)
                {
                    this.StopListening(this.ownerViewModel);
                }

                this.ownerViewModel = value;

                if (this.ownerViewModel != null)
                {
                    this.StartListening(this.ownerViewModel);
                }

                this.OnOwnerViewModelChanged();
                this.OnPropertyChanged("OwnerViewModel");
            }
        }

        /// <summary>
        /// Gets or sets the experiment whose setup this view model edits. OnHardwareExperimentChanging
        /// runs while the old experiment is still set, OnHardwareExperimentChanged with the new one.
        /// </summary>
        public HardwareExperiment HardwareExperiment
        {
            get { return this.hardwareExperiment; }
            set
            {
                if (this.hardwareExperiment != null)
                {
                    this.hardwareExperiment.PropertyChanged -= this.HardwareExperiment_PropertyChanged;
                }

                this.OnHardwareExperimentChanging();

                this.hardwareExperiment = value;

                if (this.hardwareExperiment != null)
                {
                    this.hardwareExperiment.PropertyChanged += this.HardwareExperiment_PropertyChanged;
                }

                this.OnHardwareExperimentChanged();
                this.OnPropertyChanged("HardwareExperiment");
            }
        }

        /// <summary>
        /// Gets or sets the setup that this view model edits (derived view models narrow its type).
        /// </summary>
        public SetupBase Setup
        {
            get { return this.setup; }
            set
            {
                if (object.ReferenceEquals(this.setup, value))
                {
                    return;
                }

                this.OnSetupChanging();

                if (this.setup != null)
                {
                    this.StopListening(this.setup);
                }

                this.setup = value;

                if (this.setup != null)
                {
                    this.StartListening(this.setup);
                }

                this.OnSetupChanged();
                this.OnPropertyChanged("Setup");
                this.OnPropertyChanged("IsActivated");
            }
        }

        /// <summary>
        /// Gets or sets whether the setup is switched on; false without a setup. A change that
        /// CoerceSetupActivation refuses leaves the setup as it is.
        /// </summary>
        public bool IsActivated
        {
            get { return this.setup != null && this.setup.IsActivated; }
            set
            {
                if (this.setup == null || this.setup.IsActivated == value)
                {
                    return;
                }

                if (this.CoerceSetupActivation(value))
                {
                    this.setup.IsActivated = value;
                }
                else
                {
                    // Bindings that already show the refused value read the setup's value again.
                    this.OnPropertyChanged("IsActivated");
                }
            }
        }

        /// <summary>
        /// Gets whether the licence offers the feature of this setup.
        /// </summary>
        public virtual bool IsLicenseAvailable
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a short text about the current state of the setup.
        /// </summary>
        public virtual string Information
        {
            get { return string.Empty; }
        }

        protected override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender != null && object.ReferenceEquals(sender, this.setup))
            {
                this.Setup_PropertyChanged(sender, e);
            }
            else if (sender != null && object.ReferenceEquals(sender, this.ownerViewModel))
            {
                this.OwnerViewModel_PropertyChanged(sender, e);
            }
            else
            {
                base.OnObservedObjectPropertyChanged(sender, e);
            }
        }

        /// <summary>
        /// Takes the application's active experiment.
        /// </summary>
        protected virtual void OnOwnerViewModelChanged()
        {
            this.HardwareExperiment = GetActiveExperiment();
        }

        /// <summary>
        /// Takes the active experiment again when the owner reports that it changed.
        /// </summary>
        protected virtual void OwnerViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != null && e.PropertyName.Equals("ActiveExperiment", StringComparison.Ordinal))
            {
                this.HardwareExperiment = GetActiveExperiment();
            }
        }

        /// <summary>
        /// The application's active experiment: the current item of its experiments category (what
        /// TransactedExperimentViewModel.ActiveExperiment reads).
        /// </summary>
        private static HardwareExperiment GetActiveExperiment()
        {
            return ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments].CurrentItem as HardwareExperiment;
        }

        protected virtual void OnHardwareExperimentChanging()
        {
        }

        protected virtual void OnHardwareExperimentChanged()
        {
        }

        protected virtual void HardwareExperiment_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected virtual void OnSetupChanging()
        {
        }

        protected virtual void OnSetupChanged()
        {
        }

        /// <summary>
        /// Passes on a change of the setup's activation as a change of IsActivated.
        /// </summary>
        protected virtual void Setup_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != null && e.PropertyName.Equals("IsActivated", StringComparison.Ordinal))
            {
                this.OnPropertyChanged("IsActivated");
            }
        }

        /// <summary>
        /// Decides whether the setup may take the new activation value; every value is accepted
        /// unless a derived view model says otherwise.
        /// </summary>
        /// <returns><c>true</c> if the setup may take <paramref name="newIsActivated"/>.</returns>
        protected virtual bool CoerceSetupActivation(bool newIsActivated)
        {
            return true;
        }

        /// <summary>
        /// Keeps changes from marking the experiment as modified until the blocker with this id is
        /// removed again (ActivateExperimentModification); nothing happens without an experiment.
        /// </summary>
        protected void DeactivateExperimentModification(string blockerId)
        {
            if (this.hardwareExperiment != null)
            {
                this.hardwareExperiment.AddModificationBlocker(blockerId);
            }
        }

        protected void ActivateExperimentModification(string blockerId)
        {
            if (this.hardwareExperiment != null)
            {
                this.hardwareExperiment.RemoveModificationBlocker(blockerId);
            }
        }
    }
}
