using System;
using System.Diagnostics.CodeAnalysis;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    /// Attribute class to lost localization keys to be included in automatically creation of resource files.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class LocalizationKeysAttribute : Attribute
    {
        /// <summary>
        /// Localization keys to list in automatically resource tool.
        /// </summary>
        /// <param name="keys">The keys.</param>
        /// <exception cref="ArgumentNullException">
        /// keys
        /// </exception>
        public LocalizationKeysAttribute([DisallowNull] params string[] keys)
        {
            // Because of params, an attribute written without arguments passes an empty array.
            // Only an explicit null reaches this throw.
            if (keys == null)
            {
                throw new ArgumentNullException(nameof(keys));
            }

            // The array is kept as passed and Keys returns the same instance, so changes to it
            // show through Keys.
            this.keys = keys;
        }

        /// <summary>
        /// Keys to define in the automatically localization file creation.
        /// </summary>
        [NotNull]
        public string[] Keys => keys;

        /// <summary>
        /// Localization key group name. When no or empty string is used the resources group name must be used.
        /// </summary>
        public string GroupKey { get; set; }

        private readonly string[] keys;
    }
}
