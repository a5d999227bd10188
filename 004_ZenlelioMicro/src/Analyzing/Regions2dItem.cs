/*
 * Lists the region items of one region class and stores them as a chunk. Write emits the chunk
 * prefix and a 64-byte block holding the class ID as one byte at offset 0 and the item count as an
 * int at offset 1. Each Region2dItem follows, and the prefix position then goes back to
 * PersistanceHelper. Read takes the count from that block and reads that many items in order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Zenlelio.Micro.Analyzing
{

    /// <summary>
    /// Represente the list of all regions of one region class
    /// </summary>
    internal class Regions2dItem : List<Region2dItem>
    {

        #region constants

        /// <summary>
        /// Only 5 of the 64 bytes carry data; the rest stays zero.
        /// </summary>
        private const int FixedSize = 64;
        private const int IndexRegionClassID = 0;
        private const int IndexCount = 1;

        #endregion

        #region constructor

        /// <summary>
        /// empty constructor
        /// </summary>
        public Regions2dItem()
        {
        }

        #endregion

        #region data

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int regionClassID;

        #endregion

        #region properties

        /// <summary>
        /// Gets and sets RegionClassID
        /// </summary>
        public int RegionClassID
        {
            get
            {
                return regionClassID;
            }
            set
            {
                regionClassID = value;
            }
        }

        /// <summary>
        /// Returns this same instance, so changes made through List change the collection itself.
        /// </summary>
        public List<Region2dItem> List
        {
            get
            {
                return this;
            }
        }
        #endregion

        #region methods

        public void Write(BinaryWriter writer)
        {
            long prefixPos = PersistanceHelper.WriteChunkPrefix(writer, Analyzer2dChunkType.Regions2dItem);

            byte[] buffer = new byte[FixedSize];
            using (BinaryWriter bw = new BinaryWriter(new MemoryStream(buffer)))
            {
                bw.Seek(IndexRegionClassID, SeekOrigin.Begin);
                // The class ID is an int but is written as one byte, so only values 0 to 255 are
                // kept as they are.
                bw.Write((byte)RegionClassID);

                bw.Seek(IndexCount, SeekOrigin.Begin);
                bw.Write(Count);
            }
            writer.Write(buffer);

            foreach (Region2dItem item in this)
            {
                item.Write(writer);
            }

			PersistanceHelper.WriteByteCountOfPrefix(writer, prefixPos);
        }

        public void Read(BinaryReader reader)
        {
            // The item count in the fixed block, not the chunk length, decides how many items are
            // read.
            PersistanceHelper.ReadChunkPrefix(reader);
            byte[] fb = new byte[FixedSize];
            reader.Read(fb, 0, FixedSize);
            RegionClassID = (byte)BitConverter.ToChar(fb, IndexRegionClassID);
            int count = BitConverter.ToInt32(fb, IndexCount);

            for (int index = 0; index < count; index++)
            {
                Region2dItem item = new Region2dItem();
                item.Read(reader);
                Add(item);
            }
        }
        #endregion

        #region debug

        private string GetDebugText()
        {
            return string.Format("Regions2dItem: {0} ({1})", RegionClassID, Count);
        }

        #endregion

    }

}
