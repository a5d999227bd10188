namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// How the image is formed from the object (PSF metadata, "ImageFormation").
    /// </summary>
    public enum ImageFormation
    {
        NotSet,
        Other,
        Incoherent,
        Partial,
        Coherent,
        Unknown,
    }
}
