// Stand-in for the device host's configuration of the microscope manager of the stand: the contrast methods, contrast manager modes and light manager modes the stand supports.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class MicroscopeManagerConfiguration : DeviceConfiguration
    {
        public MicroscopeManagerConfiguration()
        {
            ContrastManagerContrastMethods = ContrastManagerContrastMethods.TransmittedLightBrightfield | ContrastManagerContrastMethods.ReflectedLightFluorescence;
            ContrastManagerModes = ContrastManagerModes.Off | ContrastManagerModes.OnDemand | ContrastManagerModes.ContrastRetaining;
            LightManagerModes = LightManagerModes.Off | LightManagerModes.Objective;
        }

        public ContrastManagerContrastMethods ContrastManagerContrastMethods { get; set; }

        public ContrastManagerModes ContrastManagerModes { get; set; }

        public LightManagerModes LightManagerModes { get; set; }

        /// <summary>
        /// Whether the stand can protect the eyes from dazzling light (none on the simulated stand unless configured).
        /// </summary>
        public bool IsDazzleProtectionAvailable { get; set; }
    }
}
