/*
 * Lets the excitation changer take part in triggered runs without building its own tasks. A pause
 * command sets the ring buffer pause flag and a resume command clears it. That flag then decides
 * whether later commands go to the parent executer or to the base implementation.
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
    /// This class does not handle the low-level protocol itself, but delegates task creation to the <see cref="ParentExecuter"/> 
    /// in low-level protocol mode while the ring buffer is not paused; otherwise it uses the base implementation.
    /// </summary>
    [LowLevelProtocolExecuter(typeof(MtbSutterLambdaDGExcitationChanger))]
    public class MtbSutterLambdaDGExcitationChangerLowLevelProtocolExecuter : LowLevelProtocolCompoundExecuter
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(MtbSutterLambdaDGExcitationChangerLowLevelProtocolExecuter));

        public MtbSutterLambdaDGExcitationChangerLowLevelProtocolExecuter(IHardwareComponent component) : base(component)
        {
        }

        /// <summary>
        /// A command without experiment state, or a missing parent executer, yields null before any
        /// routing happens.
        /// </summary>
        public override LowLevelProtocolTaskList CreateTasks(HighLevelProtocolCommandBase command, params object[] data)
        {
            if (command.ExperimentState == null)
            {
                return null;
            }

            if (this.ParentExecuter == null)
            {
                return null;
            }

            // Pause and resume commands only update the flag and produce no tasks themselves.
            if ((command is HighLevelProtocolPauseRingbufferMode) || (command is HighLevelProtocolResumeRingbufferMode))
            {
                this.SetupIsInRingBufferPauseMode = command is HighLevelProtocolPauseRingbufferMode;
                return null;
            }

            if (this.TriggerMode == ExperimentTriggerMode.LowLevelProtocol)
            {
                if (this.SetupIsInRingBufferPauseMode)
                {
                    return base.CreateTasks(command, data);
                }

                return this.ParentExecuter.CreateTasks(command, data);
            }
            else
            {
                return base.CreateTasks(command, data);
            }
        }
    }
}
