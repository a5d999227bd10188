// Stand-in for the device host's VivaTome image processing modes (raw images, pass-through, optical sectioning variants).
namespace Zenlelio.Micro.Devices.Mtb
{
    public enum VivaTomeImageProcessingMode
    {
        Raw,
        PassThroughProcessing,
        Fluorescence,
        ApotomeFullVsRaw,
        ApotomeFullVsPhase,
        ConfocalSolid,
        Level4
    }
}
