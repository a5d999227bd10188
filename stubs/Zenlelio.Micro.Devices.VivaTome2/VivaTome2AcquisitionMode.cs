// Stand-in for the device host's VivaTome 2 acquisition modes.
namespace Zenlelio.Micro.Devices.VivaTome2
{
    public enum VivaTome2AcquisitionMode
    {
        StandardTransmitted,
        SuperficialConventional,
        DeepTissueOpticalSectioning,
        DualCamera
    }
}
