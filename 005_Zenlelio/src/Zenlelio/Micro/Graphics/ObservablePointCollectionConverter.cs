using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Converts an <see cref="ObservablePointCollection"/> to and from its text "x,y x,y …" (invariant culture),
    /// optionally rounding each coordinate to <see cref="Digits"/> decimals.
    /// </summary>
    public class ObservablePointCollectionConverter : TypeConverter
    {
        /// <summary>
        /// Decimals kept when writing; null writes each coordinate in full.
        /// </summary>
        public int? Digits { get; set; }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = value as string;
            return text != null ? ObservablePointCollection.Parse(text) : base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            var points = value as IList<Point>;
            if (destinationType == typeof(string) && points != null)
            {
                return PropertyConverter.GetInvariantStringFromPointCollection(points, Digits);
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
