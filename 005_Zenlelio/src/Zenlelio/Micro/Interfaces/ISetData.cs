using System.Windows;

namespace Zenlelio.Micro.Interfaces
{
    /// <summary>
    /// Sets a value on an object at a string path.
    /// </summary>
    public interface ISetData
    {
        void SetData(string path, object value);
    }
}
