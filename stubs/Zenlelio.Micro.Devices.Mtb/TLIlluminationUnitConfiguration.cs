// Stand-in for the device host's transmitted light illumination unit configuration: its contrast changer, best-mode changer and lamp.
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Devices.Mtb
{
    public class TLIlluminationUnitConfiguration : DeviceConfiguration
    {
        public TLIlluminationUnitConfiguration()
        {
            ContrastChanger = new ChangerConfiguration();
            ModeChanger = new DeviceConfiguration();
            Lamp = new LampConfiguration();
            IntensityUnit = "Volt";
            MinLampIntensity = 0.0;
            MaxLampIntensity = 12.0;
        }

        public ChangerConfiguration ContrastChanger { get; set; }

        /// <summary>
        /// The elements of the contrast changer.
        /// </summary>
        public ObservableCollection<ChangerElementConfiguration> ChangerElementsContrastChanger
        {
            get { return ContrastChanger.ChangerElements; }
        }

        public DeviceConfiguration ModeChanger { get; set; }

        public bool IsModeChangerAvailable
        {
            get { return ModeChanger != null && ModeChanger.IsAvailable; }
        }

        public LampConfiguration Lamp { get; set; }

        public string IntensityUnit { get; set; }

        public double MinLampIntensity { get; set; }

        public double MaxLampIntensity { get; set; }
    }
}
