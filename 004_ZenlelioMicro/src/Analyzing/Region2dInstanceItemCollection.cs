/*
 * Keeps region instance records keyed by their instance ID and stores them as one chunk. Write
 * emits the chunk prefix, a 64-byte block, then each record at 30 bytes, and finally passes the
 * position it got back to PersistanceHelper. Read gets the chunk length from the prefix and works
 * out the record count from it, since no count is stored.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Zenlelio.Micro.Analyzing
{
    /// <summary>
    /// Dictionary of items related to regions of one instance
    /// </summary>
    [DebuggerDisplay("{GetDebugText()}")]
    internal class Region2dInstanceItemCollection : Dictionary<int, Region2dInstanceItem>
    {

        #region constants

        private const int FixedSize = 64;

        #endregion

        #region methods

        /// <summary>
        /// store registered items with fixed size prefix
        /// </summary>
        /// <param name="writer"></param>
        public void Write(BinaryWriter writer)
        {
            // The returned position is passed to WriteByteCountOfPrefix after all records, so
            // everything in this chunk must be written between the two calls.
            long prefixPos = PersistanceHelper.WriteChunkPrefix(writer, Analyzer2dChunkType.Region2dInstanceItemCollection);

            byte[] prefix = new byte[FixedSize];
            using (BinaryWriter bw = new BinaryWriter(new MemoryStream(prefix)))
	        {
            }
            writer.Write(prefix);

            foreach (Region2dInstanceItem item in Values)
            {
                item.Write(writer);
            }
            PersistanceHelper.WriteByteCountOfPrefix(writer, prefixPos);
        }

        /// <summary>
        /// read registered items with fixed size prefix
        /// </summary>
        /// <param name="reader"></param>
        public void Read(BinaryReader reader)
        {
            long chunkLength = PersistanceHelper.ReadChunkPrefix(reader);

            byte[] buffer = new byte[FixedSize];
            reader.Read(buffer, 0, FixedSize);
            // Example: a chunk length of 154 leaves 90 after the 64-byte block, which at 30 bytes
            // per record gives 3 records. A remainder under 30 bytes is dropped by the integer
            // division.
            chunkLength -= FixedSize;
            int bc = Region2dInstanceItem.GetByteCount();
            int n = (int)(chunkLength / bc);
            for (int index = 0; index < n; index++)
            {
                Region2dInstanceItem item = new Region2dInstanceItem();
                item.Read(reader);
                // Records with the same instance ID overwrite each other, so only the last one
                // read is kept.
                this[item.RegionInstanceID] = item;
            }
        }
        #endregion

        #region debug

        private string GetDebugText()
        {
            return string.Format("Region2dInstanceItemCollection: Count = {0}", Count);
        }

        #endregion

    }
}
