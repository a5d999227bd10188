// Stand-in for the device host's immersion unit configuration: the positions of its feed and removal pumps and the two fluid level sensors with their unit.
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Devices.Mtb
{
    public class ImmersionControllerConfiguration : DeviceConfiguration
    {
        public ImmersionControllerConfiguration()
        {
            ChangerElementsFeedPumpChanger = new ObservableCollection<OnOffSwitchStateConfiguration>();
            ChangerElementsRemovalPumpChanger = new ObservableCollection<OnOffSwitchStateConfiguration>();
            FreshFluidLevel = new ServoConfiguration();
            UsedFluidLevel = new ServoConfiguration();
        }

        public ObservableCollection<OnOffSwitchStateConfiguration> ChangerElementsFeedPumpChanger { get; private set; }

        public ObservableCollection<OnOffSwitchStateConfiguration> ChangerElementsRemovalPumpChanger { get; private set; }

        /// <summary>
        /// Level sensor of the fresh fluid tank (range and unit of its reading).
        /// </summary>
        public ServoConfiguration FreshFluidLevel { get; set; }

        /// <summary>
        /// Level sensor of the used fluid tank (range and unit of its reading).
        /// </summary>
        public ServoConfiguration UsedFluidLevel { get; set; }
    }
}
