/*
 * Creates an instance from a data source provider and container index, and names its instance
 * type.
 */
using System.Windows.Data;

namespace Zenlelio.Micro.Interfaces
{
    public interface IZisWindowCreator
    {
        object CreateInstance( DataSourceProvider dataSourceProvider, int containerIndex);
        string InstanceType { get; }
    }
}
