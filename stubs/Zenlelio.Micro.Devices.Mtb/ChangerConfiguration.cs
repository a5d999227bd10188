// Stand-in for the device host's configuration of a changer: the elements it carries and the range of its positions.
using System.Collections.ObjectModel;
using System.Linq;

namespace Zenlelio.Micro.Devices.Mtb
{
    public class ChangerConfiguration : DeviceConfiguration
    {
        public ChangerConfiguration()
        {
            ChangerElements = new ObservableCollection<ChangerElementConfiguration>();
        }

        public ObservableCollection<ChangerElementConfiguration> ChangerElements { get; private set; }

        /// <summary>
        /// Lowest position of the changer: that of its first element, 1 when it carries none.
        /// </summary>
        public int MinPosition
        {
            get { return ChangerElements.Count > 0 ? ChangerElements.Min(e => e.Position) : 1; }
        }

        /// <summary>
        /// Highest position of the changer: that of its last element, 1 when it carries none.
        /// </summary>
        public int MaxPosition
        {
            get { return ChangerElements.Count > 0 ? ChangerElements.Max(e => e.Position) : 1; }
        }
    }
}
