/*
 * The shapes fitted to a surface.
 */
namespace Zenlelio.Micro.Processing
{
    public enum FittingShape
    {
        Plane,
        Sphere,
        Cylinder,
    }
}
