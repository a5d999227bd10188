namespace Zenlelio.Micro.Interface
{
    /// <summary>
    /// A data source that the UI binds to by key.
    /// </summary>
    public interface IZisDataSource
    {
        double DoubleValue { get; set; }
    }
}
