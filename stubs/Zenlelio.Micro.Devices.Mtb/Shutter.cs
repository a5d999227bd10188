// Stand-in for the device host's shutter: a changer with an open and a closed position that keeps the state it is sent to.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class Shutter : Changer
    {
        public Shutter()
        {
        }

        public Shutter(ComponentId componentId)
            : base(componentId)
        {
        }

        /// <summary>
        /// Target state; reached on Apply.
        /// </summary>
        public bool IsClosed
        {
            get { return GetParameterValue(TargetParameters, "IsClosed", ActualIsClosed); }
            set { SetParameterValue(TargetParameters, "IsClosed", value); }
        }

        public bool ActualIsClosed
        {
            get { return GetParameterValue(ActualParameters, "IsClosed", true); }
        }
    }
}
