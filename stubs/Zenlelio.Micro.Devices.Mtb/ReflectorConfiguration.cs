// Stand-in for the device host's description of a reflector module on the reflector turret.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ReflectorConfiguration : SpectralInfluencerConfiguration
    {
    }
}
