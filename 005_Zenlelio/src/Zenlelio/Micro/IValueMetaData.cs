namespace Zenlelio.Micro
{
    /// <summary>
    /// Marks metadata that describes the values a function property may take (a range, a list of
    /// items, file hints...).
    /// </summary>
    public interface IValueMetaData
    {
    }
}
