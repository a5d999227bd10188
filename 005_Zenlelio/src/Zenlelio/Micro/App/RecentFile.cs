using System.IO;

namespace Zenlelio.Micro.App
{
    /// <summary>
    /// An entry of the recently used files list; <see cref="RecentFileCollection"/> stores it by
    /// its file name.
    /// </summary>
    public class RecentFile
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RecentFile"/> class.
        /// </summary>
        public RecentFile()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RecentFile"/> class for the file.
        /// </summary>
        /// <param name="fileName">The full path of the file.</param>
        public RecentFile(string fileName)
        {
            this.FileName = fileName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RecentFile"/> class for the file.
        /// </summary>
        /// <param name="fileInfo">The file; null gives an entry without a file name.</param>
        public RecentFile(FileInfo fileInfo)
        {
            this.FileName = fileInfo == null ? null : fileInfo.FullName;
        }

        /// <summary>
        /// Gets or sets the full path of the file.
        /// </summary>
        public string FileName { get; set; }

        public override string ToString()
        {
            return this.FileName ?? string.Empty;
        }
    }
}
