// Stand-in for the device host's description of a beam splitter that splits by wavelength.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ColorBeamSplitterConfiguration : BeamSplitterConfiguration
    {
    }
}
