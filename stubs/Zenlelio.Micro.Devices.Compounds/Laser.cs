// Stand-in for the device host's laser (a compound device on the light path): carries its configuration.
namespace Zenlelio.Micro.Devices.Compounds
{
    public class Laser : LightPathDevice
    {
        public Laser()
        {
        }

        public Laser(ComponentId componentId)
            : base(componentId)
        {
        }

        public new LaserConfiguration Configuration
        {
            get { return base.Configuration as LaserConfiguration; }
            set { base.Configuration = value; }
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new LaserConfiguration();
        }
    }
}
