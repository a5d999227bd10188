/*
 * Routes high-level protocol commands for MtbSutterLambdaDGShutter and
 * MtbSutterLambdaDGTransmissionChanger. Each component type has an executer and a validator, bound
 * to it by attribute. The validators accept every setup and always report Exposure as the
 * calculated trigger mode. The executers keep a pause flag that the pause and resume ring-buffer
 * commands switch. Together with the inherited TriggerMode, that flag decides whether the parent
 * executer or the component's own compound executer builds a command's tasks. Both executers
 * follow the same decision order.
 */
namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    using Zenlelio.Micro.Components.Mtb;
    using Zenlelio.Micro.Devices;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Hardware;
    using Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol;
    using Zenlelio.Micro.Reflection;

    /// <summary>
    /// Executer for MtbSutterLambdaDGShutter. The pause flag it sets carries over between calls, so
    /// a pause command changes how every later command is routed until a resume arrives.
    /// </summary>
    [LowLevelProtocolExecuter(typeof(MtbSutterLambdaDGShutter))]
    public class MtbSutterLambdaDGShutterLowLevelProtocolExecuter : LowLevelProtocolCompoundExecuter
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(MtbSutterLambdaDGShutterLowLevelProtocolExecuter));

        public MtbSutterLambdaDGShutterLowLevelProtocolExecuter(IHardwareComponent component)
            : base(component)
        {
        }

        /// <summary>
        /// The checks run in a fixed order. A missing experiment state or parent gives null before
        /// anything else, so pause and resume commands change nothing then. The ring-buffer
        /// commands are handled next, then the trigger mode. Example: in Exposure mode, a resume
        /// followed by an acquire forwards the acquire to ParentExecuter, while a pause followed by
        /// the same acquire builds it in base.CreateTasks.
        /// </summary>
        public override LowLevelProtocolTaskList CreateTasks(HighLevelProtocolCommandBase command, params object[] data)
        {
            if (command.ExperimentState == null)
            {
                return null;
            }

            if (ParentExecuter == null)
            {
                return null; // we can not execute commands if the parent executer is a null executer.
            }

            // Pause/resume of the ring buffer mode only switches the pause flag
            if (command is HighLevelProtocolPauseRingbufferMode || command is HighLevelProtocolResumeRingbufferMode)
            {
                // A pause command casts to non-null and sets the flag to true. A resume casts to
                // null and sets it to false.
                SetupIsInRingBufferPauseMode = (command as HighLevelProtocolPauseRingbufferMode) != null;
                return null; // we dont do anything
            }

            // In any trigger mode other than Exposure the pause flag is not consulted.
            if (TriggerMode == ExperimentTriggerMode.Exposure)
            {
                if (SetupIsInRingBufferPauseMode == true)
                {
                    // call own exector, since the shutter itself is used as a trigger
                    return base.CreateTasks(command, data);
                }

                // redirect to the parent
                return ParentExecuter.CreateTasks(command, data);
            }

            // Create the required command in the component itself.
            // Our validation sets parent trigger mode to the child!
            return base.CreateTasks(command, data);
        }
    }

    /// <summary>
    /// Validator for the shutter. It never rejects a setup and writes Exposure into the validation
    /// information it is handed by reference.
    /// </summary>
    [LowLevelProtocolValidator(typeof(MtbSutterLambdaDGShutter))]
    public class MtbSutterLambdaDGShutterLowLevelProtocolValidator : LowLevelProtocolCompoundValidator
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(MtbSutterLambdaDGShutterLowLevelProtocolValidator));

        public MtbSutterLambdaDGShutterLowLevelProtocolValidator(IHardwareComponent component)
            : base(component)
        {
        }

        public override bool Validate(ref ILowLevelProtocolComponentValidationInformation validationInformation)
        {
            log.DebugFormat(this + "Validate()");

            // sutter is always in ringbuffer
            validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.Exposure;

            return true;
        }
    }

    /// <summary>
    /// Executer for MtbSutterLambdaDGTransmissionChanger, with the same decision order as the
    /// shutter executer, step for step.
    /// </summary>
    [LowLevelProtocolExecuter(typeof(MtbSutterLambdaDGTransmissionChanger))]
    public class MtbSutterLambdaDGTransmissionChangerLowLevelProtocolExecuter : LowLevelProtocolCompoundExecuter
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(MtbSutterLambdaDGTransmissionChangerLowLevelProtocolExecuter));

        public MtbSutterLambdaDGTransmissionChangerLowLevelProtocolExecuter(IHardwareComponent component)
            : base(component)
        {
        }

        /// <summary>
        /// Returns null without a state or parent. Otherwise, Exposure mode forwards to
        /// ParentExecuter unless paused, and every other case falls to base.CreateTasks.
        /// </summary>
        public override LowLevelProtocolTaskList CreateTasks(HighLevelProtocolCommandBase command, params object[] data)
        {
            if (command.ExperimentState == null)
            {
                return null;
            }

            if (ParentExecuter == null)
            {
                return null; // we can not execute commands if the parent executer is a null executer.
            }

            // Same as the shutter: pause/resume of the ring buffer mode only switches the pause flag
            if (command is HighLevelProtocolPauseRingbufferMode || command is HighLevelProtocolResumeRingbufferMode)
            {
                // Pause sets the flag to true and resume sets it to false; neither produces tasks.
                SetupIsInRingBufferPauseMode = (command as HighLevelProtocolPauseRingbufferMode) != null;
                return null; // we dont do anything
            }

            if (TriggerMode == ExperimentTriggerMode.Exposure)
            {
                if (SetupIsInRingBufferPauseMode == true)
                {
                    // call own exector, since the shutter itself is used as a trigger
                    return base.CreateTasks(command, data);
                }

                // redirect to the parent
                return ParentExecuter.CreateTasks(command, data);
            }

            // Create the required command in the component itself.
            // Our validation sets parent trigger mode to the child!
            return base.CreateTasks(command, data);
        }
    }

    /// <summary>
    /// Validator for the transmission changer. Like the shutter validator, it accepts every setup
    /// and always reports Exposure.
    /// </summary>
    [LowLevelProtocolValidator(typeof(MtbSutterLambdaDGTransmissionChanger))]
    public class MtbSutterLambdaDGTransmissionChangerLowLevelProtocolValidator : LowLevelProtocolCompoundValidator
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(MtbSutterLambdaDGTransmissionChangerLowLevelProtocolValidator));

        public MtbSutterLambdaDGTransmissionChangerLowLevelProtocolValidator(IHardwareComponent component)
            : base(component)
        {
        }

        public override bool Validate(ref ILowLevelProtocolComponentValidationInformation validationInformation)
        {
            log.DebugFormat(this + "Validate()");

            //// Important: We don't have foreign trigger configruation (TIP!) so we need ourself as exposure but DGTransmissionChanger
            //// is not a camera and not able to control an ringbuffer like the camera is. 
            validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.Exposure;

            return true;
        }
    }
}
