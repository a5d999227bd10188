using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    ///     Indicates that the marked type must also inherit the specified base type(s).
    ///     <see cref="Attribute" /> ensures type-checking of the base <see cref="Type" />(s) when given type is a type parameter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    [BaseTypeRequired(typeof(Attribute))]
    public sealed class BaseTypeRequiredAttribute : Attribute
    {
        /// <summary>
        /// Each instance holds exactly one type, so BaseTypes always has one element. Several base
        /// types need several stacked attributes, which AllowMultiple permits.
        /// </summary>
        public BaseTypeRequiredAttribute(Type baseType)
        {
            myBaseTypes = new[] {baseType};
        }

        public IEnumerable<Type> BaseTypes => myBaseTypes;

        private readonly Type[] myBaseTypes;
    }
}
