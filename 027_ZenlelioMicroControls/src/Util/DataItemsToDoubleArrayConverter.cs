/*
 * Value converter between a DataItems list and an ObservableCollection of its DoubleValue entries,
 * index by index. Convert remembers the last DataItems it saw in the dataItems field, and
 * ConvertBack writes edited numbers back into that same instance. ConvertBack therefore depends on
 * an earlier Convert, and one converter shared by several bindings writes to whichever list was
 * converted last.
 */
namespace Zenlelio.Micro.Controls.Util
{
    #region NameSpace Reference

    using System;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Data;
    using Zenlelio.Micro.Resources;
    using Zenlelio.Micro.UI.Service;


    #endregion

    /// <summary>
    /// Converts DataItems to a collection of doubles and back
    /// </summary>
    public class DataItemsToDoubleArrayConverter : DependencyObject, IValueConverter
    {
        #region Class Variables

        DataItems dataItems;
        #endregion

        #region Overriden and Interface Methods/Operators

        /// <summary>
        /// Convert the double values of all DataItems to a collection
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any exception is swallowed and the input is returned unchanged, which is also the
            // result for a value that is not DataItems.
            try
            {
                DataItems dIArr = value as DataItems;

                // Assigned even when the cast fails, so after a non-DataItems value ConvertBack
                // has only null to return.
                dataItems = dIArr;

                if (dIArr != null)
                {
                    ObservableCollection<Double> valueArr = new ObservableCollection<Double>();

                    for (int i = 0; i < dIArr.Count; i++)
                        valueArr.Add(dIArr[i].DoubleValue);

                    return valueArr;
                }
            }
            catch { }

            return value;
        }

        /// <summary>
        /// Write the changed values back to the last converted DataItems
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ObservableCollection<Double> valueArr = (ObservableCollection<Double>)value;

            DataItems dIArr = dataItems;

            if (valueArr == null)
            {
                return dIArr;
            }

            if (dIArr != null)
            {
                // Indexes follow valueArr, so it must not hold more entries than the remembered
                // DataItems; only differing values are written, so unchanged entries are not set
                // again.
                for (int i = 0; i < valueArr.Count; i++)
                {
                    if (dIArr[i].DoubleValue != valueArr[i])
                        dIArr[i].DoubleValue = valueArr[i];
                }
            }

            return dIArr;
        }

        #endregion
    }
}
