using System;
using System.IO;
using System.Security.AccessControl;
using System.Threading;
using System.Windows.Media.Imaging;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro;

namespace CyriTix.Codecs
{
    /// <summary>
    /// Defines capabilities of a ZISRAW codec.
    /// </summary>
    [Flags]
    public enum CodecCapabilities
    {
        /// <summary>No capabilities.</summary>
        None = 0,

        /// <summary>
        /// Subblocks can be appended without moving previous subblocks.
        /// </summary>
        CanAppendSubBlocksInplace = 1 << 0,

        /// <summary>
        /// Updating metadata will not change the location of any sub blocks.
        /// </summary>
        CanUpdateMetadataInplace = 1 << 1,

        /// <summary>
        /// Produces file-backed subblocks (writable) from ReadSubBlockPixels.
        /// </summary>
        SupportsFileMapping = 1 << 2
    }

    /// <summary>
    /// Common interface which must implement the ZISRAW format reader/writer.
    /// </summary>
    public interface IZisRawFileSet
    {
        /// <summary>
        /// Gets the codecs capabilities.
        /// </summary>
        CodecCapabilities Capabilities { get; }

        /// <summary>
        /// Provides a mutex that can be used for synchronization of file access when using several IZisRawFileSet instances
        /// simultaneously operating on the same file (set). Instances of IZisRawFileSet may be created to read or create a file set.
        /// The order of method calls is as follows:
        ///
        /// OpenExisting/Create
        /// Any number of methods read, write and append sub-block, metadata and attachment data
        /// Dispose
        ///
        /// If multiple instances of IZisRawFileSet are created to access the same file set, access to the file set
        /// must be synchronized by using the FileAccessMutex.
        /// </summary>
        Mutex FileAccessMutex { get; }

        /// <summary>
        /// Gets or sets a value indicating whether to cache attachment data.
        /// </summary>
        bool CacheAttachmentData { get; set; }

        /// <summary>
        /// Opens an existing ZISRAW file for reading.
        /// We are not passing a FILE_SHARE mode down to the underlying CreateFile since we do
        /// not want to share the same file handle for operation.
        /// </summary>
        /// <param name="fileName"></param>
        void Open(string fileName);

        /// <summary>
        /// Opens an existing set of ZISRAW files for reading.
        /// </summary>
        /// <param name="handles">Array of file handles for each file part in order, the first file part must be a master file.</param>
        /// <param name="filenames"></param>
        /// <param name="reset">Normally, set this parameter to false. If set to true, the implementation is enforcing a re-read of
        /// all internal structures (subblock directories...). This allows for dynamically updating a file-set while being open.</param>
        void OpenExisting(IntPtr[] handles, string[] filenames, bool reset);

        /// <summary>
        /// Creates a new file for writing.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="subBlockDirectoryAllocationSize"></param>
        /// <param name="attachmentDirectoryAllocationSize"></param>
        /// <param name="metadataAllocationSize"></param>
        /// <param name="creationFlags"></param>
        void Create(string fileName,
                    int subBlockDirectoryAllocationSize,
                    int attachmentDirectoryAllocationSize,
                    int metadataAllocationSize,
                    ZisRawFileCreationFlags creationFlags);

        /// <summary>
        /// Saves all data in the in-memory cache by writing the data to disk. This method always flushes all cached data
        /// also in multi-part file scenarios, and also when the ZisRawFileCreationFlags.UseWriteThroughFileMode was passed to
        /// constructor or create. The cache must be flushed before the file set is closed.
        /// </summary>
        void Flush();

        /// <summary>
        /// Closes all open files and releases internal handles. Calling methods after closing will result in undefined behavior.
        /// </summary>
        void Close();

        /// <summary>
        /// Disposes this instance of the file set and releases all held resources.
        /// </summary>
        void Dispose();

        /// <summary>
        /// Deletes the file set from the file system.
        ///
        /// Note: this method must be called after <see cref="Close"/>.
        /// </summary>
        void Delete();

        /// <summary>
        /// Gets an array of native SubBlock handles.
        /// </summary>
        /// <returns></returns>
        object[] GetSubBlockHandles();

        /// <summary>
        /// Gets an array of native Attachment handles.
        /// </summary>
        /// <returns></returns>
        object[] GetAttachmentHandles();

        #region Attachment handling

        /// <summary>
        /// Stores the binary data as an attachment in the given file part and returns a string that
        /// refers to it.
        /// </summary>
        string CreateAttachmentForBinaryData(BinaryData attachment, int filePart);

        #endregion Attachment handling

        #region Metadata handling

        /// <summary>
        /// Writes metadata and optionally attachments. Note that <paramref name="metadata"/> must implement
        /// the <see cref="IXPersistable"/> interface. Additional attachments may be supplied which must be of
        /// one of these types: <see cref="BinaryData"/>, <see cref="System.IO.Stream"/> or <see cref="System.Windows.Media.Imaging.BitmapSource"/>.
        /// Some file formats may "internally" use attachments (that is, attachments do not necessarily appear as "attachment" object to the client).
        ///
        /// Note: MUST BE CALLED ONCE BEFORE THE FILE IS CLOSED!
        /// </summary>
        /// <param name="metadata"></param>
        void WriteMetadata(IXPersistable metadata);

        /// <summary>
        /// Writes metadata from string and optionally attachments. Note that the string must be XML.
        /// Additional attachments may be supplied which must be of
        /// one of these types: <see cref="BinaryData"/>, <see cref="System.IO.Stream"/> or <see cref="System.Windows.Media.Imaging.BitmapSource"/>.
        /// Some file formats may "internally" use attachments (that is, attachments do not necessarily appear as "attachment" object to the client).
        ///
        /// Note: MUST BE CALLED ONCE BEFORE THE FILE IS CLOSED!
        /// </summary>
        /// <param name="xml"></param>
        void WriteMetadata(string xml);

        /// <summary>
        /// Reads the metadata portion of the file set and returns it as string formatted XML.
        /// </summary>
        /// <returns>Metadata XML and attachment directory.</returns>
        string ReadMetadata();

        #endregion Metadata handling

        #region SubBlock handling

        /// <summary>
        /// When alreadyEncoded is true the pixel data already has the given compression; quality is
        /// a parameter for lossy compression.
        /// </summary>
        object AppendSubBlock(ImageSubBlock subBlock, int filePart, ZisRawCompression compression, bool alreadyEncoded);
        /// <summary>
        /// Same as the overload above with an explicit quality setting.
        /// </summary>
        object AppendSubBlock(ImageSubBlock subBlock, int filePart, ZisRawCompression compression, bool alreadyEncoded, int quality);
        /// <summary>
        /// Appends raw pixel memory of dataSize bytes with its bounds, metadata and attachment; the
        /// caller owns the data pointer.
        /// </summary>
        object AppendSubBlockData(IntPtr data, long dataSize, PixelType pixelType, SubsetBounds bounds, SubsetBounds pixelBounds,
            string metadata, BinaryData attachment, ZisRawCompression compression, int filePart);

        /// <summary>
        /// Initializes a new sub block instance from raw data.
        /// </summary>
        /// <param name="subBlockHandle">Internal SubBlock handle.</param>
        /// <param name="subBlock">SubBlock data.</param>
        void InitializeSubBlock(object subBlockHandle, ImageSubBlock subBlock);

        /// <summary>
        /// Reads the Metadata from subblock
        /// </summary>
        /// <param name="subBlockHandle">SubBlock ID.</param>
        /// <param name="subBlock">SubBlock data.</param>
        void ReadSubBlockMetadata(object subBlockHandle, ImageSubBlock subBlock);

        /// <summary>
        /// Initializes a new SubBlock instance.
        /// </summary>
        /// <param name="subBlockHandle">Internal SubBlock handle.</param>
        /// <param name="subBlock">SubBlock data.</param>
        /// <param name="decoderData"></param>
        /// <param name="keepEncoded"></param>
        void ReadSubBlockPixels(object subBlockHandle, ImageSubBlock subBlock, object decoderData, bool keepEncoded);

        /// <summary>
        /// Tries to attach the pixel data of the sub-block to a file mapping. The sub-block must not be <see cref="ZisRawCompression.Uncompressed"/>.
        /// </summary>
        /// <param name="subBlockHandle">The sub-block handle.</param>
        /// <param name="subBlock">The sub-block.</param>
        /// <returns><code>true</code> if the operation succeeds (in which case <code>SubBlock.PixelData.IsReadOnly</code> is <code>false</code>), and <code>false</code> otherwise</returns>
        bool TryAttachToMappedFile(object subBlockHandle, ImageSubBlock subBlock);

        /// <summary>
        /// Writes the sub-block.
        /// </summary>
        /// <param name="subBlockHandle">The sub-block handle.</param>
        /// <param name="subBlock">The sub-block.</param>
        /// <param name="compression">The compression.</param>
        void WriteSubBlock(object subBlockHandle, ImageSubBlock subBlock, ZisRawCompression compression);

        /// <summary>
        /// Writes the sub-block.
        /// </summary>
        /// <param name="subBlockHandle">The sub-block handle.</param>
        /// <param name="bounds">The bounds.</param>
        /// <param name="pixelBounds">The pixel bounds.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <param name="compression">The compression.</param>
        /// <param name="metadata">The metadata.</param>
        /// <param name="dataFileOffset">The pixel data file offset.</param>
        /// <param name="data">The pixel data.</param>
        /// <param name="dataSize">Size of the pixel data.</param>
        /// <param name="attachmentFileOffset">The attachment file offset.</param>
        /// <param name="attachments">The attachments.</param>
        /// <param name="attachmentSize">Size of the attachments.</param>
        void WriteSubBlockData(object subBlockHandle, SubsetBounds bounds, SubsetBounds pixelBounds, PixelType pixelType,
            ZisRawCompression compression, string metadata, long dataFileOffset, IntPtr data, long dataSize, long attachmentFileOffset, IntPtr attachments, int attachmentSize);

        #endregion SubBlock handling

        #region Attachment handling

        /// <summary>
        /// Attachments are reachable both through a handle and by name; the handle overloads work
        /// on entries that already exist.
        /// </summary>
        BinaryData ReadAttachment(object attachmentHandle);
        void WriteAttachment(object attachmentHandle, BinaryData attachment);
        /// <summary>
        /// Name based access does not need a handle.
        /// </summary>
        BinaryData ReadAttachment(string attachmentName);
        void WriteAttachment(BinaryData attachment);

        // The thumbnail and preview bitmaps (WPF BitmapSource) are read and written by ZisRawFile
        // and ZisRawFileSet themselves, not through this interface, so that the CZI codec loads
        // where WPF is absent (Mono): no caller uses them through the interface.

        #endregion Attachment handling

        /// <summary>
        /// Creates a handle for a sub-block in the given file part without writing its data.
        /// </summary>
        object CreateSubBlockHandle(ImageSubBlock subBlock, int filePart, ZisRawCompression compression);
        /// <summary>
        /// Creates an attachment handle that WriteAttachment can use afterwards.
        /// </summary>
        object CreateAttachmentHandle(string name, string contentFileType, int filePart);
        /// <summary>
        /// Closes one part of a multi-part set and keeps the set itself open.
        /// </summary>
        void TemporarilyCloseFilePart(int filePart);
    }
}
