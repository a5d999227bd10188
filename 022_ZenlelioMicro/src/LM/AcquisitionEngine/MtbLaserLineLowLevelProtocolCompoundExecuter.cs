/*
 * Builds hardware tasks for a laser line that is driven as part of a parent executer. In fast
 * acquisition the laser line produces no tasks of its own and lets the parent build them from the
 * command. In other trigger modes the compound base class builds them.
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
    [LowLevelProtocolExecuter(typeof(MtbLaserLine))]
    public class MtbLaserLineLowLevelProtocolCompoundExecuter : LowLevelProtocolCompoundExecuter
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(MtbLaserLineLowLevelProtocolCompoundExecuter));

        public MtbLaserLineLowLevelProtocolCompoundExecuter(IHardwareComponent component) 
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

            // Without a parent executer no tasks are built in any trigger mode, because the fast
            // path hands the command to the parent.
            if ( this.ParentExecuter == null )
            {
                return null;
            }

            if ( this.TriggerMode == ExperimentTriggerMode.FastAcquisition)
            {
                // We only need the parameters
                // We don't need any actions as the parent executer takes care of this problem
                return this.ParentExecuter.CreateTasks( command, data );
            }

            // Controlled acquisition and any other non-fast mode take this path.
            return base.CreateTasks( command, data );
        }
    }
}
