/*
 * Holds one Regions2dItem per region class, keyed by RegionClassID, and stores them all as one
 * chunk. Write emits the chunk prefix and a 64-byte block with the item count at offset 0, then
 * writes each class list as its own chunk. Read reads the count and rebuilds that many lists in
 * order. The indexer creates and adds an empty list the first time a class is asked for, so
 * callers can add region items to any class without checking first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;

namespace Zenlelio.Micro.Analyzing
{
    /// <summary>
    /// Dictionary of items related to regions of one instance
    /// </summary>
    [DebuggerDisplay("{GetDebugText()}")]
    internal class Regions2dItemCollection : ObservableKeyedCollection<int, Regions2dItem>, ISerializable
    {

        #region constants

        /// <summary>
        /// Only the first four bytes of the 64-byte block carry data, the item count; the rest
        /// stays zero.
        /// </summary>
        private const int FixedSize = 64;
        private const int IndexCount = 0;

        #endregion

        #region constructor

        /// <summary>
        /// empty constructor
        /// </summary>
        public Regions2dItemCollection()
        {
        }

        protected Regions2dItemCollection(SerializationInfo info, StreamingContext context)
        {
        }

        #endregion

        #region methods

        /// <summary>
        /// store registered items with fixed size prefix
        /// </summary>
        /// <param name="writer"></param>
        public void Write(BinaryWriter writer)
        {
            long prefixPos = PersistanceHelper.WriteChunkPrefix(writer, Analyzer2dChunkType.Regions2dItemCollection);
            byte[] buffer = new byte[FixedSize];
            using (BinaryWriter bw = new BinaryWriter(new MemoryStream(buffer)))
            {
                bw.Seek(IndexCount, SeekOrigin.Begin);
                bw.Write(Count);
            }

            writer.Write(buffer);
            // Class lists are written in the collection's enumeration order and read back in that
            // order, each followed at once by its own items.
            foreach (Regions2dItem item in this)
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
            PersistanceHelper.ReadChunkPrefix(reader);
            byte[] fb = new byte[FixedSize];
            reader.Read(fb, 0, FixedSize);
            int count = BitConverter.ToInt32(fb, IndexCount);
            for (int index = 0; index < count; index++)
            {
                Regions2dItem item = new Regions2dItem();
                item.Read(reader);
                // The key for each list comes from the RegionClassID it just read, through
                // GetKeyForItem.
                Add(item);
            }
        }
        /// <summary>
        /// Implementation of <see cref="ISerializable"/>.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }

        #endregion

        #region virtual members

        /// <summary>
        /// Lists are keyed by their class ID, which Regions2dItem writes as a single byte.
        /// </summary>
        protected override int GetKeyForItem(Regions2dItem item)
        {
            return item.RegionClassID;
        }
        #endregion

        #region debug

        /// <summary>
        /// Gets and sets List
        /// </summary>
        public ICollection<Regions2dItem> List
        {
            get
            {
                return Dictionary.Values;
            }
        }

        /// <summary>
        /// Hides the base indexer. A key not yet present gets a new empty Regions2dItem with that
        /// class ID, added before the lookup, so reading an unknown key never fails but does grow
        /// the collection.
        /// </summary>
        public new Regions2dItem this[int key]
        {
            get
            {
                if (!Contains(key))
                {
                    Regions2dItem item = new Regions2dItem();
                    item.RegionClassID = key;
                    Add(item);
                }
                return base[key];
            }
        }

        private string GetDebugText()
        {
            return string.Format("Regions2dItemCollection: ({0})", Count);
        }

        #endregion
    }

}
