/*
 * Shows the ImageJ icon as a fixed 20 by 20 control, loading the picture from the first embedded
 * resource of this assembly whose name ends with imagej.png.
 */
namespace Zenlelio.Micro.Extensions.ImageJ
{
    using System;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using Image = System.Windows.Controls.Image;

    /// <summary>
    /// ImageJ cube icon
    /// </summary>
    public class ImageJIcon : ContentControl
    {
        /// <summary>Initializes a new instance of the <see cref="ImageJIcon"/> class.</summary>
        public ImageJIcon()
        {
            // OnLoad makes EndInit read the whole stream, so the bitmap stays usable after the
            // using block disposes the stream.
            var icon = new BitmapImage { CacheOption = BitmapCacheOption.OnLoad };

            {
                var assemnbly = this.GetType().Assembly;
                // First throws InvalidOperationException when no matching resource is embedded.
                var name = assemnbly.GetManifestResourceNames().First(x => x.EndsWith("imagej.png"));
                using (var s = assemnbly.GetManifestResourceStream(name))
                {
                    icon.BeginInit();
                    icon.StreamSource = s;
                    icon.EndInit();
                }
            }

            var image = new Image { Source = icon };
            this.Content = image;
            this.Width = 20;
            this.Height = 20;
        }
    }
}
