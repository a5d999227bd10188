// Stand-in for the render modes of the absent 3D volume renderer: families in bits 4-7, the submode in the low four bits, clipping flags above.
using System;

namespace CyriTix.ViewModels
{
    [Flags]
    public enum Render3dMode
    {
        None = 0,
        Submode = 0x0F,

        MaximumIntensity = 0x10,
        MaximumIntensityGPU = MaximumIntensity | 1,

        Transparency = 0x20,
        TransparencyTexture = Transparency | 1,

        Surface = 0x30,
        SurfaceReduced = Surface | 1,
        SurfacePrecise = Surface | 2,
        SurfaceVoxel = Surface | 3,

        Shadow = 0x40,
        ShadowAnyView = Shadow | 1,
        ShadowFront = Shadow | 2,
        ShadowBack = Shadow | 3,

        Mixed = 0x50,
        MixedDefault = Mixed | 1,

        ClippingFlags = 0xF00
    }
}
