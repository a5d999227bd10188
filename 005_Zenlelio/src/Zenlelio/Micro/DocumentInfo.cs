using System.IO;

namespace Zenlelio.Micro
{
    /// <summary>
    /// A document file that a search found, with the special folder it was found in.
    /// </summary>
    public class DocumentInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentInfo"/> class.
        /// </summary>
        /// <param name="fileInfo">The file.</param>
        /// <param name="specialFolder">The special folder the file was found in.</param>
        public DocumentInfo(FileInfo fileInfo, SpecialFolder specialFolder)
        {
            FileInfo = fileInfo;
            SpecialFolder = specialFolder;
        }

        /// <summary>
        /// Gets the file.
        /// </summary>
        public FileInfo FileInfo { get; }

        /// <summary>
        /// Gets the full path of the file; empty when there is no file.
        /// </summary>
        public string Name
        {
            get { return FileInfo == null ? string.Empty : FileInfo.FullName; }
        }

        /// <summary>
        /// Gets the name the file is listed under: its name without the extension.
        /// </summary>
        public string ItemName
        {
            get { return FileInfo == null ? string.Empty : Path.GetFileNameWithoutExtension(FileInfo.Name); }
        }

        /// <summary>
        /// Gets the special folder the file was found in.
        /// </summary>
        public SpecialFolder SpecialFolder { get; }

        /// <summary>
        /// Gets or sets the document opened from the file, if it has been opened.
        /// </summary>
        public object DocumentReference { get; set; }

        /// <inheritdoc />
        public override string ToString()
        {
            return FileInfo == null ? string.Empty : FileInfo.Name;
        }
    }
}
