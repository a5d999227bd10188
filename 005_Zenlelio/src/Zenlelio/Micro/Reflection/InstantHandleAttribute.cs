using System;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>Parameter attribute for IDisposable objects not to dispose.</summary>
    [AttributeUsage(AttributeTargets.Parameter, Inherited = true)]
    public sealed class InstantHandleAttribute : Attribute
    {
    }
}
