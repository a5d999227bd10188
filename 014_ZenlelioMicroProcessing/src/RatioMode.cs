/*
 * The ratio imaging modes.
 */
namespace Zenlelio.Micro.Processing
{
    public enum RatioMode
    {
        SingleWavelength,
        DualWavelength,
        Ratio,
        Ratio2,
    }
}
