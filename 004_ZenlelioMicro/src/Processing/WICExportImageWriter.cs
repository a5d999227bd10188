namespace Zenlelio.Micro.Processing
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Class to support all native .NET image codecs.
    /// </summary>
    /// <typeparam name="T">The type of the <see cref="BitmapEncoder"/>.</typeparam>
    internal class WICExportImageWriter<T> : IExportImageWriter, IDisposable
        where T : BitmapEncoder, new()
    {
        #region Private constants

        /// <summary>
        ///   Identifier "Container Format Png" is the GUID {1b7cfaf4-713f-473c-bbcd-6137425faeaf}
        /// </summary>
        private static readonly Guid GUIDContainerFormatPng = new Guid(
            0x1b7cfaf4,
            0x713f,
            0x473c,
            0xbb,
            0xcd,
            0x61,
            0x37,
            0x42,
            0x5f,
            0xae,
            0xaf);

        /// <summary>
        ///   Identifier "Container Format Jpeg" is the GUID {19e4a5aa-5662-4fc5-a0c0-1758028e1057}
        /// </summary>
        private static readonly Guid GUIDContainerFormatJPEG = new Guid(
            0x19e4a5aa,
            0x5662,
            0x4fc5,
            0xa0,
            0xc0,
            0x17,
            0x58,
            0x02,
            0x8e,
            0x10,
            0x57);

        /// <summary>
        ///   Identifier "Container Format Tiff" is the GUID {163bcc30-e2e9-4f0b-961d-a3e9fdb788a3}
        /// </summary>
        private static readonly Guid GUIDContainerFormatTIFF = new Guid(
            0x163bcc30,
            0xe2e9,
            0x4f0b,
            0x96,
            0x1d,
            0xa3,
            0xe9,
            0xfd,
            0xb7,
            0x88,
            0xa3);

        /// <summary>
        ///   Identifier "Container Format WMPhoto" is the GUID {57a37caa-367a-4540-916b-f183c5093a4b}
        /// </summary>
        private static readonly Guid GUIDContainerFormatWMPhoto = new Guid(
            0x57a37caa,
            0x367a,
            0x4540,
            0x91,
            0x6b,
            0xf1,
            0x83,
            0xc5,
            0x09,
            0x3a,
            0x4b);

        #endregion

        #region Static members

        /// <summary>
        /// If true, then don't add *any* metadata to the written image.
        /// </summary>
        private static bool dontUseMetadata;

        /// <summary>
        ///   Initializes static members of the <see cref = "WICExportImageWriter{T}" /> class. 
        ///   Determine if we're running on XP and set <see cref = "dontUseMetadata" /> accordingly.
        /// </summary>
        static WICExportImageWriter()
        {
            bool runningOnXp = Environment.OSVersion.Platform == PlatformID.Win32NT && 
#pragma warning disable CAS1001 // Any assembly or class missing a demand attribute must include the SecurityCriticalAttribute.
                              Environment.OSVersion.Version.Major <= 5;
#pragma warning restore CAS1001 // Any assembly or class missing a demand attribute must include the SecurityCriticalAttribute.

            dontUseMetadata = runningOnXp;
        }

        #endregion

        #region Members
        /// <summary>
        /// Capabilities object.
        /// </summary>
        private ImageWriterCapabilities capabilities;

        /// <summary>
        /// The initialization options.
        /// </summary>
        private IExportWriterInitOptions initOptions;

        /// <summary>
        /// Codec Info of WIC Codec being used.
        /// </summary>
        private BitmapCodecInfo codecInfo;

        #endregion

        #region Protected properties

        /// <summary>
        /// Gets or sets the codec information.
        /// </summary>
        /// <value>
        /// Codec info object for the codec being used.
        /// </value>
        protected BitmapCodecInfo CodecInfo
        {
            get { return this.codecInfo; }
            set { this.codecInfo = value; }
        }

        /// <summary>
        /// Gets the initialization options.
        /// </summary>
        /// <value>
        /// The initialization options.
        /// </value>
        protected IExportWriterInitOptions InitOptions
        {
            get { return this.initOptions; }
        }
        #endregion

        #region Protected methods

        /// <summary>
        /// Initializes the core.
        /// </summary>
        /// <param name="initOptions">The initialization options.</param>
        /// <param name="aspects">The aspects.</param>
        protected virtual void InitializeCore(IExportWriterInitOptions initOptions, IDictionary<string, object> aspects)
        {
            this.initOptions = initOptions;

            T codec = new T();
            this.codecInfo = codec.CodecInfo;
            this.InitializeCapabilities();
        }

        /// <summary>
        /// Finishes the core.
        /// </summary>
        protected virtual void FinishCore()
        {
            // Cleanup MDWriter, if it exists
            if (this.initOptions != null && this.initOptions.MDWriter != null)
            {
                this.initOptions.MDWriter.Dispose();
                this.initOptions = null;
            }
        }

        /// <summary>
        /// Initializes the capabilities.
        /// </summary>
        protected virtual void InitializeCapabilities()
        {
            this.capabilities = new ImageWriterCapabilities();
            List<PixelFormat> formatList = new List<PixelFormat>(1);

            formatList.Add(PixelFormats.Bgr24);

            this.capabilities.Pixelfmts = new ReadOnlyCollection<PixelFormat>(formatList);
        }

        /// <summary>
        /// Gets the export image writer options.
        /// </summary>
        /// <returns>
        /// Image writer options.
        /// </returns>
        protected virtual ExportImageWriterOptions GetOptionsCore()
        {
            return null;
        }

        /// <summary>
        /// Adds the image core.
        /// </summary>
        /// <param name="addInfo">The add information.</param>
        /// <exception cref="ExportImageWriterException">Error writing file, either because file already exists, IO problem with file, or file won't be BitmapFrame compatible.</exception>
        protected virtual void AddImageCore(ExportWriterAddImageInfo addInfo)
        {
            // Gather the name of the file to write
            string outFile = this.initOptions.PicNaming.GenerateFilename(addInfo.NamingInfo, this.GetFileExtension());

            T bitmapEnc = new T();

            ConfigEncoder(bitmapEnc);

            // Metadata creation
            // On XP bitmap writing will fail with an exception if we set/write to the metadata (even if its empty) so don't include it
            BitmapMetadata bmpMetadata;
            if (!dontUseMetadata)
            {
                bmpMetadata = this.CreateMetadata(bitmapEnc, addInfo);
            }
            else
            {
                bmpMetadata = null;
            }

            BitmapFrame bFrm = BitmapFrame.Create(
                               addInfo.Bitmap,
                               null,
                               bmpMetadata,
                               null);
            bitmapEnc.Frames.Add(bFrm);

            FileMode fileFlags = addInfo.Overwrite ? FileMode.Create : FileMode.CreateNew;

            try
            {
                using (FileStream strm = new FileStream(outFile, fileFlags))
                {
                    bitmapEnc.Save(strm);
                }
            }
            catch (IOException e)
            {
                if (File.Exists(outFile) && !addInfo.Overwrite)
                {
                    Exception ex = new ExportImageWriterException(
                        "Error with writing - file exists",
                        ExportImageWriterException.Category.None,
                        true,
                        e);

                    ex.Data.Add("Filename", outFile);
                    ex.Data.Add("DuringFileCreation", true);
                    throw ex;
                }
                else
                {
                    Exception ex = new ExportImageWriterException(
                        "Error with writing",
                        ExportImageWriterException.Category.None,
                        false,
                        e);

                    ex.Data.Add("Filename", outFile);
                    ex.Data.Add("DuringFileCreation", true);
                    throw ex;
                }
            }
            catch (InvalidOperationException e)
            {
                Exception ex = new ExportImageWriterException(
                    "Error with writing",
                    ExportImageWriterException.Category.None,
                    false,
                    e);

                ex.Data.Add("Filename", outFile);
                ex.Data.Add("DuringFileCreation", true);
                throw ex;
            }

            this.OnImageWritten(addInfo, outFile);

            if (this.initOptions.MDWriter != null)
            {
                FileSpecificMDWriterInfo fileSpecificInfo = default(FileSpecificMDWriterInfo);
                fileSpecificInfo.ImageFilename = outFile;
                fileSpecificInfo.Metadata = addInfo.MetaData;
                this.initOptions.MDWriter.AddImageFile(fileSpecificInfo);
            }
        }

        /// <summary>
        /// Called when [image written].
        /// </summary>
        /// <param name="addInfo">The add information.</param>
        /// <param name="fileFullPath">The file full path.</param>
        protected virtual void OnImageWritten(ExportWriterAddImageInfo addInfo, string fileFullPath)
        {
        }
        
        /// <summary>
        /// Configures the encoder.
        /// </summary>
        /// <param name="enc">The enc.</param>
        protected virtual void ConfigEncoder(BitmapEncoder enc)
        {
        }

        /// <summary>
        /// Returns the container format to be used with creating bitmap metadata.
        /// </summary>
        /// <param name="codecInfo">The codec information.</param>
        /// <returns>
        /// "null" is returned if the container format is not supported by metadata creation. 
        /// </returns>
        protected string ContainerFormatStringFromCodecInfo(BitmapCodecInfo codecInfo)
        {
            if (codecInfo.ContainerFormat == GUIDContainerFormatPng)
            {
                return null;
            }
            else if (codecInfo.ContainerFormat == GUIDContainerFormatJPEG)
            {
                return "jpg";
            }
            else if (codecInfo.ContainerFormat == GUIDContainerFormatTIFF)
            {
                return "tiff";
            }
            else if (codecInfo.ContainerFormat == GUIDContainerFormatWMPhoto)
            {
                return "wmphoto";
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the file extension.
        /// </summary>
        /// <returns>File extension, without the leading period.</returns>
        protected string GetFileExtension()
        {
            string ret = this.codecInfo.FileExtensions;
            int commaIndex = ret.IndexOf(',');
            if (commaIndex > 0)
            {
                ret = ret.Substring(0, commaIndex);
            }
            
            if (string.Compare(ret, ".jpeg", StringComparison.OrdinalIgnoreCase) == 0)
            {
                ret = ".jpg";
            }
            else if (string.Compare(ret, ".tiff", StringComparison.OrdinalIgnoreCase) == 0)
            {
                ret = ".tif";
            }

            return ret;
        }

        /// <summary>
        /// Creates the metadata.
        /// </summary>
        /// <param name="bitmapEnc">The bitmap encoder.</param>
        /// <param name="addInfo">The actual metadata to add to the image metadata.</param>
        /// <returns>Bitmap Metadata</returns>
        private BitmapMetadata CreateMetadata(BitmapEncoder bitmapEnc, ExportWriterAddImageInfo addInfo)
        {
            string containerFormat = this.ContainerFormatStringFromCodecInfo(this.codecInfo);
            if (containerFormat == null)
            {
                return null;
            }

            ReadOnlyCollection<string> author;
            string comment;
            string dateTaken;
            int? rating;
            string subject;
            string title;
            ReadOnlyCollection<string> keywords;

            BitmapMetadata meta = new BitmapMetadata(containerFormat);

            // Various exceptions are swallowed here on purpose.
            try
            {
                meta.ApplicationName = addInfo.MetaData.GetApplicationName();
            }
            catch (NotSupportedException)
            {
                // do notthing
            }

            comment = addInfo.MetaData.GetComment();
            if (comment != null)
            {
                try
                {
                    meta.Comment = comment;
                }
                catch (NotSupportedException)
                {
                    // do nothing
                }
            }

            // Rating
            rating = addInfo.MetaData.GetRating();
            if (rating != null)
            {
                try
                {
                    meta.Rating = (int)rating;
                }
                catch (NotSupportedException)
                {
                    // do nothing
                }
            }

            // Authors
            author = addInfo.MetaData.GetAuthor();
            if (author != null)
            {
                try
                {
                    meta.Author = author;
                }
                catch (NotSupportedException)
                {
                    // do nothing
                }
            }

            // Title
            title = addInfo.MetaData.GetTitle();
            if (title != null)
            {
                try
                {
                    meta.Title = title;
                }
                catch (NotSupportedException)
                {
                    // do nothing
                }
            }

            // Keywords
            keywords = addInfo.MetaData.GetKeywords();
            if (keywords != null)
            {
                try
                {
                    meta.Keywords = keywords;
                }
                catch (NotSupportedException)
                {
                    // do nothing
                }
            }

            // Subject
            subject = addInfo.MetaData.GetSubject();
            if (subject != null)
            {
                try
                {
                    meta.Subject = subject;
                }
                catch (NotSupportedException)
                {
                    // do nothing
                }
            }

            // Date Taken
            dateTaken = addInfo.MetaData.GetDateTaken_ISO8601();
            if (dateTaken != null)
            {
                try
                {
                    meta.DateTaken = dateTaken;
                }
                catch (NotSupportedException)
                {
                    // do nothing
                }
                catch (FormatException)
                {
                    // do nothing
                }
                catch (ArgumentException)
                {
                    // do nothing
                }
            }

            return meta;
        }
        #endregion

        #region IExportImageWriter'Methods
        /// <summary>        
        /// Gets or sets the capabilities of this image writer.        
        /// </summary>        
        /// <value>The capabilities of the image writer, chief among which is the writable pixel formats.</value>        
        public ImageWriterCapabilities Capabilities
        {
            get
            {
                return this.capabilities;
            }

            protected set
            {
                this.capabilities = value;
            }
        }

        /// <summary>
        /// Gets the image writer options.
        /// </summary>
        /// <returns>
        /// Export image writer options.
        /// </returns>
        public ExportImageWriterOptions GetOptions()
        {
            return this.GetOptionsCore();
        }

        /// <summary>        
        /// Writes initialization data to the image writer.        
        /// </summary>        
        /// <param name="initOptions">Miscellaneous initialization data.</param>      
        /// <param name="aspects">Basic way to pass extra data to the initialization method.</param> 
        public void Initialize(IExportWriterInitOptions initOptions, IDictionary<string, object> aspects)
        {
            this.InitializeCore(initOptions, aspects);
        }

        /// <summary>        
        /// Adds an image to the currently open file.        
        /// </summary>        
        /// <param name="addInfo">Information about the image being added.</param>
        public void AddImage(ExportWriterAddImageInfo addInfo)
        {
            this.AddImageCore(addInfo);
        }

        /// <summary>        
        /// Concludes file writing.        
        /// </summary>
        public void Finish()
        {
            this.FinishCore();
        }
        #endregion
        
        #region IDisposable members

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cleanup MDWriter, if it exists
                if (this.initOptions != null && this.initOptions.MDWriter != null)
                {
                    this.initOptions.MDWriter.Dispose();
                    this.initOptions = null;
                }
            }
        }
        #endregion
    }
}
