/*
 * Represents a command step for one component, named StopPeriodicStabilizationDefiniteFocus. It
 * adds only that name and a text form showing the component id, and has no save override.
 */
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    public class HighLevelProtocolStopPeriodicStabilizationDefiniteFocus : HighLevelProtocolCommandBase
    {
        public const string Name = "StopPeriodicStabilizationDefiniteFocus";


        public HighLevelProtocolStopPeriodicStabilizationDefiniteFocus(ExperimentContext context, IHardwareComponent component)
            : base(context, component) { }


        public override string GetName()
        {
            return Name;
        }

        public override string ToString()
        {
            return "HighLevelProtocolStopPeriodicStabilizationDefiniteFocus [" + Component.ComponentId + "]";
        }
    }
}
