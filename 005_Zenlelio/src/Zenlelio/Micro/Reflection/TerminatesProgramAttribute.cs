using System;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    ///     Method attribute indicating that the method terminates control flow execution when returns normally.
    ///     This attribute shows divergence points in the code and impacts the white-box SmartCast's analysis.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class TerminatesProgramAttribute : Attribute
    {
    }
}
