// Stand-in for the device host's objective correction unit (motorized correction collars): a light path device whose sub-devices keep the values they are sent to.
namespace Zenlelio.Micro.Devices.Compounds
{
    public class ObjectiveCorrection : LightPathDevice
    {
        public ObjectiveCorrection()
        {
        }

        public ObjectiveCorrection(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
