// Stand-in for the device host's description of an excitation filter.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ExcitationFilterConfiguration : FilterConfiguration
    {
    }
}
