// Stand-in for the device host's condenser configuration: its contrast changer, aperture stop (range and unit) and front lens changer.
using System.Collections.ObjectModel;
using Zenlelio.Micro.Devices.Mtb;

namespace Zenlelio.Micro.Devices.Compounds
{
    public class CondenserConfiguration : DeviceConfiguration
    {
        public CondenserConfiguration()
        {
            ContrastChanger = new ChangerConfiguration();
            ApertureStop = new DeviceConfiguration();
            FrontLensChanger = new ChangerConfiguration();
            PositionUnitApertureStop = "NA";
            MinPositionApertureStop = 0.0;
            MaxPositionApertureStop = 0.9;
        }

        public ChangerConfiguration ContrastChanger { get; set; }

        public ObservableCollection<ChangerElementConfiguration> ChangerElementsContrastChanger
        {
            get { return ContrastChanger.ChangerElements; }
        }

        public DeviceConfiguration ApertureStop { get; set; }

        /// <summary>
        /// Unit of the aperture stop: "NA" (numerical aperture) or "%".
        /// </summary>
        public string PositionUnitApertureStop { get; set; }

        public double MinPositionApertureStop { get; set; }

        public double MaxPositionApertureStop { get; set; }

        /// <summary>
        /// Largest difference between the aperture stop sent and the one reached that still counts as reached.
        /// </summary>
        public double MaxDeviationApertureStop { get; set; } = 0.01;

        public ChangerConfiguration FrontLensChanger { get; set; }

        public bool IsFrontLensChangerAvailable
        {
            get { return FrontLensChanger != null && FrontLensChanger.IsAvailable; }
        }
    }
}
