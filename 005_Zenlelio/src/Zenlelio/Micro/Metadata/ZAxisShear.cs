/*
 * Z-axis shear kinds; None is zero and therefore the default.
 */
namespace Zenlelio.Micro.Metadata
{
    public enum ZAxisShear
    {
        None = 0,
        Skew60,
        Shift60,
        BoundsShift60,
    }
}
