// Stand-in for the device host's fluorescence LED of the stand: keeps the values it is sent to.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class FluorescenceLED : LightPathDevice
    {
        public FluorescenceLED()
        {
        }

        public FluorescenceLED(ComponentId componentId)
            : base(componentId)
        {
        }

        public new LEDConfiguration Configuration
        {
            get { return base.Configuration as LEDConfiguration; }
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new LEDConfiguration();
        }
    }
}
