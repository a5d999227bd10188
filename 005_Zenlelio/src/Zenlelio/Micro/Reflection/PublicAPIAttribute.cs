using System;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    ///     Indicates that the marked symbol is part of the public API.
    /// </summary>
    [MeansImplicitUse]
    public sealed class PublicAPIAttribute : Attribute
    {
        public PublicAPIAttribute()
        {
        }

        /// <summary>
        /// The comment is discarded; nothing is stored or exposed.
        /// </summary>
        public PublicAPIAttribute(string comment)
        {
        }
    }
}
