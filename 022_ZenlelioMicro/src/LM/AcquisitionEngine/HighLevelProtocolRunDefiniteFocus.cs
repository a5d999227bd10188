/*
 * Represents a command step for one hardware component, named RunDefiniteFocus. It adds no
 * parameters and no save override; it provides only that name and a text form that shows the
 * component id.
 */
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    public class HighLevelProtocolRunDefiniteFocus : HighLevelProtocolCommandBase
    {
        public const string Name = "RunDefiniteFocus";


        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="context"></param>
        /// <param name="component"></param>
        public HighLevelProtocolRunDefiniteFocus(ExperimentContext context, IHardwareComponent component)
            : base(context, component)
        {
        }


        public override string GetName()
        {
            return Name;
        }

        public override string ToString()
        {
            return "HighLevelProtocolRunDefiniteFocus [" + Component.ComponentId + "]";
        }
    }
}
