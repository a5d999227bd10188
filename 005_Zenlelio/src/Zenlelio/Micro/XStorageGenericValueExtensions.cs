using System;

namespace Zenlelio.Micro
{
    /// <summary>
    /// Typed reading of attribute and element values, for the value types that <see cref="IXStorage"/>
    /// reads, and enums (stored by name).
    /// </summary>
    public static class XStorageGenericValueExtensions
    {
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
                string text = st.GetAttributeValue(name, (string)null);
                value = string.IsNullOrEmpty(text) ? defaultValue : Enum.Parse(typeof(T), text, true);
            }
            else
            {
                throw new NotSupportedException(string.Format("Attribute values of type {0} are not supported.", typeof(T)));
            }

            return (T)value;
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
                string text = st.GetElementValue(name, (string)null);
                value = string.IsNullOrEmpty(text) ? defaultValue : Enum.Parse(typeof(T), text, true);
            }
            else
            {
                throw new NotSupportedException(string.Format("Element values of type {0} are not supported.", typeof(T)));
            }

            return (T)value;
        }
    }
}
