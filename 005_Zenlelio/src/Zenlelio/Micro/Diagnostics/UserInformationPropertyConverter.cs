namespace Zenlelio.Micro.Diagnostics
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Zenlelio.Micro.Utilities;

    #endregion

    /// <summary>
    /// Helper class to convert string values to objects and vice versa.
    /// </summary>
    public static class UserInformationPropertyConverter
    {
        #region Fields

        /// <summary>
        /// Keys and values share this one delimiter, so a button text containing it breaks the
        /// pairing on reading back.
        /// </summary>
        private const char StringDelimiter = '|';

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Converts the specified <paramref name="value"/> to the corresponding string value.
        /// </summary>
        /// <param name="value"> The dictionary to convert to a string. </param>
        /// <returns> Returns a string with the key and value pairs of the dictionary. </returns>
        public static string GetInvariantStringFromDictionary(IDictionary<Guid, string> value)
        {
            // Null gives an empty string, which GetDictionaryFromString turns back into its
            // default.
            if (value == null)
            {
                return string.Empty;
            }

            var stringBuilder = new StringBuilder();
            foreach (var item in value)
            {
                stringBuilder.Append(PropertyConverter.GetInvariantStringFromGuid(item.Key));
                stringBuilder.Append(StringDelimiter);
                stringBuilder.Append(item.Value);

                // The delimiter goes between pairs only, e.g. two buttons give "id1|A|id2|B", an
                // even count of parts.
                if (!value.LastOrDefault().Equals(item))
                {
                    stringBuilder.Append(StringDelimiter);
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Returns the dictionary from the specified <paramref name="value"/> which is separated by
        /// the <see cref="StringDelimiter"/>. If no <paramref name="value"/> could be extracted, the specified
        /// <paramref name="defaultValue"/> is used.
        /// </summary>
        /// <param name="value"> The string value to convert to a dictionary. </param>
        /// <param name="defaultValue"> The default value. </param>
        /// <returns> Returns the <see cref="IDictionary{TKey, TValue}"/> of the converted string. </returns>
        public static IDictionary<Guid, string> GetDictionaryFromString(string value, IDictionary<Guid, string> defaultValue)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // Use local dictionary  to store the values from the string.
                var returnValue = new Dictionary<Guid, string>();

                // Splitting "id1|A|id2|B" gives four parts, read as two key/value pairs.
                var values = value.Split(StringDelimiter);

                // If the value count modulo 2 is not 0, there is no valid value.
                if (values.Length % 2d > 0d)
                {
                    // An odd count of parts means the pairs cannot line up, so the whole value is
                    // rejected.
                    return defaultValue;
                }

                // Run through all available values.
                for (var i = 0; i < values.Length; i += 2)
                {
                    // Add the value to the local dictionary.
                    if (!string.IsNullOrEmpty(values[i]) && values[i + 1] != null)
                    {
                        // An unreadable key becomes Guid.Empty; a second such key makes Add throw
                        // on the duplicate.
                        returnValue.Add(PropertyConverter.GetGuidFromString(values[i], Guid.Empty), values[i + 1]);
                    }
                }

                return returnValue;
            }

            return defaultValue;
        }
        #endregion
    }
}
