/*
 * Builds the list of frame sizes, as "W x H" strings, that ContextMenu_Click splits on 'x' and
 * trims before applying. A camera item collection supplies its sizes directly. A plain maximum
 * Size yields the full frame, then square sizes from 2048 down to 128, plus two wide formats when
 * the frame is large enough.
 */
using Zenlelio.Micro.Utilities;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Zenlelio.Micro.Devices.Cameras.Controls
{
  public class MaxFrameRectToPredefinedSizesConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      ObservableCollection<string> observableCollection = new ObservableCollection<string>();
      CameraItemCollection cameraItemCollection = value as CameraItemCollection;
      if (cameraItemCollection == null)
      {
        // A value that is neither a collection nor a Size makes this cast throw.
        System.Windows.Size size1 = (System.Windows.Size) value;
        observableCollection.Add(MaxFrameRectToPredefinedSizesConverter.SizeToString(size1));
        int side = 2048;
        double width = size1.Width;
        double height = size1.Height;
        bool fitsFullHD = false;
        bool fits2752x1080 = false;
        if (size1.Width >= 1920.0 && size1.Height >= 1080.0)
          fitsFullHD = true;
        if (size1.Width == 2752.0 && size1.Height >= 1080.0)
          fits2752x1080 = true;
        // side runs 2048, 1024, 512, 256, 128. A 2752 x 2208 frame gives 2752 x 2208, 2752 x 1080,
        // 2048 x 2048, 1920 x 1080, then the squares 1024 x 1024 down to 128 x 128.
        for (int index = 0; index < 5; ++index)
        {
          if (side == 2048 && fits2752x1080)
          {
            System.Windows.Size size2 = new System.Windows.Size(2752.0, 1080.0);
            observableCollection.Add(MaxFrameRectToPredefinedSizesConverter.SizeToString(size2));
          }
          // Both sides must be strictly larger, so a 2048 x 2048 frame lists no second 2048
          // square.
          if (width > side && height > side)
          {
            System.Windows.Size size2 = new System.Windows.Size(side, side);
            observableCollection.Add(MaxFrameRectToPredefinedSizesConverter.SizeToString(size2));
          }
          if (side == 2048 && fitsFullHD)
          {
            System.Windows.Size size2 = new System.Windows.Size(1920.0, 1080.0);
            observableCollection.Add(MaxFrameRectToPredefinedSizesConverter.SizeToString(size2));
          }
          side >>= 1;
        }
      }
      else
      {
        foreach (CameraItem cameraItem in cameraItemCollection)
        {
          // Each item's Identifier is parsed to a rectangle, with Rect.Empty passed as the
          // fallback; only its width and height are listed.
          System.Windows.Rect rect = PropertyConverter.GetRectFromString(cameraItem.Identifier, System.Windows.Rect.Empty);
          observableCollection.Add(string.Concat(rect.Width, " x ", rect.Height));
        }
      }
      return observableCollection;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }

    private static string SizeToString(System.Windows.Size size)
    {
      return string.Concat(size.Width, " x ", size.Height);
    }
  }
}
