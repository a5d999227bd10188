/*
 * The common face of the Haar-wavelet gradient primitives (magnitude and power): the input and
 * output images that they read and write.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using CyriTix.Primitives;

    public interface IHaarGradientMagnitude2d
    {
        Image2d Input { get; set; }

        Image2d Output { get; set; }
    }
}
