// Stand-in for the device host's incubation configuration: one entry per module channel, null where the module is absent.
namespace Zenlelio.Micro.Devices.Compounds
{
    /// <summary>
    /// Holds one settable configuration per incubation module channel or changer, each null until
    /// assigned.
    /// </summary>
    public class IncubationConfiguration : DeviceConfiguration
    {
        public DeviceConfiguration AirHeaterModuleChannel { get; set; }

        public DeviceConfiguration CarbonDioxideModuleChannel { get; set; }

        public DeviceConfiguration OxygenModuleChannel { get; set; }

        public DeviceConfiguration TemperaturSwitchModuleChanger { get; set; }

        public DeviceConfiguration TemperatureSwitchModuleChannel1 { get; set; }

        public DeviceConfiguration TemperatureSwitchModuleChannel2 { get; set; }

        public DeviceConfiguration TemperatureModuleChannel1 { get; set; }

        public DeviceConfiguration TemperatureModuleChannel2 { get; set; }

        public DeviceConfiguration TemperatureModuleChannel3 { get; set; }

        public DeviceConfiguration TemperatureModuleChannel4 { get; set; }
    }
}
