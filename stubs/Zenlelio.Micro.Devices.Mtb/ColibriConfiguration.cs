// Stand-in for the device host's LED light source (Colibri) configuration: its four LED modules and the shutter of an external lamp.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ColibriConfiguration : DeviceConfiguration
    {
        public ColibriConfiguration()
        {
            LED1 = new LEDConfiguration();
            LED2 = new LEDConfiguration();
            LED3 = new LEDConfiguration();
            LED4 = new LEDConfiguration();
            Shutter = new DeviceConfiguration();
        }

        public LEDConfiguration LED1 { get; set; }

        public LEDConfiguration LED2 { get; set; }

        public LEDConfiguration LED3 { get; set; }

        public LEDConfiguration LED4 { get; set; }

        public DeviceConfiguration Shutter { get; set; }
    }
}
