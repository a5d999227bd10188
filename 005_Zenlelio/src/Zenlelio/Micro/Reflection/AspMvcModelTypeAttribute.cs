using System;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    ///     ASP.NET MVC attribute. Indicates that a parameter is an MVC model type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcModelTypeAttribute : Attribute
    {
        /// <summary>
        /// A marker with no state; only its presence matters.
        /// </summary>
        public AspMvcModelTypeAttribute()
        {
        }
    }
}
