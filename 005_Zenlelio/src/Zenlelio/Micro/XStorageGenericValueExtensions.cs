using System;

namespace Zenlelio.Micro
{
    /// <summary>
    /// Typed reading of attribute and element values: the value types that <see cref="IXStorage"/>
    /// reads, enums (stored by name) and other convertible types (from their invariant text).
    /// </summary>
    public static class XStorageGenericValueExtensions
    {
        /// <summary>
        /// Gets the text of an element, or null when it is absent.
        /// </summary>
        public static string GetElementValue(this IXStorage st, string name)
        {
            return st.GetElementValue(name, null);
        }

        /// <summary>
        /// Gets the value of an attribute, or <paramref name="defaultValue"/> when it is absent.
        /// </summary>
        public static T GetAttributeValue<T>(this IXStorage st, string name, T defaultValue)
        {
            object value;
            if (typeof(T) == typeof(string))
            {
                value = st.GetAttributeValue(name, (string)(object)defaultValue);
            }
            else if (typeof(T) == typeof(int))
            {
                value = st.GetAttributeValue(name, (int)(object)defaultValue);
            }
            else if (typeof(T) == typeof(long))
            {
                value = st.GetAttributeValue(name, (long)(object)defaultValue);
            }
            else if (typeof(T) == typeof(double))
            {
                value = st.GetAttributeValue(name, (double)(object)defaultValue);
            }
            else if (typeof(T) == typeof(bool))
            {
                value = st.GetAttributeValue(name, (bool)(object)defaultValue);
            }
            else if (typeof(T) == typeof(DateTime))
            {
                value = st.GetAttributeValue(name, (DateTime)(object)defaultValue);
            }
            else if (typeof(T).IsEnum)
            {
                string text = st.GetAttributeValue(name, null);
                value = string.IsNullOrEmpty(text) ? defaultValue : Enum.Parse(typeof(T), text, true);
            }
            else
            {
                // Other types are read from the text, in the invariant culture.
                string text = st.GetAttributeValue(name, null);
                value = string.IsNullOrEmpty(text) ? defaultValue : Convert.ChangeType(text, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }

            return (T)value;
        }

        /// <summary>
        /// Gets the text of the element itself as a value, or <paramref name="defaultValue"/> when
        /// it is empty or can't be read (numbers in the invariant culture).
        /// </summary>
        public static T GetValue<T>(this IXStorage st, T defaultValue)
        {
            string text = st.Value;
            if (string.IsNullOrWhiteSpace(text))
            {
                return defaultValue;
            }

            try
            {
                if (typeof(T).IsEnum)
                {
                    return (T)Enum.Parse(typeof(T), text.Trim(), true);
                }

                return (T)Convert.ChangeType(text.Trim(), typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (OverflowException)
            {
                return defaultValue;
            }
            catch (ArgumentException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets the value of an element, or <paramref name="defaultValue"/> when it is absent.
        /// </summary>
        public static T GetElementValue<T>(this IXStorage st, string name, T defaultValue)
        {
            object value;
            if (typeof(T) == typeof(string))
            {
                value = st.GetElementValue(name, (string)(object)defaultValue);
            }
            else if (typeof(T) == typeof(int))
            {
                value = st.GetElementValue(name, (int)(object)defaultValue);
            }
            else if (typeof(T) == typeof(long))
            {
                value = st.GetElementValue(name, (long)(object)defaultValue);
            }
            else if (typeof(T) == typeof(ushort))
            {
                value = st.GetElementValue(name, (ushort)(object)defaultValue);
            }
            else if (typeof(T) == typeof(byte))
            {
                value = st.GetElementValue(name, (byte)(object)defaultValue);
            }
            else if (typeof(T) == typeof(decimal))
            {
                value = st.GetElementValue(name, (decimal)(object)defaultValue);
            }
            else if (typeof(T) == typeof(double))
            {
                value = st.GetElementValue(name, (double)(object)defaultValue);
            }
            else if (typeof(T) == typeof(bool))
            {
                value = st.GetElementValue(name, (bool)(object)defaultValue);
            }
            else if (typeof(T) == typeof(DateTime))
            {
                value = st.GetElementValue(name, (DateTime)(object)defaultValue);
            }
            else if (typeof(T).IsEnum)
            {
                string text = st.GetElementValue(name, null);
                value = string.IsNullOrEmpty(text) ? defaultValue : Enum.Parse(typeof(T), text, true);
            }
            else
            {
                // Other types are read from the text, in the invariant culture.
                string text = st.GetElementValue(name, null);
                value = string.IsNullOrEmpty(text) ? defaultValue : Convert.ChangeType(text, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }

            return (T)value;
        }
    }
}
