// Stand-in for the device host's sterilization LED switch of the live cell scanner: a changer with two states, off (1) and on (2); it keeps the state it is sent to.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class SterilizationOnOffChanger : Changer
    {
        public SterilizationOnOffChanger()
            : this(new ComponentId("MTBSterilizationOnOffChanger"))
        {
        }

        public SterilizationOnOffChanger(ComponentId componentId)
            : base(componentId)
        {
            Configuration.ChangerElements.Add(new ChangerElementConfiguration(1, "Off", "Off"));
            Configuration.ChangerElements.Add(new ChangerElementConfiguration(2, "On", "On"));
        }
    }
}
