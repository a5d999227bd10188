// Stand-in for the device host's description of a filter on a filter changer.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class FilterConfiguration : SpectralInfluencerConfiguration
    {
        /// <summary>
        /// Share of the light the filter passes (1: all, as an empty position).
        /// </summary>
        public double Transmission { get; set; } = 1.0;

        /// <summary>
        /// Name shown in the changer's header: the element's name.
        /// </summary>
        public string DisplayName
        {
            get { return Name; }
        }
    }
}
