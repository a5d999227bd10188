/*
 * Maps a slide scanner tray type to the pixel height of its preview, picked as text and then
 * turned into whatever type the binding asks for.
 */
using System.Windows.Data;
using System;
using System.Globalization;

using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Controls
{
    class FrameTypeToPreviewHeightConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Default height; Unknown, R203_J50, R203_J20R and Pollux50x20R leave it unchanged, so
            // they also get 52.
            object height = "52";

            // The bound value must be a boxed SlideScannerTrayTypes; any other type makes the
            // unboxing cast throw.
            SlideScannerTrayTypes trayType = (SlideScannerTrayTypes)value;

            switch (trayType)
            {
                case SlideScannerTrayTypes.ObjectPositionHolder:
                case SlideScannerTrayTypes.ObjectPositionHolderAnimated:
                    height = "52";
                    break;

                case SlideScannerTrayTypes.SimpleScanTray:
                    height = "104";
                    break;

                case SlideScannerTrayTypes.Unknown:
                    break;

                case SlideScannerTrayTypes.SimpleScanTrayAnimated:
                    height = "104";
                    break;

                case SlideScannerTrayTypes.R203_J50:
                    break;


                case SlideScannerTrayTypes.R203_J20R:
                    break;

                case SlideScannerTrayTypes.Pollux50x20R:
                    break;
            }

            // A null or string target gets the text itself; otherwise, for example, SimpleScanTray
            // bound to a double height gives 104.0.
            if ((null != targetType) && (targetType != typeof(string)))
            {
                height = System.Convert.ChangeType(height, targetType);
            }

            return height;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("Back-Conversion not suppported");
        }

        #endregion
    }
}
