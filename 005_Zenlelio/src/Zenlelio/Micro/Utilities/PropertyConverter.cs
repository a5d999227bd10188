/*
 * Converts property values to and from text: each reader takes a string and a fallback and, for
 * the inputs it catches, returns that fallback instead of throwing, while each writer produces
 * culture-independent text shaped for its matching reader. Numbers, booleans, enums, dates, time
 * spans and versions use .NET parsing and TypeConverters; geometry, colors, brushes and fonts use
 * the WPF parsers and converters. Lists and dictionaries are joined with '|', while numeric arrays
 * and point lists are joined with spaces. The only shared state is a set of cached converters and
 * a brush cache keyed by hex text, which is read and filled under a lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Zenlelio.Micro.Utilities;

using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Interfaces;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Diagnostics;
using SharedPatterns;
using SharedPatterns.Collections;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

public static class PropertyConverter
{
    /// <summary>
    /// Patterns tried in array order by GetDateTimeFromFormattedString, in both its offset pass and
    /// its culture pass, and the first pattern that matches wins, so moving a looser pattern
    /// earlier changes which reading a string gets. The one-letter entries are standard format
    /// specifiers whose real pattern comes from the culture used for the parse, so the same entry
    /// matches different text under different cultures.
    /// </summary>
    private static readonly string[] formats = new[]
    {
        "yyyy-MM-dd'T'HH:mm:ss.FFFFFFFK",
        "yyyy-MM-dd HH:mm:ss.FFFK",
        "yyyy-MM-dd HH:mm:ss",
        "dd/MM/yyyy HH:mm:ss",
        "d",
        "D",
        "F",
        "g",
        "G",
        "m",
        "R",
        "s",
        "t",
        "T",
        "u",
        "U",
        "y",
        "ddd dd MMM yyyy h:mm tt",
        "ddd dd MMM yyyy hh:mm tt",
        "ddd dd MMM yyyy H:mm tt",
        "ddd dd MMM yyyy HH:mm tt",
        "dddd dd MMM yyyy h:mm tt zzz",
        "dddd dd MMM yyyy hh:mm tt zzz",
        "dddd dd MMM yyyy H:mm tt zzz",
        "dddd dd MMM yyyy HH:mm tt zzz",
        "dddd dd MMM yyyy h:mm zzz",
        "dddd dd MMM yyyy hh:mm zzz",
        "dddd dd MMM yyyy H:mm zzz",
        "dddd dd MMM yyyy HH:mm zzz",
        "dddd dd MMM yyyy h:mm:ss",
        "dddd dd MMM yyyy hh:mm:ss",
        "dddd dd MMM yyyy H:mm:ss",
        "dddd dd MMM yyyy HH:mm:ss",
        "dddd, dd MMM yyyy HH:mm:ss",
        "dddd, dd. MMM yyyy HH:mm:ss",
        "dddd, dd MMMM yyyy HH:mm:ss",
        "dddd, dd. MMMM yyyy HH:mm:ss"
    };

    /// <summary>
    /// Cultures tried for each pattern, in this order, in the second pass of
    /// GetDateTimeFromFormattedString; when text fits the pattern of more than one culture, the
    /// earlier culture in this list decides the result.
    /// </summary>
    private static readonly string[] cultures = new[]
    {
        "de-DE",
        "en-US",
        "en-GB",
        "fr-FR",
        "es-ES",
        "pt-BR",
        "ja-JP",
        "zh-CN",
        "ko-KR",
        "it-IT"
    };

    /// <summary>
    /// Item separator for every list, collection, range and dictionary form below; the writers and
    /// the readers must use the same character.
    /// </summary>
    private const char StringDelimiter = '|';


    /// <summary>
    /// Shared converter instances that the boolean, double and integer methods reuse instead of
    /// creating one per call; none of them needs a WPF assembly.
    /// </summary>
    private static readonly BooleanConverter CachedBooleanConverter = new();
    private static readonly DoubleConverter CachedDoubleConverter = new();
    private static readonly Int32Converter CachedInt32Converter = new();

    /// <summary>
    /// The WPF brush converter and the brush cache, in a class of their own so that they are loaded
    /// only when a brush is converted (text, number and boolean conversions then run without
    /// PresentationCore, as under Mono).
    /// </summary>
    private static class WpfCache
    {
        /// <summary>
        /// Frozen brushes keyed by the exact hex text, read and filled only under a lock on this
        /// dictionary in GetCachedBrush, so "#FF0000" and "#ff0000" are separate entries.
        /// </summary>
        internal static readonly Dictionary<string, SolidColorBrush> BrushCache = new();
        internal static readonly BrushConverter CachedBrushConverter = new();
    }

    /// <summary>
    /// The WPF color converter, apart from the brushes: colors convert where only the color types
    /// load (under Mono, the runtime PresentationCore stand-in beside the programs).
    /// </summary>
    private static class ColorCache
    {
        internal static readonly ColorConverter CachedColorConverter = new();
    }

    /// <summary>
    /// Gets the boolean from string.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="defaultValue">if set to <c>true</c> [default value].</param>
    /// <returns>The result.</returns>
    public static bool GetBooleanFromString(this string value, bool defaultValue)
    {
        // Traced rules: null or empty returns defaultValue; text starting with '0', such as "0" or
        // "01", is false; text starting with any other digit is parsed as an int and is true only
        // when it parses to a value above zero, so "12" is true while "5x" fails, leaves temp at 0
        // and is false; anything else goes to BooleanConverter, and text it rejects, such as "yes"
        // or "-1", falls back to defaultValue.
        var returnValue = defaultValue;

        if (!string.IsNullOrEmpty(value))
        {
            try
            {
                if (value.Length <= 0)
                {
                    returnValue = false;
                    return returnValue;
                }

                // Checked before the int parse, so a leading zero gives false without parsing.
                if (value[0] == '0')
                {
                    returnValue = false;
                    return returnValue;
                }

                // char.IsNumber also accepts non-ASCII numeric characters such as superscript
                // digits, which int.TryParse then rejects, so they give false.
                if (char.IsNumber(value[0]))
                {
                    // The TryParse result is not checked: on failure, including values beyond the
                    // int range, temp stays 0 and the answer is false.
                    int.TryParse(value, out var temp);
                    returnValue = temp > 0;
                }
                else
                {
                    // BooleanConverter accepts "true" and "false" in any letter case and throws
                    // FormatException for other text, which the catch below turns into
                    // defaultValue.
                    returnValue =
                        (bool)CachedBooleanConverter.ConvertFromInvariantString(value);
                }
            }
            catch (ArgumentException)
            {
                returnValue = defaultValue;
            }
            catch (FormatException)
            {
                returnValue = defaultValue;
            }
        }

        return returnValue;
    }

    public static byte GetByteFromInvariantString(string value, byte defaultValue)
    {
        try
        {
            // Parses with the current culture and the default integer style; null
            // (ArgumentNullException is an ArgumentException), non-numeric text and values outside
            // 0..255, such as "256", all return defaultValue.
            return byte.Parse(value);
        }
        catch (ArgumentException)
        {
            return defaultValue;
        }
        catch (FormatException)
        {
            return defaultValue;
        }
        catch (OverflowException)
        {
            return defaultValue;
        }
    }

    /// <summary>
    /// Gets the double from invariant string.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="defaultValue">The default value.</param>
    public static double GetDoubleFromInvariantString(string value, double defaultValue)
    {
        if (!string.IsNullOrEmpty(value))
        {
            // Exactly "NaN" is matched first by ordinal comparison, so a NaN written by
            // GetInvariantStringFromDouble reads back as NaN.
            if (value == "NaN")
            {
                return double.NaN;
            }

            // NumberStyles.Float allows surrounding whitespace, a leading sign, a decimal point
            // and an exponent, but no thousands separator: "1.5e3" gives 1500, while "1,5" and
            // "1,000" fail and return defaultValue.
            if (double.TryParse(
                    value,
                    NumberStyles.Float,
                    CultureInfo.InvariantCulture,
                    out var result))
            {
                return result;
            }
        }

        return defaultValue;
    }

    /// <summary>
    /// Gets the boolean array from invariant string.
    /// </summary>
    /// <param name="booleansString">The booleans string.</param>
    public static bool[] GetBooleanArrayFromInvariantString(
        string booleansString)
    {
        if (string.IsNullOrEmpty(booleansString))
        {
            // Null or empty input gives an empty array, not null.
            return Array.Empty<bool>();
        }

        // Splitting on single spaces keeps empty entries, so "true  false" with two spaces yields
        // three tokens, and the empty middle token becomes true, the fallback used for every token
        // that does not parse.
        var numberStrings = booleansString.Split(' ');
        var count = numberStrings.Length;
        bool[] numbers = new bool[count];

        for (var i = 0; i < count; i++)
        {
            numbers[i] = GetBooleanFromString(numberStrings[i], true);
        }

        return numbers;
    }

    /// <summary>
    /// Gets the double array from invariant string.
    /// </summary>
    /// <param name="doublesString">The doubles string.</param>
    public static double[] GetDoubleArrayFromInvariantString(
        this string doublesString)
    {
        if (string.IsNullOrEmpty(doublesString))
        {
            return Array.Empty<double>();
        }

        // As with booleans, repeated spaces leave empty tokens, and each of them, like each token
        // that fails to parse, becomes 1.0: "1 x 2.5" gives [1, 1, 2.5].
        var numberStrings = doublesString.Split(' ');
        var count = numberStrings.Length;
        double[] numbers = new double[count];

        for (var i = 0; i < count; i++)
        {
            numbers[i] = GetDoubleFromInvariantString(numberStrings[i], 1.0);
        }

        return numbers;
    }

    /// <summary>
    /// Gets the int array from invariant string.
    /// </summary>
    /// <param name="intArrayString">The int array string.</param>
    public static int[] GetInt32ArrayFromInvariantString(
        string intArrayString)
    {
        if (string.IsNullOrEmpty(intArrayString))
        {
            return Array.Empty<int>();
        }

        // Unlike the boolean and double readers, this drops empty entries, so runs of spaces do
        // not create extra values.
        var numberStrings = intArrayString.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        var count = numberStrings.Length;
        int[] numbers = new int[count];

        // One token that fails ends the whole parse with null rather than a partial array.
        try
        {
            for (var i = 0; i < count; i++)
            {
                // Int32Converter reads in the invariant culture.
                numbers[i] = (int)CachedInt32Converter.ConvertFromInvariantString(numberStrings[i]);
            }
        }
        catch (NotSupportedException)
        {
            return null;
        }
        catch (InvalidCastException)
        {
            return null;
        }
        catch (ArgumentException)
        {
            return null;
        }
        catch (Exception ex) when (ex.GetType() == typeof(Exception))
        {
            // Int32Converter wraps a token it cannot parse in a plain Exception on .NET
            // Framework (in an ArgumentException on Mono).
            return null;
        }

        return numbers;
    }

    /// <summary>
    /// Gets the ushort array from invariant string.
    /// </summary>
    /// <param name="ushortstr">The ushortstr.</param>
    public static ushort[] GetUInt16ArrayFromInvariantString(
        string ushortstr)
    {
        // Parses as Int32 first and then narrows each value with Convert.ToUInt16, which throws
        // OverflowException for values outside 0..65535, such as "-1" or "70000"; that exception
        // is not caught here.
        var array = GetInt32ArrayFromInvariantString(ushortstr);
        return Array.ConvertAll(array, Convert.ToUInt16);
    }

    /// <summary>
    /// Gets the short array from invariant string.
    /// </summary>
    /// <param name="shortstr">The shortstr.</param>
    public static short[] GetInt16ArrayFromInvariantString(
        string shortstr)
    {
        // Takes the same path as the ushort reader, narrowing to the -32768..32767 range of
        // Convert.ToInt16.
        var array = GetInt32ArrayFromInvariantString(shortstr);
        return Array.ConvertAll(array, Convert.ToInt16);
    }

    /// <summary>
    /// Gets the enum from string.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="type">The type.</param>
    public static object GetEnumFromString(string value, Type type)
    {
        // Enum.Parse is case-sensitive and throws ArgumentException for an unknown name; it also
        // accepts numeric text and comma-separated names for combined values.
        return Enum.Parse(type, value);
    }

    public static TEnum GetEnumFromString<TEnum>(this string value,
        TEnum defaultValue) where TEnum : struct, Enum
    {
        // Enum.TryParse does not throw here: an unknown name or null gives defaultValue. Numeric
        // text is accepted as it stands, so "42" yields (TEnum)42 even when no member has that
        // value.
        return !Enum.TryParse<TEnum>(value, out var result)
            ? defaultValue
            : result;
    }

    /// <summary>The enum value named by the string; the enum's default value when it names none.</summary>
    public static TEnum GetEnumFromString<TEnum>(string value) where TEnum : struct, Enum
    {
        // default(TEnum) is the value zero, whether or not a member is defined with it.
        return GetEnumFromString(value, default(TEnum));
    }

    /// <summary>
    /// Gets the line draw style from its invariant string (as GetInvariantStringFromEnum writes it).
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="defaultValue">The style when the string names none.</param>
    public static LineDrawStyle GetLineDrawStyleFromInvariantString(string value, LineDrawStyle defaultValue)
    {
        // Names written by GetInvariantStringFromEnum read back here; matching is case-sensitive.
        return GetEnumFromString(value, defaultValue);
    }

    /// <summary>
    /// Gets the fill style from its invariant string (as GetInvariantStringFromEnum writes it).
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="defaultValue">The style when the string names none.</param>
    public static FillStyle GetFillStyleFromInvariantString(string value, FillStyle defaultValue)
    {
        return GetEnumFromString(value, defaultValue);
    }

    public static TEnum? GetNullableEnumFromString<TEnum>(string value)
        where TEnum : struct
    {
        // Returns null rather than a fallback member when the text names none, so callers can tell
        // a missing value from the zero member. TEnum has only a struct constraint, and a non-enum
        // struct makes Enum.TryParse throw ArgumentException.
        return Enum.TryParse<TEnum>(value, out var tenum)
            ? tenum
            : null;
    }

    /// <summary>
    /// Gets the int from string.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="defaultValue">The default value.</param>
    public static int GetInt32FromString(this string value, int defaultValue)
    {
        // int.TryParse uses the current culture and allows surrounding whitespace and a leading
        // sign; null, empty, "1.5" and out-of-range text give defaultValue. The unsigned and Int64
        // readers below follow the same rule.
        return !int.TryParse(value, out var result) ? defaultValue : result;
    }

    /// <summary>
    /// Gets the uint16 from string.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="defaultValue">The default value.</param>
    public static ushort GetUShort16FromString(string value, ushort defaultValue)
    {
        // Negative text such as "-1" fails for an unsigned type and gives defaultValue.
        return !ushort.TryParse(value, out var result) ? defaultValue : result;
    }

    /// <summary>
    /// Gets the uint32 from string.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="defaultValue">The default value.</param>
    public static uint GetUInt32FromString(string value, uint defaultValue)
    {
        return !uint.TryParse(value, out var result) ? defaultValue : result;
    }

    /// <summary>
    /// Gets the uint64 from string.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="defaultValue">The default value.</param>
    public static ulong GetUInt64FromString(string value, ulong defaultValue)
    {
        return !ulong.TryParse(value, out var result) ? defaultValue : result;
    }
    
    public static long GetInt64FromString(string value, long defaultValue)
    {
        return !long.TryParse(value, out var result) ? defaultValue : result;
    }

    public static Guid GetGuidFromString(string value, Guid defaultValue)
    {
        // Guid.TryParse accepts the hyphenated form that GetInvariantStringFromGuid writes, as
        // well as the other standard Guid forms.
        return !Guid.TryParse(value, out var result) ? defaultValue : result;
    }

    /// <summary>
    /// Gets the rect from string.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="defaultValue">The default value.</param>
    public static Rect GetRectFromString(string value, Rect defaultValue)
    {
        var result = defaultValue;

        // The literal "0" counts as unset and returns defaultValue without parsing.
        if (!string.IsNullOrEmpty(value) && !value.Equals("0"))
        {
            try
            {
                // Rect.Parse reads "x,y,width,height" in the invariant culture, or the word
                // "Empty"; a negative width or height throws, and that error, like every other,
                // falls to the catch.
                result = Rect.Parse(value);
            }
            catch
            {
                result = defaultValue;
            }
        }

        return result;
    }

    /// <summary>
    /// Gets the int32 rect from string.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="defaultValue">The default value.</param>
    public static Int32Rect GetInt32RectFromString(string value, Int32Rect defaultValue)
    {
        if (string.IsNullOrEmpty(value))
        {
            return defaultValue;
        }

        try
        {
            // Builds a new converter on each call; the four catch blocks turn its failures into
            // defaultValue.
            return (Int32Rect)new Int32RectConverter().ConvertFromInvariantString(value);
        }
        catch (NotSupportedException)
        {
            return defaultValue;
        }
        catch (InvalidCastException)
        {
            return defaultValue;
        }
        catch (FormatException)
        {
            return defaultValue;
        }
        catch (InvalidOperationException)
        {
            return defaultValue;
        }
    }

    public static DateTime GetDateTimeFromRoundTripFormatString(string value,
        DateTime defaultValue)
    {
        if (string.IsNullOrEmpty(value))
        {
            return defaultValue;
        }

        // The first attempt keeps the kind the text states: a trailing "Z" gives Utc, an explicit
        // offset gives Local converted to this machine's time, and text with no zone gives
        // Unspecified.
        if (DateTime.TryParse(value, CultureInfo.InvariantCulture, 
                DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | 
                DateTimeStyles.AllowInnerWhite | DateTimeStyles.RoundtripKind, out var result))
        {
            // Unspecified is relabelled as Local with SpecifyKind, which changes only the label
            // and not the clock value, so text with no zone is read as local time.
            return result.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(result, DateTimeKind.Local) : result;
        }

        // If roundtrip parsing fails, try standard parsing with ambiguity style.
        if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AllowLeadingWhite | 
                DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeLocal, out result))
        {
            return result.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(result, DateTimeKind.Local) : result;        
        }
        
        // The last attempt uses the machine's current culture, so text in a local format can still
        // be read, but the result then depends on the machine's settings.
        if (DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.AllowLeadingWhite | 
                DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeLocal, out result))
        {
            return result.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(result, DateTimeKind.Local) : result;        
        }

        return defaultValue;
    }

    public static DateTime GetDateTimeFromFormattedString(string value,
        DateTime defaultValue)
    {
        if (string.IsNullOrEmpty(value))
        {
            return defaultValue;
        }

        // try to parse as date time offset and get local time for given offset
        foreach (var format in formats)
        {
            // This pass uses the current culture only. For patterns without an offset, the parser
            // assumes the machine's local offset, so on a machine whose offset is zero such text
            // takes the Utc branch below.
            if (DateTimeOffset.TryParseExact(value, format,
                    CultureInfo.CurrentCulture,
                    DateTimeStyles.AllowWhiteSpaces,
                    out var tryValueDto))
            {
                // A zero offset keeps the clock value and labels it Utc; any other offset is
                // converted to this machine's local time. For example, a time at +02:00 read on a
                // machine at +01:00 comes back one hour earlier, labelled Local.
                return tryValueDto.Offset.Equals(new TimeSpan(0))
                    ? // must be UTC                    
                    DateTime.SpecifyKind(tryValueDto.DateTime, DateTimeKind.Utc)
                    : tryValueDto.DateTime.Kind == DateTimeKind.Unspecified
                        ? DateTime.SpecifyKind(tryValueDto.LocalDateTime, DateTimeKind.Local)
                        : tryValueDto.DateTime;
            }
        }


        // try to parse general
        foreach (var format in formats)
        {
            // Reached only when no pattern matched in the current culture. The pattern is the
            // outer loop, so an earlier pattern in any culture wins over a later pattern in the
            // first culture.
            foreach (var cultureString in cultures)
            {
                // CultureInfo.GetCultureInfo returns cached read-only instances, so the nested
                // loops do not build a new culture on each try.
                if (DateTime.TryParseExact(value, format,
                        CultureInfo.GetCultureInfo(cultureString),
                        DateTimeStyles.AllowWhiteSpaces,
                        out var tryValue))
                {
                    // Zone-less results are labelled Local without shifting the clock value, as in
                    // the round-trip reader.
                    return tryValue.Kind == DateTimeKind.Unspecified
                        ? DateTime.SpecifyKind(tryValue, DateTimeKind.Local)
                        : tryValue;
                }
            }
        }

        return defaultValue;
    }

    /// <summary>
    /// Tries the parse date time.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="defaultValue">The default value.</param>
    /// <returns>
    /// The parsed date time.
    /// </returns>
    public static DateTime GetDateTimeFromStringByHeuristik(string value,
        DateTime defaultValue)
    {
        if (string.IsNullOrEmpty(value))
        {
            return defaultValue;
        }

        // Makes the same invariant round-trip attempt as GetDateTimeFromRoundTripFormatString, but
        // every result here keeps the Kind the parse gave it, including Unspecified.
        if (DateTime.TryParse(value, CultureInfo.InvariantCulture,
                DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | 
                DateTimeStyles.AllowInnerWhite | DateTimeStyles.RoundtripKind,
                out var result))
        {
            return result;
        }

        if (DateTime.TryParse(value, CultureInfo.InvariantCulture,
                DateTimeStyles.AllowWhiteSpaces,
                out result))
        {
            return result;
        }

        // Fixed fallbacks run in this order: en-US, then de-DE, then the thread's current culture.
        // The first culture that reads the text decides, so reordering them changes results for
        // text that more than one culture accepts; each call creates new CultureInfo instances.
        if (DateTime.TryParse(value, new CultureInfo("en-US"),
                DateTimeStyles.AllowWhiteSpaces, out result))
        {
            return result;
        }

        if (DateTime.TryParse(value, new CultureInfo("de-DE"),
                DateTimeStyles.AllowWhiteSpaces, out result))
        {
            return result;
        }

        if (DateTime.TryParse(value, out result))
        {
            return result;
        }

        return defaultValue;
    }

    /// <summary>
    /// Gets the round trip format string from date time.
    /// </summary>
    /// <param name="value">The value.</param>
    public static string GetRoundTripFormatStringFromDateTime(DateTime value)
    {
        // The round-trip "o" format keeps all seven fractional digits and the Kind: Utc ends in
        // "Z", Local carries the machine offset, and Unspecified has no suffix;
        // GetDateTimeFromRoundTripFormatString reads it back.
        return value.ToString("o", CultureInfo.InvariantCulture);
    }

    public static TimeSpan GetTimeSpanFromString(string value, TimeSpan defaultValue)
    {
        if (string.IsNullOrEmpty(value))
        {
            return defaultValue;
        }

        // TimeSpan.TryParse uses the current culture and reads forms such as "1.02:03:04" or
        // "00:30:00", which is the form GetStringFromTimeSpan writes.
        if (TimeSpan.TryParse(value, out var parsedTimeSpan))
        {
            return parsedTimeSpan;
        }

        try
        {
            // Fallback for ISO 8601 durations: "PT1H30M" reads as one hour and thirty minutes.
            return System.Xml.XmlConvert.ToTimeSpan(value);
        }
        catch (FormatException)
        {
            // ignore
        }

        return defaultValue;
    }

    public static string GetStringFromTimeSpan(TimeSpan value)
    {
        // TimeSpan.ToString() uses the constant format "[-][d.]hh:mm:ss[.fffffff]", which does not
        // depend on culture and which GetTimeSpanFromString reads back.
        return value.ToString();
    }
    
    /// <summary>
    /// Gets the size from string.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="defaultValue">The default value.</param>
    public static Size GetSizeFromString(this string value,
        Size defaultValue)
    {
        var result = defaultValue;

        if (!string.IsNullOrEmpty(value))
        {
            try
            {
                // Size.Parse reads "width,height" in the invariant culture, or "Empty"; a negative
                // size throws and lands in the catch, along with every other error.
                result = Size.Parse(value);
            }
            catch
            {
                result = defaultValue;
            }
        }

        return result;
    }

    public static Version GetVersionFromString(string value,
        Version defaultValue)
    {
        Version result = defaultValue;

        if (!string.IsNullOrEmpty(value))
        {
            // On failure TryParse sets result to null, overwriting the default, and the ?? below
            // restores it. Version needs two to four numeric parts, so "3" alone fails.
            Version.TryParse(value, out result);
        }

        return result ?? defaultValue;
    }    

    /// <summary>
    /// Gets the point from string.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="defaultValue">The default value.</param>
    public static Point GetPointFromString(string value,
        Point defaultValue)
    {
        Point result = defaultValue;

        if (!string.IsNullOrEmpty(value))
        {
            try
            {
                // Point.Parse takes two invariant numbers, "x,y".
                result = Point.Parse(value);
            }
            catch
            {
                result = defaultValue;
            }
        }

        return result;
    }

    /// <summary>
    /// Gets the point from string.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="defaultValue">The default value.</param>
    public static Point3D GetPoint3DFromString(string value,
        Point3D defaultValue)
    {
        Point3D result = defaultValue;

        if (!string.IsNullOrEmpty(value))
        {
            try
            {
                // Point3D.Parse takes three invariant numbers, "x,y,z".
                result = Point3D.Parse(value);
            }
            catch
            {
                result = defaultValue;
            }
        }

        return result;
    }

    /// <summary>
    /// Gets the brush from invariant string.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="defaultValue">The default value.</param>
    public static Brush GetBrushFromInvariantString(
        string value, Brush defaultValue)
    {
        Brush result = defaultValue;
        // There are three routes. Text starting with "<" is XAML, as GetInvariantStringFromBrush
        // writes for brushes that are not solid; text starting with "#" is a hex color served from
        // the shared cache; any other text, such as a color name, goes through the converter on
        // every call.
        if (!string.IsNullOrEmpty(value))
        {
            if (value.StartsWith("<")) // created via xamlwriter
            {
                try
                {
                    using var textReader = new StringReader(value);
                    using var xmlReader = System.Xml.XmlReader.Create(textReader);
                    // A document that loads but is not a Brush gives null here, and red replaces
                    // it below.
                    result = XamlReader.Load(xmlReader) as Brush;
                }
                catch (Exception ex)
                {
                    // A failure is logged as a warning when a log service is registered, and
                    // becomes a red brush rather than the default, so a bad stored value is
                    // visible on screen.
                    ApplicationServiceProvider.Instance?
                        .TryGetService<ILocalEventLogService>()?
                        .Add(LocalEventType.Warning, ex);
                    result = Brushes.Red;
                }
            }
            else
            {
                try
                {
                    if (value.StartsWith("#"))
                    {
                        // Each distinct hex string maps to one frozen instance shared by every
                        // caller.
                        result = GetCachedBrush(value);
                    }
                    else
                    {
                        result = WpfCache.CachedBrushConverter.ConvertFromInvariantString(value) as Brush;
                    }
                }
                catch (Exception ex)
                {
                    ApplicationServiceProvider.Instance?
                        .TryGetService<ILocalEventLogService>()?
                        .Add(LocalEventType.Warning, ex);
                    result = Brushes.Red;
                }
            }
        }

        // Red also replaces a null defaultValue when value is empty.
        result ??= Brushes.Red;
        // The returned brush is frozen, including a default the caller passed in, so it can be
        // shared across threads and can no longer be modified; freezing a brush that is already
        // frozen does nothing.
        result.Freeze();
        return result;
    }
    
    /// <summary>
    /// Reads a font style written in its invariant form ("Normal", "Italic", "Oblique"); the default
    /// for an empty or unknown value.
    /// </summary>
    public static FontStyle GetFontStyleFromInvariantString(string value, FontStyle defaultValue)
    {
        if (string.IsNullOrEmpty(value))
        {
            return defaultValue;
        }
        try
        {
            // Builds a new converter on each call; the filter catches only the three parse
            // failures, so any other exception still propagates.
            return (FontStyle)new FontStyleConverter().ConvertFromInvariantString(value);
        }
        catch (Exception ex) when (ex is FormatException || ex is NotSupportedException || ex is ArgumentException)
        {
            return defaultValue;
        }
    }

    /// <summary>
    /// Reads a font weight written in its invariant form ("Normal", "Bold", "700"...); the default
    /// for an empty or unknown value.
    /// </summary>
    public static FontWeight GetFontWeightFromInvariantString(string value, FontWeight defaultValue)
    {
        if (string.IsNullOrEmpty(value))
        {
            return defaultValue;
        }
        try
        {
            // Numeric weights such as "700" are accepted as well as names like "Bold"; failures
            // outside the three filtered types still propagate.
            return (FontWeight)new FontWeightConverter().ConvertFromInvariantString(value);
        }
        catch (Exception ex) when (ex is FormatException || ex is NotSupportedException || ex is ArgumentException)
        {
            return defaultValue;
        }
    }

    public static Color GetColorFromString(string value, Color defaultValue) 
    {
        Color result = defaultValue;

        if (!string.IsNullOrEmpty(value))
        {
            try
            {
                // The static ColorConverter.ConvertFromString reads named colors, the "#RGB",
                // "#ARGB", "#RRGGBB" and "#AARRGGBB" forms, and "sc#" text; only ArgumentException
                // and FormatException fall back to the default.
                result = (Color)ColorConverter.ConvertFromString(value);
            }
            catch (ArgumentException)
            {
                result = defaultValue;
            }
            catch (FormatException)
            {
                result = defaultValue;
            }
        }

        return result;
    }

    public static Color GetColorFromInvariantString(string value, Color defaultValue)
    {
        Color result = defaultValue;

        if (!string.IsNullOrEmpty(value))
        {
            try
            {
                // have to do this manually because the converter does not parse alpha values
                if (value.StartsWith("#") && value.Length > 7 && value.Length != 7 && value.Length != 9)
                {
                    // Reached for "#" text of length 8 or of 10 and more. The last six characters
                    // are read as red, green and blue, anything between "#" and them is dropped,
                    // and the result is opaque: "#FAABBCC" gives R=AA, G=BB, B=CC. Lengths 7 and 9
                    // ("#RRGGBB" and "#AARRGGBB") skip this branch and go to the converter.
                    var length = value.Length;
                    var b = value.Substring(length - 2, 2);
                    var g = value.Substring(length - 4, 2);
                    var r = value.Substring(length - 6, 2);

                    // byte.Parse with AllowHexSpecifier throws FormatException for a pair that is
                    // not hex, such as "GG", which the catch below turns into the default.
                    result = Color.FromRgb(
                        byte.Parse(r, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture),
                        byte.Parse(g, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture),
                        byte.Parse(b, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture)
                    );
                }
                else // try both but be more permissive
                {
                    // The converter handles names, short forms and "#AARRGGBB", so a color written
                    // by GetInvariantStringFromColor reads back with its alpha.
                    result = (Color)ColorCache.CachedColorConverter.ConvertFromInvariantString(value);
                }
            }
            catch (ArgumentException)
            {
                result = defaultValue;
            }
            catch (NotSupportedException)
            {
                result = defaultValue;
            }
            catch (FormatException)
            {
                result = defaultValue;
            }
        }

        return result;
    }

    /// <summary>
    /// Gets the PointCollection from invariant string.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="defaultValue">The default value.</param>
    /// <returns>The PointCollection.</returns>
    public static PointCollection GetPointCollectionFromInvariantString(string value, PointCollection defaultValue)
    {
        PointCollection result = defaultValue;

        if (!string.IsNullOrEmpty(value))
        {
            try
            {
                // PointCollection.Parse reads invariant numbers in pairs, so "1,2 3,4" gives the
                // two points (1,2) and (3,4).
                result = PointCollection.Parse(value);
            }
            catch (NotSupportedException)
            {
                result = defaultValue;
            }
            catch (FormatException)
            {
                result = defaultValue;
            }
            catch (InvalidOperationException)
            {
                result = defaultValue;
            }
        }

        return result;
    }

    /// <summary>
    /// Gets the PointCollection from invariant string.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="defaultValue">The default value.</param>
    /// <returns>The PointCollection.</returns>
    public static ObservableCollection<Point> GetPointCollectionFromInvariantString(string value, ObservableCollection<Point> defaultValue)
    {
        ObservableCollection<Point> result = defaultValue;

        if (!string.IsNullOrEmpty(value))
        {
            try
            {
                // Parsed before the default collection is touched, so a failed parse leaves that
                // collection unchanged.
                var pointCollection = PointCollection.Parse(value);
                // On success the caller's default collection is itself cleared and refilled, so
                // the same instance comes back with new contents and raises its change
                // notifications; a new collection is created only when the default is null.
                result ??= new ObservableCollection<Point>();
                result.Clear();
                foreach (var point in pointCollection)
                {
                    result.Add(point);
                }
            }
            catch (NotSupportedException)
            {
                result = defaultValue;
            }
            catch (FormatException)
            {
                result = defaultValue;
            }
            catch (InvalidOperationException)
            {
                result = defaultValue;
            }
        }

        return result;
    }

    /// <summary>
    /// Gets the PointCollection from invariant string.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="defaultValue">The default value.</param>
    /// <returns>The PointCollection.</returns>
    public static ObservablePointCollection GetPointCollectionFromInvariantString(string value, ObservablePointCollection defaultValue)
    {
        ObservablePointCollection result = defaultValue;

        if (!string.IsNullOrEmpty(value))
        {
            try
            {
                // The default instance is not cleared or refilled here; the result is whatever
                // Parse returns.
                result = ObservablePointCollection.Parse(value);
            }
            catch (NotSupportedException)
            {
                result = defaultValue;
            }
            catch (FormatException)
            {
                result = defaultValue;
            }
        }

        return result;
    }
    
    public static IList<Point> GetPointCollectionFromInvariantString(string value, IList<Point> defaultValue)
    {
        IList<Point> result = defaultValue;

        if (!string.IsNullOrEmpty(value))
        {
            try
            {
                var ci = CultureInfo.InvariantCulture;
                TokenizerHelper th = new TokenizerHelper(value, ci);
                var points = new List<Point>();
                while (th.NextToken())
                {
                    Point pt = new Point(Convert.ToDouble(th.GetCurrentToken(), ci), Convert.ToDouble(th.NextTokenRequired(), ci));
                    points.Add(pt);
                }

                // Assigned only after every pair has parsed, so an error partway through returns
                // defaultValue rather than a partial list.
                result = points;
            }
            catch (InvalidOperationException)
            {
                result = defaultValue;
            }
            catch (NotSupportedException)
            {
                result = defaultValue;
            }
            catch (FormatException)
            {
                result = defaultValue;
            }
        }

        return result;
    }

    /// <summary>
    /// Gets the string from non empty string.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="defaultValue">The default value.</param>
    public static string GetStringFromNonEmptyString(string value, string defaultValue)
    {
        // Whitespace-only text is not empty and is returned as it stands.
        return string.IsNullOrEmpty(value) ? defaultValue : value;
    }

    /// <summary>
    /// Gets the visibility from string.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="defaultValue">The default value.</param>
    public static Visibility GetVisibilityFromString(string value, Visibility defaultValue)
    {
        Visibility result = defaultValue;

        if (!string.IsNullOrEmpty(value))
        {
            try
            {
                // Enum.Parse is case-sensitive here and also accepts numbers, so "5" gives an
                // undefined Visibility value rather than the default.
                result = (Visibility)Enum.Parse(typeof(Visibility), value);
            }
            catch (ArgumentException)
            {
                result = defaultValue;
            }
        }

        return result;
    }

    public static System.Collections.Specialized.StringCollection GetStringCollectionFromString(string value, System.Collections.Specialized.StringCollection defaultValue)
    {
        if (!string.IsNullOrEmpty(value))
        {
            System.Collections.Specialized.StringCollection stringCollection = new System.Collections.Specialized.StringCollection();
            stringCollection.Clear();
            // Empty parts are dropped, so the '|' that GetInvariantStringFromStringCollection
            // writes after each item adds no entry: "a|b|" gives "a" and "b".
            var values = value.Split(StringDelimiter);
            foreach (var s in values)
            {
                if (!string.IsNullOrEmpty(s))
                {
                    stringCollection.Add(s);
                }
            }
            return stringCollection;
        }
        return defaultValue;
    }

    public static IList<string> GetStringListFromString(string value, IList<string> defaultValue)
    {
        if (!string.IsNullOrEmpty(value))
        {
            List<string> stringList = new List<string>();
            // Empty parts are dropped as in the StringCollection reader, so "a||b|" gives ["a",
            // "b"].
            var values = value.Split(StringDelimiter);
            foreach (var s in values)
            {
                if (!string.IsNullOrEmpty(s))
                {
                    stringList.Add(s);
                }
            }

            return stringList;
        }

        return defaultValue;
    }

    public static IList<double> GetDoubleListFromString(string value, IList<double> defaultValue)
    {
        if (!string.IsNullOrEmpty(value))
        {
            List<double> collection = new List<double>();
            var values = value.Split(StringDelimiter);
            foreach (var s in values)
            {
                if (!string.IsNullOrEmpty(s))
                {
                    // A non-empty part that fails to parse becomes NaN rather than being skipped,
                    // so positions are kept: "1|x|2|" gives [1, NaN, 2].
                    var d = GetDoubleFromInvariantString(s, double.NaN);
                    collection.Add(d);
                }
            }

            return collection;
        }

        return defaultValue;
    }

    public static Range<double> GetDoubleRangeFromString(string value, Range<double> defaultValue)
    {
        if (!string.IsNullOrEmpty(value))
        {
            // The first two parts are read as min then max, in the order
            // GetInvariantStringFromDoubleRange writes them; a part that fails to parse becomes
            // NaN, and any part after the second is ignored.
            var values = value.Split(StringDelimiter);
            var a = GetDoubleFromInvariantString(values[0], double.NaN);
            var b = GetDoubleFromInvariantString(values[1], double.NaN);

            return Range.Create(a, b);
        }

        return defaultValue;
    }
    
    public static IDictionary<string, double> GetDictionaryFromString(string value, IDictionary<string, double> defaultValue) 
    {
        if (!string.IsNullOrEmpty(value))
        {
            Dictionary<string, double> dictionary = new Dictionary<string, double>();
            // Empty parts are removed before the count check, so the writer's trailing '|' does no
            // harm: "a|1|b|2|" gives four parts and two entries.
            var values = value.Split(new[] { StringDelimiter }, StringSplitOptions.RemoveEmptyEntries);
            // An odd number of parts means a key without a value, and the whole string then
            // returns defaultValue.
            if (values.Length % 2 > 0)
            {
                return defaultValue;
            }
            for (var i = 0; i < values.Length; i = i + 2) 
            {
                if (!string.IsNullOrEmpty(values[i]) && !string.IsNullOrEmpty(values[i + 1])) 
                {
                    Pair<string, double> pair = new Pair<string, double>();
                    pair.First = values[i];
                    // A value that fails to parse is stored as 0; a repeated key makes
                    // Dictionary.Add throw ArgumentException, which is not caught here.
                    pair.Second = GetDoubleFromInvariantString(values[i + 1], 0);
                    dictionary.Add(pair.First, pair.Second);
                }
            }

            return dictionary;
        }

        return defaultValue;
    }

    public static IDictionary<string, string> GetDictionaryFromString(string value, IDictionary<string, string> defaultValue) 
    {
        if (!string.IsNullOrEmpty(value))
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            // Empty parts are kept here so that empty values survive: "a||b|x" gives a → "" and b
            // → "x". A pair whose key is empty is skipped together with its value.
            var values = value.Split(StringDelimiter);
            if (values.Length % 2 > 0)
            {
                return defaultValue;
            }
            for (var i = 0; i < values.Length; i = i + 2)
            {
                if (!string.IsNullOrEmpty(values[i]) && values[i + 1] != null)
                {
                    // A repeated key throws ArgumentException from Dictionary.Add.
                    dictionary.Add(values[i], values[i + 1]);
                }
            }

            return dictionary;
        }

        return defaultValue;
    }

    public static IDictionary<string, IList<string>> GetDictionaryFromString(string value,
        IDictionary<string, IList<string>> defaultValue)
    {
        if (!string.IsNullOrEmpty(value))
        {
            Dictionary<string, IList<string>> dictionary = new Dictionary<string, IList<string>>();
            // The layout is key|count|items, repeated for each entry, as
            // GetInvariantStringFromDictionary writes lists. Tracing "a|2|x|y|b|1|z": at i=1 the
            // key is "a" with count 2, so values[2] and values[3] are taken; i then becomes 4 and
            // the loop step makes it 5, giving key values[4]="b" and count 1. The index i
            // therefore always points at a count, with its key at i-1.
            var values = value.Split(StringDelimiter);
            // Fewer than two parts cannot hold even one key and count, so defaultValue is
            // returned.
            if (values.Length < 2)
            {
                return defaultValue;
            }
            for (var i = 1; i < values.Length; i = i + 1)
            {
                var key = values[i - 1];
                if (values.Length < i + 1)
                {
                    return defaultValue;
                }
                // A count that is not a non-negative integer returns defaultValue for the whole
                // string.
                var size = GetInt32FromString(values[i], -1);
                if (size < 0)
                {
                    return defaultValue;
                }
                // A count larger than the parts left returns defaultValue instead of reading past
                // the end.
                if (values.Length < i + size + 1)
                {
                    return defaultValue;
                }
                var myList = new List<string>();
                for (var a = 1; a <= size; a++)
                {
                    myList.Add(values[i + a]);
                }

                // A repeated key throws ArgumentException from Dictionary.Add.
                dictionary.Add(key, myList);
                // move to next key super magic!
                i = i + size + 1;
            }

            return dictionary;
        }

        return defaultValue;
    }

    /// <summary>
    /// Gets the invariant string from boolean.
    /// </summary>
    /// <param name="value">if set to <c>true</c> [value].</param>
    public static string GetInvariantStringFromBoolean(this bool value)
    {
        // BooleanConverter gives "True" or "False", and lowering yields "true" or "false", which
        // GetBooleanFromString reads back.
        return CachedBooleanConverter.ConvertToInvariantString(value).ToLowerInvariant();
    }

    /// <summary>
    /// Gets the invariant string from boolean array.
    /// </summary>
    /// <param name="values">The values.</param>
    public static string GetInvariantStringFromBooleanArray(bool[] values)
    {
        var sb = new System.Text.StringBuilder();
        var count = values?.Length ?? 0;
        for (var i = 0; i < count; i++)
        {
            // There is no separator after the last value, and bools format as "True"/"False", so
            // [true, false] gives "True False".
            sb.AppendFormat(CultureInfo.InvariantCulture, (i < count - 1) ? "{0} " : "{0}", values[i]);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Gets the invariant string from double.
    /// </summary>
    /// <param name="value">The value.</param>
    public static string GetInvariantStringFromDouble(this double value)
    {
        // G14 keeps 14 significant digits, so 0.1 + 0.2 (0.30000000000000004) is written as "0.3",
        // and a value that needs more digits does not read back bit for bit.
        return value.ToString("G14", CultureInfo.InvariantCulture);
    }

    public static string GetInvariantStringFromDouble(this double value, int digits)
    {
        // Math.Round rounds halves to even, so 2.5 with 0 digits gives "2" and 0.125 with 2 digits
        // gives "0.12"; digits must lie in 0..15, or Math.Round throws.
        return CachedDoubleConverter.ConvertToInvariantString(Math.Round(value, digits));
    }

    /// <summary>
    /// Gets the invariant string from double array.
    /// </summary>
    /// <param name="values">The values.</param>
    public static string GetInvariantStringFromDoubleArray(double[] values)
    {
        var sb = new System.Text.StringBuilder();
        int count = values?.Length ?? 0;
        for (var i = 0; i < count; i++)
        {
            // Each double uses default invariant formatting through AppendFormat rather than the
            // G14 form of GetInvariantStringFromDouble; GetDoubleArrayFromInvariantString splits
            // the result back on spaces.
            sb.AppendFormat(CultureInfo.InvariantCulture, (i < count - 1) ? "{0} " : "{0}", values[i]);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Gets the invariant string from int array.
    /// </summary>
    /// <param name="values">The values.</param>
    public static string GetInvariantStringFromInt32Array(int[] values)
    {
        var sb = new System.Text.StringBuilder();
        int count = values?.Length ?? 0;
        for (var i = 0; i < count; i++)
        {
            // Values are joined by single spaces with none after the last, which matches
            // GetInt32ArrayFromInvariantString.
            sb.AppendFormat(CultureInfo.InvariantCulture, (i < count - 1) ? "{0} " : "{0}",
                CachedInt32Converter.ConvertToInvariantString(
                    values[i]));
        }

        return sb.ToString();
    }

    /// <summary>
    /// Gets the invariant string from ushort array.
    /// </summary>
    /// <param name="values">The values.</param>
    public static object GetInvariantStringFromUInt16Array(ushort[] values)
    {
        // The text is returned typed as object. Each element goes through the shared Int32
        // converter, and GetUInt16ArrayFromInvariantString is the matching reader.
        var sb = new System.Text.StringBuilder();
        int count = values?.Length ?? 0;
        for (var i = 0; i < count; i++)
        {
            sb.AppendFormat(CultureInfo.InvariantCulture, (i < count - 1) ? "{0} " : "{0}",
                CachedInt32Converter.ConvertToInvariantString(
                    values[i]));
        }

        return sb.ToString();
    }

    /// <summary>
    /// Gets the invariant string from short array.
    /// </summary>
    /// <param name="values">The values.</param>
    public static object GetInvariantStringFromInt16Array(short[] values)
    {
        // The text is returned typed as object; GetInt16ArrayFromInvariantString is the matching
        // reader.
        var sb = new System.Text.StringBuilder();
        int count = values?.Length ?? 0;
        for (var i = 0; i < count; i++)
        {
            sb.AppendFormat(CultureInfo.InvariantCulture, (i < count - 1) ? "{0} " : "{0}",
                CachedInt32Converter.ConvertToInvariantString(
                    values[i]));
        }

        return sb.ToString();
    }

    /// <summary>
    /// Gets the invariant string from enum.
    /// </summary>
    /// <param name="value">The value.</param>
    public static string GetInvariantStringFromEnum<T>(this T value)
    {
        // Builds a new EnumConverter on each call; the member name it writes is what the enum
        // readers above parse.
        var ec = new EnumConverter(typeof(T));
        return ec.ConvertToInvariantString(value);
    }

    /// <summary>
    /// Gets the invariant string from enum.
    /// </summary>
    /// <param name="type">The type.</param>
    /// <param name="value">The value.</param>
    public static string GetInvariantStringFromEnum(Type type, object value)
    {
        var ec = new EnumConverter(type);
        return ec.ConvertToInvariantString(value);
    }

    /// <summary>
    /// Gets the invariant string from guid.
    /// </summary>
    /// <param name="value">The value.</param>
    public static string GetInvariantStringFromGuid(Guid value)
    {
        var conv = new GuidConverter();
        // GuidConverter writes the hyphenated 36-character form, which GetGuidFromString reads
        // back.
        return conv.ConvertToInvariantString(value);
    }

    /// <summary>
    /// Gets the invariant string from int.
    /// </summary>
    /// <param name="value">The value.</param>
    public static string GetInvariantStringFromInt32(this int value)
    {
        return CachedInt32Converter.ConvertToInvariantString(value);
    }

    /// <summary>
    /// Gets the invariant string from byte.
    /// </summary>
    /// <param name="value">The value.</param>
    public static string GetInvariantStringFromByte(byte value)
    {
        // GetByteFromInvariantString is the matching reader.
        var conv = new ByteConverter();
        return conv.ConvertToInvariantString(value);
    }

    public static string GetInvariantStringFromInt64(long value)
    {
        var conv = new Int64Converter();
        return conv.ConvertToInvariantString(value);
    }

    /// <summary>
    /// Gets the invariant string from uint.
    /// </summary>
    /// <param name="value">The value.</param>
    public static string GetInvariantStringFromUInt32(uint value)
    {
        var conv = new UInt32Converter();
        return conv.ConvertToInvariantString(value);
    }

    /// <summary>
    /// Gets the invariant string from ulong.
    /// </summary>
    /// <param name="value">The value.</param>
    public static string GetInvariantStringFromUInt64(ulong value)
    {
        var conv = new UInt64Converter();
        return conv.ConvertToInvariantString(value);
    }

    public static string GetInvariantStringFromRect(Rect value)
    {
        // Rect.ToString with the invariant culture writes "x,y,width,height", or "Empty" for
        // Rect.Empty, and GetRectFromString reads both.
        return value.ToString(CultureInfo.InvariantCulture);
    }

    public static string GetInvariantStringFromInt32Rect(Int32Rect value)
    {
        var conv = new Int32RectConverter();
        return conv.ConvertToInvariantString(value);
    }

    public static string GetInvariantStringFromSize(Size value)
    {
        // Written by hand as "width,height" with invariant numbers; GetSizeFromString reads this
        // form.
        return $"{value.Width.ToString(CultureInfo.InvariantCulture)},{value.Height.ToString(CultureInfo.InvariantCulture)}";
    }

    public static string GetInvariantStringFromVersion(Version value) 
    {
        // Version.ToString writes only the parts that were set, which GetVersionFromString reads
        // back.
        return value.ToString();
    }

    public static string GetInvariantStringFromSize(Size value, int digits)
    {
        // Each dimension is rounded with halves going to even before writing, as in the double
        // writer.
        return $"{Math.Round(value.Width, digits).ToString(CultureInfo.InvariantCulture)},{Math.Round(value.Height, digits).ToString(CultureInfo.InvariantCulture)}";
    }

    public static string GetInvariantStringFromPoint(Point value)
    {
        // Written as "x,y" with invariant numbers, the form GetPointFromString reads.
        return $"{value.X.ToString(CultureInfo.InvariantCulture)},{value.Y.ToString(CultureInfo.InvariantCulture)}";
    }
    
    public static string GetInvariantStringFromPoint3D(Point3D value)
    {
        // Written as "x,y,z" with invariant numbers, the form GetPoint3DFromString reads.
        return $"{value.X.ToString(CultureInfo.InvariantCulture)},{value.Y.ToString(CultureInfo.InvariantCulture)},{value.Z.ToString(CultureInfo.InvariantCulture)}";
    }

    public static string GetInvariantStringFromPoint(Point value, int digits)
    {
        return $"{Math.Round(value.X, digits).ToString(CultureInfo.InvariantCulture)},{Math.Round(value.Y, digits).ToString(CultureInfo.InvariantCulture)}";
    }
    
    public static string GetInvariantStringFromPoint3D(Point3D value, int digits)
    {
        return $"{Math.Round(value.X, digits).ToString(CultureInfo.InvariantCulture)},{Math.Round(value.Y, digits).ToString(CultureInfo.InvariantCulture)},{Math.Round(value.Z, digits).ToString(CultureInfo.InvariantCulture)}";
    }

    public static string GetInvariantStringFromType(Type value)
    {
        // The base TypeConverter writes value.ToString(), the type's full name, such as
        // "System.Int32", without the assembly.
        var conv = new TypeConverter();
        return conv.ConvertToInvariantString(value);
    }

    public static string GetInvariantStringFromColor(this Color value)
    {
        // The color is rebuilt from its four bytes before conversion, so the converter writes
        // "#AARRGGBB" (opaque red is "#FFFF0000"); any scRGB precision beyond those bytes is not
        // kept.
        var target = Color.FromArgb(value.A, value.R, value.G, value.B);
        return ColorCache.CachedColorConverter.ConvertToInvariantString(
            target);
    }

    public static string GetInvariantStringFromPointCollection(PointCollection value)
    {
        if (value == null)
        {
            return string.Empty;
        }
        var conv = new PointCollectionConverter();

        return conv.ConvertToInvariantString(value);
    }
    
    public static string GetInvariantStringFromPointCollection(ObservableCollection<Point> value)
    {
        if (value == null)
        {
            return string.Empty;
        }
        var conv = new PointCollectionConverter();
        // The points are copied into a WPF PointCollection so that the WPF converter writes the
        // same text as the PointCollection overload.
        var target = new PointCollection();
        foreach (var point in value)
        {
            target.Add(point);
        }

        return conv.ConvertToInvariantString(target);
    }

    public static string GetInvariantStringFromPointCollection(ObservablePointCollection value)
    {
        if (value == null)
        {
            return string.Empty;
        }

        var converter = new ObservablePointCollectionConverter();
        return converter.ConvertToInvariantString(value);
    }
    
    public static string GetInvariantStringFromPointCollection(ObservablePointCollection value, int digits)
    {
        if (value == null)
        {
            return string.Empty;
        }

        // Digits is set on the converter for this call only.
        var converter = new ObservablePointCollectionConverter { Digits = digits };
        return converter.ConvertToInvariantString(value);
    }
    
    public static string GetInvariantStringFromPointCollection(IList<Point> value, int? digits = null)
    {
        if (value == null || value.Count == 0)
        {
            return string.Empty;
        }

        // Points are joined by single spaces and coordinates by commas, so (1,2) and (3.5,4) give
        // "1,2 3.5,4"; with digits, each coordinate is first rounded with halves going to even.
        var stringBuilder = new System.Text.StringBuilder();
        for (var i = 0; i < value.Count; i++)
        {
            stringBuilder.Append(digits.HasValue ? GetInvariantStringFromPoint(value[i], digits.Value) : GetInvariantStringFromPoint(value[i]));
            if (i != value.Count - 1)
            {
                stringBuilder.Append(' ');
            }
        }

        return stringBuilder.ToString();
    }

    public static string GetInvariantStringFromStringCollection(System.Collections.Specialized.StringCollection value)
    {
        if (value == null)
        {
            return string.Empty;
        }
        // A delimiter follows every item, the last included, so ["a","b"] gives "a|b|"; the
        // readers drop the resulting empty part, along with any empty strings that were in the
        // collection.
        var stringBuilder = new System.Text.StringBuilder();
        foreach (var s in value)
        {
            stringBuilder.Append(s);
            stringBuilder.Append(StringDelimiter);
        }

        return stringBuilder.ToString();
    }

    public static string GetInvariantStringFromDoubleCollection(ICollection<double> value)
    {
        if (value == null)
        {
            return string.Empty;
        }
        var stringBuilder = new System.Text.StringBuilder();
        foreach (var d in value)
        {
            // Each value is written in G14 form followed by '|'; the reader turns a part it cannot
            // parse into NaN.
            stringBuilder.Append(GetInvariantStringFromDouble(d));
            stringBuilder.Append(StringDelimiter);
        }

        return stringBuilder.ToString();
    }

    public static string GetInvariantStringFromDoubleRange(Range<double> value)
    {
        var stringBuilder = new System.Text.StringBuilder();
        // Written as "min|max", the order GetDoubleRangeFromString reads.
        stringBuilder.Append(GetInvariantStringFromDouble(value.Min));
        stringBuilder.Append(StringDelimiter);
        stringBuilder.Append(GetInvariantStringFromDouble(value.Max));

        return stringBuilder.ToString();
    }

    public static string GetInvariantStringFromStringList(IEnumerable<string> value)
    {
        if (value == null)
        {
            return string.Empty;
        }
        var stringBuilder = new System.Text.StringBuilder();
        foreach (var s in value)
        {
            stringBuilder.Append(s);
            stringBuilder.Append(StringDelimiter);
        }

        return stringBuilder.ToString();
    }
    
    public static string GetInvariantStringFromDictionary(IDictionary<string, double> value) 
    {
        if (value == null)
        {
            return string.Empty;
        }
        var stringBuilder = new System.Text.StringBuilder();
        // Each key and value is followed by '|', the last one included: {a:1, b:2.5} gives
        // "a|1|b|2.5|".
        foreach (var key in value.Keys)
        {
            stringBuilder.Append(key);
            stringBuilder.Append(StringDelimiter);
            stringBuilder.Append(GetInvariantStringFromDouble(value[key]));
            stringBuilder.Append(StringDelimiter);
        }

        return stringBuilder.ToString();
    }

    public static string GetInvariantStringFromDictionary(IDictionary<string, string> value) 
    {
        if (value == null)
        {
            return string.Empty;
        }
        var stringBuilder = new System.Text.StringBuilder();
        foreach (var kvp in value) 
        {
            stringBuilder.Append(kvp.Key);
            stringBuilder.Append(StringDelimiter);
            stringBuilder.Append(kvp.Value);
            // The delimiter after the last pair is left out, found by comparing each pair with
            // LastOrDefault (keys and values compared by value): {a:"1", b:"2"} gives "a|1|b|2".
            // No trailing '|' is written because this reader keeps empty parts and needs an even
            // count.
            if (!value.LastOrDefault().Equals(kvp))
            {
                stringBuilder.Append(StringDelimiter);
            }
        }

        return stringBuilder.ToString();
    }

    public static string GetInvariantStringFromDictionary(IDictionary<string, IList<string>> value)
    {
        if (value == null)
        {
            return string.Empty;
        }
        var stringBuilder = new System.Text.StringBuilder();
        foreach (var kvp in value)
        {
            stringBuilder.Append(kvp.Key);
            stringBuilder.Append(StringDelimiter);

            // The item count follows the key so that the reader knows how many of the next parts
            // belong to it.
            stringBuilder.Append(kvp.Value.Count);
            stringBuilder.Append(StringDelimiter);
            var index = 0;
            foreach (var s in kvp.Value)
            {
                index++;
                stringBuilder.Append(s);
                // A delimiter follows every item except the last item of the last entry: {a:[x,y],
                // b:[z]} gives "a|2|x|y|b|1|z". An empty list writes only its key and count.
                if (!value.LastOrDefault().Equals(kvp) || index < kvp.Value.Count)
                {
                    stringBuilder.Append(StringDelimiter);
                }
            }
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Gets the invariant string from brush.
    /// </summary>
    /// <param name="value">The value.</param>
    public static string GetInvariantStringFromBrush(Brush value)
    {
        if (value == null)
        {
            return string.Empty;
        }

        // Solid color brushes come out in the converter's compact "#AARRGGBB" form. Any brush of
        // another type is saved as XAML, which starts with "<" and so takes the XAML route in
        // GetBrushFromInvariantString.
        if (value is SolidColorBrush ||
            value is ImageBrush)
        {
            var conv = new BrushConverter();
            return conv.ConvertToInvariantString(value);
        }

        return XamlWriter.Save(value);
    }

    public static string GetInvariantStringFromFileInfo(FileInfo fi)
    {
        if (fi == null)
        {
            return string.Empty;
        }
        // Writes the absolute path, which GetFileInfoFromString reads back.
        return fi.FullName;
    }

    public static FileInfo GetFileInfoFromString(string fi)
    {
        if (fi == null || fi == string.Empty)
        {
            return null;
        }
        // FileInfo only records the path, and the file need not exist; relative text is resolved
        // against the current directory at this point.
        return new FileInfo(fi);
    }

    public static string ConvertNumberToAlphabetLetters(int number)
    {
        // Traced: 1 gives "A" and 26 gives "Z"; 27 gives floor(26/26)=1, that is 'A', plus
        // 26%26=0, also 'A', so "AA"; 52 gives "AZ" and 53 gives "BA". Two letters cover numbers
        // up to 702, which is "ZZ".
        if (number > 26)
        {
            // Subtracting 1 first makes each block of 26 start at 'A' and end at 'Z', with no zero
            // letter.
            var firstLetter = (char)(Math.Floor((number - 1) / 26.0) + 64);
            var secondLetter = (char)(((number - 1) % 26) + 65);

            return $"{firstLetter}{secondLetter}";
        }

        return ((char)(number + 64)).ToString();
    }

    /// <summary>
    /// Converts an array of strings to a deterministic xml string e.g. string.Empty for a null array.
    /// </summary>
    /// <param name="stringArray">The string array.</param>
    /// <returns>The xml string.</returns>
    public static string ConvertStringArrayToXmlString(IEnumerable<string> stringArray)
    {
        // Null or empty input gives an empty string; otherwise the result is the XmlSerializer
        // document for a string array.
        return stringArray.IsNullOrEmpty() ? string.Empty : SerializeArrayToXmlString(stringArray);
    }

    /// <summary>
    /// Converts a deterministic xml string to an array of strings, can parse t results of <see cref="ConvertStringArrayToXmlString"/>
    /// </summary>
    /// <param name="xmlString">The xml string to convert.</param>
    /// <returns>The string array.</returns>
    public static IEnumerable<string> ConvertXmlStringToStringArray(string xmlString)
    {
        if (string.IsNullOrWhiteSpace(xmlString))
        {
            return Array.Empty<string>();
        }

        // XDocument.Parse throws XmlException on malformed text. Only elements named "string" in
        // no namespace are read, in document order, which is how XmlSerializer writes the items of
        // a string array.
        var xmlDocument = System.Xml.Linq.XDocument.Parse(xmlString);
        return xmlDocument.Descendants("string").Select(stringNode => stringNode.Value).ToArray();
    }

    private static string SerializeArrayToXmlString(IEnumerable<string> stringArray)
    {
        // The serializer writes through the StreamWriter into memory, and the bytes are decoded as
        // UTF-8, the StreamWriter's default encoding.
        using var stringWriteStream = new MemoryStream();
        using var textWriter = new StreamWriter(stringWriteStream);
        var xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(string[]));
        xmlSerializer.Serialize(textWriter, stringArray.ToArray());
        return System.Text.Encoding.UTF8.GetString(stringWriteStream.ToArray());
    }
    
    private static SolidColorBrush GetCachedBrush(string value)
    {
        // The lock makes the lookup and the insert a single step, so two threads that convert the
        // same hex text share one instance.
        lock (WpfCache.BrushCache)
        {
            if (!WpfCache.BrushCache.TryGetValue(value, out var brush))
            {
                // A null result, when the converter does not return a SolidColorBrush, is returned
                // without being cached; bad hex text throws out of the lock into the caller's
                // catch.
                brush = WpfCache.CachedBrushConverter.ConvertFromInvariantString(value) as SolidColorBrush;
                if (brush != null)
                {
                    // The brush is frozen before it is stored because the same instance goes to
                    // every caller and may be used from several threads.
                    brush.Freeze();
                    WpfCache.BrushCache[value] = brush;
                }
            }

            return brush;
        }
    }
}
