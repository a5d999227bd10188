// Stand-in for the device host's element of an on/off switch changer (a pump of the immersion unit): its position and whether that position switches on.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class OnOffSwitchStateConfiguration : ChangerElementConfiguration
    {
        public OnOffSwitchStateConfiguration()
        {
        }

        public OnOffSwitchStateConfiguration(int position, string uniqueName, string name, bool onState)
            : base(position, uniqueName, name)
        {
            OnState = onState;
        }

        /// <summary>
        /// True for the position that switches the pump on.
        /// </summary>
        public bool OnState { get; set; }
    }
}
