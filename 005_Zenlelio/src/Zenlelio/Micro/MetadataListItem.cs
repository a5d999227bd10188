using System;
using System.ComponentModel;
using Zenlelio.Micro.Localization;

namespace Zenlelio.Micro
{
    /// <summary>
    /// One entry of a list of choices: a value together with the text shown for it. The text is
    /// localized through its localize id (<see cref="TextLocalizeId"/>) where one is given.
    /// </summary>
    public class MetadataListItem : INotifyPropertyChanged, ICloneable
    {
        private object value;
        private string text;
        private string textLocalizeId;
        private object displayValue;
        private string valueType;

        /// <summary>
        /// Creates an empty item.
        /// </summary>
        public MetadataListItem()
        {
        }

        /// <summary>
        /// Creates an item with a value that is its own text.
        /// </summary>
        public MetadataListItem(object value)
            : this(value, value == null ? null : value.ToString())
        {
        }

        /// <summary>
        /// Creates an item with a value and its text.
        /// </summary>
        public MetadataListItem(object value, string text)
            : this(value, text, null)
        {
        }

        /// <summary>
        /// Creates an item with a value, its text and the localize id of the text.
        /// </summary>
        public MetadataListItem(object value, string text, string textLocalizeId)
            : this(value, text, textLocalizeId, null)
        {
        }

        /// <summary>
        /// Creates an item with a value, its text, the localize id of the text and a value for
        /// display (a brush, a dash pattern, a font...).
        /// </summary>
        public MetadataListItem(object value, string text, string textLocalizeId, object displayValue)
            : this(value, text, textLocalizeId, displayValue, null)
        {
        }

        /// <summary>
        /// Creates an item with a value, its text, the localize id of the text, a value for display
        /// and the name of the kind of the value.
        /// </summary>
        public MetadataListItem(object value, string text, string textLocalizeId, object displayValue, string valueType)
        {
            this.value = value;
            this.text = text;
            this.textLocalizeId = textLocalizeId;
            this.displayValue = displayValue;
            this.valueType = valueType;
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public object Value
        {
            get => value;
            set
            {
                if (!Equals(this.value, value))
                {
                    this.value = value;
                    OnPropertyChanged(nameof(Value));
                }
            }
        }

        /// <summary>
        /// Gets or sets the text; with a localize id, the localized text is returned and the text
        /// set is its default.
        /// </summary>
        public string Text
        {
            get => string.IsNullOrEmpty(textLocalizeId) ? text : StringPool.GetString(textLocalizeId, text ?? string.Empty);
            set
            {
                if (text != value)
                {
                    text = value;
                    OnPropertyChanged(nameof(Text));
                }
            }
        }

        /// <summary>
        /// Gets or sets the localize id of the text.
        /// </summary>
        public string TextLocalizeId
        {
            get => textLocalizeId;
            set
            {
                if (textLocalizeId != value)
                {
                    textLocalizeId = value;
                    OnPropertyChanged(nameof(TextLocalizeId));
                    OnPropertyChanged(nameof(Text));
                }
            }
        }

        /// <summary>
        /// Gets or sets the value shown for the item (falls back to the text).
        /// </summary>
        public object DisplayValue
        {
            get => displayValue ?? Text;
            set
            {
                if (!Equals(displayValue, value))
                {
                    displayValue = value;
                    OnPropertyChanged(nameof(DisplayValue));
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the kind of the value (e.g. "TimeSpan", "Distance").
        /// </summary>
        public string ValueType
        {
            get => valueType;
            set
            {
                if (valueType != value)
                {
                    valueType = value;
                    OnPropertyChanged(nameof(ValueType));
                }
            }
        }

        /// <summary>
        /// Creates the item of an enumeration value, with its localized text.
        /// </summary>
        /// <param name="value">The enumeration value.</param>
        /// <param name="groupKey">The localization group of the enumeration; null for the one its
        /// <see cref="Reflection.LocalizedEnumAttribute"/> names.</param>
        public static MetadataListItem ForEnum(Enum value, string groupKey = null)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            return new MetadataListItem(
                value,
                LocalizedEnumHelper.GetTextFromEnum(value, groupKey),
                null);
        }

        /// <summary>
        /// Creates a copy of the item.
        /// </summary>
        public virtual object Clone()
        {
            var clone = (MetadataListItem)MemberwiseClone();
            clone.PropertyChanged = null;
            return clone;
        }

        /// <inheritdoc />
        public override string ToString() => Text ?? value?.ToString() ?? string.Empty;

        /// <summary>
        /// Raises <see cref="PropertyChanged"/>.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
