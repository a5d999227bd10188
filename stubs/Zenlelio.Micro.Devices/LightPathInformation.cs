// Stand-in for the device host's light path link of one device: the device before it and the devices after it on one path.
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Devices
{
    public class LightPathInformation
    {
        public LightPathInformation(LightPathType type)
        {
            LightPathType = type;
            Successors = new ObservableCollection<LightPathDevice>();
        }

        public LightPathType LightPathType { get; private set; }

        public LightPathDevice Predecessor { get; internal set; }

        public ObservableCollection<LightPathDevice> Successors { get; private set; }
    }
}
