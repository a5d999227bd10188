/*
 * Packs files into a zip archive through System.IO.Packaging. CreateArchive must be called first
 * to open the package. AddFile then stores each file as a compressed part named after the file,
 * and Close or Dispose closes the package, which writes it out.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;

namespace Zenlelio.Micro.Processing
{
    class ZipArchiver : IArchiver, IDisposable
    {
        string destFilename;

        Package package;

        /// <summary>
        /// With overwriteExisting false, FileMode.CreateNew makes opening fail with an IOException
        /// when the file already exists; with true, the file is replaced.
        /// </summary>
        public void CreateArchive(string fileName, bool overwriteExisting)
        {
            // open/create package
            FileMode mode = (overwriteExisting) ? FileMode.Create : FileMode.CreateNew;
            package = Package.Open(fileName, mode);

            // save filename of created package
            destFilename = fileName;
        }

        /// <summary>
        /// Only the file name is kept, so the part URI is flat. Two files with the same name from
        /// different folders map to the same part, and the package rejects the second.
        /// </summary>
        public void AddFile(string fileToAdd)
        {
            // create the partUri from the file name
            string fileName = ".\\" + Path.GetFileName(fileToAdd);

            Uri partUri = System.IO.Packaging.PackUriHelper.CreatePartUri(new Uri(fileName, UriKind.Relative));

            PackagePart packagePart = this.package.CreatePart(partUri, string.Empty, CompressionOption.Normal);

            // copy file content into the part
            CopyFile(fileToAdd, packagePart);
        }

        /// <summary>
        /// Setting package to null after closing makes repeated Close or Dispose calls do nothing.
        /// </summary>
        public void Close()
        {
            if (package != null)
            {
                package.Close();
                package = null;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Calling the protected Dispose method, and suppress finalization
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Protected Dispose method
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Copies the contents inside source stream to target stream
        /// </summary>
        /// <param name="source">stream to copy FROM</param>
        /// <param name="target">stream to copy TO</param>
        static void CopyStream(Stream source, Stream target)
        {
            // Copies in 4096-byte chunks until Read returns 0, which marks the end of the source.
            const int bufSize = 0x1000;
            byte[] buf = new byte[bufSize];
            int bytesRead = 0;
            while ((bytesRead = source.Read(buf, 0, bufSize)) > 0)
            {
                target.Write(buf, 0, bytesRead);
            }
        }

        static void CopyFile(string fileName, PackagePart part)
        {
            using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                using (Stream destinationStream = part.GetStream())
                    CopyStream(fileStream, destinationStream);
            }
        }
    }
}
