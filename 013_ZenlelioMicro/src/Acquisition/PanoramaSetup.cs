/*
 * The panorama dimension of an acquisition block: whether the block's images are placed as tiles of
 * a panorama (the panorama view lays them out; the experiment factory switches it off where the
 * panorama licence is missing or the experiment cannot acquire panoramas).
 */
using System;
using CyriTix;

namespace Zenlelio.Micro.Acquisition
{
    [Serializable]
    public class PanoramaSetup : DimensionSetup
    {
        public override ImageDimensionRange GetExpectedRange()
        {
            // The panorama tiles are placed by the view as they are acquired: no range is known in advance.
            return null;
        }
    }
}
