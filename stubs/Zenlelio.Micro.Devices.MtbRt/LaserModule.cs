// Stand-in for the device host's real-time laser module (its lasers and ports): keeps the values it is sent to.
namespace Zenlelio.Micro.Devices.MtbRt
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

        public new RTLaserModuleConfiguration Configuration
        {
            get { return base.Configuration as RTLaserModuleConfiguration; }
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new RTLaserModuleConfiguration();
        }
    }
}
