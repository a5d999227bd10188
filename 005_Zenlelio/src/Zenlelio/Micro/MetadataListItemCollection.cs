using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Zenlelio.Micro.Localization;

namespace Zenlelio.Micro
{
    /// <summary>
    /// The list of choices a value may take, as value metadata of a function property and as the
    /// item source of selectors.
    /// </summary>
    public class MetadataListItemCollection : ObservableCollection<MetadataListItem>, IValueMetaData, ICloneable
    {
        /// <summary>
        /// Marks a text to be localized: "@localizeId|default text".
        /// </summary>
        private const string LocalizeMark = "@";

        /// <summary>
        /// Creates an empty collection.
        /// </summary>
        public MetadataListItemCollection()
        {
        }

        /// <summary>
        /// Grows the collection to at least count entries (empty slots are null), so that the
        /// indices below count can be assigned (SystemInfo.Update fills slots 0 to 11 by index).
        /// </summary>
        public void EnsureCapacity(int count)
        {
            while (this.Count < count)
            {
                this.Add(null);
            }
        }

        /// <summary>
        /// Creates a collection with the given items.
        /// </summary>
        public MetadataListItemCollection(IEnumerable<MetadataListItem> items)
            : base(items)
        {
        }

        /// <summary>
        /// Creates the items from consecutive pairs of value and text; a text of the form
        /// "@localizeId|default text" is localized.
        /// </summary>
        public MetadataListItemCollection(params object[] valueTextPairs)
        {
            if (valueTextPairs == null)
            {
                throw new ArgumentNullException(nameof(valueTextPairs));
            }

            if (valueTextPairs.Length % 2 != 0)
            {
                throw new ArgumentException("The arguments must be pairs of value and text.", nameof(valueTextPairs));
            }

            var values = new object[valueTextPairs.Length / 2];
            var texts = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = valueTextPairs[2 * i];
                texts[i] = (string)valueTextPairs[2 * i + 1];
            }

            AddItems(values, texts);
        }

        /// <summary>
        /// Creates the items of every value of an enumeration type, with their localized texts.
        /// </summary>
        /// <param name="enumType">The enumeration type.</param>
        /// <param name="groupKey">The localization group; null for the one the type declares.</param>
        public static MetadataListItemCollection ForEnum(Type enumType, string groupKey = null)
        {
            if (enumType == null)
            {
                throw new ArgumentNullException(nameof(enumType));
            }

            var collection = new MetadataListItemCollection();
            foreach (Enum value in Enum.GetValues(enumType))
            {
                collection.Add(MetadataListItem.ForEnum(value, groupKey));
            }

            return collection;
        }

        /// <summary>
        /// Creates the items from consecutive triples of value, text and localize id.
        /// </summary>
        public static MetadataListItemCollection FromValueTextLocalizeTriples(params object[] triples)
        {
            if (triples == null)
            {
                throw new ArgumentNullException(nameof(triples));
            }

            if (triples.Length % 3 != 0)
            {
                throw new ArgumentException("The arguments must be triples of value, text and localize id.", nameof(triples));
            }

            var collection = new MetadataListItemCollection();
            for (int i = 0; i < triples.Length; i += 3)
            {
                collection.Add(new MetadataListItem(triples[i], (string)triples[i + 1], (string)triples[i + 2]));
            }

            return collection;
        }

        /// <summary>
        /// Gets the first item with the given value.
        /// </summary>
        /// <returns>The item, or null if no item has the value.</returns>
        public MetadataListItem GetAtValue(object value)
        {
            foreach (var item in this)
            {
                if (item != null && Equals(item.Value, value))
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Removes the items that hold the given enum value (choices a function leaves out).
        /// </summary>
        public void RemoveByEnum(Enum value)
        {
            for (int i = Count - 1; i >= 0; i--)
            {
                if (this[i] != null && Equals(this[i].Value, value))
                {
                    RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Adds one item (the collection initializer form { value, text }); a text of the form
        /// "@localizeId|default text" is localized.
        /// </summary>
        public void Add(object value, string text)
        {
            AddItems(new[] { value }, new[] { text });
        }

        /// <summary>
        /// Adds an item for each value, whose text is the value's text.
        /// </summary>
        public void AddItems(IEnumerable<string> values)
        {
            foreach (var value in values)
            {
                Add(new MetadataListItem(value, value));
            }
        }

        /// <summary>
        /// Adds an item for each value with the text at the same position. A text of the form
        /// "@localizeId|default text" is localized.
        /// </summary>
        public void AddItems(Array values, string[] texts)
        {
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            if (texts == null || texts.Length != values.Length)
            {
                throw new ArgumentException("There must be one text for each value.", nameof(texts));
            }

            for (int i = 0; i < values.Length; i++)
            {
                string text = texts[i];
                string localizeId = null;
                if (text != null && text.StartsWith(LocalizeMark, StringComparison.Ordinal))
                {
                    int separator = text.IndexOf('|');
                    localizeId = separator < 0 ? text.Substring(1) : text.Substring(1, separator - 1);
                    text = separator < 0 ? localizeId : text.Substring(separator + 1);
                }

                Add(new MetadataListItem(values.GetValue(i), text, localizeId));
            }
        }

        /// <summary>
        /// Creates a copy of the collection with copies of its items.
        /// </summary>
        public MetadataListItemCollection Clone()
        {
            var clone = new MetadataListItemCollection();
            foreach (var item in this)
            {
                clone.Add((MetadataListItem)item?.Clone());
            }

            return clone;
        }

        object ICloneable.Clone() => Clone();
    }
}
