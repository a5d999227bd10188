/*
 * Where the reference point of a sample holder template lies: at the top left corner of the
 * carrier, at the centre of its first shape, or at a point the user places.
 */
namespace Zenlelio.Micro.Acquisition
{
    public enum ReferencePointLocationMode
    {
        TopLeftCorner,
        FirstShapeCenter,
        UserDefined,
    }
}
