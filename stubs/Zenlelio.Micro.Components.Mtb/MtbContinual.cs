// Stand-in for the service's MTB continual component: a device of the microscope stand-in with one continuous "Position" (a servo such as an aperture stop or a zoom, or a lamp's intensity).
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Components.Mtb
{
    public class MtbContinual : MtbComponent
    {
        public MtbContinual(string componentId, Device device, SubHardwareManager manager)
            : base(componentId, device, manager)
        {
        }

        /// <summary>
        /// The names, position range and position unit of the device.
        /// </summary>
        public new MtbContinualConfiguration Configuration
        {
            get { return new MtbContinualConfiguration(Device.Configuration); }
        }

        /// <summary>
        /// The position that the group sets for this component; success is false when it sets none.
        /// </summary>
        public double GetPositionByParameter(ParameterCollectionGroup group, out bool success)
        {
            Parameter parameter = FindPositionParameter(group);
            success = parameter != null;
            return success ? parameter.ToDoubleValue(PositionParameter.ToDoubleValue(0.0)) : PositionParameter.ToDoubleValue(0.0);
        }

        /// <summary>
        /// The component's "Position" parameter, holding the device's actual position.
        /// </summary>
        public Parameter PositionParameter
        {
            get
            {
                UpdateParameters(ParameterStatus.Valid);
                return GetParameter("Position") ?? AddParameter("Position");
            }
        }
    }
}
