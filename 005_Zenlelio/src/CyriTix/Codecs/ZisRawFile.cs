/*
 * Reads and writes one image container file through a single stream: a header segment, a sub-block
 * directory, an attachment directory and a metadata segment. Create opens or creates the stream,
 * optionally through a memory-mapped file, and then loads the header and whatever directories it
 * points to. Write and append methods put segment data straight into the stream but only mark the
 * directories and header as modified; Flush or Close writes them and records their positions in
 * the header. Named-mutex scopes guard open, flush and metadata access, and three monitor locks
 * guard the stream and the two directory lists.
 */
using Zenlelio.Micro;

namespace CyriTix.Codecs
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Globalization;
  using System.IO;
  using System.Linq;
  using System.Windows.Media.Imaging;

  using Zenlelio.Micro.Diagnostics;
  using Zenlelio.Micro.Reflection;
  using Zenlelio.Micro.Utilities;
  using Zenlelio.Micro.Win32;

  public sealed class ZisRawFile : IZisRawFileSet, IReadAttachment, IDisposable
  {
    /// <summary>
    /// Guards the stream field and every seek, read or write on it; the directory locks below guard
    /// only the in-memory entry lists.
    /// </summary>
    private readonly object streamLock = new object();
    private readonly object attachmentDirectoryLock = new object();
    private readonly object subBlockDirectoryLock = new object();

    private Stream stream;
    private FileHeaderSegment fileHeaderSegment;
    private AttachmentDirectorySegment attachmentDirectorySegment;
    private SubBlockDirectorySegment subBlockDirectorySegment;
    private MetadataSegment metadataSegment;

    /// <summary>
    /// The three allocation sizes are kept so Reset can call Create again with the same
    /// reservations.
    /// </summary>
    private int subBlockDirectoryAllocationSize;
    private int attachmentDirectoryAllocationSize;
    private int metadataAllocationSize;

    private bool isAttachmentDirectoryModified;
    private bool isSubBlockDirectoryModified;
    private bool isHeaderModified;

    /// <summary>
    /// Set to true by Create and to false by any rewrite of an existing sub-block; InternalFlush
    /// then writes the whole directory instead of appending to it.
    /// </summary>
    private bool canWriteSubBlockDirectoryIncrementally;

    private string fileName = "untitled";
    private ZisRawFileCreationFlags creationFlags;
    /// <summary>
    /// Maps each BinaryData already stored by CreateAttachmentForBinaryData to its generated name,
    /// so the same object is written once.
    /// </summary>
    private Dictionary<BinaryData, string> binaryDataDictionary;
    private MemoryMappedFile mappedFile;

    #region Public Properties and Indexers

    public CodecCapabilities Capabilities
    {
      // A fixed combination of three flags, whatever the open mode or stream.
      get { return CodecCapabilities.CanAppendSubBlocksInplace | CodecCapabilities.CanUpdateMetadataInplace | CodecCapabilities.SupportsFileMapping; }
    }

    public System.Threading.Mutex FileAccessMutex
    {
      // Each get makes a new Mutex object through CreateMutex, but its name depends only on the
      // file name, so all of them refer to the same named mutex.
      get { return this.CreateMutex(); }
    }

    public bool CacheAttachmentData { get; set; }

    public FileHeaderSegment FileHeaderSegment
    {
      get { return this.fileHeaderSegment; }
    }

    public SubBlockDirectorySegment SubBlockDirectorySegment
    {
      get { return this.subBlockDirectorySegment; }
    }

    public AttachmentDirectorySegment AttachmentDirectorySegment
    {
      get { return this.attachmentDirectorySegment; }
    }

    public MetadataSegment MetadataSegment
    {
      get { return this.metadataSegment; }
    }

    public bool IsClosed
    {
      get
      {
        lock (this.streamLock)
        {
          // True before the first Create and after Close or Delete, since those set the stream to
          // null; it is also true for a stream that can neither read nor write.
          return this.stream == null || (!this.stream.CanRead && !this.stream.CanWrite);
        }
      }
    }

    public bool CanRead
    {
      get
      {
        lock (this.streamLock)
        {
          return this.stream != null && this.stream.CanRead;
        }
      }
    }

    public bool CanWrite
    {
      get
      {
        lock (this.streamLock)
        {
          return this.stream != null && this.stream.CanWrite;
        }
      }
    }

    public bool IsSubBlockDirectoryModified
    {
      get { return this.isSubBlockDirectoryModified; }
    }
    #endregion Public Properties and Indexers

    #region Public Methods and Operators

    public void Open(string fileName)
    {
      // Opens read-only with zero reserved sizes; the sizes matter only when a new file is
      // written.
      this.Create(fileName, 0, 0, 0, ZisRawFileCreationFlags.ReadOnly);
    }

    public void OpenExisting(IntPtr[] handles, string[] filenames, bool reset)
    {
      throw new NotSupportedException();
    }

    public void Reset()
    {
      // Goes straight to the stream overload, so the current stream is kept and the header and
      // directories are read again from it without taking the file mutex.
      this.Create(
        this.stream,
        this.subBlockDirectoryAllocationSize,
        this.attachmentDirectoryAllocationSize,
        this.metadataAllocationSize,
        this.creationFlags);
    }
    #endregion Public Methods and Operators

    public void Create(
      string fileName,
      int subBlockDirectoryAllocationSize,
      int attachmentDirectoryAllocationSize,
      int metadataAllocationSize,
      ZisRawFileCreationFlags creationFlags)
    {
      // The file name is stored before CreateMutex runs because the mutex name is built from it.
      this.fileName = fileName;
      this.creationFlags = creationFlags;

      // The named mutex is held for the whole open, so another opener of a file with the same base
      // name waits until the header and directories are loaded.
      using (MutexLock mutexLock = new MutexLock(this.CreateMutex(), 1000, true))
      {
        Stream inputStream;
        // In reopen mode an existing stream is reused as is; without a stream this falls through
        // to opening the file again.
        if (creationFlags.HasFlag(ZisRawFileCreationFlags.IsReopenMode) && this.stream != null)
        {
          inputStream = this.stream;
        }
        else if (creationFlags.HasFlag(ZisRawFileCreationFlags.UseFileMapping))
        {
          // Delete closes the stream of an earlier Create before a new one is opened.
          this.Delete();

          // A mapping left over from an earlier Create is disposed only after Delete has closed
          // the stream made from it.
          if (this.mappedFile != null)
          {
            this.mappedFile.Dispose();
          }
          this.mappedFile = new Zenlelio.Micro.Win32.MemoryMappedFile();
          // KeepFileOnClose is always set; Truncate and ReadOnly are added only when the matching
          // creation flags are present.
          MemoryCreationModes mode = MemoryCreationModes.KeepFileOnClose;
          if (creationFlags.HasFlag(ZisRawFileCreationFlags.Truncate))
          {
            mode |= MemoryCreationModes.Truncate;
          }

          if (creationFlags.HasFlag(ZisRawFileCreationFlags.ReadOnly))
          {
            mode |= MemoryCreationModes.ReadOnly;
          }

          this.mappedFile.Create(
            null,
            0,
            0,
            fileName,
            mode);

          inputStream = this.mappedFile.CreateStream();
        }
        else
        {
          // Delete closes the stream of an earlier Create before a new one is opened.
          this.Delete();

          // Example: with no flags and no file on disk the result is OpenOrCreate with ReadWrite;
          // with ReadOnly it is Open with Read, which throws if the file is missing.
          var fileMode = FileMode.OpenOrCreate;
          var access = FileAccess.ReadWrite;
          if (creationFlags.HasFlag(ZisRawFileCreationFlags.ReadOnly))
          {
            fileMode = FileMode.Open;
            access = FileAccess.Read;
          }

          var fileExists = File.Exists(fileName);

          if (fileExists)
          {
            // Truncate applies only to a file that already exists, because FileMode.Truncate fails
            // on a missing file.
            if (creationFlags.HasFlag(ZisRawFileCreationFlags.Truncate))
            {
              fileMode = FileMode.Truncate;
            }
          }

          if (creationFlags.HasFlag(ZisRawFileCreationFlags.UseWriteThroughFileMode))
          {
            // FileShare.ReadWrite lets other processes open the same file while this stream is
            // open; the named mutex is what keeps their flushes apart.
            inputStream = new FileStream(fileName, fileMode, access, FileShare.ReadWrite, 1024 * 40, FileOptions.WriteThrough);
          }
          else
          {
            inputStream = new FileStream(fileName, fileMode, access, FileShare.ReadWrite);
          }
        }

        this.Create(
          inputStream,
          subBlockDirectoryAllocationSize,
          attachmentDirectoryAllocationSize,
          metadataAllocationSize,
          creationFlags);
      }
    }

    public void Create(
      Stream stream,
      int subBlockDirectoryAllocationSize,
      int attachmentDirectoryAllocationSize,
      int metadataAllocationSize,
      ZisRawFileCreationFlags creationFlags)
    {
      this.subBlockDirectoryAllocationSize = subBlockDirectoryAllocationSize;
      this.attachmentDirectoryAllocationSize = attachmentDirectoryAllocationSize;
      this.metadataAllocationSize = metadataAllocationSize;
      this.creationFlags = creationFlags;

      // A freshly opened directory can be extended by appending entries until a sub-block is
      // rewritten in place.
      this.canWriteSubBlockDirectoryIncrementally = true;

      // Allocate File Header Segment and expect that it is the only segment.
      this.fileHeaderSegment = new FileHeaderSegment();

      this.attachmentDirectorySegment = new AttachmentDirectorySegment();
      this.attachmentDirectorySegment.MinAllocationSize = attachmentDirectoryAllocationSize;

      this.subBlockDirectorySegment = new SubBlockDirectorySegment();
      this.subBlockDirectorySegment.MinAllocationSize = subBlockDirectoryAllocationSize;

      this.metadataSegment = new MetadataSegment { MinAllocationSize = metadataAllocationSize };

      ZisRawSegment segment;
      lock (this.streamLock)
      {
        this.stream = stream;
        // An empty stream is treated as a new file: InternalFlush(true) writes the header and
        // writes each reserved section whose allocated size is below its minimum, for example a
        // 4096-byte sub-block directory reservation.
        if (this.stream.Length == 0)
        {
          this.InternalFlush(true);
        }
        else
        {
          try
          {
            // The header is read from the stream's current position, which is its start for a
            // newly opened file.
            this.fileHeaderSegment.ReadFromStream(this.stream);
          }
          catch (InvalidDataException)
          {
            // Any InvalidDataException from the header read is replaced by one reporting a missing
            // header segment.
            throw new InvalidDataException(string.Format("Missing header segment."));
          }

          if (this.fileHeaderSegment.SubBlockDirectoryPosition != 0)
          {
            // A non-zero header position is taken as the directory's absolute offset; zero means
            // no position was recorded.
            this.stream.Seek(this.fileHeaderSegment.SubBlockDirectoryPosition, SeekOrigin.Begin);
            this.subBlockDirectorySegment.ReadFromStream(this.stream);
          }
          else
          {
            // Look at first segment (might be a subblock directory).
            segment = new ZisRawSegment();
            // With no recorded position, the segment that follows the header is probed, since the
            // stream is left where the header read ended.
            segment.ReadHeader(this.stream);
            if (segment.SegmentType == SegmentType.SubBlockDirectory)
            {
              // ReadHeader moved the stream forward, so it is moved back 32 bytes before the full
              // directory read.
              stream.Seek(-32, SeekOrigin.Current);
              this.subBlockDirectorySegment.ReadFromStream(this.stream);
            }
          }

          if (this.fileHeaderSegment.AttachmentDirectoryPosition != 0)
          {
            this.stream.Seek(this.fileHeaderSegment.AttachmentDirectoryPosition, SeekOrigin.Begin);
            this.attachmentDirectorySegment.ReadFromStream(this.stream);
          }

          if (this.fileHeaderSegment.MetadataPosition != 0)
          {
            this.stream.Seek(this.fileHeaderSegment.MetadataPosition, SeekOrigin.Begin);
            // Only the metadata header is read here; its XML is loaded later by ReadMetadata.
            this.metadataSegment.ReadHeader(this.stream);
          }
        }
      }

      // A just-opened file starts with nothing to flush, so Close on an unchanged file writes
      // nothing.
      this.isHeaderModified = false;
      this.isAttachmentDirectoryModified = false;
      this.isSubBlockDirectoryModified = false;
    }

    public void Flush()
    {
      // Called with the default argument, so only the modified flags decide; reserved sections are
      // filled only on a new file.
      if (!this.IsFlushRequired())
      {
        return;
      }

      using (new MutexLock(this.CreateMutex(), 1000, true))
      {
        this.InternalFlush(false);
      }
    }

    public void Close()
    {
      // Close runs Flush while holding streamLock; C# locks are reentrant, so InternalFlush's own
      // lock on the same object does not block.
      lock (this.streamLock)
      {
        if (this.stream != null)
        {
          try
          {
            // The stream is closed in the finally block even when the flush throws, and the
            // exception still propagates afterwards.
            this.Flush();
          }
          finally
          {
            this.stream.Close();
            this.stream = null;

            if (this.mappedFile != null)
            {
              this.mappedFile.Dispose();
              this.mappedFile = null;
            }
          }
        }

        // Dropping the segments and the attachment map means later calls that use them throw until
        // Create runs again.
        this.subBlockDirectorySegment = null;
        this.attachmentDirectorySegment = null;
        this.subBlockDirectorySegment = null;
        this.metadataSegment = null;
        this.binaryDataDictionary = null;

        if (this.mappedFile != null)
        {
          this.mappedFile.Dispose();
          this.mappedFile = null;
        }
      }
    }

    public void Dispose()
    {
      this.Close();
    }

    /// <summary>
    /// Closes only the stream; the segments, the mapping and the modified flags are left as they
    /// are, and nothing is flushed.
    /// </summary>
    public void Delete()
    {
      lock (this.streamLock)
      {
        if (this.stream != null)
        {
          this.stream.Close();
          this.stream = null;
        }
      }
    }

    // This is used to return an untyped member of the directory as a "sub region handle"
    public object[] GetSubBlockHandles()
    {
      // Each handle is the SubBlockSegment object itself; the read and write methods cast it back
      // and throw InvalidCastException for anything else.
      lock (this.subBlockDirectoryLock)
      {
        var count = this.SubBlockDirectorySegment.Entries.Count;
        var handles = new object[count];
        var index = 0;
        foreach (var entry in this.SubBlockDirectorySegment.Entries)
        {
          handles[index++] = entry;
        }
        return handles;
      }
    }

    public object[] GetAttachmentHandles()
    {
      lock (this.attachmentDirectoryLock)
      {
        var count = this.AttachmentDirectorySegment.Entries.Count;
        var handles = new object[count];
        for (var index = 0; index < count; index++)
        {
          handles[index] = this.AttachmentDirectorySegment.Entries[index];
        }
        return handles;
      }
    }

    public string CreateAttachmentForBinaryData(BinaryData attachment, int filePart)
    {
      string attachmentName;
      // On the first call the map is created and the lookup is skipped, so every BinaryData is
      // written at least once.
      if (this.binaryDataDictionary == null)
      {
        this.binaryDataDictionary = new Dictionary<BinaryData, string>();
      }
      else if (this.binaryDataDictionary.TryGetValue(attachment, out attachmentName))
      {
        return attachmentName;
      }

      // Names are numbered from the current attachment count, for example "CTX3" when two
      // attachments exist; the name is also written into the BinaryData.
      attachmentName = "CTX" + (this.attachmentDirectorySegment.Entries.Count + 1).ToString(CultureInfo.InvariantCulture);
      attachment.Name = attachmentName;
      var handle = this.CreateAttachmentHandle(attachmentName, BinaryDataFormats.Binary, filePart);
      // The object is recorded before it is written, so a second call with the same object returns
      // the name without writing again.
      this.binaryDataDictionary[attachment] = attachmentName;
      this.WriteAttachment(handle, attachment);

      return attachmentName;
    }

    public string ReadMetadata()
    {
      using (new MutexLock(this.CreateMutex(), 1000, true))
      {
        // When no metadata position is recorded, the XML held in memory is returned unchanged,
        // which after open may be nothing at all.
        if (this.fileHeaderSegment.MetadataPosition > 0)
        {
          lock (this.streamLock)
          {
            this.stream.Seek(this.fileHeaderSegment.MetadataPosition, SeekOrigin.Begin);
            this.metadataSegment.ReadFromStream(this.stream);
          }
        }
      }

      return this.metadataSegment.Xml;
    }

    public void WriteMetadata(IXPersistable metadata)
    {
      if (!this.CanWrite)
      {
        return;
      }

      // The metadata object is saved as a "Metadata" element under an "ImageDocument" root, and
      // the resulting XML text is written by the string overload.
      IXStorage storage = new XStorage("ImageDocument");
      storage.SaveElementData("Metadata", metadata);
      string xml = storage.ToString();

      this.WriteMetadata(xml);
    }

    public void WriteMetadata(string xml)
    {
      // A read-only file ignores metadata writes without raising an error.
      if (!this.CanWrite)
      {
        return;
      }

      this.metadataSegment.Xml = xml;

      using (new MutexLock(this.CreateMutex(), 1000, true))
      {
        lock (this.streamLock)
        {
          this.metadataSegment.WriteToStream(this.stream);
          // When the segment was written to another position, the header is only marked modified;
          // the new position reaches the disk on the next Flush or Close.
          if (this.fileHeaderSegment.MetadataPosition != this.metadataSegment.FilePosition)
          {
            this.fileHeaderSegment.MetadataPosition = this.metadataSegment.FilePosition;
            this.isHeaderModified = true;
          }
          this.stream.Flush();
        }
      }
    }

    public object AppendSubBlock(ImageSubBlock subBlock, int filePart, ZisRawCompression compression)
    {
      // The shorter overloads pass alreadyEncoded false and quality 100.
      return this.AppendSubBlock(subBlock, filePart, compression, false, 100);
    }

    public object AppendSubBlock(ImageSubBlock subBlock, int filePart, ZisRawCompression compression, bool alreadyEncoded)
    {
      return this.AppendSubBlock(subBlock, filePart, compression, alreadyEncoded, 100);
    }

    public object AppendSubBlock(ImageSubBlock subBlock, int filePart, ZisRawCompression compression, bool alreadyEncoded, int quality)
    {
      if (!this.CanWrite)
      {
        return null;
      }

      var segment = new SubBlockSegment();
      lock (this.streamLock)
      {
        // The sub-block is written as a new segment at the stream's current position; the handle
        // returned is this segment.
        segment.WriteSubBlockToStream(this.stream, subBlock, compression, alreadyEncoded, quality);

        // With this flag the sub-block's pixels are mapped back from the file right after they are
        // written.
        if (this.creationFlags.HasFlag(ZisRawFileCreationFlags.MemoryMapSubBlockDataAfterAppend))
        {
          segment.MapSubBlockPixelsInStream(this.stream, this.mappedFile, subBlock);
        }

        lock (this.subBlockDirectoryLock)
        {
          // The entry is added to the in-memory directory only; the directory reaches the disk on
          // Flush, so an unflushed file can hold segments its directory does not list.
          this.subBlockDirectorySegment.Entries.AddIfNecessary(segment);
          this.isSubBlockDirectoryModified = true;
        }

        this.stream.Flush();
      }

      return segment;
    }

    public object AppendSubBlockData(
      IntPtr data,
      long dataSize,
      PixelType pixelType,
      SubsetBounds bounds,
      SubsetBounds pixelBounds,
      string metadata,
      BinaryData attachment,
      ZisRawCompression compression,
      int filePart)
    {
      if (!this.CanWrite)
      {
        return null;
      }

      var subBlock = new ImageSubBlock();
      subBlock.Initialize(pixelType, bounds, pixelBounds);
      // The pixel buffer is handed over as given, and the sub-block is appended with
      // alreadyEncoded true, so the data is not compressed again.
      subBlock.Data.SetData(data, dataSize);
      subBlock.Metadata.LoadFromXmlString(metadata);
      subBlock.Attachment = attachment;
      return this.AppendSubBlock(subBlock, filePart, compression, true, 100);
    }

    public void InitializeSubBlock(object subBlockHandle, ImageSubBlock subBlock)
    {
      // Fills the sub-block's layout, pixel type, pyramid type and original compression from the
      // directory entry without reading any pixel data.
      var handle = (SubBlockSegment)subBlockHandle;
      var bounds = handle.DirectoryEntry.GetBounds();
      var pixelBounds = handle.DirectoryEntry.GetPixelBounds();
      subBlock.Initialize((PixelType)handle.DirectoryEntry.PixelType, bounds, pixelBounds);
      subBlock.PyramidType = handle.DirectoryEntry.PyramidType;
      subBlock.OriginalCompressionMethod = ZisRawHelpers.CompressionMethodFromRawCompression(handle.Compression);
    }

    public void WriteSubBlock(object subBlockHandle, ImageSubBlock subBlock, ZisRawCompression compression)
    {
      if (!this.CanWrite)
      {
        return;
      }

      lock (this.streamLock)
      {
        // Rewriting an existing sub-block can change the directory in place, so the next flush
        // writes the whole directory.
        this.canWriteSubBlockDirectoryIncrementally = false;
        var handle = (SubBlockSegment)subBlockHandle;
        var filePosition = handle.FilePosition;
        // Only the two file-based compressions encode here (alreadyEncoded false); every other
        // compression writes the buffer as already encoded.
        if (compression == ZisRawCompression.JpegXrFile || compression == ZisRawCompression.JpgFile)
        {
          handle.WriteSubBlockToStream(this.stream, subBlock, compression, false, 100);
        }
        else
        {
          handle.WriteSubBlockToStream(this.stream, subBlock, compression, true, 100);
        }

        if (this.creationFlags.HasFlag(ZisRawFileCreationFlags.UseFileMapping))
        {
          // The saved position is compared after the write; a moved segment, or a sub-block still
          // asking for memory, is remapped and then reports a capacity of zero.
          if (filePosition != handle.FilePosition || subBlock.RequiredMemoryCapacity > 0)
          {
            // Recreate map in stream (the data position/size may have changed)
            handle.MapSubBlockPixelsInStream(this.stream, this.mappedFile, subBlock);
            subBlock.RequiredMemoryCapacity = 0;
          }
        }

        lock (this.subBlockDirectoryLock)
        {
          // AddIfNecessary covers handles made by CreateSubBlockHandle that are not in the
          // directory yet.
          this.subBlockDirectorySegment.Entries.AddIfNecessary(handle);
        }

        this.stream.Flush();
        this.isSubBlockDirectoryModified = true;
      }
    }

    public void WriteSubBlockData(
      object subBlockHandle,
      SubsetBounds bounds,
      SubsetBounds pixelBounds,
      PixelType pixelType,
      ZisRawCompression compression,
      string metadata,
      long dataFileOffset,
      IntPtr data,
      long dataSize,
      long attachmentFileOffset,
      IntPtr attachments,
      int attachmentSize)
    {
      if (!this.CanWrite)
      {
        return;
      }

      lock (this.streamLock)
      {
        this.canWriteSubBlockDirectoryIncrementally = false;
        var handle = (SubBlockSegment)subBlockHandle;
        // The raw buffers and their file offsets are passed through unchanged; the handle decides
        // how they are placed in the stream.
        handle.WriteSubBlockDataToStream(this.stream, bounds, pixelBounds, pixelType, compression, metadata, dataFileOffset, data, dataSize, attachmentFileOffset, attachments, attachmentSize);

        lock (this.subBlockDirectoryLock)
        {
          this.subBlockDirectorySegment.Entries.AddIfNecessary(handle);
        }

        this.stream.Flush();
        this.isSubBlockDirectoryModified = true;
      }
    }

    public BinaryData ReadAttachment(string attachmentName)
    {
      // Looks up the attachment by name and returns null when none matches.
      var segment = this.FindAttachmentSegment(attachmentName);
      if (segment != null)
      {
        return this.ReadAttachment(segment);
      }

      return null;
    }

    public BinaryData ReadAttachment(object attachmentHandle)
    {
      var segment = (AttachmentSegment)attachmentHandle;
      var attachment = new BinaryData();
      lock (this.streamLock)
      {
        segment.ReadDataFromStream(this.stream, attachment);
      }

      return attachment;
    }

    public void WriteAttachment(BinaryData attachment)
    {
      if (!this.CanWrite)
      {
        return;
      }

      // An attachment whose name already exists reuses its segment, so it is rewritten instead of
      // added a second time.
      var segment = this.FindAttachmentSegment(attachment.Name) ?? new AttachmentSegment();
      this.WriteAttachment(segment, attachment);
    }

    public void WriteAttachment(object attachmentHandle, BinaryData attachment)
    {
      if (!this.CanWrite)
      {
        return;
      }

      var segment = (AttachmentSegment)attachmentHandle;
      lock (this.streamLock)
      {
        // The data is written under the stream lock, which is released before the directory lock
        // is taken.
        segment.WriteDataToStream(this.stream, attachment);
      }

      lock (this.attachmentDirectoryLock)
      {
        // Contains keeps a reused handle from being listed twice; the directory is marked modified
        // either way and is written by the next flush.
        if (!this.attachmentDirectorySegment.Entries.Contains(segment))
        {
          this.attachmentDirectorySegment.Entries.Add(segment);
        }

        this.isAttachmentDirectoryModified = true;
      }

      this.stream.Flush();
    }

    public void WriteThumbnail(BitmapSource bitmap)
    {
      // Thumbnail and preview are stored as JPEG attachments under fixed names, so each write
      // replaces the earlier image.
      this.WriteJpgCompressedBitmapAttachment(bitmap, BinaryDataNames.Thumbnail);
    }

    public BitmapSource ReadThumbnail()
    {
      return this.ReadBitmapAttachment(BinaryDataNames.Thumbnail);
    }

    public void WritePreview(BitmapSource bitmap)
    {
      this.WriteJpgCompressedBitmapAttachment(bitmap, BinaryDataNames.Preview);
    }

    public BitmapSource ReadPreview()
    {
      return this.ReadBitmapAttachment(BinaryDataNames.Preview);
    }

    public BinaryData ReadAttachment(AttachmentSegment segment)
    {
      var attachment = new BinaryData();
      lock (this.streamLock)
      {
        segment.ReadDataFromStream(this.stream, attachment);
      }

      return attachment;
    }

    public void ReadSubBlockMetadata(object subBlockHandle, ImageSubBlock subBlock)
    {
      var segment = (SubBlockSegment)subBlockHandle;
      lock (this.streamLock)
      {
        segment.ReadSubBlockMetadataFromStream(this.stream, subBlock);
      }
    }

    public bool TryAttachToMappedFile(object subBlockHandle, ImageSubBlock subBlock)
    {
      var segment = (SubBlockSegment)subBlockHandle;
      return segment.MapSubBlockPixelsInStream(this.stream, this.mappedFile, subBlock);
    }

    public void ReadSubBlockPixels(object subBlockHandle, ImageSubBlock subBlock, object decoderData, bool keepEncoded)
    {
      var segment = (SubBlockSegment)subBlockHandle;
      lock (this.streamLock)
      {
        // The pixels are read under the stream lock, while decoding below runs outside it.
        segment.ReadSubBlockPixelsFromStream(this.stream, subBlock, keepEncoded);
      }

      // Decoding gets this instance as IReadAttachment, so a decoder that needs attachments reads
      // them through methods that take the stream lock themselves.
      DecodeData(subBlock, this, segment);
      // Attachments attached to the sub-block are read only when the segment reports a non-zero
      // size.
      if (segment.AttachmentSize > 0)
      {
        lock (this.streamLock)
        {
          segment.ReadSubBlockAttachmentsFromStream(this.stream, subBlock);
        }
      }
    }

    public object CreateSubBlockHandle(ImageSubBlock subBlock, int filePart, ZisRawCompression compression)
    {
      // Builds a handle in memory only; nothing reaches the file until it is passed to
      // WriteSubBlock or WriteSubBlockData.
      var segment = new SubBlockSegment
                      {
                        FilePart = filePart,
                      };
      segment.DirectoryEntry.Initialize(subBlock);
      segment.Compression = compression;
      return segment;
    }

    public object CreateAttachmentHandle(string name, string contentFileType, int filePart)
    {
      var segment = new AttachmentSegment
                      {
                        FilePart = filePart,
                      };
      segment.DirectoryEntry.Name = name;
      segment.DirectoryEntry.ContentFileType = contentFileType;
      return segment;
    }

    [Obsolete("Use overload with file part")]
    public object AppendSubBlockData(
      IntPtr data,
      long dataSize,
      PixelType pixelType,
      SubsetBounds bounds,
      SubsetBounds pixelBounds,
      string metadata,
      BinaryData attachment,
      ZisRawCompression compression)
    {
      return this.AppendSubBlockData(data, dataSize, pixelType, bounds, pixelBounds, metadata, attachment, compression, 0);
    }

    public void TemporarilyCloseFilePart(int filePart)
    {
    }

    public IEnumerable<SubsetBounds> EnumerateSubBlockBounds()
    {
      lock (this.subBlockDirectoryLock)
      {
        // ToArray builds the list inside the lock, so the caller enumerates a snapshot that later
        // appends do not change.
        return this.SubBlockDirectorySegment.Entries.Select(entry => entry.DirectoryEntry.GetBounds()).ToArray();
      }
    }

    #region Methods

    private static void DecodeData(ImageSubBlock subBlock, IReadAttachment readAttachment, SubBlockSegment segment)
    {
      var method = segment.Compression;
      switch (method)
      {
        // These three compressions are left in the form the read produced, with no decoder lookup.
        case ZisRawCompression.Uncompressed:
        case ZisRawCompression.JpegXrFile:
        case ZisRawCompression.JpgFile:
          break;
        default:
          // Other compressions are matched to a decoder type through an attribute keyed by the
          // compression's enum name; when no decoder is found, the sub-block keeps the data as
          // read.
          var decoder = AssemblyAttributeReflector.Instance.InstanceFromAttributeKey(
            typeof(RawImageDataDecoder),
            method.ToString()) as IRawImageDataDecoder;
          if (decoder != null)
          {
            decoder.DecodeData(subBlock, readAttachment, method);
          }

          break;
      }
    }

    private void WriteJpgCompressedBitmapAttachment(BitmapSource bitmap, string attachmentName)
    {
      if (!this.CanWrite)
      {
        return;
      }

      // Encodes with JPEG quality 80; a null result, for example a bitmap the helper could not
      // encode, writes nothing.
      BinaryData attachment = ZisRawHelpers.CreateJpegCompressedBitmapData(bitmap, attachmentName, 80);
      if (attachment == null)
      {
        return;
      }

      var segment = this.FindAttachmentSegment(attachmentName);
      if (segment != null)
      {
        // An existing segment is overwritten in place, and the directory is marked modified so the
        // next flush writes it again.
        lock (this.streamLock)
        {
          segment.WriteDataToStream(this.stream, attachment);
          this.isAttachmentDirectoryModified = true;
        }
      }
      else
      {
        segment = new AttachmentSegment();
        // A new image goes through WriteAttachment, which adds the segment to the directory.
        this.WriteAttachment(segment, attachment);
      }
    }

    private BitmapSource ReadBitmapAttachment(string attachmentName)
    {
      var attachment = this.FindAttachmentSegment(attachmentName);
      if (attachment == null)
      {
        return null;
      }

      var data = this.ReadAttachment(attachment);

      // The bitmap is decoded from the attachment bytes; a missing attachment gives null, not an
      // exception.
      return data.CreateBitmap();
    }

    private AttachmentSegment FindAttachmentSegment(string attachmentName)
    {
      lock (this.attachmentDirectoryLock)
      {
        // The first entry whose name matches is returned; the search is linear over the directory.
        foreach (var attachment in this.attachmentDirectorySegment.Entries)
        {
          if (attachment.DirectoryEntry.Name == attachmentName)
          {
            // Check if attachment segment is only a directory entry
            if (attachment.AllocatedSize == 0)
            {
              // This takes the stream lock while holding the attachment directory lock; taking the
              // two locks in the opposite order elsewhere could deadlock.
              lock (this.streamLock)
              {
                this.stream.Seek(attachment.FilePosition, SeekOrigin.Begin);
                attachment.ReadHeader(this.stream);
              }
            }

            return attachment;
          }
        }
      }

      return null;
    }

    private System.Threading.Mutex CreateMutex()
    {
      var stopwatch = Stopwatch.StartNew();
      // The name depends only on the file name without its folder or extension, so for example
      // "a.zis" in one folder and "a.tmp" in another share one mutex.
      var name = string.Format("Contoso Imaging {0}", Path.GetFileNameWithoutExtension(this.fileName));
      // The mutex is not owned when created; callers acquire it through MutexLock.
      var mutex = new System.Threading.Mutex(false, name);
      stopwatch.Stop();
      return mutex;
    }

    private bool IsFlushRequired(bool expandReservedSections = false)
    {
      // A read-only or closed file never needs a flush.
      if (!this.CanWrite)
      {
        return false;
      }

      lock (this.streamLock)
      {
        var flushNeeded = this.isSubBlockDirectoryModified || this.isAttachmentDirectoryModified || this.isHeaderModified;
        if (!flushNeeded)
        {
          if (expandReservedSections)
          {
            // Reserved-section checks run only when asked to and only when nothing is marked
            // modified, because a modified file is flushed anyway.
            flushNeeded =
              this.subBlockDirectorySegment.AllocatedSize < this.SubBlockDirectorySegment.MinAllocationSize ||
              this.attachmentDirectorySegment.AllocatedSize < this.attachmentDirectorySegment.MinAllocationSize ||
              this.metadataSegment.AllocatedSize < this.metadataSegment.MinAllocationSize;
          }
        }

        return flushNeeded;
      }
    }

    private void InternalFlush(bool expandReservedSections)
    {
      var section = new TimingSection(this, 1, "Flush");

      lock (this.streamLock)
      {
        // The header is first written with its pending mark set, so that while the directories are
        // rewritten the mark is on disk; the final header write clears it and stores the new
        // positions.
        this.fileHeaderSegment.UpdatePending = true;
        this.fileHeaderSegment.WriteToStream(this.stream);
        this.stream.Flush();

        if (this.isSubBlockDirectoryModified)
        {
          if (this.canWriteSubBlockDirectoryIncrementally)
          {
            // Appending entries keeps the existing directory in place; after a rewrite of an
            // existing sub-block the whole directory is written and may move.
            this.subBlockDirectorySegment.IncrementalWriteToStream(this.stream);
          }
          else
          {
            this.subBlockDirectorySegment.WriteToStream(this.stream);
          }

          this.fileHeaderSegment.SubBlockDirectoryPosition = this.subBlockDirectorySegment.FilePosition;
          this.isSubBlockDirectoryModified = false;
        }
        else if (expandReservedSections && this.subBlockDirectorySegment.AllocatedSize < this.SubBlockDirectorySegment.MinAllocationSize)
        {
          this.subBlockDirectorySegment.WriteToStream(this.stream);
          this.fileHeaderSegment.SubBlockDirectoryPosition = this.subBlockDirectorySegment.FilePosition;
        }

        if (this.isAttachmentDirectoryModified)
        {
          this.attachmentDirectorySegment.WriteToStream(this.stream);
          this.fileHeaderSegment.AttachmentDirectoryPosition = this.attachmentDirectorySegment.FilePosition;
          this.isAttachmentDirectoryModified = false;
        }
        else if (expandReservedSections && this.attachmentDirectorySegment.AllocatedSize < this.attachmentDirectorySegment.MinAllocationSize)
        {
          this.attachmentDirectorySegment.WriteToStream(this.stream);
          this.fileHeaderSegment.AttachmentDirectoryPosition = this.attachmentDirectorySegment.FilePosition;
        }

        // Metadata is written here only to reserve space on a new file; changed metadata is
        // written directly by WriteMetadata.
        if (expandReservedSections && this.metadataSegment.AllocatedSize < this.metadataSegment.MinAllocationSize)
        {
          this.metadataSegment.WriteToStream(this.stream);
          this.fileHeaderSegment.MetadataPosition = this.metadataSegment.FilePosition;
        }

        this.fileHeaderSegment.UpdatePending = false;
        // Only this second header write stores the positions collected above, so stopping before
        // it leaves the header pointing at the old sections.
        this.fileHeaderSegment.WriteToStream(this.stream);
        this.isHeaderModified = false;
        this.stream.Flush();
      }

      section.Stop();
    }
    #endregion Methods
  }
}
