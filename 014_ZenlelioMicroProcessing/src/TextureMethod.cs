/*
 * How a texture is mapped onto a height map.
 */
namespace Zenlelio.Micro.Processing
{
    public enum TextureMethod
    {
        MaximumProjection,
        InterpolatedMapping,
    }
}
