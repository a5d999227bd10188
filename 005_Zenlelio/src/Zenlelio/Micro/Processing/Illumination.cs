namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// The illumination of the specimen (PSF metadata, "Illumination").
    /// </summary>
    public enum Illumination
    {
        NotSet,
        Other,
        Transmitted,
        Reflected,
        Wide,
        Unknown,
    }
}
