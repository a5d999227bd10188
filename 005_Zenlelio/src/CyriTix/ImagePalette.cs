using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Zenlelio.Micro;

namespace CyriTix
{
    /// <summary>
    /// Presents a mapping of 8 Bit values used to index pixels to RGB color values. 
    /// </summary>
    public class ImagePalette : BindableBase
    {
        /// <summary>
        /// Holds exactly 256 entries, one per 8-bit index; every loop in this class assumes that
        /// length.
        /// </summary>
        private PaletteEntry[] items = new PaletteEntry[256];
        private bool isInitialized;
        private BitmapSource colorStrip;

        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        /// <summary>
        /// Represents a palette entry of either a BMP file Color Table or a LUT (look up table).
        /// </summary>
        public struct PaletteEntry
        {
            public Byte Red;
            public Byte Green;
            public Byte Blue;

            internal PaletteEntry(Byte red, Byte green, Byte blue)
            {
                Red = red;
                Green = green;
                Blue = blue;
            }

            public override string ToString()
            {
                return Red + " " + Green + " " + Blue;
            }
        }
        //////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Gets 256 items describing the customized colors for the image data values.
        /// </summary>
        public PaletteEntry[] Items
        {
            get
            {
                // Lazy default: an untouched palette reads as a gray ramp instead of all black.
                if (!isInitialized)
                {
                    InitLinear();
                }
                return items;
            }
            internal set
            {
                items = value;
                isInitialized = true;
                colorStrip = null;
                OnPropertyChanged("Items");
                OnPropertyChanged("ColorStrip");
            }
        }
        /// <summary>
        /// Gets a BitmapSource which can be used for visualization. The bitmap 
        /// has 256 pixels width and 10 pixels height.
        /// </summary>
        public BitmapSource ColorStrip
        {
            get
            {
                if (colorStrip == null)
                {
                    // Built once and cached until the entries change.
                    colorStrip = GetBitmapSource(10, false);
                }
                return colorStrip;
            }
        }
        /// <summary>
        /// Resets the palette to a linear layout, using the same
        /// amount of red, green, and blue components for each entry.
        /// </summary>
        public void InitLinear()
        {
            for (int i = 0; i < 256; i++)
            {
                items[i].Red = (byte)i;
                items[i].Green = (byte)i;
                items[i].Blue = (byte)i;
            }
            isInitialized = true;
            colorStrip = null;
            OnPropertyChanged("ColorStrip");
        }
        /// <summary>
        /// Presets the palette with a linear layout, scaling the given <paramref name="color"/>
        /// </summary>
        /// <param name="color">The color to use as a maximum color for the linear layout.</param>
        public void PresetLinear(Color color)
        {
            PresetLinear(color.R, color.G, color.B);
        }
        /// <summary>
        /// Presets the palette with a linear layout, scaling the linear scales of components 
        /// with the given <paramref name="red"/>, <paramref name="green"/> and <paramref name="blue"/> parameters
        /// </summary>
        /// <param name="red">A scale between 0 and 255 for the red component, i.e. the maximum red component of the palette.</param>
        /// <param name="green">A scale between 0 and 255 for the green component, i.e. the maximum green component of the palette.</param>
        /// <param name="blue">A scale between 0 and 255 for the blue component, i.e. the maximum blue component of the palette.</param>
        public void PresetLinear(byte red, byte green, byte blue)
        {
            for (int i = 0; i < 256; i++)
            {
                // Dividing by 255 lets the last entry reach the full component; with red
                // 255, entry 255 gives 255*255/255 = 255.
                items[i].Red = (byte)(i * red / 255);
                items[i].Green = (byte)(i * green / 255);
                items[i].Blue = (byte)(i * blue / 255);
            }
            isInitialized = true;
            colorStrip = null;
            OnPropertyChanged("ColorStrip");
        }
        /// <summary>
        /// Converts the palette into a bitmap that can be used for 
        /// visualization.
        /// </summary>
        /// <param name="size">The size for the color strip.</param>
        /// <param name="vertical">Whether the color strip should be vertical or not</param>
        /// <returns>A BitmapSource of size <paramref name="size"/> (width or height) x 256 (height or width).</returns>
        public BitmapSource GetBitmapSource(int size, bool vertical)
        {
            if (!isInitialized)
            {
                InitLinear();
            }
            int width = size;
            int height = size;
            byte[] pixels = null;
            int stride = 0;
            // Rounds bits up to whole bytes; Bgr24 has 24 bits, so 3 bytes per pixel.
            int bytesPerPixel = (PixelFormats.Bgr24.BitsPerPixel + 7) / 8;
            if (vertical)
            {
                height = 256;
                stride = width * bytesPerPixel;
                pixels = new byte[height * stride];

                for (int row = 0; row < height; row++)
                {
                    int rowStart = row * stride;
                    // Steps by 3 because each Bgr24 pixel takes three bytes; the row is filled
                    // with one colour.
                    for (int i = 0; i < stride; i += 3)
                    {
                        // Bgr24 stores blue first, then green, then red.
                        pixels[rowStart++] = items[row].Blue;
                        pixels[rowStart++] = items[row].Green;
                        pixels[rowStart++] = items[row].Red;
                    }
                }
            }
            else
            {
                width = 256;
                stride = width * bytesPerPixel;
                pixels = new byte[height * stride];

                for (int column = 0; column < width; column++)
                {
                    for (int row = 0; row < height; row++)
                    {
                        // Byte offset of pixel (column, row); for example row 2, column 5 with
                        // stride 768 gives 2*768 + 3*5 = 1551.
                        int p = row * stride + bytesPerPixel * column;

                        pixels[p++] = items[column].Blue;
                        pixels[p++] = items[column].Green;
                        pixels[p] = items[column].Red;
                    }
                }
            }
            // A stride of width*3 has no padding, which BitmapSource.Create accepts because the
            // array is packed exactly.
            var bitmap = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgr24, null, pixels, stride);

            return bitmap;
        }
        /// <summary>
        /// Converts the current palette to a platform specific representation.
        /// </summary>
        /// <returns>
        /// A platform specific representation of the Palette.
        /// </returns>
        public BitmapPalette GetBitmapPalette()
        {
            if (!isInitialized)
            {
                InitLinear();
            }
            var colors = new List<Color>(256);
            for (int i = 0; i < 256; i++)
            {
                colors.Add(Color.FromArgb(255, items[i].Red, items[i].Green, items[i].Blue));
            }
            return new BitmapPalette(colors);
        }
        /// <summary>
        /// Rotates the mapping of 8-bit values to RGB color values by the given <paramref name="delta"/> steps.
        /// </summary>
        /// <param name="delta">The amount of steps to be rotated.</param>
        public void Rotate(int delta)
        {
            if (!isInitialized)
            {
                InitLinear();
            }
            // Works on a fresh array so each source entry is read before anything is overwritten.
            PaletteEntry[] items = new PaletteEntry[256];
            for (int i = 0; i < 256; i++)
            {
                // Double modulo keeps the index in 0..255 for negative deltas; delta -1 at i 0
                // gives ((-1 % 256) + 256) % 256 = 255.
                int k = ((i + delta) % 256 + 256) % 256;
                items[i] = this.items[k];
            }
            // Goes through the setter so bindings are told about the change.
            Items = items;
        }
        /// <summary>
        /// Loads a .pal resp. .lut file from the specified <paramref name="fileName"/>
        /// </summary>
        /// <param name="fileName"></param>
        /// <remarks>
        /// Format:
        /// 1: B d255
        /// 2: $ (identifies the values for green ...)
        /// 3...6: xxx ; 4 lines with 75 values
        /// xxx = 3*255 values
        /// </remarks>
        public void Load(string fileName)
        {
            try
            {
                using (StreamReader sr = new StreamReader(fileName))
                {
                    Load(sr);
                }
            }
            catch 
            {
                // Any read or parse failure leaves a gray ramp rather than an exception.
                InitLinear();
            }
        }
        public void Load(Stream stream)
        {
            using (StreamReader sr = new StreamReader(stream))
            {
                Load(sr);
            }
        }
        public void Load(StreamReader sr)
        {
            PaletteEntry[] items = new PaletteEntry[256];
            // 768 is 3 components times 256 entries; a 'B' line such as "B d255" can override it.
            int valueCount = 768; // assume 768 values
            bool valuesStarted = false;
            StringBuilder valueSb = new StringBuilder();
            string line;
            while ((line = sr.ReadLine()) != null)
            {
                if (string.IsNullOrEmpty(line) || line[0] == '#' || line[0] == ';')
                {
                    continue;  // ignore empty lines or comment lines
                }
                if (line[0] == 'B')
                {
                    int indexOfD = line.IndexOf('d');
                    // The 'd' has to come after the second character before the number following
                    // it counts.
                    if (indexOfD > 1)
                    {
                        // If the number does not parse, TryParse sets valueCount to 0, and the
                        // later count check falls back to a gray ramp.
                        int.TryParse(line.Substring(indexOfD + 1), out valueCount);
                    }
                }
                else if (line[0] == '$')
                {
                    valuesStarted = true;
                }
                else if (valuesStarted)
                {
                    // Lines are joined with spaces so values split across lines still separate
                    // correctly.
                    valueSb.Append(line);
                    valueSb.Append(" ");
                }
            }

            var valueStrings = valueSb.ToString().Split(';', '\n', '\t', '\r', ' ');
            var values = new List<byte>();
            for (int i = 0; i < valueStrings.Length; i++)
            {
                int value = 0;
                // Values past valueCount are dropped; text that does not parse becomes 0.
                if (!string.IsNullOrEmpty(valueStrings[i]) && values.Count < valueCount)
                {
                    int.TryParse(valueStrings[i], out value);
                    // The cast keeps only the low byte, so 256 is stored as 0.
                    values.Add((byte)value);
                }
            }
            // The values are three equal blocks, one per component; count is the length of each
            // block.
            int count = valueCount / 3;

            var indexTable = new int[256];
            if (count <= 0)
            {
                InitLinear();
            }
            else
            {
                //  map 0..255 to intervals
                float k = count / 256f;
                for (int i = 0; i < 256; i++)
                {
                    // Stretches or squeezes the 256 indices over count entries; with count 85,
                    // index 255 maps to (int)(255*85/256) = 84.
                    indexTable[i] = (int)(i * k);
                }

                //  copy values
                for (int i = 0; i < 256; i++)
                {
                    // Block order in the file is green, blue, red.
                    items[i].Green = GetValue(values, indexTable[i]);
                    items[i].Blue = GetValue(values, indexTable[i] + count);
                    items[i].Red = GetValue(values, indexTable[i] + 2 * count);
                }

                for (int i = 0; i < 256; i++)
                {
                    this.items[i] = items[i];
                }

                Items = items;
            }
            isInitialized = true;
        }

        private static byte GetValue(List<byte> values, int index)
        {
            // Indices beyond the values read give 0, so short files yield black components instead
            // of throwing.
            return index >= 0 && index < values.Count ? values[index] : (byte)0;
        }

        public ImagePalette Clone()
        {
            ImagePalette palette = new ImagePalette();
            for (int i = 0; i < 256; i++)
            {
                // Goes through the Items getter, which first fills the clone's array with a linear
                // ramp, then copies this palette's entries over it without raising change
                // notifications.
                palette.Items[i] = Items[i];
            }
            return palette;
        }
    }
}
