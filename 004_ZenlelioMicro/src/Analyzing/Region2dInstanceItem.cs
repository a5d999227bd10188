/*
 * Holds one region instance's bounding box and its instance, class and region IDs, and turns them
 * into a fixed 30-byte record and back. Write packs the fields into a zeroed buffer at fixed
 * offsets and writes the whole buffer, so every record has the same length whatever the values.
 * Read takes exactly 30 bytes and decodes the same offsets. Region2dInstanceItemCollection relies
 * on that fixed length to work out how many records a chunk holds.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Zenlelio.Micro.Analyzing
{
    /// <summary>
    /// persistance item of one region instance
    /// </summary>
    [DebuggerDisplay("{GetDebugText()}")]
    internal struct Region2dInstanceItem
    {

        #region constants

        /// <summary>
        /// Record length in bytes. The fields below use offsets 0 to 24, which is 25 bytes. Bytes
        /// 25 to 29 stay zero but are still written and read, so changing this value changes the
        /// record format.
        /// </summary>
        private const int FixedSize = 30;
        private const int IndexRegionInstanceID = 0;
        /// <summary>
        /// Each offset follows from the size of the field before it: the instance ID int at 0 and
        /// the class ID byte at 4. Then come Left at 5, Top at 9, Width at 13, Height at 17 and
        /// RegionID at 21, each a four-byte int.
        /// </summary>
        private const int IndexRegionClassID = IndexRegionInstanceID+4;
        private const int IndexLeft = IndexRegionClassID+1;
        private const int IndexTop = IndexLeft+4;
        private const int IndexWidth = IndexTop+4;
        private const int IndexHeight = IndexWidth+4;
        private const int IndexRegionID = IndexHeight+4;

        #endregion

        #region constructor

        /// <summary>
        /// This constructor starts RegionID at -1 and the box at zero. The struct's default
        /// constructor, used before Read, leaves RegionID at 0 until Read fills it.
        /// </summary>
        public Region2dInstanceItem(int regionInstanceID, byte regionClassID)
        {
            this.regionInstanceID = regionInstanceID;
            this.regionClassID = regionClassID;
            this.regionID = -1;
            this.left = 0;
            this.top = 0;
            this.width = 0;
            this.height = 0;
        }

        #endregion

        #region data

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int regionInstanceID;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private byte regionClassID;


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int left;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int top;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int width;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int height;


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int regionID;

        #endregion

        #region properties

        /// <summary>
        /// Gets and sets RegionInstanceID
        /// </summary>
        public int RegionInstanceID
        {
            get
            {
                return regionInstanceID;
            }
            set
            {
                regionInstanceID = value;
            }
        }

        /// <summary>
        /// Gets and sets RegionClassID
        /// </summary>
        public byte RegionClassID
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
        /// Gets and sets Left
        /// </summary>
        public int Left
        {
            get
            {
                return left;
            }
            set
            {
                left = value;
            }
        }

        /// <summary>
        /// Gets and sets Top
        /// </summary>
        public int Top
        {
            get
            {
                return top;
            }
            set
            {
                top = value;
            }
        }

        /// <summary>
        /// Gets and sets Width
        /// </summary>
        public int Width
        {
            get
            {
                return width;
            }
            set
            {
                width = value;
            }
        }

        /// <summary>
        /// Gets and sets Height
        /// </summary>
        public int Height
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
            }
        }

        /// <summary>
        /// Gets and sets RegionID
        /// </summary>
        public int RegionID
        {
            get
            {
                return regionID;
            }
            set
            {
                regionID = value;
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Gets the byte count of the fixed size binary payload of a saved item
        /// </summary>
        /// <returns></returns>
        public static int GetByteCount()
        {
            return FixedSize;
        }

        /// <summary>
        /// Write region2d item to prefix binary
        /// </summary>
        /// <param name="writer"></param>
        public void Write(BinaryWriter writer)
        {
            // Serializing into a separate fixed buffer, rather than straight into writer, keeps
            // the record at FixedSize bytes with zeroed padding, however many bytes the fields
            // take.
            byte[] buffer = new byte[FixedSize];
            using (BinaryWriter bw = new BinaryWriter(new MemoryStream(buffer)))
            {
                bw.Seek(IndexRegionInstanceID, SeekOrigin.Begin);
                bw.Write(RegionInstanceID);

                // The class ID is a single byte, so this write touches only offset 4 and Left
                // follows directly at 5.
                bw.Seek(IndexRegionClassID, SeekOrigin.Begin);
                bw.Write(RegionClassID);

                bw.Seek(IndexLeft, SeekOrigin.Begin);
                bw.Write(Left);

                bw.Seek(IndexTop, SeekOrigin.Begin);
                bw.Write(Top);

                bw.Seek(IndexWidth, SeekOrigin.Begin);
                bw.Write(Width);

                bw.Seek(IndexHeight, SeekOrigin.Begin);
                bw.Write(Height);

                bw.Seek(IndexRegionID, SeekOrigin.Begin);
                bw.Write(RegionID);
            }

            // Only this call touches the caller's stream. It appends all 30 bytes at the stream's
            // current position.
            writer.Write(buffer);
        }

        /// <summary>
        /// read region2d item from prefix binary
        /// </summary>
        /// <param name="reader"></param>
        public void Read(BinaryReader reader)
        {
            // Reads one full record from the stream's current position. The fields are then
            // decoded at the same offsets Write used, so the two methods must change together.
            byte[] buffer = new byte[FixedSize];
            reader.Read(buffer, 0, FixedSize);

            RegionInstanceID = BitConverter.ToInt32(buffer, IndexRegionInstanceID);
            RegionClassID = (byte)BitConverter.ToChar(buffer, IndexRegionClassID);
            Left = BitConverter.ToInt32(buffer, IndexLeft);
            Top = BitConverter.ToInt32(buffer, IndexTop);
            Width = BitConverter.ToInt32(buffer, IndexWidth);
            Height = BitConverter.ToInt32(buffer, IndexHeight);
            RegionID = BitConverter.ToInt32(buffer, IndexRegionID);
        }

        #endregion

        #region debug

        /// <summary>
        /// Used by the debugger display attribute; the box values are left out of the text.
        /// </summary>
        private string GetDebugText()
        {
            return string.Format("Region2dInstanceItem: Instance:{0} - Class:{1} - Region:{2}",
                                 RegionInstanceID, RegionClassID, RegionID);
        }

        #endregion

    }
}
