// Stand-in for the device host's ApoTome phase servo: keeps the phase position it is sent to.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ApoTomePhase : Servo
    {
        public ApoTomePhase()
        {
        }

        public ApoTomePhase(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
