/*
 * Concatenates the items of every enumerable bound value into one ArrayList, in input order,
 * skipping items already present and ignoring values that are not enumerable. When no value is
 * enumerable, it returns DependencyProperty.UnsetValue, so the binding treats the result as unset.
 * ConvertBack throws NotSupportedException, so the converter only serves one-way bindings.
 */
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Merges several collections into a single list without duplicates.
    /// </summary>
    public sealed class MergingMultiCollectionConverter : IMultiValueConverter
    {
        public static readonly MergingMultiCollectionConverter Instance = new MergingMultiCollectionConverter();

        private MergingMultiCollectionConverter()
        {
        }

        public object Convert(object[] values, System.Type targetType, object parameter, CultureInfo culture)
        {
            object returnValue = DependencyProperty.UnsetValue;

            if ((values != null) && (values.Length > 0))
            {
                // The list stays null until an enumerable arrives. Enumerable inputs that are
                // empty therefore still produce an empty list rather than UnsetValue.
                ArrayList items = null;
                
                foreach (var value in values)
                {
                    // A string is enumerable too, so a string value contributes its characters.
                    IEnumerable enumerableSource = value as IEnumerable;

                    if (enumerableSource != null)
                    {
                        if (items == null)
                        {
                            items = new ArrayList();
                        }

                        foreach (object item in enumerableSource)
                        {
                            // Contains scans the list with Equals, so duplicates are judged by
                            // value equality and the merge costs time growing with the square of
                            // the item count. Example: [A, B] and [B, C] give [A, B, C].
                            if (!items.Contains(item))
                            {
                                items.Add(item);
                            }
                        }
                    }
                }

                if (items != null)
                {
                    return items;
                }
            }
            return returnValue; // Unset...
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
