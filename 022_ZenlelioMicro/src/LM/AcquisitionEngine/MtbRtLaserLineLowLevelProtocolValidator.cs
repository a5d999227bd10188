/*
 * Reports hardware triggering for the laser line unconditionally, whatever commands were
 * collected.
 */
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Components.MtbRt;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol;
using Zenlelio.Micro.Reflection;
using System;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// Low level protocol validator for MtbRtLaserLine
    /// </summary>
    [LowLevelProtocolValidator(typeof(MtbRtLaserLine))]
    public class MtbRtLaserLineLowLevelProtocolValidator : LowLevelProtocolValidatorBase
    {
        #region Member

        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(MtbRtLaserLineLowLevelProtocolValidator));

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="MtbRtLaserLineLowLevelProtocolValidator"/> class.
        /// </summary>
        /// <param name="component">The component.</param>
        public MtbRtLaserLineLowLevelProtocolValidator(IHardwareComponent component)
            : base(component)
        {
        }

        #endregion

        #region ILowLevelProtocolValidator

        /// <summary>
        /// Validates the low level protocol for this component.
        /// </summary>
        /// <param name="validationInformation"></param>
        /// <returns>True if validation done successfully else false.</returns>
        public override bool Validate(ref ILowLevelProtocolComponentValidationInformation validationInformation)
        {
            // The base Validate is not called, so the collected parameters are not prepared for
            // the low-level protocol and the default SoftwareTrigger result is never set.
            log.DebugFormat(this.ToString() + "Validate()");

            // Laser line supports hardware trigger.
            validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.Hardware;
            validationInformation.ReasonForTriggerMode = String.Empty;

            // The result is true in every case, and the reason is empty.
            return true;
        }
        #endregion ILowLevelProtocolValidator
    } // MtbRtLaserLineLowLevelProtocolValidator

}
