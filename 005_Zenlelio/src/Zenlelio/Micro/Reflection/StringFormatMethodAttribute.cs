using System;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    ///     Method attribute indicating that string argument is a host for the format.
    ///     Passed value must contain format placeholders, i.e. strings that could accept a format.
    ///     Format can either be enumeration values of type InvokerParameterNameAttribute or string literals -
    ///     names of method parameters.
    ///     This attribute causes formatting specific warning (if appropriate inspection is enabled).
    /// </summary>
    /// <example>
    ///     Use this attribute in cases when you method has optional parameters that will be inserted into
    ///     message text using format strings:
    ///     <code>
    ///             [StringFormatMethod("message")]
    ///             public void LogError(string message, params object[] args) { ... }
    ///         </code>
    /// </example>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method,
        AllowMultiple = false,
        Inherited = true)]
    public sealed class StringFormatMethodAttribute : Attribute
    {
        /// <summary>
        /// The name refers to a parameter of the annotated method or constructor. It is stored as
        /// given, without checking that such a parameter exists, and null is accepted.
        /// </summary>
        public StringFormatMethodAttribute(string formatParameterName)
        {
            myFormatParameterName = formatParameterName;
        }

        /// <summary>
        /// Read-only after construction; only the constructor assigns the backing field.
        /// </summary>
        public string FormatParameterName => myFormatParameterName;

        private readonly string myFormatParameterName;
    }
}
