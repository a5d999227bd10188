using System;

namespace Zenlelio.Micro
{
    /// <summary>
    /// Describes one value of the XML form of a class: the element that holds it, its name in
    /// the object model, its type and the name of its XML element.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true, Inherited = true)]
    public sealed class XReflectorAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="XReflectorAttribute"/> class.
        /// </summary>
        /// <param name="elementPath">The element that holds the value ("AutoScaling").</param>
        /// <param name="memberName">The name of the value in the object model.</param>
        /// <param name="valueType">The type of the value.</param>
        public XReflectorAttribute(string elementPath, string memberName, Type valueType)
        {
            this.ElementPath = elementPath;
            this.MemberName = memberName;
            this.ValueType = valueType;
        }

        /// <summary>
        /// Gets the element that holds the value.
        /// </summary>
        public string ElementPath { get; private set; }

        /// <summary>
        /// Gets the name of the value in the object model.
        /// </summary>
        public string MemberName { get; private set; }

        /// <summary>
        /// Gets the type of the value.
        /// </summary>
        public Type ValueType { get; private set; }

        /// <summary>
        /// Gets or sets the name of the XML element of the value; the element path itself when
        /// not set.
        /// </summary>
        public string Name { get; set; }
    }
}
