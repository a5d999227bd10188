/*
 * Represents a command step for one hardware component, named ResumeRingbufferMode. It adds only
 * that name and a text form that shows the component id, and it has no save override of its own.
 */
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    public class HighLevelProtocolResumeRingbufferMode : HighLevelProtocolCommandBase
    {
        public const string Name = "ResumeRingbufferMode";

        public HighLevelProtocolResumeRingbufferMode(ExperimentContext context, IHardwareComponent component)
            : base(context, component) { }


        public override string GetName()
        {
            return Name;
        }


        public override string ToString()
        {
            return "HighLevelProtocolResumeRingbufferMode [" + Component.ComponentId + "]";
        }
    }
}
