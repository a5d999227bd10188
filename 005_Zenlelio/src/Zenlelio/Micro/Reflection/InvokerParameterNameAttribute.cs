using System;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>Parameter attribute for string constants ( *.g.* generated enum values).</summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
    public sealed class InvokerParameterNameAttribute : Attribute
    {
    }
}
