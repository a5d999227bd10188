using System;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    /// Exception which indicates that a given memory-mapped file does not exist or is not accessible
    /// </summary>
    public class MemoryMappedFileMissingException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryMappedFileMissingException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="mappedFileName">Name of the missing file.</param>
        /// <param name="inner">The inner exception.</param>
        public MemoryMappedFileMissingException(string message, string mappedFileName, Exception inner = null)
            : base(message, inner)
        {
            // The file name is kept separately so handlers need not parse it from the message.
            this.MappedFileName = mappedFileName;
        }

        /// <summary>
        /// Gets the name of the mapped file.
        /// </summary>
        /// <value>The name of the mapped file.</value>
        public string MappedFileName
        {
            get;
        }
    }
}
