// Stand-in for the device host's zoom optics on the light path: keeps the zoom position it is sent to.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class Zoom : LightPathDevice
    {
        public Zoom()
        {
        }

        public Zoom(ComponentId componentId)
            : base(componentId)
        {
        }

        /// <summary> Target zoom position; reached on Apply. </summary>
        public double Position
        {
            get { return GetParameterValue(TargetParameters, "Position", ActualPosition); }
            set { SetParameterValue(TargetParameters, "Position", value); }
        }

        public double ActualPosition
        {
            get { return GetParameterValue(ActualParameters, "Position", 0.0); }
        }
    }
}
