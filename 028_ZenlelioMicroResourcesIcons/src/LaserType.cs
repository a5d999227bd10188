// The kinds of light source that the laser light-path icon (PathOfLightLaser) shows; named after the device view models that set them.
namespace Zenlelio.Micro.Resources.Icons
{
    public enum LaserType
    {
        Laser,
        LaserDiode,
        Line488,
        MultiLaser,
        RT,
        Dirac
    }
}
