/*
 * Builds tasks for a single LED channel that is driven as part of a parent executer. Pause and
 * resume commands only switch this executer's ring-buffer pause flag. In fast acquisition,
 * commands go to the parent unless that flag is set; when it is set, the compound base class
 * builds the tasks, as it does in every other trigger mode.
 */
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    [LowLevelProtocolExecuter(typeof(MtbLED))]
    public class MtbLEDLowLevelProtocolCompoundExecuter : LowLevelProtocolCompoundExecuter
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(MtbLEDLowLevelProtocolCompoundExecuter));

        public MtbLEDLowLevelProtocolCompoundExecuter(IHardwareComponent component) 
            : base(component)
        {
        }
        
        public override Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol.LowLevelProtocolTaskList CreateTasks( HighLevelProtocolCommandBase command, params object[] data )
        {
            if (command.ExperimentState == null)
            {
                // Return no task if no ExperimentState exists eg in case of
                // getting a HighLevelProtocolInteractionMarker
                return null;
            }
            if ( this.ParentExecuter == null )
            {
                return null;
            }

            // A pause command sets the flag and a resume clears it, and neither produces tasks.
            // These checks run after the experiment-state and parent checks, so a pause or resume
            // command lacking either returns null and leaves the flag unchanged.
            if ( command is HighLevelProtocolPauseRingbufferMode || command is HighLevelProtocolResumeRingbufferMode )
            {
                this.SetupIsInRingBufferPauseMode = command is HighLevelProtocolPauseRingbufferMode;
                return null;
            }

            if ( this.TriggerMode == ExperimentTriggerMode.FastAcquisition )
            {
                if ( this.SetupIsInRingBufferPauseMode == true )
                {
                    return base.CreateTasks( command, data );
                }

                // We only need the parameters
                // We don't need any actions as the parent executer takes care of this problem
                return this.ParentExecuter.CreateTasks( command, data );
            }

            return base.CreateTasks( command, data );
        }
    }
}
