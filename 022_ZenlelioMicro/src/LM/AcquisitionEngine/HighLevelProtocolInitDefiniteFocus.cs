/*
 * A command entry named "InitDefiniteFocus" for one hardware component. ToString shows the
 * component id; all other behaviour comes from the command base class.
 */
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    public class HighLevelProtocolInitDefiniteFocus : HighLevelProtocolCommandBase
    {
        public const string Name = "InitDefiniteFocus";

        public HighLevelProtocolInitDefiniteFocus(ExperimentContext context, IHardwareComponent component) 
            : base(context, component)
        {
        }

        public override string GetName()
        {
            return Name;
        }

        public override string ToString()
        {
            return ("HighLevelProtocolInitDefiniteFocus [" + Component.ComponentId + "]");
        }
    }
}
