/*
 * The direction in which a light-path element lies from its predecessor on the light path drawing.
 * LightPathControl places a node one grid step from its predecessor along the compass headings
 * and at the predecessor's place for None. The successor mappings name the same compass headings
 * in lower case (north == North…); undefined is the heading that a mapping gives when it finds no
 * place. The named headings of the spinning-disk and structured-illumination mappings (ports,
 * tubes, front/left, the predecessor's heading) are headings of their own.
 */
namespace Zenlelio.Micro.Devices.ViewModels
{
    /// <summary>
    /// Heading of a light path element relative to its predecessor.
    /// </summary>
    public enum LightPathHeading
    {
        North,
        East,
        South,
        West,
        NorthEast,
        SouthEast,
        SouthWest,
        NorthWest,
        Undefined,
        None,
        Bottom,
        BottomLeft,
        BottomRight,
        FrontHeading,
        LeftHeading,
        PredecessorHeading,
        BinocularTube,
        CamPort,
        UprightTrino_backward,
        Quattro_left,

    }
}
