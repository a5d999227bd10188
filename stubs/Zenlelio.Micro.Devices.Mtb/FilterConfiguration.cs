// Stand-in for the device host's description of a filter on a filter changer.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class FilterConfiguration : SpectralInfluencerConfiguration
    {
        /// <summary>
        /// Name shown in the changer's header: the element's name.
        /// </summary>
        public string DisplayName
        {
            get { return Name; }
        }
    }
}
