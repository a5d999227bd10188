// Stand-in for the device host's multi-line laser (a compound device on the light path): carries its configuration.
namespace Zenlelio.Micro.Devices.Compounds
{
    public class MultiLaser : LightPathDevice
    {
        public MultiLaser()
        {
        }

        public MultiLaser(ComponentId componentId)
            : base(componentId)
        {
        }

        public new MultiLaserConfiguration Configuration
        {
            get { return base.Configuration as MultiLaserConfiguration; }
            set { base.Configuration = value; }
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new MultiLaserConfiguration();
        }
    }
}
