// Stand-in for the device host's description of a filter on a filter changer.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class FilterConfiguration : SpectralInfluencerConfiguration
    {
    }
}
