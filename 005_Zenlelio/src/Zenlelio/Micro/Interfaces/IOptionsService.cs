/*
 * Options store read and written by category and name or through a string indexer, loaded from
 * application, workgroup and local-user sources with optional change firing, and saved back to
 * workgroup and user parts.
 */
using System;

namespace Zenlelio.Micro.Interfaces
{
    public interface IOptionsService : IService
    {
        event EventHandler OptionsChanged;
        event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        string this[string index] { get; set; }

        string GetValue(OptionCategory optionCategory, string name, string defaultValue);
        void SetValue(OptionCategory optionCategory, string name, string value);
        void Load(string applicationOptions, string workgroupOptions, string localUserOptions, bool fireChanged);
        void Save(string workgroupOptions, string localUserOptions);
    }
}
