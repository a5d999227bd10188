using System.IO;

namespace CyriTix.Codecs
{
    /// <summary>
    /// This class represents an entry in the <see cref="SubBlockDirectoryDE"/> collection.
    /// </summary>
    /// <remarks>
    /// The structure is as follows:
    ///   Offset Type   [SIZE] Desc
    ///   -------------------------
    ///   0      char   [2]    DirectoryEntryType: 'D' | 'E'
    ///   2      int32  [4]    PixelType
    ///   6      int32  [4]    SizeXStored
    ///   10     int32  [4]    SizeYStored
    ///	  14     int16  [2]    (reserved)
    ///	  16     int32  [4]    StartX
    ///   20     int32  [4]    SizeX
    ///	  24     int32  [4]    StartY
    ///	  28     int32  [4]    SizeY
    ///	  32     int32  [4]    StartC
    ///	  36     int32  [4]    SizeC
    ///	  40     int32  [4]    StartZ
    ///	  44     int32  [4]    SizeZ
    ///	  48     int32  [4]    StartT
    ///	  52     int32  [4]    SizeT
    ///	  56     int32  [4]    StartS
    ///	  60     int32  [4]    StartR
    ///	  64     int32  [4]    StartI
    ///	  68     int32  [4]    StartB
    ///	  72     int32  [4]    Compression
    ///	  76     int32  [4]    StartM
    ///	  80     int64  [8]    FilePosition
    ///	  88     int32  [4]    FilePart
    ///	  92     byte   [8]    DimensionOrder
    ///	  108    int32  [4]    StartH
    /// </remarks>
    public class SubBlockDirectoryEntryDE : SubBlockDirectoryEntryBase
    {
        #region Binary offsets/sizes

        /// <summary>
        /// The total length of the entry on the disk.
        /// </summary>
        public const int FixedSize = 128;

        /// <summary>
        /// Offset of the PixelType from the beginning of the <see cref="SubBlockDirectoryEntryDE"/> structure.
        /// </summary>
        private const int IndexPixelType = 2;

        /// <summary>
        /// Offset of the SizeXStored from the beginning of the <see cref="SubBlockDirectoryEntryDE"/> structure.
        /// </summary>
        private const int IndexSizeXStored = 6;

        /// <summary>
        /// Offset of the SizeYStored from the beginning of the <see cref="SubBlockDirectoryEntryDE"/> structure.
        /// </summary>
        private const int IndexSizeYStored = 10;

        /// <summary>
        /// Offset of the StartX from the beginning of the <see cref="SubBlockDirectoryEntryDE"/> structure.
        /// </summary>
        private const int IndexStartX = 16;

        /// <summary>
        /// Offset of the SizeX from the beginning of the <see cref="SubBlockDirectoryEntryDE"/> structure.
        /// </summary>
        private const int IndexSizeX = 20;

        /// <summary>
        /// Offset of the StartY from the beginning of the <see cref="SubBlockDirectoryEntryDE"/> structure.
        /// </summary>
        private const int IndexStartY = 24;

        /// <summary>
        /// Offset of the SizeY from the beginning of the <see cref="SubBlockDirectoryEntryDE"/> structure.
        /// </summary>
        private const int IndexSizeY = 28;

        /// <summary>
        /// Offset of the StartC from the beginning of the <see cref="SubBlockDirectoryEntryDE"/> structure.
        /// </summary>
        private const int IndexStartC = 32;

        /// <summary>
        /// Offset of the SizeC from the beginning of the <see cref="SubBlockDirectoryEntryDE"/> structure.
        /// </summary>
        private const int IndexSizeC = 36;

        /// <summary>
        /// Offset of the StartZ from the beginning of the <see cref="SubBlockDirectoryEntryDE"/> structure.
        /// </summary>
        private const int IndexStartZ = 40;

        /// <summary>
        /// Offset of the SizeZ from the beginning of the <see cref="SubBlockDirectoryEntryDE"/> structure.
        /// </summary>
        private const int IndexSizeZ = 44;

        /// <summary>
        /// Offset of the StartT from the beginning of the <see cref="SubBlockDirectoryEntryDE"/> structure.
        /// </summary>
        private const int IndexStartT = 48;

        /// <summary>
        /// Offset of the SizeT from the beginning of the <see cref="SubBlockDirectoryEntryDE"/> structure.
        /// </summary>
        private const int IndexSizeT = 52;

        /// <summary>
        /// Offset of the StartS from the beginning of the <see cref="SubBlockDirectoryEntryDE"/> structure.
        /// </summary>
        private const int IndexStartS = 56;

        /// <summary>
        /// Offset of the StartR from the beginning of the <see cref="SubBlockDirectoryEntryDE"/> structure.
        /// </summary>
        private const int IndexStartR = 60;

        /// <summary>
        /// Offset of the StartI from the beginning of the <see cref="SubBlockDirectoryEntryDE"/> structure.
        /// </summary>
        private const int IndexStartI = 64;

        /// <summary>
        /// Offset of the StartB from the beginning of the <see cref="SubBlockDirectoryEntryDE"/> structure.
        /// </summary>
        private const int IndexStartB = 68;

        /// <summary>
        /// Offset of the StartM from the beginning of the <see cref="SubBlockDirectoryEntryDE"/> structure.
        /// </summary>
        private const int IndexStartM = 76;

        /// <summary>
        /// Offset of the Compression from the beginning of the <see cref="SubBlockDirectoryEntryDE"/> structure.
        /// </summary>
        private const int IndexCompression = 72;

        /// <summary>
        /// Offset of the FilePosition from the beginning of the <see cref="SubBlockDirectoryEntryDE"/> structure.
        /// </summary>
        private const int IndexFilePosition = 80;

        /// <summary>
        /// Offset of the FilePart from the beginning of the <see cref="SubBlockDirectoryEntryDE"/> structure.
        /// </summary>
        private const int IndexFilePart = 88;

        /// <summary>
        /// Offset of the DimensionOrder from the beginning of the <see cref="SubBlockDirectoryEntryDE"/> structure.
        /// </summary>
        private const int IndexDimensionOrder = 92;

        /// <summary>
        /// Offset of the Hyperstack Index from the beginning of the <see cref="SubBlockDirectoryEntryDE"/> structure.
        /// </summary>
        private const int IndexStartH = 108;

        #endregion

        /// <summary>
        /// Constructs a new instance of the <see cref="SubBlockDirectoryEntryDE"/> class.
        /// </summary>
        public SubBlockDirectoryEntryDE()
        { }

        /// <summary>
        /// Default DimensionOrder value. Used to initialize the instances.
        /// </summary>
        private static readonly byte[] DefaultDimensionOrder = { (byte)'X', (byte)'Y', (byte)'C', (byte)'Z', (byte)'T', (byte)'\0' }; // XYCZT

        /// <summary>
        /// Dimension order
        /// </summary>
        private byte[] dimensionOrder = SubBlockDirectoryEntryDE.DefaultDimensionOrder;

        /// <summary>
        /// The number of planes.
        /// </summary>
        private int sizeZ = 1;

        /// <summary>
        /// The number of channels.
        /// </summary>
        private int sizeC = 1;

        /// <summary>
        /// The number of time points.
        /// </summary>
        private int sizeT = 1;

        /// <summary>
        /// The stored width, i.e. any padding is immediately removed
        /// </summary>
        private int sizeXStored;

        /// <summary>
        /// The stored height, i.e. any padding is immediately removed
        /// </summary>
        private int sizeYStored;

        /// <summary>
        /// The starting column (inclusive) of the bitmap. Usually zero.
        /// </summary>
        private int startX;

        /// <summary>
        /// The complete width of the original image/hybercube dimension.
        /// For non-tiled image data <see cref="SizeX"/> must be the same as <see cref="SizeXStored"/>.
        /// </summary>
        private int sizeX;

        /// <summary>
        /// The starting row (inclusive) of the bitmap. Usually zero.
        /// </summary>
        private int startY;

        /// <summary>
        /// The height of the content.
        /// For non-padded image data <see cref="SizeY"/> must be the same as <see cref="SizeYStored"/>.
        /// </summary>
        private int sizeY;

        /// <summary>
        /// The starting plane (inclusive) of the bitmap. Usually zero.
        /// </summary>
        private int startZ;

        /// <summary>
        /// The starting channel (inclusive) of the bitmap. Usually zero.
        /// </summary>
        private int startC;

        /// <summary>
        /// The starting time point (inclusive) of the bitmap. Usually zero.
        /// </summary>
        private int startT;

        /// <summary>
        /// The starting scene (inclusive) of the bitmap. Usually zero.
        /// </summary>
        private int startS;

        /// <summary>
        /// The starting resolution layer (inclusive) of the bitmap.
        /// Usually zero.
        /// </summary>
        private int startR;

        /// <summary>
        /// Index into additional dimensions
        /// </summary>
        private int startI;

        /// <summary>
        /// The starting rotation (inclusive) of the bitmap. Usually zero.
        /// </summary>
        private int startB;

        /// <summary>
        /// The starting mosaic position (inclusive) of the bitmap. Usually
        /// zero.
        /// </summary>
        private int startM;

        /// <summary>
        /// The index in the Hyper-Stack. Usually zero.
        /// </summary>
        private int startH;

        /// <summary>
        /// Gets or sets the x coordinate that defines the origin of the <see cref="SubBlockDirectoryEntryDE"/> object.
        /// </summary>
        /// <value>The x coordinate that defines the origin of the <see cref="SubBlockDirectoryEntryDE"/> object.</value>
        public int StartX
        {
            get
            {
                return this.startX;
            }
            set
            {
                this.startX = value;
            }
        }

        /// <summary>
        /// Gets or sets the width of the <see cref="SubBlockDirectoryEntryDE"/>.
        /// </summary>
        /// <value>The width of the <see cref="SubBlockDirectoryEntryDE"/>.</value>
        public int SizeX
        {
            get
            {
                return this.sizeX;
            }
            set
            {
                this.sizeX = value;
            }
        }

        /// <summary>
        /// Gets or sets the stored width.
        /// </summary>
        /// <value>The stored width.</value>
        public int SizeXStored
        {
            get
            {
                return this.sizeXStored;
            }
            set
            {
                this.sizeXStored = value;
            }
        }

        /// <summary>
        /// Gets or sets the stored height.
        /// </summary>
        /// <value>The stored height.</value>
        public int SizeYStored
        {
            get
            {
                return this.sizeYStored;
            }
            set
            {
                this.sizeYStored = value;
            }
        }

        /// <summary>
        /// Gets or sets the y coordinate that defines the origin of the <see cref="SubBlockDirectoryEntryDE"/> object.
        /// </summary>
        /// <value>The y coordinate that defines the origin of the <see cref="SubBlockDirectoryEntryDE"/> object.</value>
        public int StartY
        {
            get
            {
                return this.startY;
            }
            set
            {
                this.startY = value;
            }
        }

        /// <summary>
        /// Gets or sets the height of the <see cref="SubBlockDirectoryEntryDE"/>.
        /// </summary>
        /// <value>The height of the <see cref="SubBlockDirectoryEntryDE"/>.</value>
        public int SizeY
        {
            get
            {
                return this.sizeY;
            }
            set
            {
                this.sizeY = value;
            }
        }

        /// <summary>
        /// Gets or sets the first channel present in the file.
        /// </summary>
        /// <value>The first channel present in the file.</value>
        public int StartC
        {
            get
            {
                return this.startC;
            }
            set
            {
                this.startC = value;
            }
        }

        /// <summary>
        /// Gets or sets the number of channel present in the file.
        /// </summary>
        /// <value>The number of channel present in the file.</value>
        public int SizeC
        {
            get
            {
                return this.sizeC;
            }
            set
            {
                this.sizeC = value;
            }
        }

        /// <summary>
        /// Gets or sets the first plane present in the file.
        /// </summary>
        /// <value>The first plane present in the file.</value>
        public int StartZ
        {
            get
            {
                return this.startZ;
            }
            set
            {
                this.startZ = value;
            }
        }

        /// <summary>
        /// Gets or sets the number of planes present in the file.
        /// </summary>
        /// <value>The number of planes present in the file.</value>
        public int SizeZ
        {
            get
            {
                return this.sizeZ;
            }
            set
            {
                this.sizeZ = value;
            }
        }

        /// <summary>
        /// Gets or sets the first time point present in the file.
        /// </summary>
        /// <value>The first time point present in the file.</value>
        public int StartT
        {
            get
            {
                return this.startT;
            }
            set
            {
                this.startT = value;
            }
        }

        /// <summary>
        /// Gets or sets the number of time points present in the file.
        /// </summary>
        /// <value>The number of time points present in the file.</value>
        public int SizeT
        {
            get
            {
                return this.sizeT;
            }
            set
            {
                this.sizeT = value;
            }
        }

        /// <summary>
        /// Gets or sets the first scene present in the file.
        /// </summary>
        /// <value>The first scene present in the file.</value>
        public int StartS
        {
            get
            {
                return this.startS;
            }
            set
            {
                this.startS = value;
            }
        }

        /// <summary>
        /// Gets or sets the first resultion layer present in the file.
        /// </summary>
        /// <value>The first resultion layer present in the file.</value>
        public int StartR
        {
            get
            {
                return this.startR;
            }
            set
            {
                this.startR = value;
            }
        }

        /// <summary>
        /// Gets or sets the first rotation position present in the file.
        /// </summary>
        /// <value>The first rotation position present in the file.</value>
        public int StartB
        {
            get
            {
                return this.startB;
            }
            set
            {
                this.startB = value;
            }
        }

        /// <summary>
        /// Gets or sets the first Hyper stack index present in the file.
        /// </summary>
        /// <value>The first Hyper stack index present in the file.</value>
        public int StartH
        {
            get
            {
                return this.startH;
            }
            set
            {
                this.startH = value;
            }
        }

        /// <summary>
        /// Gets or sets the first mosaic position present in the file.
        /// </summary>
        /// <value>The first mosaic position present in the file.</value>
        public int StartM
        {
            get
            {
                return this.startM;
            }
            set
            {
                this.startM = value;
            }
        }

        /// <summary>
        /// Gets or sets the plane position present in the file.
        /// </summary>
        /// <value>The plane position present in the file.</value>
        public int StartI
        {
            get
            {
                return this.startI;
            }
            set
            {
                this.startI = value;
            }
        }

        /// <summary>
        /// Gets or sets the dimension order.
        /// </summary>
        /// <value>The dimension order.</value>
        public byte[] DimensionOrder
        {
            get
            {
                return this.dimensionOrder;
            }
            set
            {
                this.dimensionOrder = value;
            }
        }

        /// <summary>
        /// Initializes the value of the current instance from the specified subblock.
        /// </summary>
        /// <param name="subBlock">The source subBlock.</param>
        /// <remarks>
        /// This is used when writing sub-blocks and updating the <see cref="SubBlockDirectoryDE"/>.
        /// </remarks>
        public override void Initialize(ImageSubBlock subBlock)
        {
            // PixelType and Key are inherited members, so they are copied here along with the
            // coordinates, but FilePosition, FilePart and Compression are not.
            SubsetBounds bounds = subBlock.Bounds;

            this.Key = subBlock.UniqueId;
            this.PixelType = (int)subBlock.PixelType;
            this.startX = bounds.StartX;
            this.sizeX = bounds.SizeX;
            this.startY = bounds.StartY;
            this.sizeY = bounds.SizeY;
            this.startC = bounds.StartC;
            this.sizeC = bounds.SizeC;
            this.startZ = bounds.StartZ;
            this.sizeZ = bounds.SizeZ;
            this.startT = bounds.StartT;
            this.sizeT = bounds.SizeT;
            this.startS = bounds.StartS;
            this.startR = bounds.StartR;
            this.startI = bounds.StartI;
            this.startB = bounds.StartB;
            this.startH = bounds.StartH;
            this.startM = bounds.StartM;

            // A sub-block without PixelBounds is stored at its logical size, so the stored width
            // and height fall back to SizeX and SizeY. For example, a 512 x 512 tile with no
            // PixelBounds gets SizeXStored = 512 and SizeYStored = 512.
            if (subBlock.PixelBounds != null)
            {
                this.sizeXStored = subBlock.PixelBounds.SizeX;
                this.sizeYStored = subBlock.PixelBounds.SizeY;
            }
            else
            {
                this.sizeXStored = this.sizeX;
                this.sizeYStored = this.sizeY;
            }
        }

        /// <summary>
        /// Returns you a <see cref="SubsetBounds"/> object which which describes the location
        /// and dimension extension of the data in the file.
        /// </summary>
        /// <returns>The subset bounds.</returns>
        /// <remarks>
        /// The offsets are zero-based while the sizes are positive values.
        /// </remarks>
        public override SubsetBounds GetBounds()
        {
            // The logical extent carries every start index but only the X, Y, C, Z and T sizes.
            // The S, R, I, H, B and M dimensions have no size field in the entry.
            SubsetBounds result = new SubsetBounds();
            result.StartX = this.StartX;
            result.SizeX = this.SizeX;
            result.StartY = this.StartY;
            result.SizeY = this.SizeY;
            result.StartC = this.StartC;
            result.SizeC = this.SizeC;
            result.StartZ = this.StartZ;
            result.SizeZ = this.SizeZ;
            result.StartT = this.StartT;
            result.SizeT = this.SizeT;
            result.StartS = this.StartS;
            result.StartR = this.StartR;
            result.StartI = this.StartI;
            result.StartH = this.StartH;
            result.StartB = this.StartB;
            result.StartM = this.StartM;
            return result;
        }

        /// <summary>
        /// Returns you a <see cref="SubsetBounds"/> object which which describes the stored
        /// size.
        /// </summary>
        /// <returns>The pixel bounds.</returns>
        public override SubsetBounds GetPixelBounds()
        {
            // Only sizes are filled in, so the starts keep their SubsetBounds defaults. C, Z and T
            // reuse the logical sizes, because there are no separate stored values for them.
            SubsetBounds result = new SubsetBounds();
            result.SizeX = this.SizeXStored;
            result.SizeY = this.SizeYStored;
            result.SizeC = this.sizeC;
            result.SizeZ = this.sizeZ;
            result.SizeT = this.sizeT;
            return result;
        }

        /// <summary>
        /// Gets a Byte Representation of the <see cref="SubBlockDirectoryEntryDE"/>.
        /// </summary>
        /// <returns>The Binary Representation.</returns>
        public override byte[] ToByteArray()
        {
            // The buffer starts zeroed and has a fixed length of 128. Unwritten bytes (the
            // reserved bytes at 14..15, the tail of the dimension order, and everything after
            // StartH) stay zero. The MemoryStream wraps this fixed array and cannot grow, so any
            // write past byte 128 throws.
            byte[] result = new byte[SubBlockDirectoryEntryDE.FixedSize];
            using (BinaryWriter bw = new BinaryWriter(new MemoryStream(result)))
            {
                // The BinaryWriter uses UTF-8 by default, so each ASCII char takes one byte. That
                // puts the 'D' 'E' marker at bytes 0 and 1, just before IndexPixelType.
                bw.Write('D');
                bw.Write('E');
                // Every field is placed with an absolute Seek, so the order of these writes does
                // not have to follow the layout. Moving a field only needs its Index constant
                // changed.
                bw.Seek(SubBlockDirectoryEntryDE.IndexPixelType, SeekOrigin.Begin);
                bw.Write(this.PixelType);
                bw.Seek(SubBlockDirectoryEntryDE.IndexSizeXStored, SeekOrigin.Begin);
                bw.Write(this.sizeXStored);
                bw.Seek(SubBlockDirectoryEntryDE.IndexSizeYStored, SeekOrigin.Begin);
                bw.Write(this.sizeYStored);
                bw.Seek(SubBlockDirectoryEntryDE.IndexStartX, SeekOrigin.Begin);
                bw.Write(this.startX);
                bw.Seek(SubBlockDirectoryEntryDE.IndexSizeX, SeekOrigin.Begin);
                bw.Write(this.sizeX);
                bw.Seek(SubBlockDirectoryEntryDE.IndexStartY, SeekOrigin.Begin);
                bw.Write(this.startY);
                bw.Seek(SubBlockDirectoryEntryDE.IndexSizeY, SeekOrigin.Begin);
                bw.Write(this.sizeY);
                bw.Seek(SubBlockDirectoryEntryDE.IndexStartC, SeekOrigin.Begin);
                bw.Write(this.startC);
                bw.Seek(SubBlockDirectoryEntryDE.IndexSizeC, SeekOrigin.Begin);
                bw.Write(this.sizeC);
                bw.Seek(SubBlockDirectoryEntryDE.IndexStartZ, SeekOrigin.Begin);
                bw.Write(this.startZ);
                bw.Seek(SubBlockDirectoryEntryDE.IndexSizeZ, SeekOrigin.Begin);
                bw.Write(this.sizeZ);
                bw.Seek(SubBlockDirectoryEntryDE.IndexStartT, SeekOrigin.Begin);
                bw.Write(this.startT);
                bw.Seek(SubBlockDirectoryEntryDE.IndexSizeT, SeekOrigin.Begin);
                bw.Write(this.sizeT);
                bw.Seek(SubBlockDirectoryEntryDE.IndexStartR, SeekOrigin.Begin);
                bw.Write(this.startR);
                bw.Seek(SubBlockDirectoryEntryDE.IndexStartB, SeekOrigin.Begin);
                bw.Write(this.startB);
                bw.Seek(SubBlockDirectoryEntryDE.IndexStartH, SeekOrigin.Begin);
                bw.Write(this.startH);
                bw.Seek(SubBlockDirectoryEntryDE.IndexStartM, SeekOrigin.Begin);
                bw.Write(this.startM);
                bw.Seek(SubBlockDirectoryEntryDE.IndexStartS, SeekOrigin.Begin);
                bw.Write(this.startS);
                bw.Seek(SubBlockDirectoryEntryDE.IndexStartI, SeekOrigin.Begin);
                bw.Write(this.startI);
                bw.Seek(SubBlockDirectoryEntryDE.IndexCompression, SeekOrigin.Begin);
                bw.Write((int)this.Compression);
                bw.Seek(SubBlockDirectoryEntryDE.IndexFilePosition, SeekOrigin.Begin);
                bw.Write(this.FilePosition);
                bw.Seek(SubBlockDirectoryEntryDE.IndexFilePart, SeekOrigin.Begin);
                bw.Write(this.FilePart);
                // This is written last and with its full length. An array longer than 16 bytes
                // would overwrite StartH at 108, and one longer than 36 bytes would run past the
                // buffer and throw. FromByteArray reads back only 8 bytes, so keep it at most 8
                // bytes if it has to round-trip. The default is 6 bytes, XYCZT plus a terminating
                // zero.
                bw.Seek(SubBlockDirectoryEntryDE.IndexDimensionOrder, SeekOrigin.Begin);
                bw.Write(this.dimensionOrder);
            }
            return result;
        }

        /// <summary>
        /// Updates the values of the current instance from a sequence of bytes.
        /// </summary>
        /// <param name="bytes">The binary source values.</param>
        /// <param name="offset">The offset.</param>
        public override void FromByteArray(byte[] bytes, int offset)
        {
            // The 'D' 'E' marker and Key are not read or checked here. The caller must pass an
            // entry that is already known to be of this type, with at least offset + 112 bytes
            // available. Otherwise BitConverter or Array.Copy throws an ArgumentException.
            this.PixelType = System.BitConverter.ToInt32(bytes, offset + SubBlockDirectoryEntryDE.IndexPixelType);
            // BitConverter uses the machine's byte order, while BinaryWriter always writes
            // little-endian. The two only agree on little-endian hosts.
            this.sizeXStored = System.BitConverter.ToInt32(bytes, offset + SubBlockDirectoryEntryDE.IndexSizeXStored);
            this.sizeYStored = System.BitConverter.ToInt32(bytes, offset + SubBlockDirectoryEntryDE.IndexSizeYStored);
            this.startX = System.BitConverter.ToInt32(bytes, offset + SubBlockDirectoryEntryDE.IndexStartX);
            this.sizeX = System.BitConverter.ToInt32(bytes, offset + SubBlockDirectoryEntryDE.IndexSizeX);
            this.startY = System.BitConverter.ToInt32(bytes, offset + SubBlockDirectoryEntryDE.IndexStartY);
            this.sizeY = System.BitConverter.ToInt32(bytes, offset + SubBlockDirectoryEntryDE.IndexSizeY);
            this.startC = System.BitConverter.ToInt32(bytes, offset + SubBlockDirectoryEntryDE.IndexStartC);
            this.sizeC = System.BitConverter.ToInt32(bytes, offset + SubBlockDirectoryEntryDE.IndexSizeC);
            this.startZ = System.BitConverter.ToInt32(bytes, offset + SubBlockDirectoryEntryDE.IndexStartZ);
            this.sizeZ = System.BitConverter.ToInt32(bytes, offset + SubBlockDirectoryEntryDE.IndexSizeZ);
            this.startT = System.BitConverter.ToInt32(bytes, offset + SubBlockDirectoryEntryDE.IndexStartT);
            this.sizeT = System.BitConverter.ToInt32(bytes, offset + SubBlockDirectoryEntryDE.IndexSizeT);
            this.startR = System.BitConverter.ToInt32(bytes, offset + SubBlockDirectoryEntryDE.IndexStartR);
            this.startS = System.BitConverter.ToInt32(bytes, offset + SubBlockDirectoryEntryDE.IndexStartS);
            this.startI = System.BitConverter.ToInt32(bytes, offset + SubBlockDirectoryEntryDE.IndexStartI);
            this.startB = System.BitConverter.ToInt32(bytes, offset + SubBlockDirectoryEntryDE.IndexStartB);
            this.startH = System.BitConverter.ToInt32(bytes, offset + SubBlockDirectoryEntryDE.IndexStartH);
            this.startM = System.BitConverter.ToInt32(bytes, offset + SubBlockDirectoryEntryDE.IndexStartM);
            this.Compression = (ZisRawCompression)System.BitConverter.ToInt32(bytes, offset + SubBlockDirectoryEntryDE.IndexCompression);
            this.FilePosition = System.BitConverter.ToInt64(bytes, offset + SubBlockDirectoryEntryDE.IndexFilePosition);
            this.FilePart = System.BitConverter.ToInt32(bytes, offset + SubBlockDirectoryEntryDE.IndexFilePart);
            // A fresh array replaces the shared default. Decoded instances therefore never alias
            // DefaultDimensionOrder, and each one always holds exactly 8 bytes.
            this.dimensionOrder = new byte[8];
            System.Array.Copy(bytes, offset + SubBlockDirectoryEntryDE.IndexDimensionOrder, this.dimensionOrder, 0, this.dimensionOrder.Length);
        }

        /// <summary>
        /// Gets the length of the binary representation of the instance.
        /// </summary>
        /// <returns>
        /// Returns <see cref="FixedSize"/>
        /// </returns>
        public override int GetBinarySize()
        {
            return SubBlockDirectoryEntryDE.FixedSize;
        }
    }
}
