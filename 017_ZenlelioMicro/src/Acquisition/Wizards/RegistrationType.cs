// The registration the dual camera function calibration step runs: rigid channel alignment, region-wise rigid
// (disparity map and warping) or elastic.
namespace Zenlelio.Micro.Acquisition.Wizards
{
    public enum RegistrationType
    {
        Rigid,
        RegionRigid,
        Elastic
    }
}
