/*
 * Names the value type under which a setup property is written as a child element of the setup's
 * XML.
 */
using System;

namespace Zenlelio.Micro.Reflection
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class XmlChildWriterMethodAttribute : Attribute
    {
        public XmlChildWriterMethodAttribute(Type valueType)
        {
            this.ValueType = valueType;
        }

        public Type ValueType { get; private set; }
    }
}
