/*
 * Task builder for the LED control shutter that adds nothing to the compound base class:
 * CreateTasks passes command and data straight through. It carries no LowLevelProtocolExecuter
 * attribute, unlike the other executers here.
 */
using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    public class MtbLEDControlShutterLowLevelProtocolCompoundExecuter : LowLevelProtocolCompoundExecuter
    {
        public MtbLEDControlShutterLowLevelProtocolCompoundExecuter( IHardwareComponent component )
            : base( component )
        {
        }

        public override Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol.LowLevelProtocolTaskList CreateTasks( HighLevelProtocolCommandBase command, params object[] data )
        {
            return base.CreateTasks( command, data );
        }
    }
}
