/*
 * Declares a service contract for text settings addressed by a section and a name, with a
 * parameterless save overload and a plain EventHandler event for change notifications.
 */
using System;

namespace Zenlelio.Micro.Interfaces
{
    public interface IInitializationSettingsService : IService
    {
        event EventHandler InitializationSettingsChanged;
        void ClearAllValuesStartingFromIndex(string section, int index);
        void ClearValue(string section, string name);
        string GetValue(string section, string name, string defaultValue);
        bool HasValue(string section, string name);
        void SetValue(string section, string name, string value);
        void Load(string fileName, bool fireChanged);
        void Save(string saveFileName);
        void Save();
    }
}
