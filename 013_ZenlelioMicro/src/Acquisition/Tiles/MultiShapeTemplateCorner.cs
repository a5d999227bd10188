/*
 * The corner shapes of a sample holder template with several shapes (a multiwell plate, a slide
 * frame), measured when the holder is calibrated.
 */
namespace Zenlelio.Micro.Acquisition
{
    public enum MultiShapeTemplateCorner
    {
        UpperLeft,
        UpperRight,
        LowerLeft,
        LowerRight,
    }
}
