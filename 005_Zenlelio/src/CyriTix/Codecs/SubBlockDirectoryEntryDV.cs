using System.Collections.Generic;
using System.IO;

namespace CyriTix.Codecs
{
    /// <summary>
    /// An entry of the sub block directory in the DV form: a fixed head and one
    /// <see cref="DimensionEntryDV"/> per dimension that the sub block has.
    /// </summary>
    /// <remarks>
    /// The structure is as follows:
    ///   Offset Type   [SIZE] Desc
    ///   -------------------------
    ///   0      char   [2]    DirectoryEntryType: 'D' | 'V'
    ///   2      int32  [4]    PixelType
    ///   6      int64  [8]    FilePosition
    ///   14     int32  [4]    FilePart
    ///   18     int32  [4]    Compression
    ///   22     byte   [1]    PyramidType
    ///   23     byte   [5]    (reserved)
    ///   28     int32  [4]    DimensionCount
    ///   32     [20 * DimensionCount] DimensionEntries
    /// </remarks>
    public class SubBlockDirectoryEntryDV : SubBlockDirectoryEntryBase
    {
        #region Binary offsets/sizes

        /// <summary>
        /// The length of the entry without its dimension entries.
        /// </summary>
        public const int FixedSize = 32;

        private const int IndexPixelType = 2;
        private const int IndexFilePosition = 6;
        private const int IndexFilePart = 14;
        private const int IndexCompression = 18;
        private const int IndexPyramidType = 22;
        private const int IndexDimensionCount = 28;
        private const int IndexDimensionEntries = 32;

        #endregion

        /// <summary>
        /// The dimensions written for a sub block, in this order, when its bounds hold them.
        /// </summary>
        private static readonly ImageDimension[] Dimensions =
        {
            ImageDimension.X, ImageDimension.Y, ImageDimension.C, ImageDimension.Z, ImageDimension.T, ImageDimension.R,
            ImageDimension.S, ImageDimension.I, ImageDimension.H, ImageDimension.B, ImageDimension.M
        };

        private readonly List<DimensionEntryDV> dimensionEntries = new List<DimensionEntryDV>();

        /// <summary>
        /// Gets the dimension entries.
        /// </summary>
        public IEnumerable<DimensionEntryDV> DimensionEntries
        {
            get { return this.dimensionEntries; }
        }

        /// <summary>
        /// Initializes the value of the current instance from the specified sub block.
        /// </summary>
        /// <param name="subBlock">The source sub block.</param>
        public override void Initialize(ImageSubBlock subBlock)
        {
            this.Initialize(subBlock.Bounds, subBlock.PixelBounds, subBlock.PixelType, subBlock.PyramidType, 0);
            this.Key = subBlock.UniqueId;
        }

        /// <summary>
        /// Initializes the entry for a sub block of the given bounds, stored size and pixel type.
        /// </summary>
        /// <param name="bounds">The bounds of the sub block.</param>
        /// <param name="pixelBounds">The stored size; null when it is stored at its logical size.</param>
        /// <param name="pixelType">The pixel type.</param>
        /// <param name="pyramidType">The pyramid type.</param>
        /// <param name="pyramidLayerNo">The pyramid layer (0 for full resolution); the layer follows from the stored size.</param>
        public void Initialize(SubsetBounds bounds, SubsetBounds pixelBounds, PixelType pixelType, PyramidType pyramidType, int pyramidLayerNo)
        {
            this.PixelType = (int)pixelType;
            this.PyramidType = pyramidType;
            this.dimensionEntries.Clear();
            foreach (ImageDimension dimension in Dimensions)
            {
                bool isPlane = dimension == ImageDimension.X || dimension == ImageDimension.Y;
                if (!isPlane && !bounds.GetValid(dimension))
                {
                    continue;
                }

                int size = bounds.GetSize(dimension);
                int storedSize = size;
                if (isPlane && pixelBounds != null)
                {
                    storedSize = pixelBounds.GetSize(dimension);
                }

                this.dimensionEntries.Add(new DimensionEntryDV
                {
                    Dimension = dimension,
                    Start = bounds.GetStart(dimension),
                    Size = size,
                    StoredSize = storedSize
                });
            }
        }

        /// <summary>
        /// Returns the location and extent of the sub block in the image.
        /// </summary>
        public override SubsetBounds GetBounds()
        {
            SubsetBounds result = new SubsetBounds();
            foreach (DimensionEntryDV entry in this.dimensionEntries)
            {
                if (entry.Dimension == ImageDimension.None)
                {
                    continue;
                }

                result.SetStart(entry.Dimension, entry.Start);
                result.SetSize(entry.Dimension, entry.Size);
                result.SetValid(entry.Dimension, true);
            }

            return result;
        }

        /// <summary>
        /// Returns the stored size of the sub block.
        /// </summary>
        public override SubsetBounds GetPixelBounds()
        {
            SubsetBounds result = new SubsetBounds();
            foreach (DimensionEntryDV entry in this.dimensionEntries)
            {
                switch (entry.Dimension)
                {
                    case ImageDimension.X:
                    case ImageDimension.Y:
                        result.SetSize(entry.Dimension, entry.StoredSize);
                        break;
                    case ImageDimension.C:
                    case ImageDimension.Z:
                    case ImageDimension.T:
                        result.SetSize(entry.Dimension, entry.Size);
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the byte representation of the entry.
        /// </summary>
        public override byte[] ToByteArray()
        {
            byte[] result = new byte[this.GetBinarySize()];
            using (BinaryWriter bw = new BinaryWriter(new MemoryStream(result)))
            {
                bw.Write((byte)'D');
                bw.Write((byte)'V');
                bw.Seek(IndexPixelType, SeekOrigin.Begin);
                bw.Write(this.PixelType);
                bw.Seek(IndexFilePosition, SeekOrigin.Begin);
                bw.Write(this.FilePosition);
                bw.Seek(IndexFilePart, SeekOrigin.Begin);
                bw.Write(this.FilePart);
                bw.Seek(IndexCompression, SeekOrigin.Begin);
                bw.Write((int)this.Compression);
                bw.Seek(IndexPyramidType, SeekOrigin.Begin);
                bw.Write((byte)this.PyramidType);
                bw.Seek(IndexDimensionCount, SeekOrigin.Begin);
                bw.Write(this.dimensionEntries.Count);
                for (int i = 0; i < this.dimensionEntries.Count; i++)
                {
                    this.dimensionEntries[i].Write(bw, IndexDimensionEntries + i * DimensionEntryDV.FixedSize);
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the entry from a sequence of bytes that starts with its 'D' 'V' marker.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <param name="offset">The offset of the entry.</param>
        public override void FromByteArray(byte[] bytes, int offset)
        {
            this.PixelType = System.BitConverter.ToInt32(bytes, offset + IndexPixelType);
            this.FilePosition = System.BitConverter.ToInt64(bytes, offset + IndexFilePosition);
            this.FilePart = System.BitConverter.ToInt32(bytes, offset + IndexFilePart);
            this.Compression = (ZisRawCompression)System.BitConverter.ToInt32(bytes, offset + IndexCompression);
            this.PyramidType = (PyramidType)bytes[offset + IndexPyramidType];
            int count = System.BitConverter.ToInt32(bytes, offset + IndexDimensionCount);
            if (count < 0 || offset + IndexDimensionEntries + (long)count * DimensionEntryDV.FixedSize > bytes.Length)
            {
                throw new InvalidDataException("Sub block directory entry has an invalid number of dimensions.");
            }

            this.dimensionEntries.Clear();
            for (int i = 0; i < count; i++)
            {
                this.dimensionEntries.Add(DimensionEntryDV.Create(bytes, offset + IndexDimensionEntries + i * DimensionEntryDV.FixedSize));
            }
        }

        /// <summary>
        /// Gets the length of the binary representation of the entry.
        /// </summary>
        public override int GetBinarySize()
        {
            return FixedSize + this.dimensionEntries.Count * DimensionEntryDV.FixedSize;
        }
    }
}
