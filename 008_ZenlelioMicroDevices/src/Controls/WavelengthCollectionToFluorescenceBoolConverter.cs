/*
 * Turns a bound wavelength value into a bool for XAML bindings: true when a collection holds a
 * usable wavelength or a single double is non-zero, false otherwise. As a MarkupExtension it can
 * be written inline in XAML, and every such use gets the same lazily created instance.
 */
namespace Zenlelio.Micro.Devices.Controls {
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Markup;
    using Zenlelio.Micro.Utilities;

    public class WavelengthCollectionToFluorescenceBoolConverter : MarkupExtension, IValueConverter
    {
        private static WavelengthCollectionToFluorescenceBoolConverter converter;
        /// <summary>
        /// Returns the one shared instance, creating it on the first call, so repeated XAML uses
        /// don't allocate new converters.
        /// </summary>
        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            if (converter == null)
            {
                converter = new WavelengthCollectionToFluorescenceBoolConverter();
            }

            return converter;
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return false;
            }

            ObservableCollection<double> waveLengths = value as ObservableCollection<double>;
            if (waveLengths == null)
            {
                // A lone double also counts: a value that IsZero() does not report as zero gives
                // true, and any other non-collection type gives false.
                if (value is double)
                {
                    double polarizer = (double)value;
                    if (!polarizer.IsZero())
                    {
                        return true;
                    }
                }
                return false;
            }
            if (waveLengths.Count == 0)
            {
                return false;
            }

            // A single entry of exactly 0 counts as unset, e.g. {0} gives false while {488} or {0,
            // 488} give true.
            if (waveLengths.Count == 1 && waveLengths[0] == 0)
            {
                return false;
            }

            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new NotImplementedException();
        }

        #endregion
    }
}
