using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Zenlelio.Micro
{
    /// <summary>
    /// Helpers for Enums
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// Returns the localized string for a given MetadataEnum constant value.
        /// </summary>
        public static string ToLocalizedString(this Enum enumconstant)
        {
            // Text comes from MetadataListItem, so it follows that type's lookup for the enum
            // value.
            return MetadataListItem
                .ForEnum(enumconstant)
                .Text;
        }

        /// <summary>
        /// Returns the localized string for a flag enumeration field values.
        /// </summary>
        /// <typeparam name="T">The enum type</typeparam>
        /// <param name="bitfieldValue">The enum value</param>
        public static string BitfieldToLocalizedString<T>(this Enum bitfieldValue, string seperator)
        {
            try
            {
                // Non-flags enums give a single localized text.
                if (bitfieldValue.GetType().GetCustomAttributes(typeof(FlagsAttribute), true).Length == 0)
                {
                    return ToLocalizedString(bitfieldValue);
                }

                var sb = new StringBuilder();
                foreach (T enumValue in Enum.GetValues(typeof(T)))
                {
                    var val = Convert.ToInt32(enumValue, CultureInfo.InvariantCulture);
                    var enumConstant = Convert.ToInt32(bitfieldValue, CultureInfo.InvariantCulture);
                    // A member matches only when all of its bits are set, so fully set combined
                    // members and the parts they contain are listed; a zero-valued member never matches.
                    var matches = val != 0 && (enumConstant & val) == val;
                    if (matches)
                    {
                        if (enumValue is Enum enumenumValue)
                        {
                            sb.Append(ToLocalizedString(enumenumValue));
                            sb.Append(seperator);
                        }
                    }
                }

                // Trim runs before cutting, so a separator with trailing spaces changes the
                // arithmetic.
                var result = sb.ToString()
                    .Trim();

                if (!string.IsNullOrWhiteSpace(result) && result.Length > 0 && result.Length >= seperator.Length)
                {
                    // Cuts the trailing separator less its trailing whitespace, which Trim already
                    // removed; for "A, B, " with ", " the trimmed "A, B,"
                    // becomes "A, B".
                    return result.Remove(result.Length - seperator.TrimEnd().Length);
                }
            }
            catch
            {
                // Any failure, such as a value beyond Int32 or a T that does not match, yields an
                // empty string.
                return string.Empty;
            }

            return string.Empty;
        }
    }
}
