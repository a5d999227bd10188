/*
 * Turns a pictogram file name into a BitmapImage for display, resolving the name against the smart
 * scan profile wizard's pictograms folder. A missing, empty, nonexistent or unloadable picture
 * yields null. Converting back is not supported.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Controls
{
  /// <summary>
  /// Converts a pictogram name to a <see cref="BitmapImage"/>.
  /// </summary>
  internal class PictogramNameToImageSourceConverter : IValueConverter
  {
    /// <summary>
    /// Logging helper.
    /// </summary>
    private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(PictogramNameToImageSourceConverter));

    #region IValueConverter Members

    /// <summary>
    /// Converts a value.
    /// </summary>
    /// <param name="value">The value produced by the binding source.</param>
    /// <param name="targetType">The type of the binding target property.</param>
    /// <param name="parameter">The converter parameter to use.</param>
    /// <param name="culture">The culture to use in the converter.</param>
    /// <returns>
    /// A converted value. If the method returns null, the valid null value is used.
    /// </returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      string picture = value as string;
      // Values that are not strings fall through to the null result, as do null and empty strings.
      if (!string.IsNullOrEmpty(picture))
      {
        string folder = Wizards.SmartScanProfileSelectionWizard.PictogramsFolder;
        if (!string.IsNullOrEmpty(folder))
        {
          // With folder C:\Pictos and value a.png, the path becomes C:\Pictos\a.png. If the value
          // is already a rooted path, Path.Combine returns it unchanged.
          picture = Path.Combine(folder, picture);
        }

        // Without a folder, the name is checked as given, so a relative name resolves against the
        // current working directory.
        if (File.Exists(picture))
        {
          BitmapImage image = null;

          // A failed load is logged and becomes a null image instead of an exception inside the
          // binding.
          try
          {
            image = new BitmapImage(new Uri(Path.GetFullPath(picture)));
          }
          catch (Exception ex)
          {
            Log.ErrorFormat("Convert(): The bitmap image could not be created. Exception: {0}", ex);
          }
          
          return image;
        }
      }

      return null;
    }

    /// <summary>
    /// Converts a value.
    /// </summary>
    /// <param name="value">The value produced by the binding target.</param>
    /// <param name="targetType">The type to convert to.</param>
    /// <param name="parameter">The converter parameter to use.</param>
    /// <param name="culture">The culture to use in the converter.</param>
    /// <returns>
    /// A converted value. If the method returns null, the valid null value is used.
    /// </returns>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // The binding is one-way only; calling this method always throws.
      throw new NotImplementedException("This method should never be called.");
    }

    #endregion
  }
}
