// Stand-in for the device host's servo (aperture stop, DIC prism, correction collar...): keeps the position it is sent to, in the unit of its configuration.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class Servo : LightPathDevice
    {
        public Servo()
        {
        }

        public Servo(ComponentId componentId)
            : base(componentId)
        {
        }

        public new ServoConfiguration Configuration
        {
            get { return base.Configuration as ServoConfiguration; }
            set { base.Configuration = value; }
        }

        /// <summary>
        /// Target position; reached on Apply.
        /// </summary>
        public double Position
        {
            get { return GetParameterValue(TargetParameters, "Position", ActualPosition); }
            set { SetParameterValue(TargetParameters, "Position", value); }
        }

        public double ActualPosition
        {
            get { return GetParameterValue(ActualParameters, "Position", 0.0); }
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new ServoConfiguration();
        }
    }
}
