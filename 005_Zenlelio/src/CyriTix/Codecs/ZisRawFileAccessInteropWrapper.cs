/*
 * Routes every file-set, sub-block, metadata and attachment operation to one of two native
 * libraries, chosen by the bitness of the current process. Each public method tests the static
 * flag set in the static constructor, then calls either the 32-bit or the 64-bit P/Invoke
 * declaration; both bind the same entry points in differently named DLLs. Native handles come back
 * as IntPtr boxed in object and must be passed back unchanged, because every method unboxes them
 * with an (IntPtr) cast. A file set is created or opened first, and its handle then yields the
 * metadata, sub-block and attachment handles used by the other calls.
 */
using System;
using System.Runtime.InteropServices;
using static CyriTix.Codecs.ZisRawTypes;
using System.Text;

namespace CyriTix.Codecs
{
    /// <summary>
    /// CLI wrapper for the native file access API.
    /// This wrapper is in charge of resolving the function call for the correct native API 
    /// implementation depending on the plattform the API runs on (x86 or x64).
    /// </summary>
    public static class ZisRawFileAccessInteropWrapper
    {
        #region DllImports

        /// <summary>
        /// whether the plattform is 32 Bit or not
        /// </summary>
        private static bool is32Bit = false;

        #region 32 Bit

        /// <summary>
        /// Every declaration in this region binds the 32-bit library. The runtime loads it on the
        /// first call to any of them, and these externs are only reached through the dispatching
        /// methods when is32Bit is true. CharSet.Unicode makes string and StringBuilder arguments
        /// marshal as UTF-16.
        /// </summary>
        [DllImport("zenlelio_file1032.dll", EntryPoint = "FileSetAPI_GetVersion", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern int FileSetAPI_GetVersion32();

        [DllImport("zenlelio_file1032.dll", EntryPoint = "FileSetAPI_GetLastError", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern int FileSetAPI_GetLastError32();

        /// <summary>
        /// The schema choice is declared as an int, so CreateFileSet converts its bool to 1 or 0
        /// before the call; creationFlags arrives as the enum's int value.
        /// </summary>
        [DllImport("zenlelio_file1032.dll", EntryPoint = "FileSet_Create2", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr FileSet_Create232(
            string fileName,
            int subBlockDirectoryAllocationSize, int attachmentDirectoryAllocationSize, int metadataAllocationSize,
            int useDvDirectorySchema,
            int creationFlags);

        /// <summary>
        /// The reset bool uses default marshaling, a 4-byte Win32 BOOL, unlike the explicit int
        /// used for the schema flag in FileSet_Create2.
        /// </summary>
        [DllImport("zenlelio_file1032.dll", EntryPoint = "FileSet_OpenExisting2", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr FileSet_OpenExisting32(
            IntPtr[] handles,
            string[] filenames,
            int numberOfHandles,
            bool reset);

        /// <summary>
        /// Returns an int status and fills info through the reference; no CharSet is given because
        /// no strings cross this call.
        /// </summary>
        [DllImport("zenlelio_file1032.dll", EntryPoint = "FileSet_GetAttachmentDirectoryInfo", CallingConvention = CallingConvention.StdCall)]
        private static extern int FileSet_GetAttachmentDirectoryInfo32(IntPtr fileSetHandle, ref AttachmentDirectoryInfo info);

        [DllImport("zenlelio_file1032.dll", EntryPoint = "FileSet_GetSubBlockDirectoryInfo", CallingConvention = CallingConvention.StdCall)]
        private static extern int FileSet_GetSubBlockDirectoryInfo32(IntPtr fileSetHandle, ref SubBlockDirectoryInfo info);

        [DllImport("zenlelio_file1032.dll", EntryPoint = "FileSet_OpenMetadata", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr FileSet_OpenMetadata32(IntPtr fileSetHandle);

        [DllImport("zenlelio_file1032.dll", EntryPoint = "FileSet_Flush", CallingConvention = CallingConvention.StdCall)]
        private static extern int FileSet_Flush32(IntPtr fileSet);

        [DllImport("zenlelio_file1032.dll", EntryPoint = "FileSet_Close", CallingConvention = CallingConvention.StdCall)]
        private static extern int FileSet_Close32(IntPtr fileSet);

        /// <summary>
        /// Declared void, so no status can be checked after closing a file part.
        /// </summary>
        [DllImport("zenlelio_file1032.dll", EntryPoint = "FileSet_CloseFilePartHandle", CallingConvention = CallingConvention.StdCall)]
        private static extern void FileSet_CloseFilePartHandle32(IntPtr fileSetHandle, int filePart);

        [DllImport("zenlelio_file1032.dll", EntryPoint = "SubBlock_Create", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr SubBlock_Create32(
            IntPtr fileSet, ref SubBlockInfo info);

        /// <summary>
        /// The MarshalAs attribute forces flags to a 4-byte integer, whatever the enum's underlying
        /// type is.
        /// </summary>
        [DllImport("zenlelio_file1032.dll", EntryPoint = "SubBlock_GetInfo", CallingConvention = CallingConvention.StdCall)]
        private static extern int SubBlock_GetInfo32(IntPtr subBlockHandle, ref SubBlockInfo info, [MarshalAs(UnmanagedType.I4)] GetInfoFlags flags);

        /// <summary>
        /// No buffer length goes with the StringBuilder, so the native side sees only the buffer
        /// the marshaler allocates from the builder's capacity; the caller sets that capacity
        /// before the call.
        /// </summary>
        [DllImport("zenlelio_file1032.dll", EntryPoint = "SubBlock_Read", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern int SubBlock_Read32(IntPtr subBlockHandle, StringBuilder metadata, IntPtr pixels, IntPtr attachments);

        [DllImport("zenlelio_file1032.dll", EntryPoint = "SubBlock_Write", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern int SubBlock_Write32(IntPtr subBlockHandle, string metadata, IntPtr pixels, IntPtr attachments);

        /// <summary>
        /// Offsets and the data size are 64-bit on both platforms, while the attachment size is a
        /// 32-bit int.
        /// </summary>
        [DllImport("zenlelio_file1032.dll", EntryPoint = "SubBlock_Write2", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern int SubBlock_Write322(
            IntPtr subBlockHandle,
            ref SubBlockInfo info,
            string metadata,
            long dataFileOffset, IntPtr data, long dataSize,
            long attachmentFileOffset, IntPtr attachments, int attachmentSize);

        [DllImport("zenlelio_file1032.dll", EntryPoint = "SubBlock_CloseHandle", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern int SubBlock_CloseHandle32(IntPtr subBlockHandle);

        [DllImport("zenlelio_file1032.dll", EntryPoint = "Metadata_GetInfo", CallingConvention = CallingConvention.StdCall)]
        private static extern int Metadata_GetInfo32(IntPtr metadataHandle, ref MetadataInfo info);

        [DllImport("zenlelio_file1032.dll", EntryPoint = "Metadata_Write", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern int Metadata_Write32(IntPtr metadataHandle, int allocationSize, string xml, IntPtr attachments, int attachmentsSize);

        /// <summary>
        /// xmlBufferSize is passed separately and is not derived from the StringBuilder's capacity
        /// here, so the caller keeps the two consistent.
        /// </summary>
        [DllImport("zenlelio_file1032.dll", EntryPoint = "Metadata_Read", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern int Metadata_Read32(IntPtr metadataHandle, StringBuilder xml, int xmlBufferSize, IntPtr attachments, int attachmentBufferSize);

        [DllImport("zenlelio_file1032.dll", EntryPoint = "Attachment_Create", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr Attachment_Create32(IntPtr attachmentHandle, ref AttachmentInfo info);

        [DllImport("zenlelio_file1032.dll", EntryPoint = "Attachment_GetInfo", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern int Attachment_GetInfo32(IntPtr attachmentHandle, ref AttachmentInfo info);

        /// <summary>
        /// The buffer is a raw pointer to caller-owned memory, and its length goes as a 64-bit
        /// count.
        /// </summary>
        [DllImport("zenlelio_file1032.dll", EntryPoint = "Attachment_Read", CallingConvention = CallingConvention.StdCall)]
        private static extern int Attachment_Read32(IntPtr attachmentHandle, IntPtr buffer, long bufferSize);

        [DllImport("zenlelio_file1032.dll", EntryPoint = "Attachment_Write", CallingConvention = CallingConvention.StdCall)]
        private static extern int Attachment_Write32(IntPtr attachmentHandle, IntPtr buffer, long bufferSize);

        #endregion 32 Bit

        #region 64 Bit

        /// <summary>
        /// Mirror of the 32-bit region, with the same entry points and signatures bound to the
        /// 64-bit library; any change to one declaration has to be repeated in the other, or the
        /// two platforms diverge.
        /// </summary>
        [DllImport("zenlelio_file1064.dll", EntryPoint = "FileSetAPI_GetVersion", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern int FileSetAPI_GetVersion64();

        [DllImport("zenlelio_file1064.dll", EntryPoint = "FileSetAPI_GetLastError", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern int FileSetAPI_GetLastError64();

        [DllImport("zenlelio_file1064.dll", EntryPoint = "FileSet_Create2", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr FileSet_Create264(
            string fileName,
            int subBlockDirectoryAllocationSize, int attachmentDirectoryAllocationSize, int metadataAllocationSize,
            int useDvDirectorySchema,
            int creationFlags);

        [DllImport("zenlelio_file1064.dll", EntryPoint = "FileSet_OpenExisting2", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr FileSet_OpenExisting64(
            IntPtr[] handles,
            string[] filenames,
            int numberOfHandles,
            bool reset);

        [DllImport("zenlelio_file1064.dll", EntryPoint = "FileSet_GetAttachmentDirectoryInfo", CallingConvention = CallingConvention.StdCall)]
        private static extern int FileSet_GetAttachmentDirectoryInfo64(IntPtr fileSetHandle, ref AttachmentDirectoryInfo info);

        [DllImport("zenlelio_file1064.dll", EntryPoint = "FileSet_GetSubBlockDirectoryInfo", CallingConvention = CallingConvention.StdCall)]
        private static extern int FileSet_GetSubBlockDirectoryInfo64(IntPtr fileSetHandle, ref SubBlockDirectoryInfo info);

        [DllImport("zenlelio_file1064.dll", EntryPoint = "FileSet_OpenMetadata", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr FileSet_OpenMetadata64(IntPtr fileSetHandle);

        [DllImport("zenlelio_file1064.dll", EntryPoint = "FileSet_Flush", CallingConvention = CallingConvention.StdCall)]
        private static extern int FileSet_Flush64(IntPtr fileSet);

        [DllImport("zenlelio_file1064.dll", EntryPoint = "FileSet_Close", CallingConvention = CallingConvention.StdCall)]
        private static extern int FileSet_Close64(IntPtr fileSet);

        [DllImport("zenlelio_file1064.dll", EntryPoint = "FileSet_CloseFilePartHandle", CallingConvention = CallingConvention.StdCall)]
        private static extern void FileSet_CloseFilePartHandle64(IntPtr fileSetHandle, int filePart);


        [DllImport("zenlelio_file1064.dll", EntryPoint = "SubBlock_Create", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr SubBlock_Create64(
            IntPtr fileSet, ref SubBlockInfo info);

        [DllImport("zenlelio_file1064.dll", EntryPoint = "SubBlock_GetInfo", CallingConvention = CallingConvention.StdCall)]
        private static extern int SubBlock_GetInfo64(IntPtr subBlockHandle, ref SubBlockInfo info, [MarshalAs(UnmanagedType.I4)] GetInfoFlags flags);

        [DllImport("zenlelio_file1064.dll", EntryPoint = "SubBlock_Read", CharSet = CharSet.Unicode,CallingConvention = CallingConvention.StdCall)]
        private static extern int SubBlock_Read64(IntPtr subBlockHandle, StringBuilder metadata, IntPtr pixels, IntPtr attachments);

        [DllImport("zenlelio_file1064.dll", EntryPoint = "SubBlock_Write", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern int SubBlock_Write64(IntPtr subBlockHandle, string metadata, IntPtr pixels, IntPtr attachments);

        [DllImport("zenlelio_file1064.dll", EntryPoint = "SubBlock_Write2", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern int SubBlock_Write642(
            IntPtr subBlockHandle,
            ref SubBlockInfo info,
            string metadata,
            long dataFileOffset, IntPtr data, long dataSize,
            long attachmentFileOffset, IntPtr attachments, int attachmentSize);

        [DllImport("zenlelio_file1064.dll", EntryPoint = "SubBlock_CloseHandle", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern int SubBlock_CloseHandle64(IntPtr subBlockHandle);


        [DllImport("zenlelio_file1064.dll", EntryPoint = "Metadata_GetInfo", CallingConvention = CallingConvention.StdCall)]
        private static extern int Metadata_GetInfo64(IntPtr metadataHandle, ref MetadataInfo info);

        [DllImport("zenlelio_file1064.dll", EntryPoint = "Metadata_Write", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern int Metadata_Write64(IntPtr metadataHandle, int allocationSize, string xml, IntPtr attachments, int attachmentsSize);

        [DllImport("zenlelio_file1064.dll", EntryPoint = "Metadata_Read", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern int Metadata_Read64(IntPtr metadataHandle, StringBuilder xml, int xmlBufferSize, IntPtr attachments, int attachmentBufferSize);

        [DllImport("zenlelio_file1064.dll", EntryPoint = "Attachment_Create", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr Attachment_Create64(IntPtr attachmentHandle, ref AttachmentInfo info);

        [DllImport("zenlelio_file1064.dll", EntryPoint = "Attachment_GetInfo", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern int Attachment_GetInfo64(IntPtr attachmentHandle, ref AttachmentInfo info);

        [DllImport("zenlelio_file1064.dll", EntryPoint = "Attachment_Read", CallingConvention = CallingConvention.StdCall)]
        private static extern int Attachment_Read64(IntPtr attachmentHandle, IntPtr buffer, long bufferSize);

        [DllImport("zenlelio_file1064.dll", EntryPoint = "Attachment_Write", CallingConvention = CallingConvention.StdCall)]
        private static extern int Attachment_Write64(IntPtr attachmentHandle, IntPtr buffer, long bufferSize);

        #endregion 64 Bit

        /// <summary>
        /// Bound directly to the memset exported by ntdll. It is the only declaration here using
        /// Cdecl, the only public extern and the only one not split by bitness. It fills count
        /// bytes at dst with the low byte of filler and returns dst.
        /// </summary>
        [DllImport("ntdll.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "memset")]
        public static extern IntPtr memset(IntPtr dst, int filler, int count);

        #endregion

        /// <summary>
        /// A static constructor runs once, before the first use of any member, so every dispatch
        /// sees the final flag value; the field initializer's false is overwritten here.
        /// </summary>
        static ZisRawFileAccessInteropWrapper()
        {
            // Is64BitProcess reflects the process, not the OS. A 32-bit process on 64-bit Windows
            // therefore picks the 32-bit library, since a process can only load DLLs of its own
            // bitness.
            is32Bit = !Environment.Is64BitProcess;
        }


        /// <summary>
        /// Returns the name of the file access API DLL for the current environment
        /// </summary>
        public static string DllName
        {
            get
            {
                // These names have to match the DllImport strings above; the property only reports
                // them and has no effect on which library gets loaded.
                return is32Bit ? "zenlelio_file1032.dll" : "zenlelio_file1064.dll";
            }
        }

        /// <summary>
        /// Returns 65536 if the currently loaded API library is empty (native pendant to a stub library).
        /// This method is missing in the first release of the API and will return 65536 in this case.
        /// </summary>
        /// <returns>The API version</returns>
        public static int GetAPIVersion()
        {
            // Only a missing export is caught. If the library file itself cannot be found, the
            // runtime throws DllNotFoundException, and that reaches the caller.
            try
            {
                if (is32Bit)
                    return FileSetAPI_GetVersion32();
                else
                    return FileSetAPI_GetVersion64();
            }
            catch (EntryPointNotFoundException)
            {
                // Fallback returned when the loaded library has no FileSetAPI_GetVersion export.
                return 65536;
            }
        }

        /// <summary>
        /// Returns 100 if the currently loaded API library is empty (native pendant to a stub library).
        /// This method is missing in the first release of the API and will return 100 in this case.
        /// </summary>
        /// <returns>The last error code</returns>
        public static int GetLastError()
        {
            // Same pattern as GetAPIVersion: a library without the export yields the fixed value
            // below instead of an exception, while a missing DLL still throws.
            try
            {
                if (is32Bit)
                    return FileSetAPI_GetLastError32();
                else
                    return FileSetAPI_GetLastError64();
            }
            catch (EntryPointNotFoundException)
            {
                // Fallback returned when the loaded library does not export
                // FileSetAPI_GetLastError.
                return 100;
            }
        }

        /// <summary>
        /// Returns the new file-set handle boxed as object. The bool schema choice becomes 1 or 0
        /// and the flags enum becomes its int value, matching the native int parameters; for
        /// example, true with flags of value 0 sends 1 and 0.
        /// </summary>
        public static object CreateFileSet(
            string fileName,
            int subBlockDirectoryAllocationSize, int attachmentDirectoryAllocationSize, int metadataAllocationSize,
            bool useDvDirectorySchema,
            CreationFlags creationFlags)
        {
            if (is32Bit)
                return FileSet_Create232(fileName, subBlockDirectoryAllocationSize, attachmentDirectoryAllocationSize,
                    metadataAllocationSize, useDvDirectorySchema ? 1 : 0, (int)creationFlags);
            else
                return FileSet_Create264(fileName, subBlockDirectoryAllocationSize, attachmentDirectoryAllocationSize,
                    metadataAllocationSize, useDvDirectorySchema ? 1 : 0, (int)creationFlags);
        }

        /// <summary>
        /// The handle count sent to the native call comes from handles.Length, and filenames is
        /// passed without a length of its own. A null handles array throws NullReferenceException
        /// before any native call is made.
        /// </summary>
        public static object OpenExisting(IntPtr[] handles, string[] filenames, bool reset)
        {
            if (is32Bit)
                return FileSet_OpenExisting32(handles, filenames, handles.Length, reset);
            else
                return FileSet_OpenExisting64(handles, filenames, handles.Length, reset);
        }

        /// <summary>
        /// The (IntPtr) cast unboxes the object, so it has to be a boxed IntPtr such as one
        /// returned by CreateFileSet or OpenExisting. Any other type throws InvalidCastException
        /// and null throws NullReferenceException. The native call fills the ref struct, and its
        /// int status is returned as is.
        /// </summary>
        public static int GetAttachmentDirectoryInfo(object fileSet, ref AttachmentDirectoryInfo info)
        {
            if (is32Bit)
                return FileSet_GetAttachmentDirectoryInfo32((IntPtr)fileSet, ref info);
            else
                return FileSet_GetAttachmentDirectoryInfo64((IntPtr)fileSet, ref info);
        }

        /// <summary>
        /// Same unboxing and ref-filling pattern as GetAttachmentDirectoryInfo, applied to the
        /// sub-block directory.
        /// </summary>
        public static int GetSubBlockDirectoryInfo(object fileSet, ref SubBlockDirectoryInfo info)
        {
            if (is32Bit)
                return FileSet_GetSubBlockDirectoryInfo32((IntPtr)fileSet, ref info);
            else
                return FileSet_GetSubBlockDirectoryInfo64((IntPtr)fileSet, ref info);
        }

        /// <summary>
        /// Returns a metadata handle boxed as object, which GetMetadataInfo, WriteMetadata and
        /// ReadMetadata then take.
        /// </summary>
        public static object OpenMetadata(object fileSet)
        {
            if (is32Bit)
                return FileSet_OpenMetadata32((IntPtr)fileSet);
            else
                return FileSet_OpenMetadata64((IntPtr)fileSet);
        }

        /// <summary>
        /// Passes the native status through unchanged and raises no error, so callers have to check
        /// the returned int.
        /// </summary>
        public static int FlushFileSet(object fileSet)
        {
            if (is32Bit)
                return FileSet_Flush32((IntPtr)fileSet);
            else
                return FileSet_Flush64((IntPtr)fileSet);
        }

        /// <summary>
        /// The native status is returned unchanged. The caller's boxed object still holds the same
        /// pointer value after the close, so dropping it is left to the caller.
        /// </summary>
        public static int CloseFileSet(object fileSet)
        {
            if (is32Bit)
                return FileSet_Close32((IntPtr)fileSet);
            else
                return FileSet_Close64((IntPtr)fileSet);
        }

        /// <summary>
        /// Returns nothing, matching the void native export.
        /// </summary>
        public static void CloseFilePartHandle(object fileSet, int filePart)
        {
            if (is32Bit)
                FileSet_CloseFilePartHandle32((IntPtr)fileSet, filePart);
            else
                FileSet_CloseFilePartHandle64((IntPtr)fileSet, filePart);
        }

        /// <summary>
        /// info is passed by reference, so the native call can update it. The new sub-block handle
        /// comes back boxed and is released with CloseSubBlock.
        /// </summary>
        public static object CreateSubBlock(object fileSet, ref SubBlockInfo info)
        {
            if (is32Bit)
                return SubBlock_Create32((IntPtr)fileSet, ref info);
            else
                return SubBlock_Create64((IntPtr)fileSet, ref info);
        }

        /// <summary>
        /// flags is forwarded as a 4-byte integer, as the marshaling attribute on the extern
        /// requires.
        /// </summary>
        public static int GetSubBlockInfo(object subBlock, ref SubBlockInfo info, GetInfoFlags flags)
        {
            if (is32Bit)
                return SubBlock_GetInfo32((IntPtr)subBlock, ref info, flags);
            else
                return SubBlock_GetInfo64((IntPtr)subBlock, ref info, flags);
        }

        /// <summary>
        /// The marshaler copies text the native side writes into metadata back after the call.
        /// pixels and attachments are raw pointers to buffers the caller supplies and keeps valid
        /// for the call's duration.
        /// </summary>
        public static int ReadSubBlock(object subBlock, StringBuilder metadata, IntPtr pixels, IntPtr attachments)
        {
            if (is32Bit)
                return SubBlock_Read32((IntPtr)subBlock, metadata, pixels, attachments);
            else
                return SubBlock_Read64((IntPtr)subBlock, metadata, pixels, attachments);
        }

        /// <summary>
        /// The metadata string is marshaled in as UTF-16 and is not copied back.
        /// </summary>
        public static int WriteSubBlock(object subBlock, string metadata, IntPtr pixels, IntPtr attachments)
        {
            if (is32Bit)
                return SubBlock_Write32((IntPtr)subBlock, metadata, pixels, attachments);
            else
                return SubBlock_Write64((IntPtr)subBlock, metadata, pixels, attachments);
        }

        /// <summary>
        /// Forwards all nine arguments unchanged to SubBlock_Write2. The long offsets and sizes
        /// keep their 64-bit range in a 32-bit process too, since only IntPtr changes size between
        /// the platforms.
        /// </summary>
        public static int WriteSubBlockData(object subBlock, ref SubBlockInfo info, string metadata,
            long dataFileOffset, IntPtr data, long dataSize,
            long attachmentFileOffset, IntPtr attachments, int attachmentSize)
        {
            if (is32Bit)
                return SubBlock_Write322((IntPtr)subBlock, ref info, metadata,
                    dataFileOffset, data, dataSize,
                    attachmentFileOffset, attachments, attachmentSize);
            else
                return SubBlock_Write642((IntPtr)subBlock, ref info, metadata,
                    dataFileOffset, data, dataSize,
                    attachmentFileOffset, attachments, attachmentSize);
        }

        /// <summary>
        /// Releases a handle obtained from CreateSubBlock and returns the native status unchanged.
        /// </summary>
        public static int CloseSubBlock(object subBlock)
        {
            if (is32Bit)
                return SubBlock_CloseHandle32((IntPtr)subBlock);
            else
                return SubBlock_CloseHandle64((IntPtr)subBlock);
        }

        /// <summary>
        /// Fills info through the reference for a handle obtained from OpenMetadata.
        /// </summary>
        public static int GetMetadataInfo(object metadata, ref MetadataInfo info)
        {
            if (is32Bit)
                return Metadata_GetInfo32((IntPtr)metadata, ref info);
            else
                return Metadata_GetInfo64((IntPtr)metadata, ref info);
        }

        /// <summary>
        /// xml is marshaled in as UTF-16 and not copied back, while allocationSize, the attachment
        /// pointer and attachmentsSize are forwarded as they are.
        /// </summary>
        public static int WriteMetadata(object metadata, int allocationSize, string xml, IntPtr attachments, int attachmentsSize)
        {
            if (is32Bit)
                return Metadata_Write32((IntPtr)metadata, allocationSize, xml, attachments, attachmentsSize);
            else
                return Metadata_Write64((IntPtr)metadata, allocationSize, xml, attachments, attachmentsSize);
        }


        /// <summary>
        /// The caller provides both the StringBuilder and its size in xmlBufferSize. Both reach the
        /// native call unchanged, and the text is copied back into the builder after the call
        /// returns.
        /// </summary>
        public static int ReadMetadata(object metadata, StringBuilder xml, int xmlBufferSize, IntPtr attachments, int attachmentBufferSize)
        {
            if (is32Bit)
            {
                return Metadata_Read32((IntPtr)metadata, xml, xmlBufferSize, attachments, attachmentBufferSize);
            }
            else
                return Metadata_Read64((IntPtr)metadata, xml, xmlBufferSize, attachments, attachmentBufferSize);
        }

        /// <summary>
        /// The handle argument is unboxed and passed along with info by reference. The new
        /// attachment handle comes back boxed for GetAttachmentInfo, ReadAttachment and
        /// WriteAttachment.
        /// </summary>
        public static object CreateAttachment(object fileSet, ref AttachmentInfo info)
        {
            if (is32Bit)
                return Attachment_Create32((IntPtr)fileSet, ref info);
            else
                return Attachment_Create64((IntPtr)fileSet, ref info);
        }

        /// <summary>
        /// Fills info through the reference for a handle obtained from CreateAttachment.
        /// </summary>
        public static int GetAttachmentInfo(object attachment, ref AttachmentInfo info)
        {
            if (is32Bit)
                return Attachment_GetInfo32((IntPtr)attachment, ref info);
            else
                return Attachment_GetInfo64((IntPtr)attachment, ref info);
        }

        /// <summary>
        /// bufferSize is a 64-bit count on both platforms, and the native int result is passed
        /// through.
        /// </summary>
        public static int ReadAttachment(object attachment,  IntPtr buffer, long bufferSize)
        {
            if (is32Bit)
                return Attachment_Read32((IntPtr)attachment, buffer, bufferSize);
            else
                return Attachment_Read64((IntPtr)attachment, buffer, bufferSize);
        }

        /// <summary>
        /// The memory at buffer is read by the native call during the call only; bufferSize stays
        /// 64-bit on both platforms.
        /// </summary>
        public static int WriteAttachment(object attachment, IntPtr buffer, long bufferSize)
        {
            if (is32Bit)
                return Attachment_Write32((IntPtr)attachment, buffer, bufferSize);
            else
                return Attachment_Write64((IntPtr)attachment, buffer, bufferSize);
        }
    }
}
