// Stand-in for the device host's microscope manager of the stand (light manager and contrast manager modes): keeps the values it is sent to.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class MicroscopeManager : LightPathDevice
    {
        public MicroscopeManager()
        {
        }

        public MicroscopeManager(ComponentId componentId)
            : base(componentId)
        {
        }

        public new MicroscopeManagerConfiguration Configuration
        {
            get { return base.Configuration as MicroscopeManagerConfiguration; }
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new MicroscopeManagerConfiguration();
        }
    }
}
