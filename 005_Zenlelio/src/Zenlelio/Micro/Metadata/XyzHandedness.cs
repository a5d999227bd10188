/*
 * Coordinate-system handedness as a sign, with zero meaning undefined and the default.
 */
namespace Zenlelio.Micro.Metadata
{
    public enum XyzHandedness
    {
        LeftHanded = -1,
        Undefined = 0,
        RightHanded = +1,
    }
}
