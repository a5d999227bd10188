/*
 * Joins the string forms of a sequence of values, or of a multi-binding's values, into trimmed
 * text with one non-blank item per line; conversion runs only from source to target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows.Data;

namespace Zenlelio.Micro.Controls
{
    public sealed class ObjectsToMultiLineStringConverter : Zenlelio.Micro.CoreControls.Converters.ForwardOnlyConverterBase, IMultiValueConverter
    {
        private ObjectsToMultiLineStringConverter()
        {
        }

        public static readonly ObjectsToMultiLineStringConverter Instance = new ObjectsToMultiLineStringConverter();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast to object selects the single-value overload below instead of calling this
            // method again, so both binding kinds share one implementation.
            return Convert((object)values, targetType, parameter, culture);
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not IEnumerable yields an empty string, as does a sequence whose
            // items are all null or blank. For example, {" a ", null, "", "b"} gives "a", a line
            // break, then "b".
            var items = value as IEnumerable;
            var sb = new StringBuilder();
            if (items != null)
            {
                foreach (object item in items)
                {
                    if (item != null)
                    {
                        string t = item.ToString().Trim();
                        if (t.Length > 0)
                            sb.AppendLine(t);
                    }
                }
            }
            // The final Trim removes the line break that AppendLine left after the last item.
            return sb.ToString().Trim();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
