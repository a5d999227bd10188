/*
 * Turns an icon name into an icon control for a multi-binding and can tint it. The first value is
 * the name passed to ResourceLocator.CreateIcon. The second value supplies the tint, and the third
 * is used only when the second is null or unset. Conversion is one-way: ConvertBack returns null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Zenlelio.Micro.Application;

namespace Zenlelio.Micro.Controls
{
    public class IconNameToIconConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values != null &&
                values.Length > 0)
            {
                string iconName = values[0] as string;
                if (!string.IsNullOrEmpty(iconName))
                {
                    ContentControl icon = ResourceLocator.CreateIcon(iconName) as ContentControl;
                    // A created icon that is not a ContentControl comes back as null. A second
                    // value of a type other than Brush or Color leaves the icon untinted without
                    // falling back to the third value.
                    if (icon != null && values.Length > 1)
                    {
                        Brush brush = null;
                        if (values[1] != null && values[1] != DependencyProperty.UnsetValue)
                        {
                            brush = TryGetBrush(values[1]);
                        }
                        else if (values.Length > 2)
                        {
                            brush = TryGetBrush(values[2]);
                        }

                        if (brush != null)
                        {
                            // The tint goes into Tag as well as Foreground, so code that reads Tag
                            // sees the same brush.
                            icon.Foreground = brush;
                            icon.Tag = brush;
                        }
                    }
                    return icon;
                }
            }
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        /// <summary>
        /// A Brush is returned as it is, and a Color is wrapped in a frozen SolidColorBrush, which
        /// WPF lets be shared across threads. Any other value gives null.
        /// </summary>
        private static Brush TryGetBrush(object value)
        {
            Brush brush = value as Brush;
            if (brush == null && value is Color)
            {
                brush = new SolidColorBrush((Color)value);
                brush.Freeze();
            }
            return brush;
        }
    }
}
