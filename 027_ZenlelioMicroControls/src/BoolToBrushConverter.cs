/*
 * Maps a bool binding value to one of two brushes held in the TrueBrush and FalseBrush properties,
 * and hands any value given to ConvertBack back unchanged.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace Zenlelio.Micro.Controls
{
    public class BoolToBrushConverter : IValueConverter
    {
        private System.Windows.Media.Brush trueBrush;
        private System.Windows.Media.Brush falseBrush;

        #region IValueConverter メンバ

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws when the bound value is null or not a bool, so the source
            // must always supply a bool.
            bool v = (bool)value;
            
            if (v == true)
                return TrueBrush;
                
            return FalseBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        /// <summary>
        /// Both brushes start null, so the converter yields null until they are set, typically from
        /// XAML.
        /// </summary>
        public Brush TrueBrush
        {
            get
            {
                return trueBrush;
            }
            set
            {
                trueBrush = value;
            }
        }

        public Brush FalseBrush
        {
            get
            {
                return falseBrush;
            }
            set
            {
                falseBrush = value;
            }
        }
        #endregion
    }
}
