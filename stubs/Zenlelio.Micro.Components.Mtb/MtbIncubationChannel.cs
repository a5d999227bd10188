// Stand-in for the service's MTB incubation channel component: a controlled channel of the incubation device of the microscope stand-in, whose "Position" is the value it is set to, "CurrentPosition" the value measured and "IsEnabled" whether it regulates.
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Components.Mtb
{
    public class MtbIncubationChannel : MtbIncubationSensor
    {
        private readonly string currentParameterName;
        private readonly string enabledParameterName;

        public MtbIncubationChannel(string componentId, Device device, string targetParameterName, string currentParameterName, string enabledParameterName, double stepWidth, SubHardwareManager manager)
            : base(componentId, device, targetParameterName, stepWidth, manager)
        {
            this.currentParameterName = currentParameterName;
            this.enabledParameterName = enabledParameterName;
        }

        /// <summary>
        /// The measured value of the channel.
        /// </summary>
        public Parameter CurrentPositionParameter
        {
            get { return ReadDeviceParameter(currentParameterName, "CurrentPosition"); }
        }

        /// <summary>
        /// Whether the channel regulates.
        /// </summary>
        public Parameter IsEnabledParameter
        {
            get { return ReadDeviceParameter(enabledParameterName, "IsEnabled"); }
        }

        private Parameter ReadDeviceParameter(string deviceName, string name)
        {
            Parameter parameter = GetParameter(name) ?? AddParameter(name);
            Parameter actual = Device.FindParameter(Device.ComponentId, deviceName, true);
            if (actual != null && parameter.Value != actual.Value)
            {
                parameter.Value = actual.Value;
            }

            return parameter;
        }
    }
}
