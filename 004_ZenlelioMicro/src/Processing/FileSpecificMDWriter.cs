/*
 * Writes a sidecar XML file that lists exported images, one Image element per call, each with its
 * path relative to the sidecar's folder, its subset bounds, its enabled channels and its Z and
 * time position. The naming generator supplies the sidecar path in Init, which opens the writer
 * and the ExportDocument root. AddImageFile then appends entries, and Close or Dispose ends the
 * root and releases the file. The writer and root folder are shared by these calls, and
 * AddImageFile does nothing before Init has run or after Close.
 */
using System;
using System.Xml;
using System.Text;
namespace Zenlelio.Micro.Processing
{
    using System.IO;
    using CyriTix;

    // Consumer class see IExportFileSpecificMDWriter
    internal class FileSpecificMDWriter : IExportFileSpecificMDWriter, IDisposable
    {
        /// <summary>
        /// Open only between Init and Close; while it is null, AddImageFile returns without
        /// writing.
        /// </summary>
        private XmlWriter writer;
        /// <summary>
        /// Folder of the sidecar file, always ending in a separator when non-empty, used as the
        /// base for relative image paths.
        /// </summary>
        private string rootFolder;
        /// <summary>
        /// Set once by Dispose; Init and AddImageFile then throw ObjectDisposedException, while
        /// Close stays callable.
        /// </summary>
        private bool disposed;

        public FileSpecificMDWriter()
        {
            this.disposed = false;
        }

        /// <summary>
        /// Struct to hold the options for the init method
        /// </summary>
        public struct InitOptions
        {
            /// <summary>
            /// The naming generator
            /// </summary>
            public IExportNamingGenerator NamingGenerator;
            /// <summary>
            /// The doc that is exported
            /// </summary>
            public ImageDocument Doc;
        }

        /// <summary>
        /// Inits the File Specific Metadata Writer
        /// </summary>
        /// <param name="initOpts">InitOptions see struct</param>
        public void Init(InitOptions initOpts)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("Resource was disposed.");
            }

            XmlWriterSettings options = new XmlWriterSettings();
            options.Indent = true;
            options.OmitXmlDeclaration = false;
            options.Encoding = Encoding.UTF8;

            string fullFileName = initOpts.NamingGenerator.GetFilenameForFileSpecificMetaInfo();

            // XmlWriter.Create creates or overwrites the file at this path, so the target folder
            // must already exist; the root element opened here is closed only in Close.
            this.writer = XmlWriter.Create(fullFileName, options);
            this.writer.WriteStartElement("ExportDocument");

            // Image file names written later are made relative to the folder that holds this
            // sidecar.
            this.SetRootFolder(Path.GetDirectoryName(fullFileName));
        }

        /// <summary>
        /// Adds a properly xml formatted information for an exported image (or series of images) 
        /// on the current output writer.
        /// </summary>
        /// <param name="info">The additional exportation information (see struct)</param>
        /// <exception cref="ObjectDisposedException">When the object is disposed.</exception>
        public void AddImageFile(FileSpecificMDWriterInfo info)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("Resource was disposed.");
            }

            if (this.writer == null)
            {
                return;
            }

            // Each Image gets its children in this order: Filename, Bounds, the optional Channels,
            // then the optional Z and T.
            this.writer.WriteStartElement("Image");
            this.writer.WriteElementString("Filename", this.CanonicalizeFilepath(info.ImageFilename));
            this.WriteBounds(info);
            this.WriteChannelsEnabled(info);
            this.WritePhysicalDimensions(info);
            this.writer.WriteEndElement();
        }

        /// <summary>
        /// Releases all unmanaged and managed resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Convenience method closing the stream and close the outputs.
        /// </summary>
        public void Close()
        {
            if (this.writer != null)
            {
                // WriteFullEndElement closes ExportDocument with an explicit end tag even when no
                // Image was added; the writer is then nulled, so a second Close or a later Dispose
                // does nothing more.
                this.writer.WriteFullEndElement();
                this.writer.Flush();
                this.writer.Close();
                this.writer = null;
            }
        }

        /// <summary>
        /// Sets the root path, all exported files are written relative to this root file.
        /// </summary>
        /// <param name="rootFolderName">The root folder name.</param>
        protected void SetRootFolder(string rootFolderName)
        {
            this.rootFolder = rootFolderName;

            // make sure that the root folder always ends with a seperator character.
            if (!string.IsNullOrEmpty(this.rootFolder) && !this.rootFolder.EndsWith("/", StringComparison.Ordinal) && !this.rootFolder.EndsWith("\\", StringComparison.Ordinal))
            {
                // Uri.MakeRelativeUri needs this trailing separator: without it the last folder
                // name is treated as a file and dropped from the base, so relative paths would
                // come out one level off.
                this.rootFolder += "\\";
            }
        }

        /// <summary>
        /// Method for making a file name relative to a base folder.
        /// Examples:
        ///        base folder | full file name | result 
        ///        --------------+------------------------+---------- 
        ///        /home/         /home/me.txt      me.txt 
        ///        /home/         /home/Dir/me.txt     Dir/me.txt 
        ///        /home/         /etc/password          error 
        ///        /home/me/    /home/you/code.sh     ../you/code.sh 
        /// </summary>
        private static string CanonicalizeFilepath(string absoluteFilename, string baseFolder)
        {
            // Both paths must be absolute, because the Uri constructor rejects relative paths; for
            // example base C:\out\ and file C:\out\sub\a.tif yield sub/a.tif, with forward slashes
            // as in URIs.
            var uriFolder = new Uri(baseFolder);
            var uriFile = new Uri(absoluteFilename);
            var rel = uriFolder.MakeRelativeUri(uriFile);
            // MakeRelativeUri percent-escapes characters such as spaces, so unescaping turns
            // a%20b.tif back into a b.tif.
            var ret = Uri.UnescapeDataString(rel.ToString());

            return ret;
        }

        /// <summary>
        /// Writes the bounds for the image file.
        /// </summary>
        /// <param name="info"></param>
        private void WriteBounds(FileSpecificMDWriterInfo info)
        {
            // Bounds come from the per-image metadata rather than the document, so each entry
            // describes only the exported subset.
            SubsetBounds boundsToWrite = info.Metadata.GetDimensionIndexBounds();
            var channelsList = info.Metadata.GetEnabledChannels();
            // With exactly one enabled channel the C range is narrowed to that channel; for
            // example bounds C 0..3 with only channel 2 enabled are written as StartC 2, SizeC 1.
            // Cloning first leaves the shared bounds object unchanged.
            if (channelsList != null && channelsList.Count == 1)
            {
                // Manually fix c-bounds to contain only one of the enabled channels;
                // the information about all enabled channels is included elsewhere
                boundsToWrite = boundsToWrite.Clone();
                boundsToWrite.StartC = channelsList[0];
                boundsToWrite.SizeC = 1;
            }

            this.writer.WriteStartElement("Bounds");
            boundsToWrite.WriteXmlContent(this.writer);
            this.writer.WriteEndElement();
        }

        private void WriteChannelsEnabled(FileSpecificMDWriterInfo info)
        {
            // Channels are listed only for composites of two or more enabled channels; a single
            // channel is already expressed in Bounds.
            if (info.Metadata.IsMultiChannelComposite())
            {
                var channelsList = info.Metadata.GetEnabledChannels();
                this.writer.WriteStartElement("Channels");
                for (int i = 0; i < channelsList.Count; i++)
                {
                    // comma as split character
                    if (i > 0)
                    {
                        // WriteRaw emits the values without escaping, giving text such as 0,2,3
                        // inside the Channels element.
                        this.writer.WriteRaw(",");
                    }

                    this.writer.WriteRaw(channelsList[i].ToString());
                }

                this.writer.WriteEndElement();
            }
        }

        private void WritePhysicalDimensions(FileSpecificMDWriterInfo info)
        {
            // Each coordinate is written as its UnitItem string only when the metadata can supply
            // one, so images without an accessor get neither Z nor T.
            UnitItem physZ = info.Metadata.GetPhysicalCoordinate(ImageDimension.Z);
            if (physZ != null)
            {
                this.writer.WriteElementString("Z", physZ.ToString());
            }

            UnitItem physTime = info.Metadata.GetPhysicalCoordinate(ImageDimension.T);
            if (physTime != null)
            {
                this.writer.WriteElementString("T", physTime.ToString());
            }
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Close();
            }

            this.disposed = true;
        }

        /// <summary>
        /// Convenience method make a absolute file name relative to the root folder.
        /// </summary>
        /// <param name="absoluteFilename">The absolute filename.</param>
        /// <returns>The relative filename.</returns>
        private string CanonicalizeFilepath(string absoluteFilename)
        {
            if (string.IsNullOrEmpty(this.rootFolder))
            {
                return absoluteFilename;
            }

            return FileSpecificMDWriter.CanonicalizeFilepath(absoluteFilename, this.rootFolder);
        }
    }
}
