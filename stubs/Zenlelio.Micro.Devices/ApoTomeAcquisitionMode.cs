// Stand-in for the device host's ApoTome acquisition modes (raw phase images, grid, optical sectioning, conventional fluorescence).
namespace Zenlelio.Micro.Devices
{
    public enum ApoTomeAcquisitionMode
    {
        Raw,
        Grid,
        OpticalSectioning,
        ConventionalFluorescence,
        AcquisitionModeDefault,
    }
}
