// Stand-in for the device host's section of the TIRF slider's angle range: total internal reflection on the left or right side of the objective pupil, or epi-illumination between.
namespace Zenlelio.Micro.Devices.Mtb
{
    public enum AngleSection
    {
        TIRFAngleSectionLeft,
        TIRFAngleSectionEPI,
        TIRFAngleSectionRight
    }
}
