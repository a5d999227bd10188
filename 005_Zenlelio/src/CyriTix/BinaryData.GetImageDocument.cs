using System.IO;

namespace CyriTix
{
    public partial class BinaryData
    {
        /// <summary>
        /// Opens the data as an image document through a temporary file of its own.
        /// </summary>
        public ImageDocument GetImageDocument()
        {
            return GetImageDocument(System.Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// Opens the data as an image (an attachment that holds an image file, e.g. a PSF or a
        /// thumbnail in CZI): the bytes are written to the given file, which is then opened
        /// read-only and stays in place while the document reads from it. A name without folder
        /// goes to the temporary folder; a name without extension takes the data format
        /// (e.g. "CZI") as its extension, since the codec is chosen by it.
        /// </summary>
        public ImageDocument GetImageDocument(string fileName)
        {
            if (!Path.IsPathRooted(fileName))
            {
                fileName = Path.Combine(Path.GetTempPath(), fileName);
            }

            if (string.IsNullOrEmpty(Path.GetExtension(fileName)) && !string.IsNullOrEmpty(this.DataFormat))
            {
                fileName += "." + this.DataFormat.ToLowerInvariant();
            }

            using (var stream = File.Create(fileName))
            {
                this.WriteToStream(stream);
            }

            var document = new ImageDocument();
            document.Open(fileName, true);
            return document;
        }
    }
}
