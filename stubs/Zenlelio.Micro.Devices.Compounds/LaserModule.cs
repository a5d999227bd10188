// Stand-in for the device host's laser module (lasers, AOTFs and beam combiners as one compound): keeps the values it is sent to.
namespace Zenlelio.Micro.Devices.Compounds
{
    public class LaserModule : LightPathDevice
    {
        public LaserModule()
        {
        }

        public LaserModule(ComponentId componentId)
            : base(componentId)
        {
        }

        public new LaserModuleConfiguration Configuration
        {
            get { return base.Configuration as LaserModuleConfiguration; }
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new LaserModuleConfiguration();
        }
    }
}
