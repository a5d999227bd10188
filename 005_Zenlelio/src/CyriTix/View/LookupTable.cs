/*
 * Holds red, green and blue tables of 16-bit entries. They are filled either as a linear gray ramp
 * or by parsing a binary entry through pinned pointers. Reads clamp the index into range and
 * return 0 for a color whose table is still unset.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace CyriTix.View
{
    [DebuggerDisplay("LUT: {Name}")]
    public class LookupTable
    {
        /// <summary>
        /// Red, green and blue may refer to one shared array when a parsed component has dimension
        /// index -1.
        /// </summary>
        private short[] red;
        private short[] green;
        private short[] blue;
        private string name;

        public LookupTable()
        { }

        public string Name 
        {
            get { return name; }
        }

        /// <summary>
        /// The index is clamped to the table, so callers can pass any int.
        /// </summary>
        public short GetRed(int index)
        {
            return GetEntry(red, index);
        }

        public short GetGreen(int index)
        {
            return GetEntry(green, index);
        }

        public short GetBlue(int index)
        {
            return GetEntry(blue, index);
        }

        public void InitializeGrey(int count)
        {
            red = new short[count];
            green = new short[count];
            blue = new short[count];

            // The divisor makes the last entry reach short.MaxValue: with count 256, index 128
            // gives 128 * 32767 / 255 = 16447 and index 255 gives 32767. With count 1 the divisor
            // stays 1.
            int totalEntries = Math.Max(count - 1, 1);
            for (int index = 0; index < count; index++)
            {
                short channelValue = (short)((index * short.MaxValue) / totalEntries);
                red[index] = green[index] = blue[index] = channelValue;
            }
        }

        /// <summary>
        /// Reads the table from a lookup table entry of a CZLUT attachment: its size (int32), its
        /// name (80 bytes, UTF-8, zero-terminated), the number of components (int32) and the
        /// component entries.
        /// </summary>
        /// <param name="bytes">The attachment.</param>
        /// <param name="offset">The offset of the entry.</param>
        /// <returns>The size of the entry in bytes.</returns>
        public unsafe int InitializeFromEntry(byte[] bytes, int offset)
        {
            const int NameLength = 80;
            // The header needs 4 bytes of size, 80 bytes of name and 4 bytes of component count
            // from the offset.
            if (offset < 0 || offset + 8 + NameLength > bytes.Length)
            {
                throw new System.IO.InvalidDataException("The lookup table entry is truncated.");
            }

            // Returned unchanged as the entry length, so callers can step to the next entry; it is
            // not checked here.
            int size = BitConverter.ToInt32(bytes, offset);
            var nameBytes = new byte[NameLength];
            Array.Copy(bytes, offset + 4, nameBytes, 0, NameLength);
            // The name ends at the first zero byte; a name filling all 80 bytes is taken whole.
            name = StringFromUTF8Bytes(nameBytes, 0);
            int components = BitConverter.ToInt32(bytes, offset + 4 + NameLength);
            int componentOffset = offset + 8 + NameLength;
            // The array is pinned so that the pointers handed to the component parser stay valid.
            fixed (byte* start = bytes)
            {
                for (int component = 0; component < components; component++)
                {
                    // Each component header is three int32 values: the dimension index is at +4
                    // and the entry count at +8.
                    if (componentOffset + 12 > bytes.Length)
                    {
                        throw new System.IO.InvalidDataException("The lookup table entry is truncated.");
                    }

                    int componentSize = BitConverter.ToInt32(bytes, componentOffset);
                    int count = BitConverter.ToInt32(bytes, componentOffset + 8);
                    // Checks that count shorts fit before the raw pointer reads. The long cast
                    // keeps count * 2 from overflowing, and requiring componentSize of at least 12
                    // ensures the offset moves forward.
                    if (componentSize < 12 || count < 0 || componentOffset + 12 + (long)count * sizeof(short) > bytes.Length)
                    {
                        throw new System.IO.InvalidDataException("The lookup table entry is invalid.");
                    }

                    InitializeFromComponentEntry((IntPtr)(start + componentOffset));
                    // Advances by the declared size, which may be larger than 12 + 2 * count.
                    componentOffset += componentSize;
                }
            }

            return size;
        }

        /// <summary>
        /// Clamps the index, e.g. -5 becomes 0, and 300 becomes 255 for a 256-entry table.
        /// </summary>
        private static short GetEntry(short[] table, int index)
        {
            if (table == null)
            {
                return 0;
            }

            index = Math.Min(index, table.Length - 1);
            index = Math.Max(0, index);

            return table[index];
        }

        /// <summary>
        /// Counts bytes from offset up to the first zero byte (or the end of the array) and decodes
        /// only those bytes.
        /// </summary>
        private static string StringFromUTF8Bytes(byte[] bytes, int offset)
        {
            int length = 0;
            for (int counter = offset; counter < bytes.Length; counter++)
            {
                if (bytes[counter] == 0)
                {
                    break;
                }

                length++;
            }

            if (length <= 0)
            {
                return string.Empty;
            }

            byte[] result = new byte[length];
            Array.Copy(bytes, offset, result, 0, length);
            return Encoding.UTF8.GetString(result);
        }

        /// <summary>
        /// The caller must already have checked that the header and count entries lie inside the
        /// pinned array.
        /// </summary>
        private unsafe void InitializeFromComponentEntry(IntPtr componentEntry)
        {
            int lutMagicNumber = *(int*)componentEntry;

            int dimensionIndex = *((int*)(componentEntry + 4));

            int count = *((int*)(componentEntry + 8));

            var table = new short[count];
            // Index -1 shares one array across all three colors, and 0, 1 and 2 select red, green
            // and blue. Any other index is read but not kept. A later component replaces an
            // earlier one.
            switch (dimensionIndex)
            {
                case -1:
                    red = green = blue = table;
                    break;

                case 0:
                    red = table;
                    break;

                case 1:
                    green = table;
                    break;

                case 2:
                    blue = table;
                    break;
            }
            // Entries follow the 12-byte header and are copied as shorts in native byte order.
            short* lutEntryBasePtr = (short*)(componentEntry + 12);

            for (int index = 0; index < count; index++)
            {
                table[index] = *(lutEntryBasePtr + index);
            }
        }
    }
}
