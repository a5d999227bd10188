using System;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    /// Marks a field or property that holds a plug-in: the plug-ins registered (see
    /// <see cref="PlugInAttribute"/>) for the contract type, or under the key, are put there.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class PlugInHostAttribute : Attribute
    {
        public PlugInHostAttribute(Type contractType)
        {
            this.ContractType = contractType;
            this.Key = string.Empty;
        }

        public PlugInHostAttribute(string key)
        {
            this.Key = key;
        }

        public Type ContractType { get; private set; }

        public string Key { get; private set; }
    }
}
