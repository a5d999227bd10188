// Stand-in for the device host's shutter: a changer with an open and a closed position that keeps the state it is sent to.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class Shutter : Changer
    {
        /// <summary>
        /// Raised after Apply when the shutter has reached a new state.
        /// </summary>
        public event System.EventHandler<System.EventArgs> ActualIsClosedSettled;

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

        public override void Apply()
        {
            bool isClosed = ActualIsClosed;
            base.Apply();
            if (isClosed != ActualIsClosed)
            {
                ActualIsClosedSettled?.Invoke(this, System.EventArgs.Empty);
            }
        }
    }
}
