// Stand-in for the device host's LED light source (several LED modules on the reflected light path).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class Colibri : LightPathDevice
    {
        public Colibri()
        {
        }

        public Colibri(ComponentId componentId)
            : base(componentId)
        {
        }

        public new ColibriConfiguration Configuration
        {
            get { return base.Configuration as ColibriConfiguration; }
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new ColibriConfiguration();
        }
    }
}
