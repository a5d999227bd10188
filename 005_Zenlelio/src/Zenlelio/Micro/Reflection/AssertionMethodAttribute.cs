using System;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    ///     Method attribute indicating that the method is contained in a custom contract framework,
    ///     and that the contract's code should be inlined at the call site.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class AssertionMethodAttribute : Attribute
    {
    }
}
