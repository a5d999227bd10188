namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// The geometry of the pinhole of a spot scanning microscope (PSF metadata, "PinholeGeometry").
    /// </summary>
    public enum PinholeGeometry
    {
        Other,
        Circular,
        Linear,
    }
}
