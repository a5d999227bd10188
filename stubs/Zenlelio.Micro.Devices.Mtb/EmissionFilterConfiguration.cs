// Stand-in for the device host's description of an emission filter.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class EmissionFilterConfiguration : FilterConfiguration
    {
    }
}
