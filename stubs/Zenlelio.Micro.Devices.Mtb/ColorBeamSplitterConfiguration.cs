// Stand-in for the device host's description of a beam splitter that splits by wavelength.
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Devices.Mtb
{
    public class ColorBeamSplitterConfiguration : BeamSplitterConfiguration
    {
        public ColorBeamSplitterConfiguration()
        {
            WavelengthAreas = new ObservableCollection<ReflectorWavelengthArea>();
        }

        /// <summary>
        /// Wavelength areas of the splitter: the bands it reflects and passes and its edge.
        /// </summary>
        public ObservableCollection<ReflectorWavelengthArea> WavelengthAreas { get; private set; }
    }
}
