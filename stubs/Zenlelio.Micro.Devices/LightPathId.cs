// Stand-in for the device host's names of the microscope's light paths, as they key the beam paths of the microscope configuration.
namespace Zenlelio.Micro.Devices
{
    public static class LightPathId
    {
        public const string TransmittedLightPath = "TransmittedLightPath";

        public const string ReflectedLightPath = "ReflectedLightPath";

        public const string ObservationPath = "ObservationPath";

        public const string ObliqueLightPath = "ObliqueLightPath";
    }
}
