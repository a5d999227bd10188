/*
 * Marks a property of a processing primitive as one of its data results, under the given name.
 */
using System;

namespace Zenlelio.Micro.Reflection
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DataOutputAttribute : Attribute
    {
        public DataOutputAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
