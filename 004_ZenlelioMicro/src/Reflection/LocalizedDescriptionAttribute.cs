/*
 * A description that is looked up by key in a resources class: the strongly typed resources
 * class's static ResourceManager gives the text, and without one (or without the key) the key
 * itself is the description.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Resources;

namespace Zenlelio.Micro.Reflection
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        public LocalizedDescriptionAttribute(string resourceKey, Type resourcesType)
            : base(resourceKey)
        {
            ResourceKey = resourceKey;
            ResourcesType = resourcesType;
        }

        public string ResourceKey { get; }

        public Type ResourcesType { get; }

        public override string Description
        {
            get
            {
                var manager = ResourcesType?.GetProperty("ResourceManager", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null, null) as ResourceManager;
                return manager?.GetString(ResourceKey) ?? ResourceKey;
            }
        }
    }
}
