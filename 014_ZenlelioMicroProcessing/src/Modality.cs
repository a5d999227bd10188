/*
 * What a view of a transformable item holds: points, landmarks, registrations, parameters or a
 * mosaic position.
 */
namespace Zenlelio.Micro.Processing
{
    public enum Modality
    {
        None,
        Points,
        Landmarks,
        Registrations,
        Parameters,
        Mosaic,
    }
}
