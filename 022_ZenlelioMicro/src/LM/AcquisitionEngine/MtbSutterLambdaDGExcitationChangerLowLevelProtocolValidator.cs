/*
 * Declares the excitation changer always able to run triggered, so in a low-level protocol run its
 * unpaused steps are handed to the parent executer.
 */
namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    using Zenlelio.Micro.Components.Mtb;
    using Zenlelio.Micro.Devices;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Hardware;
    using Zenlelio.Micro.Reflection;

    [LowLevelProtocolValidator(typeof(MtbSutterLambdaDGExcitationChanger))]
    public class MtbSutterLambdaDGExcitationChangerLowLevelProtocolValidator : LowLevelProtocolCompoundValidator
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(MtbSutterLambdaDGExcitationChangerLowLevelProtocolValidator));

        public MtbSutterLambdaDGExcitationChangerLowLevelProtocolValidator(IHardwareComponent component) : base(component)
        {
        }

        /// <summary>
        /// Reports low-level protocol mode unconditionally, without calling the base validation,
        /// checking recorded parameters or setting a reason text.
        /// </summary>
        public override bool Validate(ref ILowLevelProtocolComponentValidationInformation validationInformation)
        {
            log.DebugFormat(this + "Validate()");
            validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.LowLevelProtocol;
            return true;
        }
    }
}
