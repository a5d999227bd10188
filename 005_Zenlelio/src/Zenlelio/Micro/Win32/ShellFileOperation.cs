using System;
using System.Runtime.InteropServices;

namespace Zenlelio.Micro.Win32
{
    /// <summary>
    /// A wrapper for the SHFileOperation
    /// </summary>
    public class ShellFileOperation
    {
        /// <summary>
        /// Private structure of the call to SHFileOperation
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEOPSTRUCT
        {
            public IntPtr Window;
            public uint Func;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string From;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string To;
            public ushort Flags;
            /// <summary>
            /// The shell writes this field back through the ref call, which is how Execute sees a
            /// user abort after a zero result.
            /// </summary>
            public bool AnyOperationsAborted;
            public IntPtr NameMappings;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string ProgressTitle;
        }
        
        /// <summary>
        /// Calls SHFileOperation
        /// </summary>
        /// <param name="fileOperationStruct"></param>
        /// <returns></returns>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHFileOperation([In, Out] ref SHFILEOPSTRUCT fileOperationStruct);

        /// <summary>
        /// The private operation structure that will be used by the SHFileOperation call
        /// </summary>
        private SHFILEOPSTRUCT shellFileOperationStruct;

        /// <summary>
        /// Default constructor that sets a default structure
        /// </summary>
        public ShellFileOperation()
        {
            // Starts as a copy with empty paths and no owner window; callers are expected to set
            // From, To and the operation before Execute.
            shellFileOperationStruct = new SHFILEOPSTRUCT
            {
                Window = IntPtr.Zero,
                Func = (uint)FileOperation.Copy,
                From = string.Empty,
                To = string.Empty,
                AnyOperationsAborted = false,
                NameMappings = IntPtr.Zero,
                ProgressTitle = string.Empty
            };
        }

        /// <summary>
        /// Gets or sets the window handle for the file operation
        /// </summary>
        public IntPtr WindowHandle
        {
            get { return shellFileOperationStruct.Window; }
            set { shellFileOperationStruct.Window = value; }
        }

        /// <summary>
        /// Gets or sets the flags for this file operation
        /// </summary>
        public FileOperationFlags FileOperationFlags
        {
            get { return (FileOperationFlags) shellFileOperationStruct.Flags; }
            set { shellFileOperationStruct.Flags = (ushort) value; }
        }

        /// <summary>
        /// Gets or sets the the operation to be performed
        /// </summary>
        public FileOperation FileOperation
        {
            get { return (FileOperation)shellFileOperationStruct.Func; }
            set { shellFileOperationStruct.Func = (uint)value; }
        }

        /// <summary>
        /// Gets or sets the source filename
        /// </summary>
        public string From
        {
            get { return shellFileOperationStruct.From;}
            // SHFileOperation reads From as a list of null-terminated paths ending in an empty
            // entry, so the double null marks the end of the list; a single path set here becomes
            // a one-item list. The getter returns the value with these nulls attached.
            set { shellFileOperationStruct.From = value + "\0\0"; }
        }

        /// <summary>
        /// Gets or sets the destination filename
        /// </summary>
        public string To
        {
            get { return shellFileOperationStruct.To; }
            // Same double-null list form as From; a value read back from the getter and set again
            // gains another pair of nulls.
            set { shellFileOperationStruct.To = value + "\0\0"; }
        }

        /// <summary>
        /// Gets if any operations were aborted
        /// </summary>
        public bool AnyOperationsAborted
        {
            get { return shellFileOperationStruct.AnyOperationsAborted; }
            set { shellFileOperationStruct.AnyOperationsAborted = value; }
        }

        /// <summary>
        /// Gets or sets the name mappings object
        /// </summary>
        public IntPtr NameMappings
        {
            get { return shellFileOperationStruct.NameMappings; }
            set { shellFileOperationStruct.NameMappings = value; }
        }

        /// <summary>
        /// Gets or sets the title of the progress dialog
        /// </summary>
        public string ProgressTitle
        {
            get { return shellFileOperationStruct.ProgressTitle; }
            // ProgressTitle is a single string rather than a list, so only one terminating null is
            // added.
            set { shellFileOperationStruct.ProgressTitle = value + "\0"; }
        }

        /// <summary>
        /// Execute the desired operation
        /// </summary>
        /// <returns>
        /// True if the operation was completed successfully, 
        /// False if the user aborted the operation or the operation failed
        /// </returns>
        public bool Execute()
        {
            // The struct is passed by ref so AnyOperationsAborted set by the shell lands in this
            // instance and stays readable afterwards.
            int result = SHFileOperation(ref shellFileOperationStruct);
            if(result == 0)
            {
                // A zero result alone does not mean every file was handled, because the shell also
                // returns zero when the user cancels part way; the aborted flag must be checked
                // too.
                if (shellFileOperationStruct.AnyOperationsAborted)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                // Any nonzero result is treated as failure without telling callers which error
                // code came back.
                return false;
            }
        }
    }
}
