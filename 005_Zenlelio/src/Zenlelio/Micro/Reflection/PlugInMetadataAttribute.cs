using System;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    /// A named value that a plug-in class carries for its host, e.g. the header of a page
    /// (read with AssemblyAttributeReflector.GetPlugInMetadata).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class PlugInMetadataAttribute : Attribute
    {
        public PlugInMetadataAttribute(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }

        public string Value { get; }
    }
}
