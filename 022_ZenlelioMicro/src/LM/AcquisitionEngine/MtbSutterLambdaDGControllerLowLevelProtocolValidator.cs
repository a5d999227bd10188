/*
 * Checks the planned steps for the light-source controller and chooses its trigger mode. It starts
 * from NoTrigger and switches to Online in two cases: when there are more parameter entries than
 * the controller's position list holds, or when the tracks disagree on the turbo-blanking flag. It
 * also stores the last turbo-blanking value it saw in IsTurboBlankingEnabled, so that property
 * only means something after Validate has run.
 */
using System;
using System.Linq;

using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    [LowLevelProtocolValidator(typeof(MtbSutterLambdaDGController))]
    public class MtbSutterLambdaDGControllerLowLevelProtocolValidator : LowLevelProtocolValidatorBase
    {
        public MtbSutterLambdaDGControllerLowLevelProtocolValidator(IHardwareComponent component)
            : base(component)
        {
            // Stays false unless Validate finds at least one IsTurboBlanking parameter.
            IsTurboBlankingEnabled = false;
        }

        public bool IsTurboBlankingEnabled { get; private set; }

        public override bool Validate(ref ILowLevelProtocolComponentValidationInformation validationInformation)
        {
            if (!base.Validate(ref validationInformation))
                return false;
            Parameters.Debug(Component.ComponentId, true);
            validationInformation.ReasonForTriggerMode = string.Empty;
            validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.NoTrigger;
            // Null until the first IsTurboBlanking parameter is seen, so the first value is never
            // compared against anything.
            bool? currentIsTurboBlankingValue = null;
            int maxTriggerPositionListLength = (Component as MtbSutterLambdaDGController).MaxTriggerPositionListLength;
            // Example: a list length of 4 with 5 parameter entries switches the mode to Online.
            // Validation still returns true; only the mode changes.
            if (Parameters.Count > maxTriggerPositionListLength)
            {
                validationInformation.ReasonForTriggerMode =
                    string.Format("Ring buffer supports only {0} positions, but {1} positions are requested.",
                    maxTriggerPositionListLength, Parameters.Count);
                validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.Online;
            }
            foreach (LowLevelProtocolParameterEntry entry in Parameters)
            {
                foreach (ParameterCollection parameterCollection in entry.ParameterGroup)
                {
                    Parameter p = parameterCollection.Find("IsTurboBlanking");
                    if (p != null)
                    {
                        // A missing or unreadable value counts as false. If both checks fail, this
                        // reason overwrites the ring-buffer reason, since both write the same
                        // field.
                        if (currentIsTurboBlankingValue.HasValue && currentIsTurboBlankingValue.Value != p.ToBooleanValue(false))
                        {
                            validationInformation.ReasonForTriggerMode = "Can't handle tracks with different turbo blanking setting.";
                            validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.Online;
                        }
                        // The last value seen wins, so with mixed settings the property ends up
                        // holding the final track's flag.
                        currentIsTurboBlankingValue = p.ToBooleanValue(false);
                    }
                }
            }
            if (currentIsTurboBlankingValue.HasValue)
                IsTurboBlankingEnabled = currentIsTurboBlankingValue.Value;
            return true;
        }
    }
}
