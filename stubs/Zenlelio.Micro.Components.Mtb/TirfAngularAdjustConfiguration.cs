// Stand-in for the configuration of the service's MTB TIRF angle adjuster: its names and angle range in degrees.
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Components.Mtb
{
    public class TirfAngularAdjustConfiguration
    {
        public TirfAngularAdjustConfiguration(DeviceConfiguration configuration, double minPosition, double maxPosition)
        {
            if (configuration != null)
            {
                Name = configuration.Name;
            }

            MinPosition = minPosition;
            MaxPosition = maxPosition;
        }

        public string Name { get; private set; }

        public double MinPosition { get; private set; }

        public double MaxPosition { get; private set; }
    }
}
