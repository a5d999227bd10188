// The calibration function whose result the dual camera calibration wizard saves; None until a result is there.
namespace Zenlelio.Micro.Acquisition.Wizards
{
    public enum DualCameraCalibrationFunction
    {
        None,
        Rigid,
        RegionRigid,
        Elastic
    }
}
