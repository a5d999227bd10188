using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;

namespace CyriTix.Codecs
{
  #region Attachment Segment (A1)
  /// <summary>
  /// This segment describes the file offset of the attachment data. 
  /// This is a  256 byte header, followed by the data.
  /// </summary>
  public class AttachmentSegment : ZisRawSegment
  {
    #region Constants...

    private const int FixedSize1 = 16;
    private const int DirectorySize = 16;
    /// <summary>
    /// 256 = 16 (data size block) + 128 (directory entry) + 112 zero bytes written before the data.
    /// </summary>
    private const int MinFixedSize = 256;

    private const int IndexDataSize = 0;
    private const int IndexDirectoryEntry = 16;

    #endregion Constants

    #region Constructors...

    /// <summary>
    /// Initializes a new instance of the <see cref="AttachmentSegment" /> class.
    /// </summary>
    public AttachmentSegment()
      : base(SegmentType.Attachment)
    {
    }

    #endregion Constructors

    #region Public Properties...

    /// <summary>
    /// Directory entry.
    /// </summary>
    public AttachmentEntryA1 DirectoryEntry
    {
      get
      {
        return this.directoryEntry;
      }
    }

    /// <summary>
    /// size of the attachment data in bytes.
    /// </summary>
    public long DataSize
    {
      get
      {
        return this.dataSize;
      }

      set
      {
        this.dataSize = value;
      }
    }

    #endregion Public Properties

    #region Public Methods...

    /// <summary>
    /// Reads the position and type of the attachment
    /// </summary>
    /// <param name="stream">The stream provided (should start  and end with segment header).</param>
    public void ReadInfoFromStream(Stream stream)
    {
      // Reads the segment header, then 16 bytes whose first 8 hold the data size, then the
      // 128-byte directory entry.
      this.ReadHeader(stream);

      var data = new byte[FixedSize1];

      ReadFully(stream, data);
      this.dataSize = BitConverter.ToInt64(data, 0);

      this.directoryEntry.ReadFromStream(stream);
    }

    /// <summary>
    /// Write attachment data to stream
    /// </summary>
    /// <param name="stream">The Stream.</param>
    /// <param name="data">The data to write to the stream.</param>
    public void WriteDataToStream(Stream stream, BinaryData data)
    {
      // header + info + data
      var segSize = MinFixedSize + data.Length;

      this.EnsureStreamStorage(stream, segSize);
      this.WriteHeader(stream);

      // The actual data size
      var mdata = new byte[FixedSize1];
      var msw = new BinaryWriter(new MemoryStream(mdata));
      msw.Seek(0, SeekOrigin.Begin);
      msw.Write(data.Length); // the length of the binary data

      stream.Write(mdata, 0, mdata.Length);

      if (!string.IsNullOrEmpty(data.DataFormat))
      {
        this.directoryEntry.ContentFileType = data.DataFormat;
      }

      this.directoryEntry.ContentGuid = data.Guid;
      // An empty Guid is replaced with a new one, so a written attachment never has an empty
      // content Guid.
      if (this.directoryEntry.ContentGuid == Guid.Empty)
      {
        this.DirectoryEntry.ContentGuid = Guid.NewGuid();
      }

      this.directoryEntry.Name = data.Name;

      // The entry records where this segment starts, so the attachment directory can point back to
      // it.
      this.directoryEntry.FilePosition = this.FilePosition;
      this.directoryEntry.FilePart = this.FilePart;
      this.directoryEntry.WriteToStream(stream);

      // Pads the fixed part out to 256 bytes: 16 + 128 + 0x70 = 256.
      var fixedPartBytes = new byte[0x70];
      stream.Write(fixedPartBytes, 0, fixedPartBytes.Length);
      data.WriteToStream(stream);

      this.EnsureStreamAlignment(stream);
    }

    /// <summary>
    /// Read attachment data from stream
    /// </summary>
    /// <param name="stream">The Stream.</param>
    /// <param name="data">The BinaryData object to hold the attachment data.</param>
    public void ReadDataFromStream(Stream stream, BinaryData data)
    {
      // The info is read from FilePosition only the first time. Later calls use the cached values.
      this.EnsureValidInfo(stream);

      // Get data format
      data.DataFormat = this.DirectoryEntry.ContentFileType;
      data.Guid = this.DirectoryEntry.ContentGuid;

      // A zero or negative size skips the data read. The name is still taken from the directory
      // entry.
      if (this.DataSize > 0)
      {
        // The data starts 288 bytes (32 + 256) after the segment's file position.
        stream.Seek(this.FilePosition + 32 + 256, SeekOrigin.Begin);
        // A size that runs past the end of the stream throws instead of reading short.
        if (this.DataSize > stream.Length - stream.Position)
        {
          throw new InvalidDataException("Attachment data size exceeds the stream length.");
        }

        data.Name = null; // set name to NULL to reset name
        data.ReadFromStream(stream, this.DataSize);
      }

      data.Name = this.DirectoryEntry.Name;
    }

    #endregion Public Methods

    #region Helper Functions...

    private void EnsureValidInfo(Stream stream)
    {
      if (this.isInfoValid == false)
      {
        stream.Seek(this.FilePosition, SeekOrigin.Begin);

        this.ReadInfoFromStream(stream);

        this.isInfoValid = true;
      }
    }

    #endregion Helper Functions...

    #region Fields...

    private AttachmentEntryA1 directoryEntry = new AttachmentEntryA1();
    private long dataSize;

    private bool isInfoValid = false;

    #endregion Fields
  }
  #endregion Attachment Segment (A1)

  #region Attachment Directory Segment (ZISRAWATTDIR) ============================================

  public class AttachmentDirectorySegment : ZisRawSegment
  {
    #region Internal Classes...
    public class AttachmentSegmentCollection : Collection<AttachmentSegment>
    {
    }
    #endregion Internal Classes

    #region Constants...
    const int FixedPartSize = 256;
    private const int DirectoryEntrySize = 128;

    const int IndexEntryCount = 0;
    #endregion Constants

    #region Constructors...


    /// <summary>
    /// Initializes a new instance of the <see cref="AttachmentDirectorySegment" /> class.
    /// </summary>
    public AttachmentDirectorySegment()
      : base(SegmentType.AttachmentDirectory)
    {
    }
    #endregion Constructors

    #region Public Properties...
    /// <summary>
    /// Gets the attachment segment entries.
    /// </summary>
    /// <value>
    /// The entries.
    /// </value>
    public AttachmentSegmentCollection Entries
    {
      get
      {
        return this.entries;
      }
    }
    #endregion Public Properties

    #region Public methods...
    /// <summary>
    /// Read directory segment from stream
    /// </summary>
    public void ReadFromStream(Stream stream)
    {
      this.ReadHeader(stream);

      // An unused segment holds no entries. In that case the current Entries collection is kept.
      if (this.UsedSize == 0)
      {
        return;
      }

      var mdata = new byte[AttachmentDirectorySegment.FixedPartSize];
      ReadFully(stream, mdata);

      var numberOfInfoEntries = BitConverter.ToInt32(mdata, 0);
      // Every entry needs 128 bytes, so the count may not exceed the bytes left divided by 128.
      // For example, 1280 remaining bytes allow at most 10 entries.
      var maxEntries = (stream.Length - stream.Position) / AttachmentDirectorySegment.DirectoryEntrySize;
      if (numberOfInfoEntries < 0 || numberOfInfoEntries > maxEntries)
      {
        throw new InvalidDataException("Attachment directory entry count exceeds the stream length.");
      }

      var ae = new AttachmentDirectorySegment.AttachmentSegmentCollection();
      for (var i = 0; i < numberOfInfoEntries; i++)
      {
        var attSegment = new AttachmentSegment();

        attSegment.DirectoryEntry.ReadFromStream(stream);
        attSegment.FilePosition = attSegment.DirectoryEntry.FilePosition;
        attSegment.FilePart = attSegment.DirectoryEntry.FilePart;

        ae.Add(attSegment);
      }

      // The collection is replaced only after every entry has been read.
      this.entries = ae;
    }

    /// <summary>
    /// Write directory segment to stream
    /// </summary>
    /// <param name="stream">The Stream.</param>
    public void WriteToStream(Stream stream)
    {
      // Make up the expected block size
      var segSize = AttachmentDirectorySegment.FixedPartSize + (this.entries.Count * AttachmentDirectorySegment.DirectoryEntrySize) + 10; // some extra space, we got roundoff errors

      this.EnsureStreamStorage(stream, segSize);

      this.WriteHeader(stream);

      // Write fixed part
      var mdata = new byte[AttachmentDirectorySegment.FixedPartSize];
      var mw = new BinaryWriter(new MemoryStream(mdata));
      mw.Seek(0, SeekOrigin.Begin);
      mw.Write(this.entries.Count);

      stream.Write(mdata, 0, AttachmentDirectorySegment.FixedPartSize);

      for (var i = 0; i < this.entries.Count; i++)
      {
        this.entries[i].DirectoryEntry.WriteToStream(stream);
      }

      this.EnsureStreamAlignment(stream);
    }
    #endregion Public methods

    #region Fields...
    private AttachmentSegmentCollection entries = new AttachmentSegmentCollection();
    #endregion Fields
  }
  #endregion Attachment Directory Segment (ZISRAWATTDIR)

  #region Attachment Entry Base Class (A1) =======================================================

  /// <summary>
  /// This class defines the attachment entry A1.
  /// </summary>
  public class AttachmentEntryA1
  {
    #region Constants
    /// <summary>
    /// Layout: signature "A1" at 0, position 12 (8 bytes), part 20 (4), Guid 24 (16), content type
    /// 40 (8), name 48 (80). The name ends at byte 128.
    /// </summary>
    public const int FixedSize = 128;

    private const int IndexFilePosition = 12;
    private const int IndexFilePart = 20;
    private const int IndexContentGuid = 24;
    private const int IndexContentFileType = 40;
    private const int IndexName = 48;
    private const int MaxNameBytes = 80;
    private const int MaxContentFileTypeBytes = 8;

    #endregion Constants

    #region Public Properties...

    /// <summary>
    /// Offset to the attachment data
    /// </summary>
    public long FilePosition
    {
      get
      {
        return this.filePosition;
      }
      set
      {
        this.filePosition = value;
      }
    }

    /// <summary>
    /// the part number of the file. Currently only one part file is supported, so that must be 0.
    /// </summary>
    public int FilePart
    {
      get
      {
        return this.filePart;
      }
      set
      {
        this.filePart = value;
      }
    }

    public string Name
    {
      get
      {
        return this.name;
      }
      set
      {
        this.name = value;
      }
    }

    /// <summary>
    /// 8 byte (ASCII) string specifying the binary format (Exif, Jpeg, BlackBoxData etc.)
    /// </summary>
    public string ContentFileType
    {
      get
      {
        return this.contentFileType;
      }
      set
      {
        this.contentFileType = value;
      }
    }

    /// <summary>
    /// 16-byte Guid for the stored content. 
    /// </summary>
    public Guid ContentGuid
    {
      get
      {
        return this.contentGuid;
      }
      set
      {
        this.contentGuid = value;
      }
    }

    #endregion Public Properties

    #region Private Methods...

    /// <summary>
    /// Reads from stream.
    /// </summary>
    public void ReadFromStream(Stream stream)
    {
      // Fields are read from fixed offsets. Bytes between them, and the signature, are not
      // checked.
      var data = new byte[AttachmentEntryA1.FixedSize];

      ZisRawSegment.ReadFully(stream, data);

      this.FilePosition = BitConverter.ToInt64(data, AttachmentEntryA1.IndexFilePosition);

      this.FilePart = BitConverter.ToInt32(data, AttachmentEntryA1.IndexFilePart);

      // Text fields end at the first zero byte or at their maximum byte count, whichever comes
      // first. An all-zero field reads as an empty string.
      this.contentFileType = StringFromUTF8Bytes(data, AttachmentEntryA1.IndexContentFileType, MaxContentFileTypeBytes);

      this.name = StringFromUTF8Bytes(data, AttachmentEntryA1.IndexName, MaxNameBytes);

      var guid = new byte[16];
      Array.Copy(data, AttachmentEntryA1.IndexContentGuid, guid, 0, 16);
      this.ContentGuid = new Guid(guid);
    }

    /// <summary>
    /// Writes to stream.
    /// </summary>
    public void WriteToStream(Stream stream)
    {
      var data = new byte[AttachmentEntryA1.FixedSize];
      using (var msw = new BinaryWriter(new MemoryStream(data)))
      {
        // BinaryWriter writes these chars as one byte each with its default UTF-8 encoding.
        msw.Write('A');
        msw.Write('1');

        msw.Seek(AttachmentEntryA1.IndexFilePosition, SeekOrigin.Begin);
        msw.Write(this.FilePosition);

        msw.Seek(AttachmentEntryA1.IndexFilePart, SeekOrigin.Begin);
        msw.Write(this.FilePart);

        // A null or empty content type leaves its 8 bytes zero.
        if (!string.IsNullOrEmpty(this.contentFileType))
        {
          msw.Seek(AttachmentEntryA1.IndexContentFileType, SeekOrigin.Begin);

          var strBytes = Encoding.UTF8.GetBytes(this.contentFileType);
          msw.Write(strBytes, 0, Math.Min(MaxContentFileTypeBytes, strBytes.Length));
        }

        // A null or blank name is stored as "Untitled". Longer names are cut to 80 bytes.
        var name = Encoding.UTF8.GetBytes(string.IsNullOrWhiteSpace(this.name) ? "Untitled" : this.name);
        msw.Seek(IndexName, SeekOrigin.Begin);
        msw.Write(name, 0, Math.Min(MaxNameBytes, name.Length));

        msw.Seek(AttachmentEntryA1.IndexContentGuid, SeekOrigin.Begin);
        var guidBytes = this.contentGuid.ToByteArray();
        msw.Write(guidBytes);
      }

      stream.Write(data, 0, AttachmentEntryA1.FixedSize);
    }

    private static string StringFromUTF8Bytes(byte[] bytes, int offset, int maxBytes)
    {
      var nameBytes = 0;
      // Stops at the end of the array as well, so an offset near the end yields a shorter string.
      for (var i = offset; i < bytes.Length && i < offset + maxBytes && bytes[i] != 0; i++)
      {
        nameBytes++;
      }

      if (nameBytes <= 0)
      {
        return String.Empty;
      }

      var strBytes = new byte[nameBytes];

      Array.Copy(bytes, offset, strBytes, 0, nameBytes);

      return Encoding.UTF8.GetString(strBytes);
    }

    #endregion Private Methods

    #region Fields
    private string contentFileType;
    private string name;
    private long filePosition;
    private int filePart;
    private Guid contentGuid;
    #endregion Fields
  }
  #endregion Attachment Entry Base Class (A1)
}
