/*
 * Wraps one Region2d with its ID and turns it into a length-prefixed byte block and back.
 * ToByteArray flattens the region and every sub-region from its indexer into one array, sizing the
 * array first from their packed crack counts. FromByteArray walks the same layout: the first entry
 * fills the given region and each further entry adds a sub-region. Write and Read put the item's
 * ID and the block length in front, and a length of zero means no region.
 */
using System;
using System.Diagnostics;
using System.IO;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing
{

    /// <summary>
    /// Represente one region as persistance item
    /// </summary>
    [DebuggerDisplay("{GetDebugText()}")]
    internal class Region2dItem
    {

        #region constructor

        /// <summary>
        /// empty constructor
        /// </summary>
        public Region2dItem()
        {
        }

        /// <summary>
        /// The item ID is copied from the region, so the ID written by Write matches the ID stored
        /// inside the byte block.
        /// </summary>
        public Region2dItem(Region2d region)
        {
            this.region = region;
            id = this.region.ID;
        }

        #endregion

        #region data

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int id;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Region2d region;

        #endregion

        #region properties

        /// <summary>
        /// Gets and sets ID
        /// </summary>
        public int ID
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        /// <summary>
        /// Gets and sets Region
        /// </summary>
        public Region2d Region
        {
            get
            {
                return region;
            }
            set
            {
                region = value;
            }
        }

        #endregion

        #region methods

        public byte[] ToByteArray(Region2d reg)
        {
            int id = reg.ID;
            int crackCount = reg.Count;

            // Counts the ints in the block. There are two for the ID and crackCount, which here
            // holds reg.Count, plus three per entry for the region itself and its reg.Count
            // sub-regions. 4 + 3 * c + 1 equals 2 + 3 * (c + 1).
            int regSize = 4 + 3 * crackCount + 1;

            int count = 0;
            Region2d regTmp;
            for (int index = 0; index <= crackCount; index++)
            {
                regTmp = (index == 0)
                                ? reg
                                : reg[index - 1];
                count += regTmp.CrackCountPacked;
            }

            // Example: one sub-region (c = 1) with packed counts 10 and 4 gives regSize 8 and size
            // 8 * 4 + 14 * 2 = 60 bytes.
            int size = regSize * 4 + count * 2;
            byte[] buffer = new byte[size];

            BinaryWriter bw = new BinaryWriter(new MemoryStream(buffer));

            bw.Write(id);
            bw.Write(crackCount);
            for (int index = 0; index <= crackCount; index++)
            {
                regTmp = (index == 0)
                                ? reg
                                : reg[index - 1];
                // Each entry stores CrackCount, not the packed count, and FromByteArray derives
                // the packed count from it with Region2d.CrackCount2CrackCountPacked. That
                // conversion must return CrackCountPacked for the data to read back.
                bw.Write(regTmp.CrackCount);
                bw.Write(regTmp.StartX);
                bw.Write(regTmp.StartY);
                int n = regTmp.CrackCountPacked;
                ushort[] cracks = regTmp.CracksPacked;
                for (int i = 0; i < n; i++)
                {
                    bw.Write(cracks[i]);
                }
            }

            return buffer;
        }

        public void FromByteArray(byte[] bytes, Region2d reg)
        {
            int index = 0;

            int id = BitConverter.ToInt32(bytes, index);
            index += 4;

            // The ID inside the block overwrites any ID already set on reg.
            reg.ID = id;

            int crackCount = BitConverter.ToInt32(bytes, index);
            index += 4;

            Region2d regTmp;
            for (int i = 0; i <= crackCount; i++)
            {
                int crackAbsCount = BitConverter.ToInt32(bytes, index);
                index += 4;
                int startX = BitConverter.ToInt32(bytes, index);
                index += 4;
                int startY = BitConverter.ToInt32(bytes, index);
                index += 4;

                if (i == 0)
                {
                    regTmp = reg;
                }
                else
                {
                    // Entry 0 fills reg itself, and each later entry becomes a new sub-region
                    // through reg.Add, in the order they were written.
                    regTmp = reg.Add();
                }

                int n = Region2d.CrackCount2CrackCountPacked(crackAbsCount);
                // Each packed crack takes two bytes, so a count larger than half the bytes left
                // cannot be read. Such a count is rejected before the array is allocated.
                if (n < 0 || n > (bytes.Length - index) / 2)
                {
                    throw new InvalidDataException("Crack count exceeds the region data.");
                }
                ushort[] cracks = new ushort[n];
                for (int j = 0; j < n; j++)
                {
                    ushort c = BitConverter.ToUInt16(bytes, index);
                    index += 2;
                    cracks[j] = c;
                }
                regTmp.SetCracksPacked(cracks, crackAbsCount, startX, startY);
            }
        }


        public void Write(BinaryWriter bw)
        {
            bw.Write(ID);
            if (Region != null)
            {
                byte[] b = ToByteArray(Region);
                bw.Write(b.Length);
                bw.Write(b, 0, b.Length);
            }
            else
            {
                // A zero length marks an item without a region. Read then skips decoding and
                // leaves Region unchanged.
                bw.Write(0);
            }
        }

        public void Read(BinaryReader reader)
        {
            ID = reader.ReadInt32();
            int regSize = reader.ReadInt32();
            // A negative length is rejected before the buffer is allocated. On a seekable stream,
            // so is a length larger than the bytes left.
            if (regSize < 0 ||
                (reader.BaseStream.CanSeek && regSize > reader.BaseStream.Length - reader.BaseStream.Position))
            {
                throw new InvalidDataException("Region size is out of range.");
            }
            byte[] b = new byte[regSize];
            reader.Read(b, 0, regSize);
            if (regSize > 0)
            {
                Region2d reg = new Region2d();
                FromByteArray(b, reg);
                Region = reg;
            }
        }

        #endregion

        #region debug

        private string GetDebugText()
        {
            return string.Format("Region2dItem: {0}", ID);
        }

        #endregion

    }


}
