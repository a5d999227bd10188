/*
 * Represents a step that applies parameters to one component and differs from its base only in its
 * name, RunAutofocus, and its text form. Because list compression merges neighbours only when
 * their exact type is HighLevelProtocolApplyParameters, two RunAutofocus steps next to each other
 * are never merged.
 */
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    public class HighLevelProtocolRunAutofocus : HighLevelProtocolApplyParameters
    {
        public const string Name = "RunAutofocus";


        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="context"></param>
        /// <param name="component"></param>
        /// <param name="parameters"></param>
        public HighLevelProtocolRunAutofocus(ExperimentContext context, IHardwareComponent component, ParameterCollection parameters)
            : base(context, component, parameters)
        {
        }


        public override string GetName()
        {
            return Name;
        }

        public override string ToString()
        {
            return "HighLevelProtocolRunAutofocus [" + Component.ComponentId + "]";
        }
    }
}
