using System;

using Zenlelio.Micro.Localization;

namespace Zenlelio.Micro
{
    /// <summary>
    /// IFunctionLocalizer Extensions to allow localization of processing function names.
    /// </summary>
    public static class LocalizerExtensions
    {
        /// <summary>
        /// Localizes the function name.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The localized string.</returns>
        [Obsolete("Use IService<IFunctionLocalizer> instead or get the name from a function instance.")]
        public static string LocalizeFunctionName(this string key)
        {
            // "_" is the fallback when the key has no resource, so that marker means the name is
            // not localized.
            string newValue = StringPool.GetString("ProcessingFunctionNames_" + key, "_", Resources.ResourceStrings.ResourceManager);
            // An unlocalized name comes back as the key prefixed with "*".
            if (newValue == "_" || newValue == "*_")
            {
                return "*" + key;
            }

            // Only the text before the first "|" is used, e.g. "Blur|Gauss" gives "Blur".
            return newValue.Split(separator: ('|'))[0];
        }
    }
}
