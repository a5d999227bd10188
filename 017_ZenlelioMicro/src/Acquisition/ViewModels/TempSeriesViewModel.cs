/*
 * Binds the step value of a temperature series to the TempSeriesSetup helper of the experiment's
 * current acquisition block, fetching it again under the same rules as the ramp view model.
 * Tool-window availability is derived from IsActivated and refreshed through the setup's change
 * notifications.
 */
namespace Zenlelio.Micro.Acquisition.ViewModels
{
  using System;
  using System.ComponentModel;
  using Zenlelio.Micro.Acquisition;

  public class TempSeriesViewModel : SetupViewModelBase
    {
        public TempSeriesViewModel(TransactedExperimentViewModel owner)
        {
            this.OwnerViewModel = owner;
        }

        public TempSeriesSetup Setup
        {
            // The cast lets null through but throws InvalidCastException when base Setup holds
            // another type; TemperatureStep reads Setup without a null check, so a setup must be
            // assigned first.
            get => (TempSeriesSetup) base.Setup;
            set => base.Setup = value;
        }

        public override bool IsLicenseAvailable => true;

        public bool IsFeatureAvailable
        {
            get { return true; }
        }

        public bool IsToolWindowAvailable
        {
            // This is computed on each read, so bindings see a new value only when
            // Setup_PropertyChanged announces the change.
            get { return this.IsActivated && IsFeatureAvailable; }
        }

        public override string Information
        {
            get
            {
                return "ToDo";
            }
        }

        public double TemperatureStep
        {
            get { return Setup.TemperatureStep; }
            set { Setup.TemperatureStep = value; }
        }

        /// <summary>
        /// The step range is 0.1 to 100 in increments of 0.1, exposed for binding.
        /// </summary>
        public double MinTemperatureStep
        {
            get { return 0.1; }
        }

        public double MaxTemperatureStep
        {
            get { return 100; }
        }

        public double TemperatureStepSmallChange
        {
            get { return 0.1; }
        }

        protected override void OnHardwareExperimentChanged()
        {
            if (this.HardwareExperiment != null)
            {
                if (this.HardwareExperiment.CurrentExperimentBlock != null)
                {
                    var block = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;

                    // A current block of any other type leaves the previous Setup in place.
                    if (block != null)
                    {
                        Setup = (TempSeriesSetup) block.GetHelperSetup(typeof(TempSeriesSetup));
                    }
                }
            }
        }

        protected override void HardwareExperiment_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change of the current block and a replaced TempSeriesSetup both lead to the same
            // fetch; all other names are ignored.
            if (e.PropertyName.Equals("CurrentExperimentBlock", StringComparison.Ordinal))
            {
                var block = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;

                if (block != null)
                {
                    Setup = (TempSeriesSetup) block.GetHelperSetup(typeof(TempSeriesSetup));
                }
            }
            else if (e.PropertyName.Equals("TempSeriesSetup", StringComparison.Ordinal))
            {
                var block = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;

                if (block != null)
                {
                    Setup = (TempSeriesSetup) block.GetHelperSetup(typeof(TempSeriesSetup));
                }
            }
        }

        protected override void OnSetupChanged()
        {
            base.OnSetupChanged();
        }

        protected override void Setup_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Setup_PropertyChanged(sender, e);

            // An IsActivated change is announced again as IsToolWindowAvailable, because that
            // derived property depends on IsActivated and stores nothing.
            if (e.PropertyName == "IsActivated")
            {
                OnPropertyChanged("IsToolWindowAvailable");
            }
        }
    }
}
