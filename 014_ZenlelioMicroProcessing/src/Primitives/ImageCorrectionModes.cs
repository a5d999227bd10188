/*
 * The corrections that the image correction function applies to a stack before deconvolution:
 * background subtraction, intensity flicker and intensity decay; they combine.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    [System.Flags]
    public enum ImageCorrectionModes
    {
        None = 0,
        Background = 1,
        Flicker = 2,
        Decay = 4,
    }
}
