/*
 * Represents a command step for one hardware component, named PauseRingbufferMode. It adds only
 * that name and a text form that shows the component id, and it has no save override of its own.
 */
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    public class HighLevelProtocolPauseRingbufferMode : HighLevelProtocolCommandBase
    {
        public const string Name = "PauseRingbufferMode";

        public HighLevelProtocolPauseRingbufferMode(ExperimentContext context, IHardwareComponent component)
            : base(context, component) { }


        public override string GetName()
        {
            return Name;
        }

        public override string ToString()
        {
            return "HighLevelProtocolPauseRingbufferMode [" + Component.ComponentId + "]";
        }
    }
}
