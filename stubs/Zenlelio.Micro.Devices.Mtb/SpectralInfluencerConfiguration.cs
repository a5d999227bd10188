// Stand-in for the device host's description of a changer element that changes the light's spectrum (filter, reflector, beam splitter).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class SpectralInfluencerConfiguration : ChangerElementConfiguration
    {
    }
}
