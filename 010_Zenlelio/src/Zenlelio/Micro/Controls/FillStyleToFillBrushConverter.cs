/*
 * Turns a FillStyle into a patterned brush built from a solid colour, taken from the converter
 * parameter, and dark grey.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

using Zenlelio.Micro.Graphics;


namespace Zenlelio.Micro.Controls
{
    public class FillStyleToFillBrushConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // A null style becomes a transparent brush. A value that is not a FillStyle throws
                // at the cast, which is caught, so the input value is returned unchanged.
                if (value == null) { return Brushes.Transparent; }

                FillStyle fillStyle = (FillStyle)value;
                System.Windows.Media.Color color = System.Windows.Media.Color.FromArgb(255, 255, 255, 255);

                // Only a Color parameter overrides the opaque white default; a parameter of any
                // other type is ignored.
                if (parameter != null && parameter is System.Windows.Media.Color)
                {
                    color = (System.Windows.Media.Color)parameter;
                }

                return FillBrush.Create(new SolidColorBrush(color), Brushes.DarkGray, fillStyle);
            }
            catch { }
            return value;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture) { return value; }
    }
}
