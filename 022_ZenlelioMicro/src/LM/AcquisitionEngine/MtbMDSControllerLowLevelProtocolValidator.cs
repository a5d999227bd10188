/*
 * Decides the trigger mode for the MDS controller. The base validator prepares the parameters and
 * sets a default first. This override then claims hardware triggering, unless either AOTF unit
 * found by id reports a lower, non-software trigger mode through its own validator. In that case
 * that lower mode and its reason are used instead.
 */
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol;
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// This class is the specific low level protocol validate for MTB MDS
    /// </summary>
    [LowLevelProtocolValidator(typeof(MtbMDSController))]
    public class MtbMDSControllerLowLevelProtocolValidator : LowLevelProtocolValidatorBase
    {
        public MtbMDSControllerLowLevelProtocolValidator(IHardwareComponent component)
            : base(component)
        {
        }

        #region ILowLevelProtocolValidator

        /// <summary>
        /// Validates the low level protocol for this component.
        /// </summary>
        /// <param name="validationInformation"></param>
        /// <returns>True if validation done successfully else false.</returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", MessageId = "result", Justification = "No Dispose implemented")]
        public override bool Validate(ref ILowLevelProtocolComponentValidationInformation validationInformation)
        {
            // The base call prepares the collected parameters and sets SoftwareTrigger as a
            // default, which is overwritten below; a false result from it stops validation here.
            if (!base.Validate(ref validationInformation))
            {
                return false;
            }

            this.Parameters.Debug(this.Component.ComponentId, true);

            // MDS supports hardware trigger.
            ExperimentTriggerMode validatedTriggerMode = ExperimentTriggerMode.Hardware;
            string validatedTriggerModeReason = string.Empty;

            // Get information about sub components. MDS might have some restricions for special 
            // sub component modes.

            var aotf1 = HardwareManager.Instance.HardwareComponentById("MTBAOTF1") as MtbMultiChannelAOTF;
            var aotf2 = HardwareManager.Instance.HardwareComponentById("MTBAOTF2") as MtbMultiChannelAOTF;

            if (aotf1 != null)
            {
                var aotfValidator = LowLevelProtocolDispatcher.GetValidator(aotf1) as MtbMultiChannelAOTFLowLevelProtocolValidator;
                if (aotfValidator != null)
                {
                    // A mode from the AOTF validator is taken over only if it is not
                    // SoftwareTrigger and compares lower than the current value in the enum's
                    // order, so SoftwareTrigger from an AOTF never overrides HardwareTrigger.
                    if (aotfValidator.CalculatedTriggerMode != ExperimentTriggerMode.Software &&
                        aotfValidator.CalculatedTriggerMode < validatedTriggerMode)
                    {
                        validatedTriggerMode = aotfValidator.CalculatedTriggerMode;
                        validatedTriggerModeReason = aotfValidator.ReasonForTriggerMode;
                    }
                }
            }

            if (aotf2 != null)
            {
                var aotfValidator = LowLevelProtocolDispatcher.GetValidator(aotf2) as MtbMultiChannelAOTFLowLevelProtocolValidator;
                if (aotfValidator != null)
                {
                    // The second AOTF is compared against the value left by the first, so the
                    // lower of the two wins, and on a tie the first one's reason stays.
                    if (aotfValidator.CalculatedTriggerMode != ExperimentTriggerMode.Software &&
                        aotfValidator.CalculatedTriggerMode < validatedTriggerMode)
                    {
                        validatedTriggerMode = aotfValidator.CalculatedTriggerMode;
                        validatedTriggerModeReason = aotfValidator.ReasonForTriggerMode;
                    }
                }
            }

            // If neither AOTF component or validator is found, the result is HardwareTrigger with
            // an empty reason.
            validationInformation.CalculatedTriggerMode = validatedTriggerMode;
            validationInformation.ReasonForTriggerMode = validatedTriggerModeReason;


            return true;
        }

        #endregion ILowLevelProtocolValidator
    } // MtbMDSControllerLowLevelProtocolValidator

} // Zenlelio.Micro.LM.AcquisitionEngine
