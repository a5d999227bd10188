// Stand-in for the device host's light manager modes of the stand (how the lamp intensity follows objective and contrast changes).
namespace Zenlelio.Micro.Devices.Mtb
{
    public enum LightManagerModes
    {
        Off,
        Classic,
        Objective,
        ObjectiveColorTemperature,
        SmartContrast,
        TransmittedLight,
        ReflectedLight,
        EpiDIC
    }
}
