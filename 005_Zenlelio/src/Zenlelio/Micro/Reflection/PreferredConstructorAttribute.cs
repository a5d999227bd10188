using System;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    /// An attribute for a class constructor for the service instances.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor, AllowMultiple = false)]
    public class PreferredConstructorAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PreferredConstructorAttribute"/> class.
        /// </summary>
        public PreferredConstructorAttribute()
        {
        }
    }
}
