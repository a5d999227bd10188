using System;
using System.IO;

namespace CyriTix.View
{
    /// <summary>
    /// Reading the lookup tables of an image from its CZLUT attachment.
    /// </summary>
    public partial class LookupTableCollection
    {
        /// <summary>
        /// Replaces the tables by those of a CZLUT attachment: its size (int32), the number of
        /// tables (int32), then the table entries.
        /// </summary>
        /// <param name="data">The attachment.</param>
        public void Initialize(BinaryData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            byte[] bytes = data.GetBytes();
            if (bytes.Length < 8)
            {
                throw new InvalidDataException("The lookup tables are truncated.");
            }

            int number = BitConverter.ToInt32(bytes, 4);
            int offset = 8;
            this.Clear();
            for (int index = 0; index < number; index++)
            {
                var table = new LookupTable();
                int size = table.InitializeFromEntry(bytes, offset);
                if (size <= 0)
                {
                    throw new InvalidDataException("The lookup tables are invalid.");
                }

                this.Add(table);
                offset += size;
            }
        }
    }
}
