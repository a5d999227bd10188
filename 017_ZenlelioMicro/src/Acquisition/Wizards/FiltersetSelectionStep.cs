/*
 * On forward entry, makes sure the reflector changer sits on a position whose reflector has the
 * TIRF feature. If the current item already has it, nothing moves. Otherwise the configured
 * changer elements are scanned in order, and the first TIRF match is applied. The wizard is then
 * asked to update its initial laser line.
 */
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    public class FiltersetSelectionStep : WizardStepBase
    {
        #region Members

        private TIRFOffsetCalibrationWizard offsetCalibrationWizard;

        #endregion

        #region Constructor

        public FiltersetSelectionStep(WizardBase parentWizard, System.Type control, string title)
            : base(parentWizard, control, title)
        {
            offsetCalibrationWizard = parentWizard as TIRFOffsetCalibrationWizard;
            if (offsetCalibrationWizard == null)
            {
                throw new System.ArgumentException("Unexpected parent wizard type.", "parentWizard");
            }
        }
        #endregion

        #region Methods

        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            if (stepOptions.StepDirection == WizardStepDirection.Forward)
            {
                ParentWizard.IsFinishEnabled = false;

                // Change reflector position as soon as step is opened,
                // checking the current reflector position before changing to the TIRF position.
                // Are we on the TIRF position?
                bool changePosition = true;
                var currentReflectorConfiguration = offsetCalibrationWizard.ReflectorChanger.CurrentChangerItem as ReflectorConfiguration;
                if (currentReflectorConfiguration != null
                    && currentReflectorConfiguration.Features.HasFlag(ReflectorFeatureTypes.TIRF))
                {
                    changePosition = false;
                }

                if (changePosition)
                {
                    // Move reflector changer to the TIRF position
                    if (offsetCalibrationWizard.ReflectorChanger.Configuration != null)
                    {
                        // Positions are one-based: the first element is position 1, so a TIRF
                        // reflector in the third element sets position 3.
                        int position = 1;
                        foreach (ChangerElementConfiguration item in offsetCalibrationWizard.ReflectorChanger.Configuration.ChangerElements)
                        {
                            // Get the TIRF position
                            ReflectorConfiguration reflectorConfig = item as ReflectorConfiguration;
                            // Elements that are not reflector configurations still advance the
                            // counter, which keeps it aligned with the changer's positions.
                            if (reflectorConfig != null && reflectorConfig.Features.HasFlag(ReflectorFeatureTypes.TIRF))
                            {
                                offsetCalibrationWizard.ReflectorChanger.Position = position;
                                offsetCalibrationWizard.ReflectorChanger.Apply();
                                // Only the first TIRF element is used. If none exists, the
                                // position stays unchanged and no Apply is sent.
                                break;
                            }
                            position++;
                        }
                        // Runs after the scan whether or not a TIRF element was found. It does not
                        // run when the current item already had TIRF or the configuration is null.
                        offsetCalibrationWizard.UpdateInitialLaserLine();
                    }
                }
            }
        }
        #endregion

    }
}
