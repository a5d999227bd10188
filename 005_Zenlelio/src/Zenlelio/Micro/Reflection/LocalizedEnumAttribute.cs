using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    /// Controls <see cref="EnumLocalizationExtensions"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum)]
    public sealed class LocalizedEnumAttribute : Attribute
    {
        /// <summary>
        /// Maximum group key store size.
        /// </summary>
        private const int MaxStoreSize = 50;

        /// <summary>
        /// Gets or sets the localization group key of the enumeration.
        /// </summary>
        public string GroupKey { get; set; }

        /// <summary>
        /// Constructor for design in Xaml, and for internal use.
        /// <para/>
        /// Xaml Sample:
        /// <code>
        /// <![CDATA[
        /// <fundamentals_localizationsamples:EnumLocalizer
        ///     ResourcesType="fundamentals_localizationsamples:MyResources"
        /// />
        /// ]]>
        /// </code>
        /// <para/>
        /// Code Sample:
        /// <code>
        /// <![CDATA[
        /// [LocalizedEnum(ResourcesType = typeof(MyResources))]
        /// public enum Language
        /// {
        ///     German,
        ///     English
        /// }
        /// ]]>
        /// </code>
        /// </summary>
        public LocalizedEnumAttribute()
        {
        }

        /// <summary>
        /// Gets or sets the <see cref="Type"/> to which the <see cref="EnumLocalizer"/>.
        /// </summary>
        public Type ResourcesType { get; set; }

        /// <summary>
        ///     Gets the UI group key for an enumeration type.
        /// </summary>
        /// <param name="enumType">
        ///     The enumeration type.
        /// </param>
        /// <exception cref="System.ArgumentNullException">enumType</exception>
        [return: NotNull]
        internal static string GetGroupKey(Type enumType)
        {
            if (enumType == null)
            {
                throw new ArgumentNullException("enumType");
            }

            string key;
            // The first check is made under the lock, but the key is computed outside it. Two
            // threads may compute the same key at once, and both then store an equal value.
            lock (groupKeyStore)
            {
                if (groupKeyStore.TryGetValue(enumType, out key))
                {
                    return key;
                }
            }

            bool found;
            // Attributes of an assembly loaded only for inspection cannot be instantiated, so the
            // raw attribute data is read instead.
            if (enumType.Assembly.ReflectionOnly)
            {
                key = GetGroupKeyFromAttributeReflectionOnly(enumType, out found);
            }
            else
            {
                key = GetGroupKeyFromAttribute(enumType, out found);
            }

            // Fallback order: the attribute's GroupKey, then the type's full name, then "Enum"
            // when the type has no full name.
            key = key ?? enumType.FullName ?? "Enum"; // the attribute properties is null => set to the default

            lock (groupKeyStore)
            {
                // Once more than 50 types are cached, the next miss empties the whole store, so it
                // never holds more than 51 entries. For example, with 51 entries a new type clears
                // them and the count drops to 1.
                if (groupKeyStore.Count > MaxStoreSize)
                {
                    groupKeyStore.Clear();
                }

                groupKeyStore[enumType] = key;
            }

            return key;
        }

        private static readonly Dictionary<Type, string> groupKeyStore = new Dictionary<Type, string>();

        private static string GetGroupKeyFromAttribute(Type enumType, out bool hasAttribute)
        {
            string key;
            // With inherit set to false, only an attribute declared on the enum itself counts.
            var attr = enumType.GetCustomAttributes(typeof(LocalizedEnumAttribute), false)
                .Cast<LocalizedEnumAttribute>()
                .FirstOrDefault();
            hasAttribute = attr != null;
            if (hasAttribute)
            {
                key = attr.GroupKey;
            }
            else
            {
                key = null;
            }

            return key;
        }

        private static string GetGroupKeyFromAttributeReflectionOnly(Type enumType, out bool hasAttribute)
        {
            string text = null;
            // The match is by full type name, because in an inspection-only context the attribute
            // type is not the same Type object as the one loaded here.
            var attr = enumType.GetCustomAttributesData().FirstOrDefault(x => x.AttributeType.FullName == typeof(LocalizedEnumAttribute).FullName);
            hasAttribute = attr != null;
            if (hasAttribute && attr.NamedArguments != null)
            {
                // GroupKey can only appear as a named argument, since the constructor takes none.
                // A value that is not a string yields null and falls back.
                text = attr.NamedArguments.Where(na => na.MemberName == nameof(GroupKey)).Select(na => na.TypedValue.Value as string).FirstOrDefault();
            }

            return text;
        }
    }
}
