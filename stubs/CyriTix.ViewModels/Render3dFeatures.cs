// Stand-in for the feature flags of the absent 3D volume renderer: what a render mode supports; the groups combine single features.
using System;

namespace CyriTix.ViewModels
{
    [Flags]
    public enum Render3dFeatures
    {
        None = 0,
        Rotation = 1 << 0,
        Zoom = 1 << 1,
        Time = 1 << 2,
        Clipping = 1 << 3,
        BackgroundColor = 1 << 4,
        BackgroundDistance = 1 << 5,
        BackgroundSwitch = 1 << 6,
        LightSourceAngle = 1 << 7,
        LightSourceDistance = 1 << 8,
        LightSourceBrightness = 1 << 9,
        SurfaceLighting = 1 << 10,
        SurfaceRoughness = 1 << 11,
        IsoSurfaces = 1 << 12,
        PerspectiveProjection = 1 << 13,
        ScalingZ = 1 << 14,
        Stereo = 1 << 15,
        Measurement = 1 << 16,
        ChannelSplitting = 1 << 17,
        Flight = 1 << 18,
        RendererConfiguration = 1 << 19,
        DepthCoding = 1 << 20,
        Transparency = 1 << 21,
        TransparencyRampAndMaximum = 1 << 22,
        Shadow = 1 << 23,
        VariablePrecision = 1 << 24,
        AnnotatedAxes = 1 << 25,
        Axes = 1 << 26,
        Series = 1 << 27,

        View = Rotation | Zoom,
        Background = BackgroundColor | BackgroundDistance | BackgroundSwitch,
        Lighting = LightSourceAngle | LightSourceDistance | LightSourceBrightness | SurfaceLighting,
        Surface = IsoSurfaces | SurfaceLighting,
        Projection = PerspectiveProjection | ScalingZ | Stereo,
        TransparencyClipping = Transparency | Clipping,
        All = (1 << 28) - 1
    }
}
