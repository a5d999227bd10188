using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Utilities;
using System;

namespace Zenlelio.Micro.Document;

/// <summary>
/// MetadataTypeConverter.
/// </summary>
public class MetadataTypeConverter
{
    /// <summary>
    /// Converts the value if necessary based on the specified key and type name.
    /// </summary>
    /// <param name="value">The value to be converted.</param>
    /// <param name="key">The key associated with the value.</param>
    /// <param name="typeName">The type name of the value.</param>
    /// <returns>The converted value, if conversion is necessary; otherwise, the original value.</returns>
    [return: MaybeNull]
    public static object ConvertIfNecessary([MaybeNull] object value, string key, string typeName)
    {
        // A type registered for the key takes precedence over the typeName passed in.
        Type? typeFromKey = DataSourcePool.Default.TypeFromId(key);
        if (typeFromKey != null)
        {
            // String targets are handled directly by ToString so any value, including
            // non-convertible ones, becomes text; null stays null.
            if (typeFromKey == typeof(string))
            {
                if (value == null)
                {
                    return null;
                }

                return value.ToString();
            }

            typeName = typeFromKey.FullName;
        }

        return ObjectToConverters.ConvertByTypeString(value, typeName);
    }
}
