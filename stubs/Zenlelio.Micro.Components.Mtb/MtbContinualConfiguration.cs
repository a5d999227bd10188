// Stand-in for the configuration of a continual (continuously positioned) MTB component of the service: its names and its position range and unit, taken from the servo or lamp device of the microscope stand-in.
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;

namespace Zenlelio.Micro.Components.Mtb
{
    public class MtbContinualConfiguration
    {
        public MtbContinualConfiguration(DeviceConfiguration configuration)
        {
            if (configuration == null)
            {
                return;
            }

            Name = configuration.Name;
            UniqueName = configuration.UniqueName;
            ServoConfiguration servo = configuration as ServoConfiguration;
            LampConfiguration lamp = configuration as LampConfiguration;
            if (servo != null)
            {
                MinPosition = servo.MinPosition;
                MaxPosition = servo.MaxPosition;
                PositionUnit = servo.PositionUnit;
            }
            else if (lamp != null)
            {
                MinPosition = lamp.MinPosition;
                MaxPosition = lamp.MaxPosition;
                PositionUnit = lamp.PositionUnit;
            }
        }

        public string Name { get; private set; }

        public string UniqueName { get; private set; }

        public double MinPosition { get; private set; }

        public double MaxPosition { get; private set; }

        public string PositionUnit { get; private set; }

        /// <summary>
        /// The smallest change of position worth telling (0: every change); set by the component.
        /// </summary>
        public double StepWidth { get; set; }
    }
}
