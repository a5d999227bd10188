// Stand-in for the device host's grid changer of the VivaTome: a changer; position 0 is between grids.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class VivaTomeGridChanger : Changer
    {
        public VivaTomeGridChanger()
        {
        }

        public VivaTomeGridChanger(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
