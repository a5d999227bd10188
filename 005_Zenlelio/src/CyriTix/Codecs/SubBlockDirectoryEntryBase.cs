using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace CyriTix.Codecs
{
  #region Directory Entry Base Class ==================================================================

  /// <summary>
  /// Base class for a SubBlock directory entry. Is inherited by concrete entries.
  /// </summary>
  public abstract class SubBlockDirectoryEntryBase
  {
    #region Properties

    /// <summary>
    /// specifies how the data is compressed. See  <see cref="ZisRawCompression" />
    /// </summary>
    public ZisRawCompression Compression
    {
      get { return this.compression; }

      set { this.compression = value; }
    }

    /// <summary>
    /// The type of the data in the data field.
    /// </summary>
    public PyramidType PyramidType
    {
      // The pyramid type is stored as a single byte. Values are cast without checking that they
      // are defined.
      get { return (PyramidType)this.pyramidType; }

      set { this.pyramidType = (byte)value; }
    }

    /// <summary>
    /// Number specifying the pixel type.
    /// </summary>
    public int PixelType
    {
      get { return this.pixelType; }

      set { this.pixelType = value; }
    }

    /// <summary>
    /// Offset to the SubBlock data (if filePart is always 0, otherwise for every part id an offset is stored - this leads to a  change in the specification in an upward compatible way - until then we assume this to be always 0).
    /// </summary>
    public long FilePosition
    {
      get { return this.filePosition; }

      set { this.filePosition = value; }
    }

    /// <summary>
    /// the part number of the file. Currently only one part file is supported, so that must be 0.
    /// </summary>
    public int FilePart
    {
      get { return this.filePart; }

      set { this.filePart = value; }
    }

    public long Key
    {
      get { return key; }
      set { key = value; }
    }

    #endregion Properties

    #region Abstract methods

    public abstract int GetBinarySize();
    public abstract byte[] ToByteArray();
    public abstract void FromByteArray(byte[] bytes, int offset);
    public abstract void Initialize(ImageSubBlock subBlock);


    /// <summary>
    /// Gets the bounds for this subblock.
    /// </summary>
    /// <returns>The subblock bounds</returns>
    public abstract SubsetBounds GetBounds();

    /// <summary>
    /// Gets the pixel bounds (i.e. size and coordinates in pixes) for this subblock.
    /// </summary>
    /// <returns>The subblock bounds</returns>
    public abstract SubsetBounds GetPixelBounds();
      
    #endregion Abstract methods

    #region Public Methods

    /// <summary>
    /// Creates the specified data.
    /// </summary>
    /// <param name="data">The data.</param>
    /// <param name="offset">The offset.</param>
    /// <returns>The created entry, or null if the entry type is not known.</returns>
    public static SubBlockDirectoryEntryBase Create(byte[] data, int offset)
    {
      // The two-character signature at offset selects the concrete entry type. Any other signature
      // returns null, and the caller must handle it.
      SubBlockDirectoryEntryBase ne = null;

      if (data.Length < 2)
      {
        return null;
      }

      if (data[offset] == 'D' && data[offset + 1] == 'V')
      {
        // check for the name 'DV'
        ne = new SubBlockDirectoryEntryDV();
      }
      else if (data[offset] == 'D' && data[offset + 1] == 'E')
      {
        // check for the name 'DE'
        ne = new SubBlockDirectoryEntryDE();

      }

      if (ne != null)
      {
        // The concrete type parses the rest of the entry from the same offset.
        ne.FromByteArray(data, offset);
      }


      return (ne);
    }


    #endregion Public Methods

    #region Fields

    private long key;

    private ZisRawCompression compression;
    private long filePosition;
    private int filePart;
    private int pixelType;
    private byte pyramidType;
    #endregion Fields
  }
  #endregion Directory Entry Base Class (ZISRAWDIRENTRY)

}
