/*
 * Links a channel to an imported PSF. PSFProvider hands the extracted one-channel document with
 * its channel position 0, and null, -1 to go back to the theoretical PSF.
 */
using CyriTix;

namespace Zenlelio.Micro.Processing
{
    public partial class PSFChannelParameter
    {
        /// <summary>
        /// Links the channel to the PSF document (whose channel psfChannelIndex holds the PSF), or
        /// detaches it when psf is null.
        /// </summary>
        public void SetExternalPsf(ImageDocument psf, int psfChannelIndex)
        {
            this.ExternalPsfChannel = psf;
        }
    }
}
