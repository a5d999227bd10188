using System;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    /// Attribute for localization key constant in source code.
    /// <para />
    /// With this attribute localization key constants can be identified in the source code and the usage can be used
    /// to automatically create a configraion file for each language containing the defined default text.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public sealed class LocalizationKeyConstantAttribute : Attribute
    {
        /// <summary>
        /// Localization key group name. When no or empty string is used the resources group name must be used.
        /// </summary>
        public string GroupKey { get; set; }

        /// <summary>
        /// Default translation in english used in the automatically resource tool as default value.
        /// </summary>
        public string DefaultTranslation { get; set; }
    }
}
