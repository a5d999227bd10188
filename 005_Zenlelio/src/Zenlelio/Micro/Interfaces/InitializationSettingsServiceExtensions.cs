using System.Collections.Generic;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Interfaces
{
    public static class InitializationSettingsServiceExtensions
    {
        /// <summary>
        /// Gets a bool setting value.
        /// </summary>
        public static bool GetValue(this IInitializationSettingsService setting, string? section, string name, bool defaultValue)
        {
            // The default is sent as an invariant string, and it is also used if the stored text
            // fails to parse.
            var defaultValueAsString = PropertyConverter.GetInvariantStringFromBoolean(defaultValue);
            return PropertyConverter.GetBooleanFromString(setting.GetValue(section, name, defaultValueAsString), defaultValue);
        }

        /// <summary>
        /// Gets an int setting value.
        /// </summary>
        public static int GetValue(this IInitializationSettingsService setting, string? section, string name, int defaultValue)
        {
            var defaultValueAsString = PropertyConverter.GetInvariantStringFromInt32(defaultValue);
            return PropertyConverter.GetInt32FromString(setting.GetValue(section, name, defaultValueAsString), defaultValue);
        }

        /// <summary>
        /// Gets an long setting value.
        /// </summary>
        public static long GetValue(this IInitializationSettingsService setting, string? section, string name, long defaultValue)
        {
            var defaultValueAsString = PropertyConverter.GetInvariantStringFromInt64(defaultValue);
            return PropertyConverter.GetInt64FromString(setting.GetValue(section, name, defaultValueAsString), defaultValue);
        }

        /// <summary>
        /// Gets a double setting value.
        /// </summary>
        public static double GetValue(this IInitializationSettingsService setting, string? section, string name, double defaultValue)
        {
            var defaultValueAsString = PropertyConverter.GetInvariantStringFromDouble(defaultValue);
            // Doubles are read back in invariant form, so values written with SetValue round-trip
            // across cultures.
            return PropertyConverter.GetDoubleFromInvariantString(setting.GetValue(section, name, defaultValueAsString), defaultValue);
        }

        /// <summary>
        /// Sets a bool or boolean setting value.
        /// </summary>
        public static void SetValue(this IInitializationSettingsService setting, string? section, string name, bool value)
        {
            setting.SetValue(section, name, PropertyConverter.GetInvariantStringFromBoolean(value));
        }

        /// <summary>
        /// Sets a double setting value.
        /// </summary>
        public static void SetValue(this IInitializationSettingsService setting, string? section, string name, double value)
        {
            setting.SetValue(section, name, PropertyConverter.GetInvariantStringFromDouble(value));
        }

        /// <summary>
        /// Sets an int setting value.
        /// </summary>
        public static void SetValue(this IInitializationSettingsService setting, string? section, string name, int value)
        {
            setting.SetValue(section, name, PropertyConverter.GetInvariantStringFromInt32(value));
        }

        /// <summary>
        /// Sets a long setting value.
        /// </summary>
        public static void SetValue(this IInitializationSettingsService setting, string? section, string name, long value)
        {
            setting.SetValue(section, name, PropertyConverter.GetInvariantStringFromInt64(value));
        }

        /// <summary>
        /// Gets a key-value pairs list from more than one string value.
        /// Subsequent symbols will be skipped as well.
        /// </summary>
        public static List<KeyValuePair<string, string>> GetKeyValuePairList(this IInitializationSettingsService setting, string? section, string name)
        {
            var keyValues = new List<KeyValuePair<string, string>>();
            // A missing setting reads as the empty string and yields an empty list.
            keyValues.AddSerializedPairs(setting.GetValue(section, name, string.Empty));
            return keyValues;
        }
    }
}
