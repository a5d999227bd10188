/*
 * What becomes of z stacks.
 */
namespace Zenlelio.Micro.Processing
{
    public enum ZHandling
    {
        Expand,
        CollapseCenterPlane,
        CollapseEDF,
        CollapseEdf,
        Interpolate,
    }
}
