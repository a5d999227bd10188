namespace Zenlelio.Micro.Localization
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Reflection;
    using System.Resources;
    using System.Text;

    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Resources;

    /// <summary>
    /// Enum helper class.
    /// </summary>
    public static class LocalizedEnumHelper
    {
        /// <summary>
        /// Plain Dictionary with no locking, so registration and lookup from several threads at
        /// once are not synchronized.
        /// </summary>
        private static readonly IDictionary<Type, LocalizedEnumAttribute> RegisteredLocalizedEnumAttributes = new Dictionary<Type, LocalizedEnumAttribute>();

        /// <summary>
        /// Makes a nice text from the passed enumerated element.
        /// </summary>
        /// <param name="enumeratedConstant">
        /// The enumerated constant for which the text will be retrieved.
        /// </param>
        public static string GetDefaultTextFromEnum(Enum enumeratedConstant)
        {
            if (enumeratedConstant == null)
            {
                throw new ArgumentNullException(nameof(enumeratedConstant));
            }

            return GetDefaultTextFromEnumName(enumeratedConstant.ToString());
        }

        /// <summary>
        /// Makes a nice text from the passed enumerated element name.
        /// If the enum member name contains CamelCase or Pascalcase like "SomeMember" this will be converted to the nice text "Some member"
        /// </summary>
        /// <param name="enumName">
        /// The enumerated constant name for which the text will be retrieved.
        /// </param>
        public static string GetDefaultTextFromEnumName(string enumName)
        {
            if (enumName == null)
            {
                throw new ArgumentNullException(nameof(enumName));
            }

            var builder = new StringBuilder();

            // Throws IndexOutOfRangeException for an empty name.
            builder.Append(char.ToUpperInvariant(enumName[0]));
            bool onLower = true;

            for (int i = 1; i < enumName.Length; i++)
            {
                char currentChar = enumName[i];
                bool upper = char.IsUpper(currentChar);
                // A space goes in only at a lower-to-upper transition, so "SomeMember" becomes
                // "Some Member" and runs such as "XMLData" stay together.
                if (upper && !onLower)
                {
                    builder.Append(' ');
                }

                builder.Append(currentChar);
                onLower = upper;
            }

            return builder.ToString();
        }

        /// <summary>
        /// Gets the localized ID from enumerated member.
        /// </summary>
        /// <param name="enumeratedConstant">The enumerated constant.</param>
        /// <param name="groupKey">the resource group key.</param>
        public static string GetLocalizeIdFromEnum(Enum enumeratedConstant, string groupKey)
        {
            if (enumeratedConstant == null)
            {
                throw new ArgumentNullException(nameof(enumeratedConstant));
            }

            // A null group key falls back to the key declared by the enum's attribute, giving ids
            // such as "Group_Member".
            string group = groupKey ?? LocalizedEnumAttribute.GetGroupKey(enumeratedConstant.GetType());
            string memberName = enumeratedConstant.ToString();
            return group + "_" + memberName;
        }

        /// <summary>
        /// Makes a nice text from the passed enumerated element. Provide the groupKey in <see cref="LocalizedEnumAttribute"/> for the best performance.
        /// </summary>
        /// <param name="enumeratedConstant">The enumerated constant for which the text will be retrieved.</param>
        /// <returns>Text string.</returns>
        public static string GetTextFromEnum(Enum enumeratedConstant)
        {
            return LocalizedEnumHelper.GetTextFromEnum(enumeratedConstant, null, null, null);
        }

        /// <summary>
        /// Makes a nice text from the passed enumerated element.
        /// </summary>
        /// <param name="enumeratedConstant">The enumerated constant for which the text will be retrieved.</param>
        /// <param name="groupKey">
        /// The localization resource group key.
        /// <See cref="ResourceGroup"/>, <see cref="LocalizedEnum"/> for wellknown group names.
        /// </param>
        /// <returns>Text string.</returns>
        public static string GetTextFromEnum(Enum enumeratedConstant, string groupKey)
        {
            return LocalizedEnumHelper.GetTextFromEnum(enumeratedConstant, null, groupKey, null);
        }

        /// <summary>
        /// OBS! rm is not nullable in 3.6. Suggest to suppress CA1062 warning inline.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Known issue: https://tracker.example/workitems/364871")]
        public static string GetTextFromEnum(Enum enumeratedConstant, string defaultText, string groupKey, ResourceManager rm)
        {
            if (enumeratedConstant == null)
            {
                throw new ArgumentNullException(nameof(enumeratedConstant));
            }

            System.Type enumType = enumeratedConstant.GetType();
            // An attribute on the enum type itself takes precedence over one registered at run
            // time.
            if (!(Attribute.GetCustomAttribute(enumType, typeof(LocalizedEnumAttribute), false) is LocalizedEnumAttribute localizedEnumAttribute))
            {
                LocalizedEnumHelper.RegisteredLocalizedEnumAttributes.TryGetValue(enumType, out localizedEnumAttribute);
            }

            string propectiveGroup = groupKey ?? localizedEnumAttribute?.GroupKey;
            string id = LocalizedEnumHelper.GetLocalizeIdFromEnum(enumeratedConstant, propectiveGroup);
            if (localizedEnumAttribute?.ResourcesType != null)
            {
                // ResourcesType must expose a static ResourceManager property; if it is missing,
                // GetValue is called on null and throws.
                var predifinedResourceManager = localizedEnumAttribute.ResourcesType.GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

                if (predifinedResourceManager.GetValue(null, null) is ResourceManager staticRm)
                {
                    // The id is made a valid resource name before lookup, while StringPool below
                    // receives the raw id.
                    var predefinedText = staticRm.GetString(id.MakeValidLocalizeId(), CultureInfo.CurrentUICulture);

                    if (predefinedText != null)
                    {
                        return predefinedText;
                    }
                }
            }

            // Resource text wins; the generated CamelCase text is only the default handed to
            // StringPool.
            defaultText = defaultText ?? LocalizedEnumHelper.GetDefaultTextFromEnum(enumeratedConstant);

#pragma warning disable CS0618
            return StringPool.GetString(id, defaultText, rm);
#pragma warning restore CS0618
        }

        /// <summary>
        /// Registers a <see cref="LocalizedEnumAttribute"/> at design time.
        /// </summary>
        public static void RegisterLocalizedEnumAttribute(
            [DisallowNull] Type? enumType,
            [DisallowNull] LocalizedEnumAttribute attribute)
        {
            CheckArgument.ThrowIfNull(enumType, nameof(enumType));
            CheckArgument.ThrowIfNull(attribute, nameof(attribute));

            if (LocalizedEnumHelper.RegisteredLocalizedEnumAttributes.TryGetValue(enumType, out var existingAttribute))
            {
                // Registering the same type twice with identical settings is allowed and does
                // nothing; conflicting settings throw.
                if (existingAttribute.GroupKey != attribute.GroupKey || existingAttribute.ResourcesType != attribute.ResourcesType)
                {
                    throw new InvalidOperationException($"A LocalizedEnumAttribute has already been registered for enum type {enumType} using a different GroupKey and/or ResourcesType.");
                }
            }
            else
            {
                RegisteredLocalizedEnumAttributes.Add(enumType, attribute);
            }
        }
    }
}
