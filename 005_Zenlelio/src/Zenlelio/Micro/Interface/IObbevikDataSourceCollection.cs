namespace Zenlelio.Micro.Interface
{
    /// <summary>
    /// The data sources of one service instance, as the window creators read them from the
    /// instance's data provider.
    /// </summary>
    public interface IObbevikDataSourceCollection
    {
    }
}
