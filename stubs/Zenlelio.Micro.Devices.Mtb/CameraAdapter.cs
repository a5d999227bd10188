// Stand-in for the device host's camera adapter on the light path: its magnification, and the total magnification on the camera from the objective and optovar in front of it on the observation path.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class CameraAdapter : LightPathDevice
    {
        public CameraAdapter()
        {
        }

        public CameraAdapter(ComponentId componentId)
            : base(componentId)
        {
        }

        public new CameraAdapterConfiguration Configuration
        {
            get { return base.Configuration as CameraAdapterConfiguration; }
        }

        /// <summary>
        /// Adapter magnification times that of each objective and optovar at its actual position
        /// before the adapter on the observation path.
        /// </summary>
        public double TotalMagnification
        {
            get
            {
                double magnification = Configuration != null ? Configuration.Magnification : 1.0;
                for (LightPathDevice device = ObservationPath.Predecessor; device != null; device = device.ObservationPath.Predecessor)
                {
                    Changer changer = device as Changer;
                    ChangerElementConfiguration element = changer != null ? changer.CurrentChangerItem : null;
                    if (element is ObjectiveConfiguration objective && objective.Magnification > 0)
                    {
                        magnification *= objective.Magnification;
                    }
                    else if (element is OptovarConfiguration optovar && optovar.Magnification > 0)
                    {
                        magnification *= optovar.Magnification;
                    }
                }

                return magnification;
            }
        }

        /// <summary>
        /// The nominal magnification; the stand-in's optics are as specified.
        /// </summary>
        public double TheoreticalTotalMagnification
        {
            get { return TotalMagnification; }
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new CameraAdapterConfiguration();
        }
    }
}
