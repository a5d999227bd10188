using System.ComponentModel;
using System.Globalization;
using System;

namespace Zenlelio.Micro.Utilities;

/// <summary>
/// Some common converters for conversion from object to simple types.
/// </summary>
public static class ObjectToConverters
{
    /// <summary>
    /// Converts an object to int.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <param name="defaultInt">The default value.</param>
    /// <returns>int value</returns>
    /// <remarks>
    /// Uses invariant culture conversion for backwards-compatibility issue with old XML files containing double-quotes
    /// stored as floating point values in the string representation of the object and annotated as ints. We must not
    /// suddenly revert to floating-point conversion in this case as it would cause regression behavior by returning
    /// different values than it does today. E.g. if "12,35" (# thousands, cents separated by a comma) is parsed as an int
    /// returns <c>1235</c> instead of <c>defaultInt</c> or, worse yet, <c>12</c> as we'd see in the floating point case.
    /// </remarks>
    public static int ObjectToInt32(this object? item, int defaultInt, bool invariantCulture)
    {
        if (item != null)
        {
            // unboxing is too slow in parsing loops, so we check valuetypes we exactly know
            if (item is int _item)
            {
                return _item;
            }

            if (item is long int64Item)
            {
                // A long outside the int range falls back to defaultInt.
                return int64Item >= int.MinValue && int64Item <= int.MaxValue ? (int)int64Item : defaultInt;
            }

            var toParse = item.ToString();

            if (invariantCulture)
            {
                // With NumberStyles.Any and the invariant culture, "," is a group separator. So
                // "1.234,5" becomes "1234.5", and because int parsing rejects the fraction, the
                // result is defaultInt.
                toParse = ToInvariantString(item);
                if (int.TryParse(toParse, NumberStyles.Any, CultureInfo.InvariantCulture, out int newValue))
                {
                    return newValue;
                }
            }
            else if (int.TryParse(toParse, NumberStyles.Any, CultureInfo.CurrentCulture, out int newValue))
            {
                return newValue;
            }
        }

        return defaultInt;
    }

    /// <summary>
    /// Converts an object to int.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <param name="defaultInt">The default value.</param>
    /// <returns>int value</returns>
    public static int ObjectToInt32(this object? item, int defaultInt) => ObjectToInt32(item, defaultInt, invariantCulture: true);

    /// <summary>
    /// Converts an object to int.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns>int value</returns>
    public static int ObjectToInt(this object? item) => ObjectToInt32(item, 0);

    /// <summary>
    /// Converts an object to long.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <param name="defaultLong">The default value.</param>
    /// <returns>long value</returns>
    public static long ObjectToInt64(this object? item, long defaultLong, bool invariantCulture)
    {
        if (item != null)
        {
            // unboxing is too slow in parsing loops, so we check valuetypes we exactly know
            if (item is long _item)
            {
                return _item;
            }

            if (item is int int32Item)
            {
                return int32Item;
            }

            var toParse = item.ToString();

            if (invariantCulture)
            {
                toParse = ToInvariantString(item);
                if (long.TryParse(toParse, NumberStyles.Any, CultureInfo.InvariantCulture, out long newValue))
                {
                    return newValue;
                }
            }
            else if (long.TryParse(toParse, NumberStyles.Any, CultureInfo.CurrentCulture, out long newValue))
            {
                return newValue;
            }
        }

        return defaultLong;
    }

    /// <summary>
    /// Converts an object to long.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <param name="defaultLong">The default value.</param>
    /// <returns>long value</returns>
    public static long ObjectToInt64(this object? item, long defaultLong) => ObjectToInt64(item, defaultLong, invariantCulture: true);

    public static object? ConvertByTypeString(object value, string typeName)
    {
        // Only a successful conversion replaces value. Each type uses its own MinValue or NaN as a
        // failure sign, so an input that really equals that value stays unconverted.
        switch (typeName)
        {
            case "System.DateTime":
            case "datetime":
            case "DateTime":
                DateTime dt = ObjectToDateTime(value, DateTime.MinValue);
                if (dt != DateTime.MinValue)
                {
                    value = dt;
                }

                break;

            case "System.TimeSpan":
                TimeSpan ts = ObjectToTimeSpan(value, TimeSpan.MinValue);
                if (ts != TimeSpan.MinValue)
                {
                    value = ts;
                }

                break;

            case "System.Int32":
            case "int":
            case "Int":
                int converted = ObjectToInt32(value, int.MinValue);
                if (converted != int.MinValue)
                {
                    value = converted;
                }

                break;

            case "System.Double":
            case "double":
            case "Double":
                double convertedDouble = ObjectToDouble(value, double.NaN, invariantCulture: true);
                if (!double.IsNaN(convertedDouble))
                {
                    value = convertedDouble;
                }

                break;

            case "System.Boolean":
            case "bool":
            case "boolean":
                // Unlike the other cases, an unparsable boolean becomes false instead of keeping
                // the original value.
                value = ObjectToBoolean(value, false);
                break;

            case "System.Int64":
            case "long":
            case "Long":
                long l = ObjectToInt64(value, long.MinValue);
                if (l != long.MinValue)
                {
                    value = l;
                }

                break;

            default:
                // When the converter fails, the original value is returned unchanged, and so is a
                // value whose text shows it is an object array.
                if (!string.IsNullOrEmpty(typeName) && value.ToString() != "System.Object[]")
                {
                    try
                    {
                        Type? t = Type.GetType(typeName);
                        if (t is not null)
                        {
                            TypeConverter tc = TypeDescriptor.GetConverter(t);
                            object? o = tc.ConvertFrom(context: null, culture: CultureInfo.InvariantCulture, value);
                            value = o;
                        }
                    }
                    catch
                    {
                        // do nothing, since we didn't manage to convert
                    }
                }

                break;
        }

        return value;
    }

    /// <summary>
    /// Converts an object to long.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns>long value</returns>
    public static long ObjectToInt64(this object? item) => ObjectToInt64(item, 0);

    /// <summary>
    /// Converts an object to double.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <param name="defaultDouble">The default value.</param>
    /// <returns>double value</returns>
    public static double ObjectToDouble(this object? item, double defaultDouble, bool invariantCulture)
    {
        if (item != null)
        {
            // unboxing is too slow in parsing loops, so we check valuetypes we exactly know
            if (item is double _item)
            {
                return _item;
            }

            if (item is int int32Item)
            {
                return int32Item;
            }

            var parseDouble = defaultDouble;
            if (invariantCulture)
            {
                var toParse = ToInvariantString(item);

                if (double.TryParse(toParse, NumberStyles.Any, CultureInfo.InvariantCulture, out parseDouble))
                {
                    return parseDouble;
                }
            }
            else if (double.TryParse(item.ToString(), out parseDouble))
            {
                return parseDouble;
            }
        }

        return defaultDouble;
    }

    /// <summary>
    /// Converts an object to double.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <param name="invariantCulture">Convert using the invariant culture.</param>
    /// <returns>double value</returns>
    public static double ObjectToDouble(this object? item, bool invariantCulture) => ObjectToDouble(item, double.NaN, invariantCulture);

    /// <summary>
    /// Converts an object to double.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <param name="defaultDouble">The default value.</param>
    /// <returns>double value</returns>
    public static double ObjectToDouble(this object? item, double defaultDouble) => ObjectToDouble(item, defaultDouble, invariantCulture: false);

    /// <summary>
    /// Converts an object to double.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns>double value</returns>
    public static double ObjectToDouble(this object? item) => ObjectToDouble(item, double.NaN, invariantCulture: false);

    /// <summary>
    /// Converts an object to bool.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <param name="defaultBool">The default value.</param>
    /// <returns>bool value</returns>
    public static bool ObjectToBoolean(this object? item, bool defaultBool)
    {
        if (item != null)
        {
            // unboxing is too slow in parsing loops, so we check valuetypes we exactly know
            if (item is bool _item)
            {
                return _item;
            }

            bool parseBoolean = defaultBool;
            // bool.TryParse accepts only "true" or "false", in any letter case and with
            // surrounding whitespace, so "1" or "yes" give defaultBool.
            if (bool.TryParse(item.ToString(), out parseBoolean))
            {
                return parseBoolean;
            }
        }

        return defaultBool;
    }

    /// <summary>
    /// Converts an object to bool.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns>bool value</returns>
    public static bool ObjectToBoolean(this object? item) => ObjectToBoolean(item, false);

    public static string? ObjectToInvariantString(this object? item, string? defaultValue)
    {
        // Strings come back as they are; only doubles and DateTimes get a culture-independent
        // format here.
        if (item is string _item)
        {
            return _item;
        }

        if (item is double dblItem)
        {
            return PropertyConverter.GetInvariantStringFromDouble(dblItem);
        }

        if (item is DateTime dtItem)
        {
            return PropertyConverter.GetRoundTripFormatStringFromDateTime(dtItem);
        }

        return ObjectToString(item, defaultValue);
    }

    /// <summary>
    /// Converts an object to string.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <param name="defaultString">The default value.</param>
    /// <returns>string value</returns>
    public static string? ObjectToString(this object? item, string? defaultString)
    {
        if (item != null)
        {
            return item.ToString();
        }

        return defaultString;
    }

    /// <summary>
    /// Converts an object to string.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns>string value</returns>
    public static string? ObjectToString(this object? item) => ObjectToString(item, null);

    /// <summary>
    /// Converts an object to DateTime
    /// </summary>
    /// <param name="item">The item.</param>
    /// <param name="defaultValue">The default value.</param>
    /// <returns>DateTime value</returns>
    public static DateTime ObjectToDateTime(this object? item, DateTime defaultValue)
    {
        if (item is DateTime dtItem)
        {
            // unboxing is too slow in parsing loops, so we check valuetypes we exactly know
            return dtItem;
        }

        if (item is DateTimeOffset offsetItem)
        {
            return offsetItem.DateTime;
        }

        else if (item == null)
        {
            // A null item gives DateTime.MinValue regardless of defaultValue. ConvertByTypeString
            // relies on MinValue meaning "not converted".
            return DateTime.MinValue;
        }

        return PropertyConverter.GetDateTimeFromFormattedString(ObjectToString(item), defaultValue);
    }

    /// <summary>
    /// Converts an object to TimeSpan
    /// </summary>
    /// <param name="item">The item.</param>
    /// <param name="defaultValue">The default value.</param>
    /// <returns>TimeSpan value</returns>
    public static TimeSpan ObjectToTimeSpan(this object? item, TimeSpan defaultValue)
    {
        if (item is TimeSpan)
        {
            // unboxing is too slow in parsing loops, so we check valuetypes we exactly know
            return (TimeSpan)item;
        }

        if (item == null)
        {
            // A null item gives TimeSpan.MinValue regardless of defaultValue.
            return TimeSpan.MinValue;
        }

        return PropertyConverter.GetTimeSpanFromString(ObjectToString(item), defaultValue);
    }

    /// <summary>
    /// Converts an object to a formatted bytes string.<br/>
    /// Valid Units Sizes are: TB, GB, MB, kB, Bytes<br/>
    /// 1 TB = 1024GB = 1,048,576 MB = 1,048,576 MB = 1,073,741,824 kB<br/>
    /// 1 GB = 1,024 MB = 1,048,576 kB = 1,073,741,824 byte<br/>
    /// 1 MB = 1,024 kB = 1,048,576 byte<br/>
    /// 1 kB = 1,024 byte
    /// </summary>
    /// <param name="value">Value expected as byte.</param>
    /// <returns>The byte string.</returns>
    public static string? ObjectToBytesString(this object? value) => ObjectToBytesString(value, false);

    /// <summary>
    /// Converts an object to a formatted bytes string.<br/>
    /// Valid Units Sizes are: TB, GB, MB, kB, Bytes<br/>
    /// 1 TB = 1024GB = 1,048,576 MB = 1,048,576 MB = 1,073,741,824 kB<br/>
    /// 1 GB = 1,024 MB = 1,048,576 kB = 1,073,741,824 byte<br/>
    /// 1 MB = 1,024 kB = 1,048,576 byte<br/>
    /// 1 kB = 1,024 byte
    /// </summary>
    /// <param name="value">Value expected as byte.</param>
    /// <param name="use1024Base">if set to <c>true</c> the 1024 based formular is used.</param>
    /// <returns>The byte string.</returns>
    public static string? ObjectToBytesString(this object? value, bool use1024Base)
    {
        string? bytes = null;
        double binaryToUnityDivisionTBytes = 1000000000000;
        double binaryToUnityDivisionGBytes = 1000000000;
        double binaryToUnityDivisionMBytes = 1000000;
        double binaryToUnityDivisionKBytes = 1000;

        string? unit = null;
        // Uses the current culture with NaN as the default. NaN fails every comparison below, so
        // unparsable input ends as "-".
        double valueToCalculate = ObjectToDouble(value);

        if (use1024Base)
        {
            binaryToUnityDivisionKBytes = 1024;
            binaryToUnityDivisionMBytes = binaryToUnityDivisionKBytes * binaryToUnityDivisionKBytes;
            binaryToUnityDivisionGBytes = binaryToUnityDivisionKBytes * binaryToUnityDivisionKBytes * binaryToUnityDivisionKBytes;
            // In 1024 mode, TB is MB squared, 1024^4. For example, 1,610,612,736 bytes gives 1.5
            // GB here, and about 1.61 GB in 1000 mode.
            binaryToUnityDivisionTBytes = binaryToUnityDivisionMBytes * binaryToUnityDivisionMBytes;
        }

        if (valueToCalculate >= binaryToUnityDivisionTBytes)
        {
            valueToCalculate = valueToCalculate / binaryToUnityDivisionTBytes;
            unit = "TB";
        }
        else if (valueToCalculate >= binaryToUnityDivisionGBytes)
        {
            // GBytes
            valueToCalculate = valueToCalculate / binaryToUnityDivisionGBytes;
            unit = "GB";
        }
        else if (valueToCalculate >= binaryToUnityDivisionMBytes)
        {
            // MBytes
            valueToCalculate = valueToCalculate / binaryToUnityDivisionMBytes;
            unit = "MB";
        }
        else if (valueToCalculate >= binaryToUnityDivisionKBytes)
        {
            // KBytes
            valueToCalculate = valueToCalculate / binaryToUnityDivisionKBytes;
            unit = "kB";
        }
        else if (valueToCalculate >= 1)
        {
            // BYTES
            unit = "Bytes";
        }
        else
        {
            bytes = "-";
        }

        if (unit != null)
        {
            // "#.##" keeps at most two decimals and drops trailing zeros, so 1536 in 1024 mode
            // gives "1.5 kB".
            bytes = string.Format(CultureInfo.CurrentCulture, "{0:#.##} {1}", valueToCalculate, unit);
        }

        return bytes;
    }

    /// <summary>
    /// Clones the object.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>the cloned object</returns>
    public static object? CloneObject(object? value)
    {
        object? objToCopy = null;

        if (value != null)
        {
            ICloneable? cloneable = value as ICloneable;
            if (cloneable != null)
            {
                // ICloneable does not say whether the copy is deep or shallow. Values that are not
                // cloneable are returned as the same reference.
                objToCopy = cloneable.Clone();
            }
            else
            {
                objToCopy = value;
            }
        }

        return objToCopy;
    }

    /// <summary>
    /// Makes the last of "." and "," the decimal point. If a comma comes after a point, the first
    /// point is removed and every comma becomes a point: "1.234,5" gives "1234.5", while "1,234.5"
    /// is kept as it is. A text with several points before a comma, such as "1.234.567,8", keeps
    /// its later points and then fails to parse.
    /// </summary>
    private static string ToInvariantString(object item)
    {
        var toParse = item.ToString()!;
        int iPointIndex = toParse.IndexOf('.');
        int iCommaIndex = toParse.IndexOf(',');

        if ((iPointIndex >= 0) || (iCommaIndex >= 0))
        {
            if (iCommaIndex > iPointIndex)
            {
                if (iPointIndex >= 0)
                {
                    toParse = toParse.Remove(iPointIndex, 1);
                }

                toParse = toParse.Replace(',', '.');
            }
        }

        return toParse;
    }
}
