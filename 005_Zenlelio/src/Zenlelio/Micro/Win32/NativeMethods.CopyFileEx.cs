using System;
using System.Runtime.InteropServices;

namespace Zenlelio.Micro.Win32
{
    public static partial class NativeMethods
    {
        /// <summary>
        /// The copy options of CopyFileEx (COPY_FILE_* values).
        /// </summary>
        [Flags]
        public enum CopyFileFlags : uint
        {
            FailIfExists = 0x00000001,
            Restartable = 0x00000002,
            OpenSourceForWrite = 0x00000004,
            AllowDecryptedDestination = 0x00000008,
            CopySymlink = 0x00000800,
            NoBuffering = 0x00001000
        }

        /// <summary>
        /// What the progress routine tells CopyFileEx to do next (PROGRESS_* values).
        /// </summary>
        public enum CopyProgressResult : uint
        {
            Continue = 0,
            Cancel = 1,
            Stop = 2,
            Quiet = 3
        }

        /// <summary>
        /// Why CopyFileEx calls the progress routine (CALLBACK_* values).
        /// </summary>
        public enum CopyProgressCallbackReason : uint
        {
            ChunkFinished = 0x00000000,
            StreamSwitch = 0x00000001
        }

        /// <summary>
        /// The progress routine that CopyFileEx calls after each copied portion.
        /// </summary>
        public delegate CopyProgressResult CopyProgressRoutine(long totalFileSize, long totalBytesTransferred, long streamSize,
            long streamBytesTransferred, uint dwStreamNumber, CopyProgressCallbackReason dwCallbackReason,
            IntPtr hSourceFile, IntPtr hDestinationFile, IntPtr lpData);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CopyFileEx(string lpExistingFileName, string lpNewFileName, CopyProgressRoutine lpProgressRoutine,
            IntPtr lpData, [MarshalAs(UnmanagedType.Bool)] ref bool pbCancel, CopyFileFlags dwCopyFlags);
    }
}
