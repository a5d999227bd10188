// Stand-in for the device host's objective turret: a changer whose elements are objectives.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ObjectiveChanger : Changer
    {
        public ObjectiveChanger()
        {
        }

        public ObjectiveChanger(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
