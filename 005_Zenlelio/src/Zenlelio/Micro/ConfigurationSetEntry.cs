/*
 * Stores one key and its raw string value, and turns that string into typed values on request
 * through TypeDescriptor converters. The public GetValue overloads all funnel into one private
 * method. That method returns the caller's default when the value is null, when the converter
 * cannot read strings, or when conversion yields null. List results use a nested converter that
 * splits on '|' and converts each piece with the element type's converter. The value comes from
 * XML as a Value attribute or, failing that, as the markup of the first child of a Value element.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

#endregion

namespace Zenlelio.Micro
{
    /// <summary>
    /// ConfigurationSetEntry
    /// </summary>
    public sealed class ConfigurationSetEntry : IXPersistable, IXmlSerializable
    {
        #region Private Fields

        private string key;
        /// <summary>
        /// Null means no value; an empty string counts as a value and is still handed to the
        /// converter.
        /// </summary>
        private string value;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationSetEntry" /> class.
        /// </summary>
        /// <param name="key">The key.</param>
        public ConfigurationSetEntry(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException(key);
            }
            this.key = key;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationSetEntry" /> class.
        /// </summary>
        public ConfigurationSetEntry()
        {
        }

        /// <summary>
        /// Gets the key.
        /// </summary>
        public string Key
        {
            get
            {
                return key;
            }
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public string Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }

        public bool HasValue
        {
            get
            {
                return value != null;
            }
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <returns></returns>
        public T GetValue<T>(T defaultValue)
        {
            return GetValue(defaultValue, null);
        }

        public T GetValue<T>()
        {
            // default(T) is the fallback, so a missing value gives 0, false or null.
            return GetValue(default(T), null);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="typeConverter"></param>
        /// <returns></returns>
        private T GetValue<T>(T defaultValue, TypeConverter typeConverter)
        {
            if (!HasValue)
            {
                return defaultValue;
            }
            if (typeConverter == null)
            {
                // When the caller passed no converter, TypeDescriptor supplies the one registered
                // for T; the list overload passes its own.
                typeConverter = TypeDescriptor.GetConverter(typeof(T));
            }
            // value is a string here, so this asks whether the converter reads strings.
            if (typeConverter == null || !typeConverter.CanConvertFrom(value.GetType()))
            {
                return defaultValue;
            }
            // For T = int and value "42", Int32Converter accepts strings and returns 42, which is
            // unboxed below; for "abc" the converter's exception is not caught and reaches the
            // caller.
            var convertedValue = typeConverter.ConvertFromInvariantString(value);
            if (convertedValue == null)
            {
                return defaultValue;
            }
            return (T)convertedValue;
        }

        public List<T> GetValue<T>(List<T> defaultValue)
        {
            // A null value gives defaultValue, but an empty string gives an empty list, not the
            // default, because the nested converter returns a list for any string.
            return this.GetValue(defaultValue, new ListTypeConverter<T>());
        }

        #region Nested type: ListTypeConverter

        /// <summary>
        /// Converts a '|'-separated string to List&lt;T&gt;; input of any other type goes to the
        /// base TypeConverter.
        /// </summary>
        private sealed class ListTypeConverter<T> : TypeConverter
        {
            /// <summary>
            /// Returns whether this converter can convert an object of the given type to the type
            /// of this converter, using the specified context.
            /// </summary>
            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                return sourceType == typeof (string) || base.CanConvertFrom(context, sourceType);
            }

            /// <summary>
            /// Converts the given object to the type of this converter, using the specified context
            /// and culture information.
            /// </summary>
            public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture,
                                               object value)
            {
                if (value is string)
                {
                    var list = new List<T>();
                    var str = (string) value;
                    if (!string.IsNullOrEmpty(str))
                    {
                        var typeConverter = TypeDescriptor.GetConverter(typeof (T));
                        if (typeConverter != null && typeConverter.CanConvertFrom(typeof (string)))
                        {
                            // For T = int, "1|2||3" splits into "1", "2", "" and "3"; the empty
                            // piece is skipped, giving [1, 2, 3]. If T's converter cannot read
                            // strings, the list stays empty, and a piece that fails to convert
                            // throws.
                            var items = str.Split(new[] { '|' });
                            foreach (T item in from text in items where !string.IsNullOrEmpty(text) select (T)typeConverter.ConvertFromInvariantString(text))
                            {
                                list.Add(item);
                            }
                        }
                    }
                    return list;
                }
                return base.ConvertFrom(context, culture, value);
            }
        }

        #endregion

        void IXPersistable.LoadFromXml(IXStorage st)
        {
            if (st.HasAttributes)
            {
                // Attributes are read only when present, with the current field passed as the
                // fallback.
                key = st.GetAttributeValue("Key", key);
                value = st.GetAttributeValue("Value", value);                
            }
            // The element form is used only when no Value attribute supplied a value; the first
            // child's markup becomes the value string and any further children are ignored.
            if (value == null && st.HasElements)
            {
                //We can have only one value element
                IXStorage valueStorage = st.GetElement("Value");
                if (valueStorage != null)
                {
                    IXStorage[] storages = valueStorage.GetElements();
                    if (storages != null && storages.Length > 0)
                    {
                        value = storages[0].Xml;
                    }
                }
            }

        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            if (!string.IsNullOrEmpty(key))
            {
                st.SetAttributeValue("Key", key);
            }
            // Value is always written as an attribute, so a value loaded from a Value element is
            // saved back in attribute form.
            st.SetAttributeValue("Value", value);
        }

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            this.ReadXmlContent(reader);
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            this.WriteXmlContent(writer);
        }
    }
}
