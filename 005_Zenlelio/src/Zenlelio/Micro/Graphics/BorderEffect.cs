/*
 * Border styles; None is zero, so a default value draws no effect.
 */
namespace Zenlelio.Micro.Graphics
{
    public enum BorderEffect
    {
        None = 0,
        Shadow1,
        Shadow2,
        Shadow3,
        Shadow4,
        EdgeRaised,
        EdgeSunken
    }
}
