using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace Zenlelio.Micro.Resources
{
  /// <summary>
  /// Bitmap icons of the commands, by name: the name is an image URI (absolute, or relative to
  /// the application's pack root). Each image is loaded once and kept; a name that yields no
  /// image gives null, so the caller shows no icon.
  /// </summary>
  public static class IconsPool {
    private static readonly Dictionary<string, BitmapSource> icons = new Dictionary<string, BitmapSource>();

    public static BitmapSource GetIcon(string name) {
      if (string.IsNullOrEmpty(name)) {
        return null;
      }

      lock (icons) {
        BitmapSource icon;
        if (!icons.TryGetValue(name, out icon)) {
          icon = Load(name);
          icons[name] = icon;
        }

        return icon;
      }
    }

    private static BitmapSource Load(string name) {
      Uri uri;
      if (!Uri.TryCreate(name, UriKind.Absolute, out uri)) {
        uri = new Uri("pack://application:,,,/" + name.TrimStart('/'), UriKind.Absolute);
      }

      try {
        BitmapImage image = new BitmapImage();
        image.BeginInit();
        image.UriSource = uri;
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.EndInit();
        image.Freeze();
        return image;
      }
      catch (Exception) {
        return null;
      }
    }
  }
}
