/*
 * What the DFT viewer shows.
 */
namespace CyriTix.View
{
    public enum DFTViewModes
    {
        Spectrum,
        Magnitude,
        Inverse,
    }
}
