// Stand-in for the service's MTB incubation sensor component: one value of the incubation device of the microscope stand-in (a temperature or gas concentration), read as this component's "Position".
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Components.Mtb
{
    public class MtbIncubationSensor : MtbContinual
    {
        private readonly string deviceParameterName;

        /// <param name="deviceParameterName">The device parameter that holds the sensor's value.</param>
        /// <param name="stepWidth">The smallest change of the value worth telling.</param>
        public MtbIncubationSensor(string componentId, Device device, string deviceParameterName, double stepWidth, SubHardwareManager manager)
            : base(componentId, device, manager)
        {
            this.deviceParameterName = deviceParameterName;
            StepWidth = stepWidth;
        }

        public double StepWidth { get; private set; }

        public new MtbContinualConfiguration Configuration
        {
            get
            {
                MtbContinualConfiguration configuration = base.Configuration;
                configuration.StepWidth = StepWidth;
                return configuration;
            }
        }

        protected override string GetDeviceParameterName(string name)
        {
            return name == "Position" ? deviceParameterName : null;
        }

        protected override string GetComponentParameterName(string deviceName)
        {
            return deviceName == deviceParameterName ? "Position" : null;
        }
    }
}
