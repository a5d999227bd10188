/*
 * Keeps one shared palette of sixteen editable colors. Each color can be read as RGB, as HSL in
 * degrees and percent, or as a position on a 360 by 100 hue map. A ColorEntry stores only its
 * Color; the HSL triple and the map position are computed when first read and thrown away whenever
 * Color changes. Every setter therefore goes through Color, which raises change notifications for
 * all the derived properties. The map bitmap and its raw bytes are built together on the first
 * read of ColorBitmap, and FindNearestColorInBitmap searches those bytes. The palette is read from
 * the Options value CustomColors when the singleton is created, and written back when the
 * application begins to exit.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Utilities;
using DynamicResourceExtension = Zenlelio.Micro.CoreControls.DynamicResourceExtension;

namespace Zenlelio.Micro.ViewModels
{
  public class CustomColorViewModel : ViewModelBase
  {
    /// <summary>
    /// One palette slot. The fields hsl and colorBitmapPoint are caches derived from color: a null
    /// hsl or a false isColorBitmapPointValid means that cache must be recomputed before use.
    /// </summary>
    public class ColorEntry : BindableObject
    {
        private string text;
        private Color color;
        private double[] hsl;
        private Point colorBitmapPoint;
        private bool isColorBitmapPointValid;
        public ColorEntry(int index)
        {
            // Key is one-based, so the entry built with index 0 shows as "1".
            Key = (index + 1).ToString();
            Color = Colors.Gray;
            Text = "Name this color";
        }
        public string Key { get; private set; }
        public string Text
        {
            get
            {
                // The placeholder is stored as the literal English text and translated only when
                // read. Any entry still holding that literal, including one loaded from settings,
                // follows the current language.
                if (text == "Name this color")
                    return Localizer.Instance.GetString("CustomChannelColorListBox_NameThisColor", "Name this color");

                return text;
            }
            set
            {
                if (text != value)
                {
                    text = value;
                    OnPropertyChanged("Text");
                }
            }
        }

        public int Red
        {
            get { return Color.R; }
            // Each channel setter rebuilds the whole color from the other two current channels;
            // the value is cast to byte with no clamping.
            set { Color = Color.FromRgb((byte)value, (byte)Green, (byte)Blue); }
        }
        public int Green
        {
            get { return Color.G; }
            set { Color = Color.FromRgb((byte)Red, (byte)value, (byte)Blue); }
        }
        public int Blue
        {
            get { return Color.B; }
            set { Color = Color.FromRgb((byte)Red, (byte)Green, (byte)value); }
        }

        public double Hue
        {
            get
            {
                if (hsl == null)
                    SynchronizeHSL();

                return hsl[0];
            }
            set
            {
                // The cache is filled first because the setter takes the other two components from
                // it, and assigning Color then clears it again. Example: with (0, 0, 50) cached,
                // setting Hue to 120 assigns HSLtoRGB(120, 0, 50).
                if (hsl == null)
                    SynchronizeHSL();

                Color = HSLtoRGB(value, Saturation, Luminance);
            }
        }
        public double Saturation
        {
            get
            {
                if (hsl == null)
                    SynchronizeHSL();

                return hsl[1];
            }
            set
            {
                if (hsl == null)
                    SynchronizeHSL();

                Color = HSLtoRGB(Hue, value, Luminance);
            }
        }
        public double Luminance
        {
            get
            {
                if (hsl == null)
                    SynchronizeHSL();

                return hsl[2];
            }
            set
            {
                if (hsl == null)
                    SynchronizeHSL();

                Color = HSLtoRGB(Hue, Saturation, value);
            }
        }

        public Color Color
        {
            get { return color; }
            set
            {
                if (color != value)
                {
                    color = value;
                    // Both caches are invalidated so that Hue, Saturation, Luminance, ColorX and
                    // ColorY are recomputed from the new color on their next read.
                    hsl = null;
                    isColorBitmapPointValid = false;
                    OnPropertyChanged("Color");
                    OnPropertyChanged("Red");
                    OnPropertyChanged("Green");
                    OnPropertyChanged("Blue");
                    OnPropertyChanged("Hue");
                    OnPropertyChanged("Saturation");
                    OnPropertyChanged("Luminance");
                    OnPropertyChanged("Red");
                    OnPropertyChanged("Green");
                    OnPropertyChanged("Blue");
                    OnPropertyChanged("ColorX");
                    OnPropertyChanged("ColorY");
                }
            }
        }
        /// <summary>
        /// ColorX and ColorY are fractions of the map width and height, in the range [0, 1). They
        /// come from the nearest-pixel search, which runs on the first read after a color change.
        /// </summary>
        public double ColorX
        {
            get
            {
                SynchronizeBitmapPoint();
                return colorBitmapPoint.X;
            }
        }
        public double ColorY
        {
            get
            {
                SynchronizeBitmapPoint();
                return colorBitmapPoint.Y;
            }
        }

        public override string ToString()
        {
            return string.Format("ColorEntry = {0}:{1}", Key, Text);
        }
        /// <summary>
        /// Hue is taken in degrees, and saturation and lightness in percent; each is scaled to 0–1
        /// for HslColor, so (180, 50, 50) becomes (0.5, 0.5, 0.5). RGBtoHSL applies the reverse
        /// scaling.
        /// </summary>
        public Color HSLtoRGB(double h, double s, double l)
        {
            return new HslColor((float)(h / 360), (float)(s / 100), (float)(l / 100)).ToColor();
        }
        public double[] RGBtoHSL(int red, int green, int blue)
        {
            var c = (HslColor)Color.FromRgb((byte)red, (byte)green, (byte)blue);
            return new double[] { c.Hue * 360, c.Saturation * 100, c.Lightness * 100 };
        }
        private void SynchronizeHSL()
        {
            hsl = RGBtoHSL(Color.R, Color.G, Color.B);
        }
        private void SynchronizeBitmapPoint()
        {
            if (isColorBitmapPointValid == false)
            {
                colorBitmapPoint = CustomColorViewModel.FindNearestColorInBitmap(Color);
                isColorBitmapPointValid = true;
            }
        }
    }
    /// <summary>
    /// Number of palette slots; LoadSettings fills at most this many.
    /// </summary>
    private const int ItemCount = 16;
    /// <summary>
    /// colorBitmapBits holds the same pixels as colorBitmap and is filled in the same step, so it
    /// can be used only after ColorBitmap has been read.
    /// </summary>
    private static BitmapSource colorBitmap;
    private static byte[] colorBitmapBits;
    /// <summary>
    /// Lazy creates the singleton once, on the first access to Instance, and that creation also
    /// loads the saved palette.
    /// </summary>
    private static readonly Lazy<CustomColorViewModel> lazy = new Lazy<CustomColorViewModel>(() => new CustomColorViewModel());
    private Collection<ColorEntry> items = new Collection<ColorEntry>();
    public static CustomColorViewModel Instance { get { return lazy.Value; } }

    public static BitmapSource ColorBitmap
    {
        get
        {
            if (colorBitmap == null)
            {
                // The map is built as Bgr24: three bytes per pixel in blue, green, red order, with
                // a stride of 360 * 3 = 1080 bytes. Column x is the hue in degrees. Row y sets
                // saturation to y percent and lightness to 100 - y percent, so row 0 is (h, 0,
                // 100) and row 99 is (h, 99, 1).
                byte[] p = new byte[360 * 100 * 3];
                // This entry exists only so its HSLtoRGB method can be called.
                var c = new CustomColorViewModel.ColorEntry(0);
                for (int y = 0; y < 100; y++)
                {
                    for (int x = 0; x < 360; x++)
                    {
                        int d = (y * 360 + x) * 3;
                        double b = 100 - y;
                        var color = c.HSLtoRGB(x, y, b);
                        p[d] = color.B;
                        p[d + 1] = color.G;
                        p[d + 2] = color.R;
                    }
                }

                colorBitmapBits = p;
                colorBitmap = BitmapSource.Create(360, 100, 96, 96, PixelFormats.Bgr24, null, p, 360 * 3);
            }

            return colorBitmap;
        }
    }
    public Collection<ColorEntry> Items
    {
        get { return items; }
    }
    private CustomColorViewModel()
    {
        for (int i = 0; i < ItemCount; i++)
        {
            items.Add(new ColorEntry(i));
        }

        LoadSettings();

        if (ApplicationContext.Current != null)
            ApplicationContext.Current.BeginExit += Current_BeginExit;
    }

    public static Color GetColorFromBitmap(double x, double y)
    {
        // Both coordinates are fractions of the map in [0, 1]; anything outside that range throws.
        if (x > 1 || x < 0)
            throw new ArgumentOutOfRangeException("x");

        if (y > 1 || y < 0)
            throw new ArgumentOutOfRangeException("y");

        var source = ColorBitmap;
        double v = x * source.PixelWidth;
        double w = y * source.PixelHeight;

        int ix = (int)v;
        // A coordinate of exactly 1 would land one pixel past the edge, so it is pulled back to
        // the last column or row. For example, x = 1 gives 360 and becomes 359, while x = 0.5
        // gives 180.
        if (ix == source.PixelWidth)
            ix -= 1;

        int iy = (int)w;
        if (iy == source.PixelHeight)
            iy -= 1;

        byte[] pixel = new byte[3];
        source.CopyPixels(new Int32Rect(ix, iy, 1, 1), pixel, source.PixelWidth * 3, 0);
        // The copied bytes are in Bgr24 order, so they are reversed into red, green, blue.
        return Color.FromRgb(pixel[2], pixel[1], pixel[0]);
    }
    public static Point FindNearestColorInBitmap(Color color)
    {
        var point = new Point(0, 0);
        double nearestDistance = double.MaxValue;

        // Reading ColorBitmap here also ensures colorBitmapBits is filled before the loop reads
        // it.
        int width = ColorBitmap.PixelWidth;
        int height = ColorBitmap.PixelHeight;
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                int i = (y * width + x) * 3;
                // Squared RGB distance; comparing distances does not need the square root.
                double b = Math.Pow(colorBitmapBits[i] - color.B, 2);
                double g = Math.Pow(colorBitmapBits[i + 1] - color.G, 2);
                double r = Math.Pow(colorBitmapBits[i + 2] - color.R, 2);

                // Strict less-than keeps the first pixel in row-major order when several pixels
                // are equally near.
                if (b + g + r < nearestDistance)
                {
                    nearestDistance = (b + g + r);
                    point = new Point(x, y);
                }
            }
        }
        // Dividing by the size gives fractions in [0, 1), the same space that GetColorFromBitmap
        // accepts.
        return new Point(point.X / width, point.Y / height);
    }
    private void Current_BeginExit(object sender, EventArgs e)
    {
        SaveSettings();
    }
    private void LoadSettings()
    {
        // Without an application context or a configuration manager, the palette keeps its gray
        // defaults.
        if (ApplicationContext.Current == null || ConfigurationManager.Instance == null)
            return;

        string customColors = Options.Instance.GetValue("CustomColors", String.Empty);
        // The stored format is "color:name;" per slot, with "&" and ";" in the name written as
        // "&amp;" and "&semi;"; the name is everything after the first colon. Pieces without a
        // colon, such as the empty piece after the last semicolon, are skipped without using a
        // slot, so valid entries fill the slots from the first one onward.
        var entries = customColors.Split(';');
        int index = 0;
        foreach (var entry in entries)
        {
            if (index >= ItemCount)
                break;

            var strs = entry.Split(new[] { ':' }, 2);
            if (strs.Length > 1)
            {
                items[index].Color = (Color)ColorConverter.ConvertFromString(strs[0]);
                items[index].Text = strs[1].Replace("&semi;", ";").Replace("&amp;", "&");
                index++;
            }
        }
    }
    private void SaveSettings()
    {
        var builder = new StringBuilder();
        foreach (var item in items)
        {
            // Writes all sixteen slots, each ending in a semicolon, in the format LoadSettings
            // reads.
            string name = item.Text == Localizer.Instance.GetString("CustomChannelColorListBox_NameThisColor", "Name this color") ? "Name this color" : item.Text;
            builder.AppendFormat("{0}:{1};", item.Color.GetInvariantStringFromColor(), name.Replace("&", "&amp;").Replace(";", "&semi;"));
        }

        Options.Instance.SetValue("CustomColors", builder.ToString());
    }
  }
}
