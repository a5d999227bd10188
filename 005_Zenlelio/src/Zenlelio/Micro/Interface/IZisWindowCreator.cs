using System.Windows.Data;

namespace Zenlelio.Micro.Interface
{
    /// <summary>
    /// Creates the window of one instance type; the service distributor calls it with the data
    /// source of the service instance that asked for the window.
    /// </summary>
    public interface IZisWindowCreator
    {
        object CreateInstance(DataSourceProvider dataSourceProvider);
        string InstanceType { get; }
    }
}
