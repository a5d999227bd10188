using System;
using System.IO;
using System.Linq;
using CyriTix.Codecs;
using Zenlelio.Micro;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;

namespace CyriTix
{
    /// <summary>
    /// The image document: sub blocks of pixels, the image metadata and the attachments of an image,
    /// opened from and saved to a file through the image codec of its file type (CZI through
    /// <see cref="ZisRawImageCodec"/>).
    /// </summary>
    [Document(SavePathOptionKey = "ImagePath")]
    public partial class ImageDocument : DocumentBase, IImageContainer
    {
        #region Fields

        private readonly ImageSubBlockCollection subBlocks = new ImageSubBlockCollection();

        private ImageMetadataStore metadata;

        private BinaryDataCollection attachments;

        private SubsetBounds bounds = new SubsetBounds();

        private PixelType pixelType;

        /// <summary>
        /// The codec the document was opened with. It loads the sub block pixels on demand and is
        /// closed with the document.
        /// </summary>
        private ImageCodec codec;

        private bool suppressUpdateForTiles;

        private IAnalysisSetting imageAnalysisSetting;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new, empty instance of the <see cref="ImageDocument"/> class.
        /// </summary>
        public ImageDocument()
            : base("Image")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageDocument"/> class with one sub block of
        /// the given pixel type and bounds.
        /// </summary>
        public ImageDocument(PixelType pixelType, SubsetBounds bounds)
            : this()
        {
            this.Initialize(pixelType, bounds);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageDocument"/> class with one sub block of
        /// the given pixel type and size.
        /// </summary>
        public ImageDocument(PixelType pixelType, int sizeX, int sizeY)
            : this(pixelType, new SubsetBounds(sizeX, sizeY))
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the sub blocks holding the pixels.
        /// </summary>
        public ImageSubBlockCollection SubBlocks
        {
            get { return this.subBlocks; }
        }

        /// <summary>
        /// Gets the image metadata.
        /// </summary>
        public ImageMetadataStore Metadata
        {
            get
            {
                if (this.metadata == null)
                {
                    this.metadata = new ImageMetadataStore();
                }

                return this.metadata;
            }
        }

        /// <summary>
        /// Gets the attachments (thumbnail, label, preview …).
        /// </summary>
        public BinaryDataCollection Attachments
        {
            get
            {
                if (this.attachments == null)
                {
                    this.attachments = new BinaryDataCollection();
                }

                return this.attachments;
            }
        }

        /// <summary>
        /// Gets the bounds of all sub blocks, as computed by <see cref="RecalculateBounds"/>.
        /// </summary>
        public SubsetBounds Bounds
        {
            get { return this.bounds; }
        }

        /// <summary>
        /// Gets the pixel type of the sub blocks.
        /// </summary>
        public PixelType PixelType
        {
            get { return this.pixelType; }
        }

        /// <summary>
        /// Gets or sets the document sub type ("PSF", "SIM" …), kept in the document information of
        /// the metadata.
        /// </summary>
        public string DocumentSubType
        {
            get { return this.Metadata.Information.Document.SubType; }
            set { this.Metadata.Information.Document.SubType = value; }
        }

        /// <summary>
        /// Gets or sets whether views skip their updates while tiles are added to the document.
        /// </summary>
        public bool SuppressUpdateForTiles
        {
            get
            {
                return this.suppressUpdateForTiles;
            }

            set
            {
                if (this.suppressUpdateForTiles != value)
                {
                    this.suppressUpdateForTiles = value;
                    this.OnPropertyChanged("SuppressUpdateForTiles");
                }
            }
        }

        /// <summary>
        /// Gets or sets the image analysis setting that the regions of this image were measured
        /// with.
        /// </summary>
        public IAnalysisSetting ImageAnalysisSetting
        {
            get
            {
                return this.imageAnalysisSetting;
            }

            set
            {
                if (this.imageAnalysisSetting != value)
                {
                    this.imageAnalysisSetting = value;
                    this.OnPropertyChanged("ImageAnalysisSetting");
                }
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets the rating of the image (0 to 5), kept in the document metadata.
        /// </summary>
        public int Rating
        {
            get { return this.Metadata.Information.Document.Rating; }
            set { this.Metadata.Information.Document.Rating = value; }
        }

        #region Public Methods

        /// <summary>
        /// Replaces the sub blocks with one sub block of the given pixel type and size.
        /// </summary>
        public void Initialize(PixelType pixelType, int sizeX, int sizeY)
        {
            this.Initialize(pixelType, new SubsetBounds(sizeX, sizeY));
        }

        /// <summary>
        /// Replaces the sub blocks with one sub block of the given pixel type and bounds.
        /// </summary>
        public void Initialize(PixelType pixelType, SubsetBounds bounds)
        {
            this.DisposeSubBlocks();
            var subBlock = new ImageSubBlock();
            subBlock.Initialize(pixelType, bounds);
            this.subBlocks.Add(subBlock);
            this.RecalculateBounds();
        }

        /// <summary>
        /// Makes this document like another: its sub blocks (with their pixels when
        /// <see cref="ImageInitializeModes.Pixels"/> is given, else allocated empty), its metadata
        /// and its attachments, as the modes say. Without <see cref="ImageInitializeModes.AllResolutions"/>
        /// only the full resolution sub blocks are taken; with <see cref="ImageInitializeModes.KeepExistingData"/>
        /// the sub blocks already held are kept.
        /// </summary>
        public void InitializeFrom(ImageDocument source, ImageInitializeModes modes)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if ((modes & ImageInitializeModes.SubBlocks) != 0)
            {
                if ((modes & ImageInitializeModes.KeepExistingData) == 0)
                {
                    this.DisposeSubBlocks();
                }

                var subBlockModes = ImageSubBlockInitializeModes.Bounds | ImageSubBlockInitializeModes.Metadata;
                if ((modes & ImageInitializeModes.Pixels) != 0)
                {
                    subBlockModes |= ImageSubBlockInitializeModes.Pixels;
                }

                foreach (ImageSubBlock sourceBlock in source.SubBlocks)
                {
                    bool fullResolution = sourceBlock.PixelBounds.SizeX == sourceBlock.Bounds.SizeX && sourceBlock.PixelBounds.SizeY == sourceBlock.Bounds.SizeY;
                    if (!fullResolution && (modes & ImageInitializeModes.AllResolutions) == 0)
                    {
                        continue;
                    }

                    var block = new ImageSubBlock();
                    block.InitializeFrom(sourceBlock, subBlockModes);
                    this.subBlocks.Add(block);
                }
            }

            if ((modes & ImageInitializeModes.Metadata) != 0)
            {
                this.SetMetadata(source.Metadata.Clone());
            }

            if ((modes & ImageInitializeModes.Attachments) != 0)
            {
                foreach (BinaryData attachment in source.Attachments)
                {
                    this.Attachments.Add(attachment.Clone());
                }
            }

            this.RecalculateBounds();
        }

        /// <summary>
        /// Registers the file type of image documents: CZI files, read and written by
        /// <see cref="ZisRawImageCodec"/>.
        /// </summary>
        public static void AddFileTypeInfos()
        {
            FileTypeInfoPool.AddInfo(new FileTypeInfo(ZisRawImageCodec.Extension.TrimStart('.'), "CZI Image Files", typeof(ImageDocument), "Image files", FileTypeUsage.LoadAndSave, typeof(ZisRawImageCodec)));
        }

        /// <summary>
        /// Creates an accessor to the pixels of the whole image.
        /// </summary>
        public ImageAccessor CreateAccessor()
        {
            return this.CreateAccessor(null);
        }

        /// <summary>
        /// Creates an accessor to the pixels within the given bounds; null bounds mean the whole
        /// image.
        /// </summary>
        public ImageAccessor CreateAccessor(SubsetBounds bounds)
        {
            return new ImageAccessor(this, bounds ?? this.bounds, BoundsOrigin.Absolute);
        }

        /// <summary>
        /// Creates an accessor to the pixels within the given bounds, read from the given origin; null bounds mean the
        /// whole image.
        /// </summary>
        public ImageAccessor CreateAccessor(SubsetBounds bounds, BoundsOrigin origin)
        {
            return new ImageAccessor(this, bounds ?? this.bounds, origin);
        }

        /// <summary>
        /// Computes the bounds and the pixel type from the sub blocks, and the size of the document
        /// from the size of their data.
        /// </summary>
        public void RecalculateBounds()
        {
            this.subBlocks.InvalidateCaches();
            if (this.subBlocks.Count == 0)
            {
                this.bounds = new SubsetBounds();
                this.SetSize(0);
                return;
            }

            this.bounds = this.subBlocks.GetBounds();
            this.pixelType = this.subBlocks.PixelType;
            this.SetSize(this.subBlocks.Sum(subBlock => subBlock.GetStoredSizeInBytes()));
            this.OnPropertyChanged("Bounds");
            this.OnPropertyChanged("PixelType");
            this.OnImageStructureChanged();
        }

        /// <summary>
        /// Sets the bounds of the document to the given bounds; the sub blocks stay as they are.
        /// </summary>
        public void ChangeBounds(SubsetBounds bounds)
        {
            this.bounds = bounds.Clone();
            this.OnPropertyChanged("Bounds");
            this.OnImageStructureChanged();
        }

        /// <summary>
        /// Gets the sub blocks holding the pixels.
        /// </summary>
        public ImageSubBlockCollection GetSubblockCollection()
        {
            return this.subBlocks;
        }

        /// <summary>
        /// Gets whether the image has a white background, as color (brightfield) images have;
        /// gray (fluorescence) images have a black one.
        /// </summary>
        public bool HasWhiteBackground()
        {
            return this.pixelType.GetIsColor();
        }

        /// <summary>
        /// Replaces the metadata.
        /// </summary>
        public void SetMetadata(ImageMetadataStore metadata)
        {
            this.metadata = metadata;
            this.OnPropertyChanged("Metadata");
        }

        /// <summary>
        /// Raises DataChanged with the given hint.
        /// </summary>
        public void RaiseDataChanged(DataChangedEventArgs e)
        {
            base.RaiseDataChanged(e);
        }

        /// <summary>
        /// Creates an independent copy: copies of the sub blocks with their pixels, of the metadata
        /// and of the attachments.
        /// </summary>
        public ImageDocument Clone()
        {
            var clone = new ImageDocument();
            foreach (ImageSubBlock subBlock in this.subBlocks)
            {
                clone.SubBlocks.Add(subBlock.Clone());
            }

            clone.SetMetadata(this.Metadata.Clone());
            foreach (BinaryData attachment in this.Attachments)
            {
                clone.Attachments.Add(attachment.Clone());
            }

            clone.RecalculateBounds();
            return clone;
        }

        /// <summary>
        /// Opens an image file with the given options; a codec given in the options is used instead
        /// of the one of the file type.
        /// </summary>
        public void Open(string fileName, ImageOpeningOptions options)
        {
            var storage = this.ResolveUri(fileName);
            this.InternalStartOpen(storage, options.IsReadOnly, options.IsReopenMode);
            try
            {
                this.OpenWithCodec(storage.UriString, options);
                this.InternalEndOpen(storage);
            }
            catch (Exception)
            {
                this.SetIsLoading(false);
                this.SetIsNotLoaded(false);
                this.FreezeEvents(false);
                this.IsModifiedHandlingEnabled = true;
                throw;
            }
        }

        /// <summary>
        /// Saves the image to a file with the given options, through the codec of the file type
        /// or the one given in the options.
        /// </summary>
        public void Save(string fileName, ImageSavingOptions options)
        {
            fileName = fileName ?? this.FileInfo?.FullName;
            ImageCodec saveCodec = options.Codec ?? CreateCodec(fileName);
            saveCodec.AttachTo(this);
            saveCodec.Save(fileName, options);
            if (saveCodec != options.Codec && saveCodec != this.codec)
            {
                saveCodec.Dispose();
            }

            if (options.RememberFileName)
            {
                this.FileInfo = new FileInfo(fileName);
            }

            this.IsModified = false;
        }

        #endregion

        #region Protected Overrides

        /// <summary>
        /// Opens the file through the codec of its file type. With
        /// loadOnDemand the pixels stay in the file until a sub block is accessed.
        /// </summary>
        protected override void OpenCore(string fileName, bool readOnly, bool loadOnDemand)
        {
            this.OpenWithCodec(fileName, new ImageOpeningOptions { IsReadOnly = readOnly, IsLoadOnDemand = loadOnDemand });
        }

        /// <summary>
        /// Saves to the file through the codec of its file type.
        /// </summary>
        protected override void SaveCore(string fileName, bool saveCopy)
        {
            this.Save(fileName, new ImageSavingOptions { RememberFileName = false });
        }

        protected override bool CanOpenCore(string fileName)
        {
            return string.Equals(Path.GetExtension(fileName), ZisRawImageCodec.Extension, StringComparison.OrdinalIgnoreCase)
                || FileTypeInfoPool.GetInfo(Path.GetFileName(fileName))?.CodecType != null;
        }

        protected override EventArgs GetDefaultDataChangedEventArgs()
        {
            return new DataChangedEventArgs((int)DataChangeHints.All);
        }

        protected override InformationDocumentMetadata GetDocumentMetadataCore()
        {
            return this.Metadata.Information.Document;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.CloseCodec();
                this.DisposeSubBlocks();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The codec of the file type: CZI files are read by <see cref="ZisRawImageCodec"/>, the
        /// other types by the codec registered for their extension.
        /// </summary>
        private static ImageCodec CreateCodec(string fileName)
        {
            if (string.Equals(Path.GetExtension(fileName), ZisRawImageCodec.Extension, StringComparison.OrdinalIgnoreCase))
            {
                return new ZisRawImageCodec();
            }

            var fileTypeInfo = FileTypeInfoPool.GetInfo(fileName);
            if (fileTypeInfo == null || fileTypeInfo.CodecType == null)
            {
                ThrowInvalidFileNameException(fileName);
            }

            return (ImageCodec)Activator.CreateInstance(fileTypeInfo.CodecType, true);
        }

        private void OpenWithCodec(string fileName, ImageOpeningOptions options)
        {
            this.CloseCodec();
            this.DisposeSubBlocks();
            this.Attachments.Clear();
            this.metadata = null;

            ImageCodec newCodec = options.Codec ?? CreateCodec(fileName);
            newCodec.AttachTo(this);
            newCodec.Open(fileName, options);
            this.codec = newCodec;
            this.RecalculateBounds();
        }

        private void CloseCodec()
        {
            if (this.codec != null)
            {
                this.codec.Close();
                this.codec = null;
            }
        }

        private void DisposeSubBlocks()
        {
            foreach (ImageSubBlock subBlock in this.subBlocks)
            {
                subBlock.Dispose();
            }

            this.subBlocks.Clear();
        }

        #endregion
    }
}
