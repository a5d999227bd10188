/*
 * Exposes a fixed palette of named colors as static properties. Each property parses an
 * eight-digit #AARRGGBB string with WPF's ColorConverter and wraps the resulting Color in a new
 * ZenColor. Nothing is cached, so every read parses again and returns a distinct object. A caller
 * who changes a returned color through SetRgb therefore never affects later reads of the same
 * name. The class holds no state of its own and is marked ComVisible(false); only the ZenColor
 * objects it hands out carry color data onward, for example into brushes.
 */
namespace Zenlelio.Micro.Scripting
{
    /// <summary>
    /// Provides color instances matching its names.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ZenColors : System.Runtime.InteropServices.StandardOleMarshalObject
    {
        /// <summary>
        /// The string is read as hex pairs for alpha, red, green and blue. Here FF gives alpha 255,
        /// which is fully opaque, and F0, F8, FF give red 240, green 248, blue 255. The cast
        /// unboxes the object that ConvertFromString returns, and a string it could not parse would
        /// throw when this getter runs, not when the class loads.
        /// </summary>
        public static ZenColor AliceBlue{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFF0F8FF"));}}
        /// <summary>
        /// FA, EB, D7 decode to red 250, green 235, blue 215, a warm off-white with red strongest
        /// and blue weakest.
        /// </summary>
        public static ZenColor AntiqueWhite{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFAEBD7"));}}
        /// <summary>
        /// Holds the same channel values as Cyan below: red 0, green 255, blue 255.
        /// </summary>
        public static ZenColor Aqua{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF00FFFF"));}}
        /// <summary>
        /// 7F, FF, D4 give red 127, green 255, blue 212, so green is at full intensity and red at
        /// about half.
        /// </summary>
        public static ZenColor Aquamarine{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF7FFFD4"));}}
        public static ZenColor Azure{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFF0FFFF"));}}
        public static ZenColor Beige{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFF5F5DC"));}}
        public static ZenColor Bisque{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFE4C4"));}}
        /// <summary>
        /// All three color channels are 0 with alpha 255, which is opaque. This differs from a
        /// ZenColor made with the parameterless constructor, which starts transparent.
        /// </summary>
        public static ZenColor Black{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF000000"));}}
        public static ZenColor BlanchedAlmond{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFEBCD"));}}
        /// <summary>
        /// Only the blue channel is set, at its maximum of 255.
        /// </summary>
        public static ZenColor Blue{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF0000FF"));}}
        public static ZenColor BlueViolet{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF8A2BE2"));}}
        /// <summary>
        /// A5, 2A, 2A give red 165 with green and blue both 42.
        /// </summary>
        public static ZenColor Brown{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFA52A2A"));}}
        public static ZenColor BurlyWood{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFDEB887"));}}
        public static ZenColor CadetBlue{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF5F9EA0"));}}
        public static ZenColor Chartreuse{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF7FFF00"));}}
        public static ZenColor Chocolate{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFD2691E"));}}
        /// <summary>
        /// FF, 7F, 50 give red 255, green 127, blue 80.
        /// </summary>
        public static ZenColor Coral{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFF7F50"));}}
        public static ZenColor CornflowerBlue{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF6495ED"));}}
        public static ZenColor Cornsilk{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFF8DC"));}}
        /// <summary>
        /// DC, 14, 3C give red 220, green 20, blue 60.
        /// </summary>
        public static ZenColor Crimson{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFDC143C"));}}
        /// <summary>
        /// Channel values match Aqua, but each read builds a new object. ZenColor does not override
        /// equality, so comparing Aqua and Cyan with == compares references and is false. Comparing
        /// their Core values, which are Color structs, is true.
        /// </summary>
        public static ZenColor Cyan{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF00FFFF"));}}
        public static ZenColor DarkBlue{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF00008B"));}}
        public static ZenColor DarkCyan{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF008B8B"));}}
        public static ZenColor DarkGoldenrod{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFB8860B"));}}
        /// <summary>
        /// A9 is 169, which makes DarkGray lighter than Gray at 128 further down. Code that picks
        /// shades by name should check the numbers rather than the word Dark.
        /// </summary>
        public static ZenColor DarkGray{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFA9A9A9"));}}
        public static ZenColor DarkGreen{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF006400"));}}
        public static ZenColor DarkKhaki{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFBDB76B"));}}
        public static ZenColor DarkMagenta{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF8B008B"));}}
        public static ZenColor DarkOliveGreen{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF556B2F"));}}
        public static ZenColor DarkOrange{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFF8C00"));}}
        public static ZenColor DarkOrchid{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF9932CC"));}}
        /// <summary>
        /// Red at 139 (8B) with green and blue at 0, about half the intensity of Red.
        /// </summary>
        public static ZenColor DarkRed{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF8B0000"));}}
        public static ZenColor DarkSalmon{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFE9967A"));}}
        public static ZenColor DarkSeaGreen{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF8FBC8F"));}}
        public static ZenColor DarkSlateBlue{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF483D8B"));}}
        public static ZenColor DarkSlateGray{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF2F4F4F"));}}
        public static ZenColor DarkTurquoise{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF00CED1"));}}
        public static ZenColor DarkViolet{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF9400D3"));}}
        public static ZenColor DeepPink{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFF1493"));}}
        public static ZenColor DeepSkyBlue{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF00BFFF"));}}
        /// <summary>
        /// 69 is 105 per channel, darker than both Gray (128) and DarkGray (169).
        /// </summary>
        public static ZenColor DimGray{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF696969"));}}
        public static ZenColor DodgerBlue{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF1E90FF"));}}
        public static ZenColor Firebrick{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFB22222"));}}
        public static ZenColor FloralWhite{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFFAF0"));}}
        public static ZenColor ForestGreen{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF228B22"));}}
        /// <summary>
        /// Red and blue are full and green is 0. This is the same value that Magenta returns.
        /// </summary>
        public static ZenColor Fuchsia{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFF00FF"));}}
        public static ZenColor Gainsboro{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFDCDCDC"));}}
        public static ZenColor GhostWhite{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFF8F8FF"));}}
        public static ZenColor Gold{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFD700"));}}
        public static ZenColor Goldenrod{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFDAA520"));}}
        /// <summary>
        /// 80 is 128 on each channel, the midpoint of the 0 to 255 byte range.
        /// </summary>
        public static ZenColor Gray{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF808080"));}}
        /// <summary>
        /// Green is 128 (80), not 255. The full-intensity green comes from Lime.
        /// </summary>
        public static ZenColor Green{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF008000"));}}
        public static ZenColor GreenYellow{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFADFF2F"));}}
        public static ZenColor Honeydew{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFF0FFF0"));}}
        public static ZenColor HotPink{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFF69B4"));}}
        public static ZenColor IndianRed{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFCD5C5C"));}}
        /// <summary>
        /// 4B, 00, 82 give red 75, green 0, blue 130.
        /// </summary>
        public static ZenColor Indigo{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF4B0082"));}}
        public static ZenColor Ivory{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFFFF0"));}}
        public static ZenColor Khaki{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFF0E68C"));}}
        public static ZenColor Lavender{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFE6E6FA"));}}
        public static ZenColor LavenderBlush{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFF0F5"));}}
        public static ZenColor LawnGreen{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF7CFC00"));}}
        public static ZenColor LemonChiffon{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFFACD"));}}
        public static ZenColor LightBlue{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFADD8E6"));}}
        public static ZenColor LightCoral{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFF08080"));}}
        public static ZenColor LightCyan{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFE0FFFF"));}}
        public static ZenColor LightGoldenrodYellow{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFAFAD2"));}}
        /// <summary>
        /// D3 is 211 per channel, lighter than Silver at 192 and DarkGray at 169.
        /// </summary>
        public static ZenColor LightGray{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFD3D3D3"));}}
        public static ZenColor LightGreen{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF90EE90"));}}
        public static ZenColor LightPink{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFB6C1"));}}
        public static ZenColor LightSalmon{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFA07A"));}}
        public static ZenColor LightSeaGreen{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF20B2AA"));}}
        public static ZenColor LightSkyBlue{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF87CEFA"));}}
        public static ZenColor LightSlateGray{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF778899"));}}
        public static ZenColor LightSteelBlue{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFB0C4DE"));}}
        public static ZenColor LightYellow{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFFFE0"));}}
        /// <summary>
        /// Only green is set, at 255. This is the pure green channel, unlike Green above.
        /// </summary>
        public static ZenColor Lime{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF00FF00"));}}
        public static ZenColor LimeGreen{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF32CD32"));}}
        public static ZenColor Linen{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFAF0E6"));}}
        /// <summary>
        /// Duplicates Fuchsia's value of red 255, green 0, blue 255, each in its own new instance.
        /// </summary>
        public static ZenColor Magenta{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFF00FF"));}}
        public static ZenColor Maroon{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF800000"));}}
        public static ZenColor MediumAquamarine{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF66CDAA"));}}
        public static ZenColor MediumBlue{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF0000CD"));}}
        public static ZenColor MediumOrchid{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFBA55D3"));}}
        public static ZenColor MediumPurple{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF9370DB"));}}
        public static ZenColor MediumSeaGreen{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF3CB371"));}}
        public static ZenColor MediumSlateBlue{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF7B68EE"));}}
        public static ZenColor MediumSpringGreen{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF00FA9A"));}}
        public static ZenColor MediumTurquoise{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF48D1CC"));}}
        public static ZenColor MediumVioletRed{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFC71585"));}}
        /// <summary>
        /// 19, 19, 70 give red 25, green 25, blue 112.
        /// </summary>
        public static ZenColor MidnightBlue{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF191970"));}}
        public static ZenColor MintCream{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFF5FFFA"));}}
        public static ZenColor MistyRose{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFE4E1"));}}
        public static ZenColor Moccasin{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFE4B5"));}}
        public static ZenColor NavajoWhite{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFDEAD"));}}
        /// <summary>
        /// Only blue is set, at 128. This is half of Blue's 255.
        /// </summary>
        public static ZenColor Navy{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF000080"));}}
        public static ZenColor OldLace{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFDF5E6"));}}
        public static ZenColor Olive{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF808000"));}}
        public static ZenColor OliveDrab{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF6B8E23"));}}
        /// <summary>
        /// FF, A5, 00 give red 255, green 165, blue 0.
        /// </summary>
        public static ZenColor Orange{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFA500"));}}
        public static ZenColor OrangeRed{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFF4500"));}}
        public static ZenColor Orchid{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFDA70D6"));}}
        public static ZenColor PaleGoldenrod{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFEEE8AA"));}}
        public static ZenColor PaleGreen{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF98FB98"));}}
        public static ZenColor PaleTurquoise{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFAFEEEE"));}}
        public static ZenColor PaleVioletRed{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFDB7093"));}}
        public static ZenColor PapayaWhip{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFEFD5"));}}
        public static ZenColor PeachPuff{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFDAB9"));}}
        public static ZenColor Peru{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFCD853F"));}}
        public static ZenColor Pink{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFC0CB"));}}
        public static ZenColor Plum{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFDDA0DD"));}}
        public static ZenColor PowderBlue{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFB0E0E6"));}}
        /// <summary>
        /// Red and blue are both 128 with green at 0, which is half of Fuchsia's intensity.
        /// </summary>
        public static ZenColor Purple{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF800080"));}}
        /// <summary>
        /// Red 255 alone. This is the same color that ZenColor.FromBrushToZenColor returns for any
        /// brush that is not solid, so a red result alone cannot show whether the brush really was
        /// red.
        /// </summary>
        public static ZenColor Red{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFF0000"));}}
        public static ZenColor RosyBrown{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFBC8F8F"));}}
        public static ZenColor RoyalBlue{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF4169E1"));}}
        public static ZenColor SaddleBrown{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF8B4513"));}}
        public static ZenColor Salmon{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFA8072"));}}
        public static ZenColor SandyBrown{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFF4A460"));}}
        public static ZenColor SeaGreen{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF2E8B57"));}}
        public static ZenColor SeaShell{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFF5EE"));}}
        public static ZenColor Sienna{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFA0522D"));}}
        /// <summary>
        /// C0 is 192 on every channel, between Gray (128) and LightGray (211).
        /// </summary>
        public static ZenColor Silver{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFC0C0C0"));}}
        public static ZenColor SkyBlue{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF87CEEB"));}}
        public static ZenColor SlateBlue{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF6A5ACD"));}}
        public static ZenColor SlateGray{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF708090"));}}
        public static ZenColor Snow{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFFAFA"));}}
        public static ZenColor SpringGreen{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF00FF7F"));}}
        public static ZenColor SteelBlue{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF4682B4"));}}
        public static ZenColor Tan{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFD2B48C"));}}
        /// <summary>
        /// Green and blue are both 128 with red at 0, which is half of Cyan's intensity.
        /// </summary>
        public static ZenColor Teal{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF008080"));}}
        public static ZenColor Thistle{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFD8BFD8"));}}
        public static ZenColor Tomato{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFF6347"));}}
        /// <summary>
        /// This is the only entry whose alpha is 00, so it draws nothing once turned into a brush.
        /// Its color channels are white, and it matches the value a parameterless ZenColor starts
        /// with. Calling SetRgb on the returned object forces alpha back to 255 and makes it
        /// opaque.
        /// </summary>
        public static ZenColor Transparent{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#00FFFFFF"));}}
        public static ZenColor Turquoise{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF40E0D0"));}}
        public static ZenColor Violet{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFEE82EE"));}}
        public static ZenColor Wheat{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFF5DEB3"));}}
        /// <summary>
        /// All channels are 255. This is the same RGB as Transparent, and the two differ only in
        /// alpha.
        /// </summary>
        public static ZenColor White{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFFFFF"));}}
        public static ZenColor WhiteSmoke{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFF5F5F5"));}}
        /// <summary>
        /// Full red plus full green with no blue: FF, FF, 00.
        /// </summary>
        public static ZenColor Yellow{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFFF00"));}}
        /// <summary>
        /// 9A, CD, 32 give red 154, green 205, blue 50.
        /// </summary>
        public static ZenColor YellowGreen{get{return new ZenColor((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF9ACD32"));}}
    }
}
