// Stand-in for WPF's System.Windows.Media.Colors under Mono (runtime only): the named colours that the library reads, with their standard ARGB values.
namespace System.Windows.Media
{
    /// <summary>
    /// Only these names exist here, far fewer than in WPF's Colors, so the converter throws
    /// FormatException for any other colour name.
    /// </summary>
    public sealed class Colors
    {
        public static Color Aqua => Color.FromArgb(0xFF, 0x00, 0xFF, 0xFF);

        public static Color Black => Color.FromArgb(0xFF, 0x00, 0x00, 0x00);

        public static Color Blue => Color.FromArgb(0xFF, 0x00, 0x00, 0xFF);

        public static Color Brown => Color.FromArgb(0xFF, 0xA5, 0x2A, 0x2A);

        public static Color Chartreuse => Color.FromArgb(0xFF, 0x7F, 0xFF, 0x00);

        public static Color CornflowerBlue => Color.FromArgb(0xFF, 0x64, 0x95, 0xED);

        public static Color Cyan => Color.FromArgb(0xFF, 0x00, 0xFF, 0xFF);

        public static Color DarkBlue => Color.FromArgb(0xFF, 0x00, 0x00, 0x8B);

        public static Color DarkGray => Color.FromArgb(0xFF, 0xA9, 0xA9, 0xA9);

        public static Color Fuchsia => Color.FromArgb(0xFF, 0xFF, 0x00, 0xFF);

        public static Color Gold => Color.FromArgb(0xFF, 0xFF, 0xD7, 0x00);

        public static Color Goldenrod => Color.FromArgb(0xFF, 0xDA, 0xA5, 0x20);

        public static Color Gray => Color.FromArgb(0xFF, 0x80, 0x80, 0x80);

        public static Color Green => Color.FromArgb(0xFF, 0x00, 0x80, 0x00);

        public static Color LawnGreen => Color.FromArgb(0xFF, 0x7C, 0xFC, 0x00);

        public static Color LightBlue => Color.FromArgb(0xFF, 0xAD, 0xD8, 0xE6);

        public static Color LightGray => Color.FromArgb(0xFF, 0xD3, 0xD3, 0xD3);

        public static Color LightSkyBlue => Color.FromArgb(0xFF, 0x87, 0xCE, 0xFA);

        public static Color Lime => Color.FromArgb(0xFF, 0x00, 0xFF, 0x00);

        public static Color Magenta => Color.FromArgb(0xFF, 0xFF, 0x00, 0xFF);

        public static Color Navy => Color.FromArgb(0xFF, 0x00, 0x00, 0x80);

        public static Color Orange => Color.FromArgb(0xFF, 0xFF, 0xA5, 0x00);

        public static Color OrangeRed => Color.FromArgb(0xFF, 0xFF, 0x45, 0x00);

        public static Color Pink => Color.FromArgb(0xFF, 0xFF, 0xC0, 0xCB);

        public static Color Purple => Color.FromArgb(0xFF, 0x80, 0x00, 0x80);

        public static Color Red => Color.FromArgb(0xFF, 0xFF, 0x00, 0x00);

        public static Color SkyBlue => Color.FromArgb(0xFF, 0x87, 0xCE, 0xEB);

        public static Color Transparent => Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF);

        public static Color Turquoise => Color.FromArgb(0xFF, 0x40, 0xE0, 0xD0);

        public static Color White => Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF);

        public static Color Yellow => Color.FromArgb(0xFF, 0xFF, 0xFF, 0x00);
    }
}
