/*
 * Writes one image per call into its own TIFF or BigTIFF file through a LibTIFF object obtained
 * from the application's class factory service. AddImageEx builds the file name and opens the
 * file, asking the user first if the file already exists. AddSingleImage then sets the common and
 * compression tags and pulls pixel data from the caller's GetTileFunc, either as tiles or as
 * full-width strips, reporting progress and polling for cancel between pieces. AddTile and
 * AddStrip copy each piece into a packed buffer, reorder channels for colour types and pass it to
 * LibTIFF. Initialize must run first, and the pending overwrite question is held in static state
 * shared by all instances.
 */
namespace Zenlelio.Micro.Processing
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Text;
    using System.Threading;
    using System.Windows.Controls;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using CyriTix;
    using Zenlelio.Micro.Interfaces;
    using Zenlelio.Micro.Diagnostics;



    #region locally used implementation classes
    // Some convenient classes to reduce parameter and pointer lists

    internal class ExportWriterAddImageInfoBase
    {
        /// <summary>
        /// Naming descriptor
        /// </summary>
        public ExportNamingPictureInfo NamingInfo;

        /// <summary>
        /// Default constructor
        /// </summary>
        public ExportWriterAddImageInfoBase()
        {
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        public ExportWriterAddImageInfoBase(ExportWriterAddImageInfoBase other)
        {
            // Assigns each value as-is, with no deep copy of NamingInfo or MetaData; Zoom is not
            // among the copied values and keeps its default of 0 in the new object.
            this.NamingInfo = other.NamingInfo;
            this.Overwrite = other.Overwrite;
            this.WidthBitmap = other.WidthBitmap;
            this.HeightBitmap = other.HeightBitmap;
            this.StreamTime = other.StreamTime;
            this.MetaData = other.MetaData;
            this.CheckForCancel = other.CheckForCancel;
        }

        /// <summary>
        /// Overwrite flag
        /// </summary>
        public bool Overwrite
        {
            get;
            set;
        }

        /// <summary>
        /// Width of the image
        /// </summary>
        public int WidthBitmap
        {
            get;
            set;
        }

        /// <summary>
        /// Height of the image
        /// </summary>
        public int HeightBitmap
        {
            get;
            set;
        }

        /// <summary>
        /// Zoom attribute taken from the custom exports settings
        /// </summary>
        public double Zoom
        {
            get;
            set;
        }

        /// <summary>
        /// Clock time of the image
        /// </summary>
        public UInt64 StreamTime
        {
            get;
            set;
        }

        /// <summary>
        /// Metadata
        /// </summary>
        public FileSpecificMetadata MetaData
        {
            get;
            set;
        }

        /// <summary>
        /// Callback that gets called to check if the user pressed cancel
        /// </summary>
        public Func<bool> CheckForCancel { get; set; }
    }

    /// <summary>
    /// Carries a whole image as one BitmapSource; the TIFF writer in this document rejects this
    /// form in AddImage and accepts only ExportWriterAddImageInfoEx.
    /// </summary>
    internal class ExportWriterAddImageInfo : ExportWriterAddImageInfoBase
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public ExportWriterAddImageInfo()
        {
        }

        public ExportWriterAddImageInfo(ExportWriterAddImageInfoBase other) : base(other)
        { 
        }

        public BitmapSource Bitmap // Store image as BitmapSource to exactly use the buffer handed over from the streamer without any copy mechanisms
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Carries the image as a pull source rather than a bitmap: the writer asks GetTileFunc for
    /// each rectangle it needs, reports through SetProgress and polls the inherited CheckForCancel.
    /// All three are called without null checks, so they must be set before AddImageEx.
    /// </summary>
    internal class ExportWriterAddImageInfoEx : ExportWriterAddImageInfoBase
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public ExportWriterAddImageInfoEx()
        {
        }

        /// <summary>
        /// TargetPixelType, GetTileFunc and SetProgress are not taken from other and must be set
        /// afterwards.
        /// </summary>
        public ExportWriterAddImageInfoEx(ExportWriterAddImageInfoBase other) : base(other)
        {
        } 

        /// <summary>
        /// Sets the bytes per pixel used for the tiling decision and the tile-size calculation, and
        /// decides whether lossy compression applies; the pixel tags written for each piece come
        /// from the format of the bitmap returned for it.
        /// </summary>
        public PixelType TargetPixelType { get; internal set; }

        // Get tiles for the current slice of the image
        public Func<Int32Rect, BitmapSource> GetTileFunc { get; set; }

        // Call report progress with current step and total steps
        public Action<double, double, string> SetProgress;
    }

    #endregion

    /// <summary>
    /// ImageWriter referencing the embedded Libtiff as an untyped dll
    ///
    /// </summary>
    internal class ExportImageWriterBigTiff : IExportImageWriterEx
    {
        /// <summary>
        /// Target size in bytes of one tile, 4 MiB; it also sets the tiling threshold, since with
        /// UseTiling on, images above five times this value (20 MiB) are tiled.
        /// </summary>
        private const double PreferedTileSize = 4 * 1024 * 1024;

        // answers of the overwrite question (index of the pressed button, -1 if none was pressed)
        private const int ChoiceNone = -1;
        private const int ChoiceYes = 0;
        private const int ChoiceCancel = 1;
        private const int ChoiceAbort = 2;

        /// <summary>
        /// Resolved once when the type is first used, so the labels stay fixed for the lifetime of
        /// the process.
        /// </summary>
        private static readonly String yesButton = Localizer.Instance.GetString("WindowButtonsControl_Yes", "Yes");
        private static readonly String cancelButton = Localizer.Instance.GetString("WindowButtonsControl_Cancel", "Cancel");
        /// <summary>
        /// Static, so all writer instances share it; OnAnswered sets it, the export thread waiting
        /// in AskUserForOverwrite wakes, and the AutoResetEvent resets itself after releasing that
        /// one waiter.
        /// </summary>
        private static readonly EventWaitHandle userQuestionWaitHandle = new AutoResetEvent(false);
        /// <summary>
        /// Written by OnAnswered on the answering thread and read by the export thread after the
        /// wait; volatile makes the new value visible across the threads.
        /// </summary>
        private static volatile int userChoice;
        private ImageWriterCapabilities capabilities;
        private IExportWriterInitOptions initOptions;
        /// <summary>
        /// Also supplies the error text in HandleLibTiffWriteError; it is replaced on every
        /// CreateLibTiff call.
        /// </summary>
        private IOpenLibTiff openLibTiff; // kept for proper release only
        private ILibTiffWrite libTiff;
        /// <summary>
        /// Set once the user has answered Yes or Cancel; from then on this instance skips the
        /// question and reuses userChoice for every later existing file.
        /// </summary>
        private bool madeUserChoice;

        /// <summary>
        /// Advertises the four pixel formats this writer accepts; SuggestedFileExtension stays
        /// unset.
        /// </summary>
        public ExportImageWriterBigTiff()
        {
            this.capabilities = new ImageWriterCapabilities();
            List<PixelFormat> pxf = new List<PixelFormat>()
            {
                PixelFormats.Bgr24,
                PixelFormats.Gray8,
                PixelFormats.Gray16,
                PixelFormats.Rgb48
            };
            this.capabilities.Pixelfmts = new ReadOnlyCollection<PixelFormat>(pxf);
        }

        /// <summary>
        /// Requires the options passed to Initialize to be ExportImageWriterOptionsBigTiff; for any
        /// other type the cast yields null.
        /// </summary>
        private ExportImageWriterOptionsBigTiff Options
        {
            get
            {
                return this.initOptions.Options as ExportImageWriterOptionsBigTiff;
            }
        }

        protected ILibTiffWrite LibTiff
        {
            get
            {
                return libTiff;
            }
            set
            {
                libTiff = value;
            }
        }

        #region IExportImageWriter members
        // =================================================================
        //  IExportImageWriter members
        // =================================================================
        #region IExportImageWriter properties
        public ImageWriterCapabilities Capabilities
        {
            get
            {
                return capabilities;
            }
        }
        #endregion

        #region IExportImageWriter methods

        /// <summary>
        /// Entry point fo OMETIFF export
        /// </summary>
        /// <param name="addInfoEx">Needed information to export</param>
        public void AddImageEx(ExportWriterAddImageInfoEx addInfoEx)
        {
            // With MergeScenes on, the naming info is rebuilt without the S entry, so the
            // generated file name no longer depends on the scene; the replacement is stored on the
            // caller's addInfoEx, not on a copy.
            if (this.Options.MergeScenes)
            {
                // Generate one file with all scenes in there to not distract ome-tiff from the S dimension
                // but all other dimension are useful
                ExportNamingDimensionInfo originalNames = addInfoEx.NamingInfo.NamingDimensionInfo;
                ExportNamingDimensionInfo newNames = new ExportNamingDimensionInfo();
                foreach (var kvp in originalNames.DimensionInfos)
                {
                    if (kvp.Key != ImageDimension.S)
                    {
                        newNames.DimensionInfos.Add(kvp.Key, kvp.Value);
                    }
                }

                addInfoEx.NamingInfo.NamingDimensionInfo = newNames;
            }

            // The .tif extension is used for both plain TIFF and BigTIFF output.
            string fileNameToWrite = initOptions.PicNaming.GenerateFilename(addInfoEx.NamingInfo, ".tif");
            // May block on the overwrite question, and throws OperationCanceledException when the
            // user declines, before anything is written.
            this.LibTiff = CreateLibTiff(fileNameToWrite);

            this.AddSingleImage(addInfoEx);

            // The metadata writer learns about the file after all pixel data and the directory are
            // written, but before the handle is closed.
            if (initOptions.MDWriter != null)
            {
                var fileInfo = new FileSpecificMDWriterInfo();
                fileInfo.ImageFilename = fileNameToWrite;
                fileInfo.Metadata = addInfoEx.MetaData;
                this.initOptions.MDWriter.AddImageFile(fileInfo);
            }

            // On success the handle is closed, disposed and cleared here; if an exception leaves
            // this method early, the handle stays set and Dispose closes it later.
            this.LibTiff.Close();
            this.LibTiff.Dispose();
            this.LibTiff = null;
        }

        /// <summary>
        /// Central file export member; overridable and virtual in order to customize the file exporter
        /// </summary>
        /// <returns>Instance of an options object that is adequate for the file exporter</returns>
        public virtual ExportImageWriterOptions GetOptions()
        {
            return new ExportImageWriterOptionsBigTiff();
        }
        #endregion
        #endregion

        #region overrides
        /// <summary>
        /// Virtual so a derived writer can change how the current directory is finished;
        /// AddSingleImage calls it once, after the last tile or strip.
        /// </summary>
        protected virtual void WriteTiffDirectory()
        {
            this.LibTiff.WriteDirectory();
        }
        #endregion

        #region IExportImageWriter members
        /// <summary>
        /// Initialization member
        /// </summary>
        /// <param name="initOptions">IExportWriterInitOptions structure -- options for initialization</param>
        /// <param name="aspects">IDictionary - predefined values</param>
        public void Initialize(IExportWriterInitOptions initOptions, IDictionary<string, object> aspects)
        {
            // Only stores the options; aspects are ignored. It must run before AddImageEx, which
            // reads initOptions for naming and Options for the format settings.
            this.initOptions = initOptions;
        }

        public void AddImage(ExportWriterAddImageInfo addInfo)
        {
            // Whole-bitmap input is not handled by this writer; callers go through AddImageEx.
            throw new NotSupportedException();
        }


        /// <summary>
        /// Finish up a complete file export
        /// </summary>
        public virtual void Finish()
        {
            // Performs the same cleanup as Dispose: closes any handle still open and disposes the
            // metadata writer from the init options.
            Dispose(true);
        }

        #endregion

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Non-null only when an AddImageEx call ended early, because the normal path has
                // already closed and cleared the handle.
                if (this.LibTiff != null)
                {
                    this.LibTiff.Close();
                    this.LibTiff = null;
                }

                if (this.initOptions != null && this.initOptions.MDWriter != null)
                {
                    this.initOptions.MDWriter.Dispose();
                }
            }
        }

        #region IDisposable Members
        /// <summary>
        /// IDisposable Function (cleanup resources)
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        #region auxiliatry functions

        /// <summary>
        /// LibTIFF write calls report failure with a negative return; the library's last message is
        /// preferred, and a fixed text is used when that message is empty or blank.
        /// </summary>
        private void HandleLibTiffWriteError(int r)
        {
            // handle writing error
            if (r < 0)
            {
                var message = this.openLibTiff.GetErrorMessage();
                string messageForShow = string.IsNullOrWhiteSpace(message) ? "Error writing OME-TIFF file." : message;
                throw new ExportImageWriterException(messageForShow, ExportImageWriterException.Category.FileIO, false);
            }
        }
        #endregion


        /// <summary>
        /// Returns true only for a Yes answer. The question is asked only until the first Yes or
        /// Cancel; after that, the stored answer is reused without blocking.
        /// </summary>
        public bool AskUserForOverwrite(string filenName)
        {
            string question = Localizer.Instance.GetStringFormat("DocumentContainerCollection_SaveChangesQuestion", "Do you want to save the changes you made to {0}?", new object[] { filenName });
            string title = Localizer.Instance.GetString("DocumentContainerCollection_QverwriteExisting", "Overwrite existing changesSave changes?");

            if (!this.madeUserChoice)
            {
                // must run with other thread as it must work concurrent with pipeline
                userQuestionWaitHandle.Reset();
                UserInformation userInformation = new UserInformation(title, question, OnAnswered, yesButton, cancelButton);
                LocalEventLog.Instance.Add(userInformation);

                // Waits at most 300000 ms, five minutes; a timeout returns false without setting
                // madeUserChoice, so the next existing file asks again.
                bool success = userQuestionWaitHandle.WaitOne(300000);
                if (!success)
                {
                    return false;
                }
            }

            switch (userChoice)
            {
                case ChoiceYes:
                    // overwrite, remember the choice
                    this.madeUserChoice = true;
                    return true;
                case ChoiceNone:
                case ChoiceCancel:
                    // cancel write, stop export
                    this.madeUserChoice = true;
                    return false;
                // Abort stops this write but is not remembered, so the next existing file asks
                // again.
                case ChoiceAbort:
                    return false;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Runs on whichever thread delivers the answer; the choice is stored before Set, so the
        /// woken thread reads the new value.
        /// </summary>
        private static void OnAnswered(UserInformationAnswer answer)
        {
            ExportImageWriterBigTiff.userChoice = answer.Choice;
            userQuestionWaitHandle.Set();
        }

        /// <summary>
        /// Virtual so derived writers can add tags. The compression set here is replaced by
        /// SetComprssionMethod right afterwards, and the description is a one-byte array holding
        /// zero.
        /// </summary>
        public virtual void PutCommonTIFFTags(ExportWriterAddImageInfoEx addInfoEx)
        {
            LibTiff.SetField(Tifftag.IMAGEWIDTH, addInfoEx.WidthBitmap);
            LibTiff.SetField(Tifftag.IMAGEHEIGHT, addInfoEx.HeightBitmap);
            LibTiff.SetField(Tifftag.XRESOLUTION, 1);
            LibTiff.SetField(Tifftag.YRESOLUTION, 1);
            LibTiff.SetField(Tifftag.RESOLUTIONUNIT, 1);
            LibTiff.SetField(Tifftag.COMPRESSION, 1);
            LibTiff.SetField(Tifftag.IMAGEDESCRIPTION, new byte[] { 0 });
        }

        /// <summary>
        /// The lossy branch, with quality 75, is taken only for Bgr24 targets; Lossy with any other
        /// pixel type, and Lossfree, both fall into the last branch. For example, Lossy with Gray16
        /// gets the same compression value as Lossfree.
        /// </summary>
        private void SetComprssionMethod(PixelType pixelType, ExportImageWriterOptionsBigTiff.CompressionKind compression)
        {
            if (compression == ExportImageWriterOptionsBigTiff.CompressionKind.Lossy && pixelType == PixelType.Bgr24)
            {
                LibTiff.SetField(Tifftag.COMPRESSION, 7);
                LibTiff.SetField(Tifftag.JPEGQUALITY, 75);

            }
            else if (compression == ExportImageWriterOptionsBigTiff.CompressionKind.None)
            {
                LibTiff.SetField(Tifftag.COMPRESSION, 1);
            }
            else
            {
                LibTiff.SetField(Tifftag.COMPRESSION, 5);
            }
        }

        /// <summary>
        /// Requires initialized options and an open LibTiff handle; writes one image directory into
        /// the open file.
        /// </summary>
        public void AddSingleImage(ExportWriterAddImageInfoEx addInfoEx)
        {
            // add an image to a BigTiff structure
            if (this.initOptions == null)
            {
                throw new InvalidOperationException("FileWriter is not initialized.");
            }

            PutCommonTIFFTags(addInfoEx);

            int imageWidth = addInfoEx.WidthBitmap;
            int imageHeight = addInfoEx.HeightBitmap;

            int bytesPerPixel = PixelHelper.GetBytesPerPixel(addInfoEx.TargetPixelType);
            SetComprssionMethod(addInfoEx.TargetPixelType, Options.TiffCompressionOption);

            // large images are always written in tiles to stay well below the 2 GiB limit
            const Int64 OneGiB = 1024L * 1024L * 1024L;
            long imageSize = (long)imageWidth * imageHeight * bytesPerPixel;
            // && binds tighter than ||, so this reads (UseTiling and size over 20 MiB) or size
            // over 1 GiB. A 10000 x 8000 Bgr24 image is 240000000 bytes and is tiled only with
            // UseTiling on; anything above 1 GiB is tiled either way.
            if (Options.UseTiling && imageSize > 5 * PreferedTileSize || imageSize > OneGiB)
            {
                int tileHeight, tileWidth; // as big as possible but not much bigger than the preferred tile size
                // CalcTileSize returns how many divisions to use along each axis; dividing the
                // image size by them and rounding up to a multiple of 16 gives the step in pixels.
                // For 10000 x 8000 Bgr24 both counts are 8, so the horizontal step rowsInTile is
                // Round16(1250) = 1264 and the vertical step colsInTile is Round16(1000) = 1008.
                CalcTileSize(addInfoEx, out tileHeight, out tileWidth);
                int rowsInTile = Round16(addInfoEx.WidthBitmap / tileWidth), colsInTile = Round16(addInfoEx.HeightBitmap / tileHeight);

               // For the example above: (8000 / 1008 + 1) * (10000 / 1264) = 8 * 7 = 56.
               int tilesInImage = (imageHeight / colsInTile + 1) * (imageWidth / rowsInTile); // OK that is just a guess, typically it was produced enough tiles
                int currentTile = 0; // count current

                // The outer loop moves down by colsInTile pixels and the inner loop moves across
                // by rowsInTile, so tile numbers run left to right, then top to bottom, starting
                // at 0.
                for (int col = 0; col < imageHeight; col += colsInTile)
                {
                    bool cancelFlag = false;
                    for (int row = 0; row < imageWidth; row += rowsInTile)
                    {
                        // Progress is reported before each tile is fetched and again after it is
                        // written, both times against the estimated total.
                        addInfoEx.SetProgress(currentTile, tilesInImage, null);

                        // At the right and bottom edges the requested rectangle may extend past
                        // the image; the tile size is taken from the bitmap GetTileFunc returns,
                        // so the callback decides what to return there.
                        var bitmap = addInfoEx.GetTileFunc(new Int32Rect(row, col, rowsInTile, colsInTile));
                        this.AddTile(bitmap, currentTile);
                        currentTile++;

                        // Cancel is polled after each tile is written, and the flag breaks out of
                        // both loops; the directory is still written below with the tiles finished
                        // so far.
                        cancelFlag = addInfoEx.CheckForCancel();
                        if (cancelFlag)
                            break;

                        addInfoEx.SetProgress(currentTile, tilesInImage, null);
                    };
                    if (cancelFlag) break;
                }
            }
            else
            {
                // At least 32 rows per strip, more if LibTIFF's default strip size for the tags
                // set so far is larger.
                int rowsPerStrip = Math.Max(32, LibTiff.DefaultStripSize(0)); // Dummy behaviour, LibTiff-Dll should give an estimated maximum strip size as required, but does not..
                LibTiff.SetField(Tifftag.ROWSPERSTRIP, rowsPerStrip);

                // For a 1000-row image with 32 rows per strip this gives 1000 / 32 + 1 = 32.
                int stripsInImage = (imageHeight / rowsPerStrip + 1); // OK that is just a guess, typically it was produced enough strips
                int currentStrip = 0; // count current
                for (int row = 0; row < imageHeight; row += rowsPerStrip)
                {
                    // Unlike the tile path, cancel is checked before each strip, so a cancel stops
                    // before the next request is made.
                    bool cancelFlag = addInfoEx.CheckForCancel();
                    if (cancelFlag)
                        break;

                    addInfoEx.SetProgress(currentStrip, stripsInImage, null);

                    // Always full width; the last request may reach past the bottom row, and the
                    // strip's real height comes from the returned bitmap.
                    BitmapSource bitmap = addInfoEx.GetTileFunc(new Int32Rect(0, row, imageWidth, rowsPerStrip));
                    this.AddStrip(bitmap, currentStrip, rowsPerStrip); // handover strip order and rowsPerStrip for right offset calculation


                    currentStrip++;
                }
            }

            this.WriteTiffDirectory();
        }

        /// <summary>
        /// Sets the low four bits of value - 1 and adds one: 1250 gives 1249 | 15 = 1263, then
        /// 1264; 32 gives 31 | 15 = 31, then 32, so multiples of 16 stay unchanged.
        /// </summary>
        private int Round16(int value)
        {
            // round up to the next multiple of 16
            return (((value - 1) | 15) + 1);
        }

        /// <summary>
        /// Raises the two divisors one step at a time until the image bytes divided by rows * cols
        /// fit in PreferedTileSize. A column is added while a piece is wider than 4:3 (width * 3 /
        /// cols above height * 4 / rows), otherwise a row, so pieces stay close to 4:3. For 10000 x
        /// 8000 Bgr24, 240000000 bytes need at least 58 pieces; the steps alternate up to 8 rows by
        /// 7 columns (56, still too big) and stop at 8 by 8.
        /// </summary>
        private void CalcTileSize(ExportWriterAddImageInfoEx addInfoEx, out int rows, out int cols)
        {
            int bytesPerPixel = PixelHelper.GetBytesPerPixel(addInfoEx.TargetPixelType);
            rows = cols = 1;
            while (((double)addInfoEx.WidthBitmap * addInfoEx.HeightBitmap) * bytesPerPixel / rows / cols > PreferedTileSize)
            {
                if ((double)addInfoEx.WidthBitmap * 3 / cols > (double)addInfoEx.HeightBitmap * 4 / rows)
                    ++cols;
                else
                    ++rows;
            }
        }

         /// <summary>
         /// Builds a .tif name from the base name of a newly created temporary file, without a
         /// directory part, and opens it through the same overwrite check.
         /// </summary>
         private ILibTiffWrite CreateLibTiff()
        {
            String tempFileName = Path.GetFileNameWithoutExtension(Path.GetTempFileName()) + ".tif";
            ILibTiffWrite result = CreateLibTiff(tempFileName);

            return result;
        }

        /// <summary>
        /// Returns null, without an exception, when the class factory service or its LibTIFF object
        /// is unavailable; an open failure throws.
        /// </summary>
        private ILibTiffWrite CreateLibTiff(String fileName)
        {
            // The question comes before the library is touched, so a declined overwrite leaves the
            // existing file as it was.
            bool fileExists = File.Exists(fileName);
            if (fileExists)
            {
                var userDecision = this.AskUserForOverwrite(fileName);
                if (!userDecision)
                {
                    throw new OperationCanceledException();
                }
            }

            IClassFactoryService factory = ApplicationServiceProvider.Instance.GetService(typeof(IClassFactoryService)) as IClassFactoryService;

            if (factory != null)
            {
                this.openLibTiff = factory.CreateLibTiff(); // get an object to use tiff functions

                if (this.openLibTiff != null)
                {
                    bool useBigTiff = this.Options.UseBigTiffFormat;
                    // "w8" asks LibTIFF for the BigTIFF variant, plain "w" for classic TIFF.
                    string openFlags = useBigTiff ? "w8" : "w";
                    ILibTiffWrite result = this.openLibTiff.TIFFOpen(fileName, openFlags, true); // open one tif handle for writing
                    if (result == null)
                    {
                        // Data carries the file name and a creation flag for the code that handles
                        // the exception.
                        throw new ExportImageWriterException("Cannot create TIFF-file.", ExportImageWriterException.Category.FileIO, true)
                        { Data = { { "Filename", fileName }, { "DuringFileCreation", true } } };
                    }

                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Get number of components and bits per Pixel from PixelType abd
        /// write appropriate tags into file
        /// </summary>
        /// <param name="pixelType"></param>
        private void WritePixelTags(PixelType pixelType)
        {
            // Called for every tile and strip, so these tags are set again each time, with the
            // same values as long as the pieces keep one pixel format.
            int bitsPerPixel = PixelHelper.GetBitsPerPixel(pixelType);

            int compCount = PixelHelper.GetComponentCount(pixelType);
            int pixelCompCount = PixelHelper.GetComponentCount(pixelType);

            this.LibTiff.SetField(Tifftag.SAMPLESPERPIXEL, pixelCompCount);
            int bitsPerComp = PixelHelper.GetBitsPerPixel(pixelType);
            int tiffBitsPerComp = bitsPerComp / pixelCompCount; // fast way to get 16 bits for 48bit and 8 bits for 24 bit...
            this.LibTiff.SetField(Tifftag.BITSPERSAMPLE, tiffBitsPerComp);
            this.LibTiff.SetField(Tifftag.PLANARCONFIG, 1);

            // Single-component types get bits per sample equal to bits per pixel, for example 16
            // for Gray16; three-component types get one entry per sample, for example 8, 8, 8 for
            // Bgr24.
            if (compCount == 1)
            {
                this.LibTiff.SetField(Tifftag.BITSPERSAMPLE, bitsPerPixel);
                this.LibTiff.SetField(Tifftag.PHOTOMETRIC, 1);
            }
            else if (compCount == 3)
            {
                this.LibTiff.SetField(Tifftag.BITSPERSAMPLE, tiffBitsPerComp, tiffBitsPerComp, tiffBitsPerComp);
                this.LibTiff.SetField(Tifftag.PHOTOMETRIC, 2);
            }
        }

        /// <summary>
        /// TILEWIDTH and TILELENGTH are set from each returned bitmap, and TIFF uses one tile size
        /// for a whole image, so GetTileFunc must return equally sized tiles, edge tiles included.
        /// </summary>
        private void AddTile(BitmapSource bitmapSource, int tileno)
        {
            PixelType pixelType = PixelHelper.GetPixelTypeFromPixelFormat(bitmapSource.Format);
            int cBytesPerPixel = PixelHelper.GetBytesPerPixel(pixelType);
            WritePixelTags(pixelType);

            Int32Rect bitmapRect = new Int32Rect() { Width = bitmapSource.PixelWidth, Height = bitmapSource.PixelHeight };

            this.LibTiff.SetField(Tifftag.TILEWIDTH, bitmapRect.Width);
            this.LibTiff.SetField(Tifftag.TILELENGTH, bitmapRect.Height);

            // The buffer is packed with no row padding: stride = width * bytes per pixel, for
            // example 1264 * 3 = 3792 bytes per row for a Bgr24 tile.
            int bitmapLineLengthInBytes = bitmapRect.Width * cBytesPerPixel;
            int bufferLength = bitmapLineLengthInBytes * bitmapRect.Height;

            // Start copying
            byte[] buffer = new byte[bufferLength];

            bitmapSource.CopyPixels(bitmapRect, buffer, bitmapLineLengthInBytes, 0);
            // Only the two three-component colour types are reordered, in place in the copied
            // buffer; grey data is written exactly as copied.
            if (pixelType == PixelType.Bgr24)
            {
                ExportUtilities.ConvertRGBtoBGRInplace(buffer, bitmapRect.Width, bitmapRect.Height, bitmapLineLengthInBytes);
            }
            else if (pixelType == PixelType.Bgr48)
            {
                ExportUtilities.ConvertRGB16toBGR16Inplace(buffer, bitmapRect.Width, bitmapRect.Height, bitmapLineLengthInBytes);
            }

            // With compression on, LibTIFF encodes the buffer according to the COMPRESSION tag;
            // with None the bytes are stored as given. A negative result throws through
            // HandleLibTiffWriteError.
            if (this.Options.TiffCompressionOption != ExportImageWriterOptionsBigTiff.CompressionKind.None)
            {
                int r = this.LibTiff.WriteEncodedTile(tileno, buffer, bufferLength);
                this.HandleLibTiffWriteError(r);
            }
            else
            {
                int r = this.LibTiff.WriteRawTile(tileno, buffer, bufferLength);
                this.HandleLibTiffWriteError(r);
            }
        }

        /// <summary>
        /// Follows the same copy and write path as AddTile, for a full-width band.
        /// </summary>
        private void AddStrip(BitmapSource bitmapSource, int stripno, int rowsPerStrip)
        {
            PixelType pixelType = PixelHelper.GetPixelTypeFromPixelFormat(bitmapSource.Format);
            int cBytesPerPixel = PixelHelper.GetBytesPerPixel(pixelType);
            WritePixelTags(pixelType);

            Int32Rect bitmapRect = new Int32Rect();
            bitmapRect.Width = bitmapSource.PixelWidth;
            bitmapRect.Height = bitmapSource.PixelHeight;

            int bitmapLineLengthInBytes = bitmapRect.Width * cBytesPerPixel;
            int bufferLength = bitmapRect.Height * bitmapLineLengthInBytes;

            // Start copying
            byte[] buffer = new byte[bufferLength];

            // The byte count is the packed size of this strip, for example 1000 * 3 * 32 = 96000
            // bytes for a 1000-pixel-wide Bgr24 strip of 32 rows.
            this.LibTiff.SetField(Tifftag.STRIPBYTECOUNTS, bufferLength);
            bitmapSource.CopyPixels(bitmapRect, buffer, bitmapLineLengthInBytes, 0);
            if (pixelType == PixelType.Bgr24)
            {
                ExportUtilities.ConvertRGBtoBGRInplace(buffer, bitmapRect.Width, bitmapRect.Height, bitmapLineLengthInBytes);
            }
            else if (pixelType == PixelType.Bgr48)
            {
                ExportUtilities.ConvertRGB16toBGR16Inplace(buffer, bitmapRect.Width, bitmapRect.Height, bitmapLineLengthInBytes);
            }

            if (this.Options.TiffCompressionOption != ExportImageWriterOptionsBigTiff.CompressionKind.None)
            {
                int r = this.LibTiff.WriteEncodedStrip(stripno, buffer, bufferLength);
                this.HandleLibTiffWriteError(r);
            }
            else
            {
                int r = this.LibTiff.WriteRawStrip(stripno, buffer, bufferLength);
                this.HandleLibTiffWriteError(r);
            }
        }

        /// <summary>
        /// TIFF tag numbers used by this writer
        /// </summary>
        private static class Tifftag
        {
            public const int IMAGEWIDTH = 256;
            public const int IMAGEHEIGHT = 257;
            public const int BITSPERSAMPLE = 258;
            public const int COMPRESSION = 259;
            public const int PHOTOMETRIC = 262;
            public const int IMAGEDESCRIPTION = 270;
            public const int SAMPLESPERPIXEL = 277;
            public const int ROWSPERSTRIP = 278;
            public const int STRIPBYTECOUNTS = 279;
            public const int XRESOLUTION = 282;
            public const int YRESOLUTION = 283;
            public const int PLANARCONFIG = 284;
            public const int RESOLUTIONUNIT = 296;
            public const int TILEWIDTH = 322;
            public const int TILELENGTH = 323;
            public const int JPEGQUALITY = 65537;
        }
    }
}
