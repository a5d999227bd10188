/*
 * Runs the base checks on the I/O card's planned steps and then always reports NoTrigger with an
 * empty reason. The card therefore never asks for an online mode through its own validation. The
 * executer's apply-parameters handling builds tasks only in NoTrigger mode.
 */
using Zenlelio.Micro.Components.MtbRt;
using Zenlelio.Micro.Components.RTServer;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// This class validates the IOCard without any protocol template.
    /// </summary>
    [LowLevelProtocolValidator(typeof(IOCard))]
    public class IOCardLowLevelProtocolValidator : LowLevelProtocolValidatorBase
    {
        /// <summary>
        /// Initializes a new instance of the IOCardLowLevelProtocolValidator class.
        /// </summary>
        public IOCardLowLevelProtocolValidator(IHardwareComponent component)
            : base(component)
        {
        }

        /// <summary>
        /// Validate the list of setup commands of all components.
        /// According to the overall command list of all components the method
        /// sets the validation information for each component in a shared 
        /// validation information structure.
        /// </summary>
        /// <param name="validationInformation">The shared validation structure.</param>
        /// <returns>True in case of success else false.</returns>
        public override bool Validate(ref ILowLevelProtocolComponentValidationInformation validationInformation)
        {
            // A base failure returns false before the trigger fields are written, leaving whatever
            // the shared structure already held.
            if (!base.Validate(ref validationInformation))
                return false;

            validationInformation.ReasonForTriggerMode = string.Empty;
            validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.NoTrigger;

            return true;
        }

    }

}
