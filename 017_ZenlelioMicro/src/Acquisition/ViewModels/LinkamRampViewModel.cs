/*
 * Binds rate, limit and hold time to the LinkamRampSetup helper of the experiment's current
 * acquisition block. Setup is fetched again when the experiment is assigned and whenever the
 * experiment reports a change to CurrentExperimentBlock or LinkamRampSetup. The value properties
 * read and write that setup directly and hold no state of their own.
 */
namespace Zenlelio.Micro.Acquisition.ViewModels
{
  using System;
  using System.ComponentModel;
  using Zenlelio.Micro.Acquisition;
    public class LinkamRampViewModel : SetupViewModelBase
    {
        public LinkamRampViewModel(TransactedExperimentViewModel owner)
        {
            this.OwnerViewModel = owner;
        }

        public LinkamRampSetup Setup
        {
            // This is a typed view of the base Setup: the direct cast lets null through but throws
            // InvalidCastException if the base holds any other setup type.
            get => (LinkamRampSetup) base.Setup;
            set => base.Setup = value;
        }

        public override bool IsLicenseAvailable => true;

        /// <summary>
        /// Reads and writes go straight to Setup, so a setup must be assigned before the bindings
        /// touch Rate, Limit or HoldTime.
        /// </summary>
        public double Rate
        {
            get { return Setup.Rate; }
            set { Setup.Rate = value; }
        }

        /// <summary>
        /// These are the bounds and step for the rate input; limit and hold time below follow the
        /// same pattern with 0 to 1200 and 0.1 to 100.
        /// </summary>
        public double MinRate
        {
            get { return 0.1; }
        }

        public double MaxRate
        {
            get { return 100; }
        }

        public double RateSmallChange
        {
            get { return 0.1; }
        }

        public double Limit
        {
            get { return Setup.Limit; }
            set { Setup.Limit = value; }
        }

        public double MinLimit
        {
            get { return 0; }
        }

        public double MaxLimit
        {
            get { return 1200; }
        }

        public double LimitSmallChange
        {
            get { return 0.1; }
        }

        public double HoldTime
        {
            get { return Setup.HoldTime; }
            set { Setup.HoldTime = value; }
        }

        public double MinHoldTime
        {
            get { return 0.1; }
        }

        public double MaxHoldTime
        {
            get { return 100; }
        }

        public double HoldTimeSmallChange
        {
            get { return 0.1; }
        }

        protected override void OnHardwareExperimentChanged()
        {
            if (HardwareExperiment != null)
            {
                if (HardwareExperiment.CurrentExperimentBlock != null)
                {
                    var block = HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;

                    // If the current block is not an AcquisitionBlock, Setup keeps the setup it
                    // had before.
                    if (block != null)
                    {
                        Setup = (LinkamRampSetup) block.GetHelperSetup(typeof(LinkamRampSetup));
                    }
                }
            }
        }

        protected override void HardwareExperiment_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Names are compared ordinally and all other property names are ignored; both handled
            // names lead to the same fetch from the current block.
            if (e.PropertyName.Equals("CurrentExperimentBlock", StringComparison.Ordinal))
            {
                var block = HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;

                if (block != null)
                {
                    Setup = (LinkamRampSetup) block.GetHelperSetup(typeof(LinkamRampSetup));
                }
            }
            else if (e.PropertyName.Equals("LinkamRampSetup", StringComparison.Ordinal))
            {
                var block = HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;

                if (block != null)
                {
                    Setup = (LinkamRampSetup) block.GetHelperSetup(typeof(LinkamRampSetup));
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
        }
    }
}
