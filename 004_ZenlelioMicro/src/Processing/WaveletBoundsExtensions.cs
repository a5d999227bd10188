/*
 * The bounds that a wavelet's reconstruction along the third dimension (Z) gives for coefficient
 * bounds, as the 3D reconstruction primitive computes them (TopoMap sizes its target with it).
 */
using CyriTix;

namespace Zenlelio.Micro.Processing
{
    public static class WaveletBoundsExtensions
    {
        public static SubsetBounds GetBounds(this Wavelet wavelet, SubsetBounds bounds, ref int levels, ProcessingDimensions dimension, bool stationary)
        {
            return WaveletHelper.GetBounds3d(bounds, wavelet, ref levels, dimension, stationary, true, ImageDimension.Z);
        }
    }
}
