// Stand-in for the device host's Yokogawa CSU spinning disk confocal unit: keeps the values it is sent to.
namespace Zenlelio.Micro.Devices.Yokogawa
{
    public class YokogawaCSU : LightPathDevice
    {
        public YokogawaCSU()
        {
        }

        public YokogawaCSU(ComponentId componentId)
            : base(componentId)
        {
        }

        public new YokogawaCSUConfiguration Configuration
        {
            get { return base.Configuration as YokogawaCSUConfiguration; }
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new YokogawaCSUConfiguration();
        }
    }
}
