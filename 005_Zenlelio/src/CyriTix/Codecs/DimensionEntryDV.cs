using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace CyriTix.Codecs
{
  #region Directory Entry DV Class (ZISRAWDIRENTRY)

  /// <summary>
  /// Directory Entry of type DV.
  /// </summary>
  [SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces", Justification = "We need to compare with names from unmanaged code")]
  [System.Diagnostics.DebuggerDisplay("DV {Dimension} {Start} {Size}")]
  public class DimensionEntryDV
  {
    #region Internal Constants

    /// <summary>
    /// Fixed size is 20 bytes.
    /// </summary>
    public const int FixedSize = 20;

    /// <summary>
    /// Entries are 20 bytes long: dimension 0, start 4, size 8, start coordinate 12 (stored as a
    /// 4-byte float), stored size 16.
    /// </summary>
    private const int IndexDimension = 0;
    private const int IndexStart = 4;
    private const int IndexSize = 8;
    private const int IndexStartCoordinate = 12;
    private const int IndexStoredSize = 16;

    #endregion Internal Constants

    #region Public Properties

    /// <summary>
    /// Dimension.
    /// </summary>
    public ImageDimension Dimension { get; set; }

    /// <summary>
    /// Start.
    /// </summary>
    public int Start { get; set; }

    /// <summary>
    /// Size.
    /// </summary>
    public int Size { get; set; }

    /// <summary>
    /// StartCoordinate.
    /// </summary>
    public double StartCoordinate { get; set; }

    /// <summary>
    /// StoredSize.
    /// </summary>
    public int StoredSize { get; set; }

    /// <summary>
    /// Zoom factor. Calculated from size and stored size.
    /// </summary>
    public double ZoomFactor
    {
      get
      {
        // A zero stored size returns 1.0 instead of dividing by zero.
        if (this.StoredSize == 0)
        {
          return 1.0;
        }

        // For example, Size 1024 with StoredSize 256 gives 4.0.
        return ((double)this.Size / this.StoredSize);
      }
    }

    #endregion Public Properties

    #region Public Methods

    /// <summary>
    /// From byte stream.
    /// </summary>
    /// <param name="bytes">The bytes.</param>
    /// <param name="offset">The offset at which to read</param>
    /// <returns>The created class</returns>
    public static DimensionEntryDV Create(byte[] bytes, int offset)
    {
      // StartCoordinate is read as a 4-byte float and widened to double. Values written back are
      // narrowed to float, so precision beyond a float is lost.
      var d = new DimensionEntryDV
      {
        Size = BitConverter.ToInt32(bytes, offset + IndexSize),
        Start = BitConverter.ToInt32(bytes, offset + IndexStart),
        StartCoordinate = BitConverter.ToSingle(bytes, offset + IndexStartCoordinate),
        StoredSize = BitConverter.ToInt32(bytes, offset + IndexStoredSize),
        Dimension = ImageDimensionHelper.FromInt32(BitConverter.ToInt16(bytes, offset))
      };
      return d;
    }

    /// <summary>
    /// Writes the specified bw.
    /// </summary>
    /// <param name="bw">The bw.</param>
    /// <param name="offset">The offset.</param>
    public void Write(BinaryWriter bw, int offset)
    {
      // Each field is written at its fixed offset from the start of the entry. Bytes not written
      // keep their prior contents.
      bw.Seek(offset, SeekOrigin.Begin);
      bw.Write((byte)ImageDimensionHelper.ToInt32(this.Dimension));

      bw.Seek(offset + IndexSize, SeekOrigin.Begin);
      bw.Write(this.Size);

      bw.Seek(offset + IndexStart, SeekOrigin.Begin);
      bw.Write(this.Start);

      bw.Seek(offset + IndexStoredSize, SeekOrigin.Begin);
      bw.Write(this.StoredSize);

      bw.Seek(offset + IndexStartCoordinate, SeekOrigin.Begin);
      bw.Write((float)this.StartCoordinate);
    }

    #endregion Public Methods
  }

  #endregion Directory Entry DV Class (ZISRAWDIRENTRY)
}
