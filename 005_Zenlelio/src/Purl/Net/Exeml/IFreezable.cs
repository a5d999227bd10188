using System;

namespace Purl.Net.Exeml
{
    /// <summary>
    /// An object that can be made unmodifiable; Changed reports modifications and Clone returns a
    /// copy of it.
    /// </summary>
    public interface IFreezable
    {
        event EventHandler Changed;

        /// <summary>
        /// Gets a value indicating whether this instance is frozen.
        /// </summary>
        /// <value><c>true</c> if this instance is frozen; otherwise, <c>false</c>.</value>
        bool IsFrozen { get; }
        /// <summary>
        /// Freezes this instance.
        /// </summary>
        void Freeze();

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>A clone of this instance</returns>
        IFreezable Clone();
    }
}
