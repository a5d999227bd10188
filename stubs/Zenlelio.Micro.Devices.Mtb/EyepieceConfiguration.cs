// Stand-in for the device host's eyepiece configuration: the eyepiece's magnification.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class EyepieceConfiguration : DeviceConfiguration
    {
        public EyepieceConfiguration()
        {
            Magnification = 10.0;
        }

        public double Magnification { get; set; }

        /// <summary> Depth of field seen through the eyepiece (stereo and macro stands); 0 when not configured. </summary>
        public double DepthOfField { get; set; }
    }
}
