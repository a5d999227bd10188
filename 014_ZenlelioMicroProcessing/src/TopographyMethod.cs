/*
 * How a height is found along z.
 */
namespace Zenlelio.Micro.Processing
{
    public enum TopographyMethod
    {
        Maximum,
        Centroid,
    }
}
