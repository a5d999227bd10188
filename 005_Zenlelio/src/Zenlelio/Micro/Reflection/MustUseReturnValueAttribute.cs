using System;
using System.Diagnostics.CodeAnalysis;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    ///     This attribute instructs the analyzer to show a warning if the return value of an annotated method is not used.
    /// </summary>
    /// <example>
    ///     Example:
    ///     <code>
    /// [MustUseReturnValue]
    /// public T GetEnumeratedItem { get; }
    /// 
    /// // A warning is given if getter result is unused
    /// GetEnumeratedItem;
    ///         </code>
    /// </example>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MustUseReturnValueAttribute : Attribute
    {
        /// <summary>
        /// Leaves Justification null, which is why the property is marked MaybeNull.
        /// </summary>
        public MustUseReturnValueAttribute()
        {
        }

        public MustUseReturnValueAttribute(
            [DisallowNull]
            string justification)
        {
            // The setter is private, so only this constructor ever assigns a justification.
            Justification = justification;
        }

        [MaybeNull]
        public string Justification { get; private set; }
    }
}
