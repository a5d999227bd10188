// Stand-in for the device host's ApoTome calibration modes: normal imaging, idle, the modes in which the calibration
// wizards drive the grid's phase and focus positions directly, and calibrated operation.
namespace Zenlelio.Micro.Devices
{
    public enum ApoTomeCalibrationMode
    {
        Normal,
        Idle,
        ApoTome_I,
        Phase,
        Full,
        Calibrated
    }
}
