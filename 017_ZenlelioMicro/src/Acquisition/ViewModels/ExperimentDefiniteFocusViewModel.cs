/*
 * Shows and edits the definite-focus settings of the experiment's current acquisition block. Each
 * bound property reads and writes straight through to a DefiniteFocusSetup held as the base
 * class's Setup, so Setup must be assigned before they are used. Setup is looked up when the
 * hardware experiment is assigned. It is looked up again whenever the experiment's
 * CurrentExperimentBlock or DefiniteFocus property changes.
 */
using System;
using Zenlelio.Micro.Acquisition;
using System.ComponentModel;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    public class ExperimentDefiniteFocusViewModel : SetupViewModelBase
    {
        public ExperimentDefiniteFocusViewModel(TransactedExperimentViewModel owner)
            : base()
        {
            OwnerViewModel = owner;
        }

        /// <summary>
        /// Gets the PeriodUnit string format
        /// </summary>
        public static string PeriodUnit
        {
            get
            {
                return "s";
            }
        }

        /// <summary>
        /// Hides the base Setup with a typed view; the getter casts, so the base value must be a
        /// DefiniteFocusSetup or null.
        /// </summary>
        public new DefiniteFocusSetup Setup
        {
            get
            {
                return (DefiniteFocusSetup)base.Setup;
            }
            set
            {
                base.Setup = value;
            }
        }

        public bool IsPeriodicStabilization
        {
            get
            {
                return Setup.IsPeriodicStabilization;
            }
            set
            {
                Setup.IsPeriodicStabilization = value;
            }
        }

        /// <summary>
        /// Period is in seconds, matching PeriodUnit, and is passed to Setup with no range check
        /// here.
        /// </summary>
        public uint Period
        {
            get
            {
                return Setup.Period;
            }

            set
            {
                Setup.Period = value;
            }
        }

        public bool IsPausedDuringAcquisition
        {
            get
            {
                return Setup.IsPausedDuringAcquisition;
            }
            set
            {
                Setup.IsPausedDuringAcquisition = value;
            }
        }

        /// <summary>
        /// Leaves Setup unchanged when there is no experiment, when the current block is not an
        /// AcquisitionBlock, or when that block has no FocusSetup helper.
        /// </summary>
        protected override void OnHardwareExperimentChanged()
        {
            if (HardwareExperiment != null)
            {
                AcquisitionBlock acquisitionBlockModel = HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
                if (acquisitionBlockModel != null)
                {
                    FocusSetup setup = (FocusSetup)acquisitionBlockModel.GetHelperSetup(typeof(FocusSetup));
                    if (setup != null)
                    {
                        Setup = setup.DefiniteFocus;
                    }
                }
            }
        }

        protected override void HardwareExperiment_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two names, compared ordinally and case-sensitively, trigger the lookup;
            // all other property changes are ignored.
            if (e.PropertyName.Equals("CurrentExperimentBlock", StringComparison.Ordinal) || e.PropertyName.Equals("DefiniteFocus", StringComparison.Ordinal))
            {
                // Repeats the lookup from OnHardwareExperimentChanged, so both paths keep Setup
                // pointing at the current block's definite-focus settings.
                AcquisitionBlock acquisitionBlockModel = HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
                if (acquisitionBlockModel != null)
                {
                    FocusSetup setup = (FocusSetup)acquisitionBlockModel.GetHelperSetup(typeof(FocusSetup));
                    if (setup != null)
                    {
                        Setup = setup.DefiniteFocus;
                    }
                }
            }
        }
    }
}
