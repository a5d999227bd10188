using System;
using System.Globalization;
using System.Media;
using System.Windows;
using System.Windows.Data;

namespace Zenlelio.Micro.Controls
{
    public class BoolNegationConverter : IValueConverter
    {
        /// <summary>
        /// Additionally to boolean this converter can handle object of type Visibility.<br />
        /// converts either a boolean or a visibility value to its negation.<br />
        /// returns <b>value</b> if conversion is not possible or supported.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Only Visible maps to Collapsed. Both Hidden and Collapsed map to Visible, so a
                // round trip does not restore Hidden.
                if (value is Visibility)
                {
                    Visibility vis = (Visibility)value;
                    switch (vis)
                    {
                        case Visibility.Visible:
                            return Visibility.Collapsed;
                        default:
                            return Visibility.Visible;
                    }
                }

                // A value that is neither bool nor Visibility throws here and is returned
                // unchanged by the catch.
                bool vb = (bool)value;
                return (vb) ? false : true;
            }
            catch { }
            return value;
        }

        /// <summary>
        /// Additionally to boolean this converter can handle object of type Visibility.<br />
        /// converts either a boolean or a visibility value to its negation.<br />
        /// returns <b>value</b> if conversion is not possible or supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value is Visibility)
                {
                    Visibility vis = (Visibility)value;
                    switch (vis)
                    {
                        case Visibility.Visible:
                            return Visibility.Collapsed;
                        default:
                            return Visibility.Visible;
                    }
                }

                bool vb = (bool)value;
                return (vb) ? false : true;
            }
            catch { }
            return value;
        }
    }

    public class RatingToImageSourceConverter : IValueConverter
    {
        private const int numImages = 4;
        private static System.Windows.Media.ImageSource[] imageSources;

        /// <summary>
        /// Loads images q0 to q3 once for all converter instances. A bad URI leaves an empty bitmap
        /// rather than failing the type initializer.
        /// </summary>
        static RatingToImageSourceConverter()
        {
            imageSources = new System.Windows.Media.ImageSource[4];

            for (int i = 0; i < numImages; i++)
            {
                System.Windows.Media.Imaging.BitmapImage source = new System.Windows.Media.Imaging.BitmapImage();
                source.BeginInit();

                try
                {
                    source.UriSource = new Uri(string.Format("pack://application:,,,/Zenlelio.Micro.Controls;component/Images/q{0}.gif", i));
                }
                catch
                {
                    source.UriSource = null;
                }
                source.EndInit();

                imageSources[i] = source;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Ratings are clamped to 0..3, so out-of-range values show the nearest image.
                // Non-int values are returned unchanged.
                int i = (int)value;

                if (i < 0)
                    i = 0;
                else if (i >= numImages)
                    i = numImages - 1;

                return imageSources[i];
            }
            catch
            {
            }

            return value;   // do not convert
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value; // do not convert
        }
    }

}
