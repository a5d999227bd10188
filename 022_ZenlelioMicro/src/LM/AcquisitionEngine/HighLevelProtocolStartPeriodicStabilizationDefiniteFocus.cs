/*
 * Represents a command step for one component, named StartPeriodicStabilizationDefiniteFocus. The
 * class has no access modifier, so unlike the matching stop step it is internal to its assembly.
 */
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    class HighLevelProtocolStartPeriodicStabilizationDefiniteFocus : HighLevelProtocolCommandBase
    {
        public const string Name = "StartPeriodicStabilizationDefiniteFocus";


        public HighLevelProtocolStartPeriodicStabilizationDefiniteFocus(ExperimentContext context, IHardwareComponent component)
            : base(context, component) { }


        public override string GetName()
        {
            return Name;
        }

        public override string ToString()
        {
            return "HighLevelProtocolStartPeriodicStabilizationDefiniteFocus [" + Component.ComponentId + "]";
        }
    }
}
