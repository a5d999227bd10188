// Stand-in for the device host's eyepiece: reports the magnification seen through it.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class Eyepiece : LightPathDevice
    {
        public Eyepiece()
        {
        }

        public Eyepiece(ComponentId componentId)
            : base(componentId)
        {
        }

        public new EyepieceConfiguration Configuration
        {
            get { return base.Configuration as EyepieceConfiguration; }
            set { base.Configuration = value; }
        }

        /// <summary>
        /// The eyepiece's own magnification: the stand-in has no optics before it.
        /// </summary>
        public double TheoreticalTotalMagnification
        {
            get { return Configuration != null ? Configuration.Magnification : 1.0; }
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new EyepieceConfiguration();
        }
    }
}
