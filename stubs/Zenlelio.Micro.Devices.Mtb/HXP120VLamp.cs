// Stand-in for the device host's HXP120VLamp lamp: a Lamp at its own place in the microscope (new ComponentId("MTBHXP120VLamp")).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class HXP120VLamp : Lamp
    {
        public HXP120VLamp()
            : base(new ComponentId("MTBHXP120VLamp"))
        {
        }

        public HXP120VLamp(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
