/*
 * Writes a series of bitmaps into one OME-TIFF file, one TIFF directory per image. Initialize
 * reads the "TryToOverwrite" aspect, opens the file through the class-factory service and builds
 * an OMEHelper from the init options. Each AddImage then sets the common tags, sets the
 * pixel-layout tags, writes the strips and closes the directory with WriteDirectory. Only the
 * first page gets the serialized OME-XML, after the helper has been given that page's size and
 * zoom. Finish and Dispose close the file, so Initialize must run before AddImage and again after
 * Finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;


using System.IO;
using System.Xml.Serialization;

using Zenlelio.Micro.Interfaces;
using BitMiracle.LibTiff.Classic;


namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// IM-2346: Export eines ImageDocument als ome.tiff
    /// </summary>
    internal class OMETIFFImgWriter : IExportImageWriter
    {
        /// <summary>
        /// The open writer for the current file. It is null until CreateLibTiff succeeds and again
        /// after Dispose, and InitializeCore refuses to run while it is set.
        /// </summary>
        private ILibTiffWrite libTiff = null;
        private ImageWriterCapabilities capabilities = new ImageWriterCapabilities();
        /// <summary>
        /// Pages written since the last Finish. Zero sends PutCommonTIFFTags down the first-page
        /// path that embeds the OME-XML.
        /// </summary>
        private int count = 0;

        private OMEHelper omeHelper = null;
        /// <summary>
        /// Passed to TIFFOpen. It is not reset, so a later Initialize without the aspect keeps the
        /// value from an earlier call.
        /// </summary>
        private bool tryToOverwrite = false;

        public OMETIFFImgWriter()
        {
            // supported pixeltypes
            List<PixelFormat> pixelformats = new List<PixelFormat>
                {
                    System.Windows.Media.PixelFormats.Bgr24, 
                    System.Windows.Media.PixelFormats.Gray8,
                    System.Windows.Media.PixelFormats.Gray16,
                    System.Windows.Media.PixelFormats.Rgb48
                };

            // These are exactly the four formats that AddBitmapToTIFF(BitmapSource) has a writing
            // branch for.
            capabilities.Pixelfmts = new ReadOnlyCollection<System.Windows.Media.PixelFormat>(pixelformats);
        }

        // caller has to dispose
        protected ILibTiffWrite LibTiff
        {
            get { return libTiff; }
            set { libTiff = value; }
        }

        /// <summary>
        /// Closing the file and clearing the reference makes a second call harmless. With disposing
        /// false, nothing is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (LibTiff != null)
                {
                    LibTiff.Close();
                    LibTiff = null;
                }
            }
        }

        /// <summary>
        /// The file is opened before the helper is built, so a failed open throws before any OME
        /// state is created.
        /// </summary>
        private void InitializeCore(IExportWriterOMEInitInfo omeInitOptions)
        {
            if (LibTiff != null)
            {
                // Blocks a second file while one is still open, so Finish or Dispose must run
                // between two exports.
                throw new InvalidOperationException("LibTiff-object must not be present.");
            }

            // no streams possible
            CreateLibTiff(omeInitOptions);

            omeHelper = new OMEHelper();
            omeHelper.Init(omeInitOptions);
        }

        private void AddImageCore(ExportWriterAddImageInfo addInfo)
        {
            // Directory tags must be set before any strip is written. On the first page this call
            // also stores the OME-XML.
            PutCommonTIFFTags(addInfo);

            PixelFormat pixFormat = addInfo.Bitmap.Format;  // e.g. Bgr24

            // Compression 1 means no compression in TIFF, so each strip's size is simply the raw
            // byte count passed to WriteEncodedStrip.
            LibTiff.SetField((int)TiffTag.COMPRESSION, new object[] { 1 });

            // The target pixel type comes from the OME metadata, not from the bitmap. An 8-bit
            // bitmap is therefore widened to 16 bits when the metadata says uint16.
            AddBitmapToTIFF(
                addInfo.Bitmap, GetOMEPixelType());

            // writing the slice
            libTiff.WriteDirectory();

            // Counted only after WriteDirectory succeeds, so a page that throws during writing
            // leaves count unchanged.
            count++;
        }

        /// <summary>
        /// The XML is serialized once, from the first image only, so the helper must hold that
        /// image's real width, height and zoom first. Later pages of another size are not reflected
        /// in it.
        /// </summary>
        private void UpdateSizeAndPutOMEXML(double zoom,
         
            int width, int heigth)
        {
            omeHelper.UpdateWidthAndHeight(width, heigth);
            omeHelper.UpdateZoom(zoom);
            
            PutOMEXML();
        }

        private void PutOMEXML()
        {
            // ToArray copies the whole stream content regardless of its Position, so the tag gets
            // the complete XML.
            MemoryStream ms = omeHelper.GetSerializedOMEData();
            byte[] writeData = ms.ToArray();
            LibTiff.SetField((int)TiffTag.IMAGEDESCRIPTION, new object[] { writeData });
        }

        // write tiff-tags which common for the image and the xmlheader
        private void PutCommonTIFFTags(
            ExportWriterAddImageInfo addInfo)
        {
            // Only the first directory carries the OME-XML and the SOFTWARE tag.
            if (count == 0)
            {
                UpdateSizeAndPutOMEXML(
                    addInfo.Zoom, addInfo.Bitmap.PixelWidth, addInfo.Bitmap.PixelHeight);
                

                LibTiff.SetField(
                    (int)TiffTag.SOFTWARE, new object[] { addInfo.MetaData.GetApplicationName() });
            }
            else
            {
                // Later pages get a one-byte description, so the XML appears in the file only
                // once.
                Byte[] writeData = new Byte[1] { 0 };
                LibTiff.SetField((int)TiffTag.IMAGEDESCRIPTION, new object[] { writeData });
            }

            //-- write tags
            int PropWidth = addInfo.Bitmap.PixelWidth;
            int PropHeigth = addInfo.Bitmap.PixelHeight;

            LibTiff.SetField((int)TiffTag.IMAGEWIDTH, PropWidth);
            LibTiff.SetField((int)TiffTag.IMAGELENGTH, PropHeigth);
            
            // Resolution 1 with unit 1, which TIFF defines as no absolute unit, so these tags
            // carry no physical pixel size.
            LibTiff.SetField((int)TiffTag.XRESOLUTION, 1);
            LibTiff.SetField((int)TiffTag.YRESOLUTION, 1);

            LibTiff.SetField(
                (int)TiffTag.RESOLUTIONUNIT, 1);
        }


        /// <summary>
        /// When the service, the opener or PicNaming is missing, the method returns without opening
        /// a file. The file name comes from PicNaming with extension "ome.tiff".
        /// </summary>
        private void CreateLibTiff(IExportWriterOMEInitInfo initOptions)
        {
            IClassFactoryService classFactory = 
                ApplicationServiceProvider.Instance.GetService(typeof(IClassFactoryService)) as IClassFactoryService;

            if (classFactory != null)
            {
                IOpenLibTiff libtiff = classFactory.CreateLibTiff();
                if (libtiff != null)
                {
                    // now let us use the logic
                    ExportImageWriterOptionsOMETIFF options = 
                        initOptions.Options as ExportImageWriterOptionsOMETIFF;
                    // Options of any other type, or none, give the classic TIFF format. With
                    // UseBIGTiffFormat set, mode "w8" is used instead of "w".
                    bool useBigTiffFormat =
                        (options != null) ? options.UseBIGTiffFormat : false;

                    // file naming
                    if (initOptions.PicNaming != null)
                    {
                        ExportNamingPictureInfo pictureInfoForNaming = new ExportNamingPictureInfo();
                        pictureInfoForNaming.ImgProcessingInfo.ExportMode = ImageProcessingInfo.Mode.ExportOther;

                        string fileName = initOptions.PicNaming.GenerateFilename(
                            pictureInfoForNaming, "ome.tiff");

                        // file opening
                        string fileOptions = useBigTiffFormat ? "w8" : "w";

                        // A null result means the file could not be created. The exception carries
                        // the file name and a DuringFileCreation flag in its Data.
                        ILibTiffWrite tempLibTiff = libtiff.TIFFOpen(fileName, fileOptions, tryToOverwrite);
                        if (tempLibTiff == null)
                        {
                            var exceptionToThrow = new ExportImageWriterException(
                                "Cannot create TIFF-file.", ExportImageWriterException.Category.FileIO, true);
                            exceptionToThrow.Data.Add("Filename", fileName);
                            exceptionToThrow.Data.Add("DuringFileCreation", true);
                            throw exceptionToThrow;
                        }

                        // Assigned only after a successful open, so LibTiff never holds a failed
                        // handle.
                        LibTiff = tempLibTiff;
                    }
                }
            }
        }

        #region IExportImageWriter Members
        public ImageWriterCapabilities Capabilities
        {
            get { return capabilities; }
        }

        /// <summary>
        /// Returns fresh default options. Their UseBIGTiffFormat is what CreateLibTiff later reads
        /// from the init options.
        /// </summary>
        public ExportImageWriterOptions GetOptions()
        {
            return new ExportImageWriterOptionsOMETIFF();
        }

        public void Initialize(IExportWriterInitOptions initOptions, IDictionary<string, object> aspects)
        {
            IExportWriterOMEInitInfo omeInitOptions = initOptions as IExportWriterOMEInitInfo;
            if (omeInitOptions == null)
            {
                throw new ArgumentException("Expecting interface IExportWriterOMEInitInfo");
            }

            object temp = null;
            // The aspects dictionary must not be null. A value that is not a bool makes the cast
            // throw InvalidCastException.
            if (aspects.TryGetValue("TryToOverwrite", out temp))
            {
                tryToOverwrite = (bool)temp;
            }

			InitializeCore(omeInitOptions);
        }

        public void AddImage(ExportWriterAddImageInfo addInfo)
        {
            AddImageCore(addInfo);
        }


        /// <summary>
        /// Closing the file and resetting count lets the same writer be initialized again for a new
        /// file.
        /// </summary>
        public void Finish()
        {
            Dispose(true);
            count = 0;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion


        #region HandleLibTiffWriteError
        /// <summary>
        /// Any negative result from a strip write becomes an ExportImageWriterException. Zero and
        /// positive results are accepted.
        /// </summary>
        private static void HandleLibTiffWriteError(int r)
        {
            if (r < 0)
            {
                throw new ExportImageWriterException("Error writing OME-TIFF file.",
                    ExportImageWriterException.Category.FileIO, false);
            }
        }
        #endregion


        #region bf-test
        private OMESchemaPixelType GetOMEPixelType()
        {
            return omeHelper.GetOMEPixelType();
        }
        #endregion

        #region Add Bitmap(s) to TIFF
        /// <summary>
        /// Photometric follows the sample count: one sample is grey with black as minimum, three
        /// are RGB. BITSPERSAMPLE is given once per sample, and any other count throws.
        /// </summary>
        private void WriteCommonTIFFTags(int samplesPerPixel, int bitsPerSample)
        {
            LibTiff.SetField((int)TiffTag.SAMPLESPERPIXEL, samplesPerPixel);

            if (samplesPerPixel == 1)
            {
                LibTiff.SetField((int)TiffTag.BITSPERSAMPLE, bitsPerSample);
                LibTiff.SetField((int)TiffTag.PHOTOMETRIC, (int)Photometric.MINISBLACK);
            }
            else if (samplesPerPixel == 3)
            {
                LibTiff.SetField((int)TiffTag.BITSPERSAMPLE, bitsPerSample, bitsPerSample, bitsPerSample);
                LibTiff.SetField((int)TiffTag.PHOTOMETRIC, (int)Photometric.RGB);
            }
            else
            {
                throw new ArgumentException("samplesPerPixel is expected to be 1 or 3");
            }
        }

        /// <summary>
        /// For uint8, only Gray8 and Bgr24 are written; Gray16 and Rgb48 throw
        /// NotImplementedException. For uint16, 16-bit formats pass through and everything else is
        /// converted.
        /// </summary>
        private void AddBitmapToTIFF(BitmapSource bitmapSource, OMESchemaPixelType pixelType)
        {
            if (pixelType == OMESchemaPixelType.uint8)
            {
                if (bitmapSource.Format == PixelFormats.Gray8 || bitmapSource.Format == PixelFormats.Bgr24)
                {
                    AddBitmapToTIFF(bitmapSource);
                    return;
                }
                else
                {
                    throw new NotImplementedException("not yet implemented...");
                }
            }
            else if (pixelType == OMESchemaPixelType.uint16)
            {
                if (bitmapSource.Format == PixelFormats.Gray16 || bitmapSource.Format == PixelFormats.Rgb48)
                {
                    AddBitmapToTIFF(bitmapSource);
                }
                else
                {
                    // convert to 16-bits
                    PixelFormat toFormat = bitmapSource.Format == PixelFormats.Gray8 ? PixelFormats.Gray16 : PixelFormats.Rgb48;
                    // Gray8 becomes Gray16 and every other format becomes Rgb48; for example,
                    // Bgr24 becomes Rgb48. The conversion runs when the strip loop calls
                    // CopyPixels.
                    FormatConvertedBitmap convertedBitmap
                        = new FormatConvertedBitmap(bitmapSource, toFormat, null, 0);
                    AddBitmapToTIFF(convertedBitmap);
                }
            }
            else
            {
                throw new ArgumentException("unexpected OME-pixeltype");
            }
        }

        /// <summary>
        /// All four branches share one loop. With height 100 and 40 rows per strip, it writes
        /// strips 0, 1 and 2 of 40, 40 and 20 rows, then stops when i reaches 100.
        /// </summary>
        private void AddBitmapToTIFF(BitmapSource bitmapSource)
        {
            if (bitmapSource.Format == PixelFormats.Gray8)
            {
                WriteCommonTIFFTags(1, 8);

                // The strip height comes from the library default. The buffer holds a full strip
                // and is reused; the last, shorter strip uses only its front part.
                int rowsPerStrip = LibTiff.DefaultStripSize(0);
                LibTiff.SetField((int)TiffTag.ROWSPERSTRIP, rowsPerStrip);

                int PropWidth = bitmapSource.PixelWidth;
                int PropHeigth = bitmapSource.PixelHeight;

                Int32Rect rowToCopy = new Int32Rect();
                rowToCopy.Width = PropWidth;
                rowToCopy.Height = 1;

                // Allocate buffer for d strip image
                byte[] stripBuf = new byte[
                    PropWidth * rowsPerStrip];

                int stripNumber = 0;
                for (int i = 0; i < PropHeigth; )
                {
                    rowToCopy.Y = i;
                    rowToCopy.Height = Math.Min(rowsPerStrip, PropHeigth - i);
                    // For Gray8 the stride equals the width, one byte per pixel. The rows fill the
                    // buffer from offset 0 in order.
                    bitmapSource.CopyPixels(rowToCopy, stripBuf, PropWidth, 0);

                    // Only the bytes of the rows just copied are written, so leftover bytes from
                    // the previous strip beyond them never reach the file.
                    int result = LibTiff.WriteEncodedStrip(
                        stripNumber, stripBuf, PropWidth * rowToCopy.Height);
                    HandleLibTiffWriteError(result);
                    i += rowToCopy.Height;
                    stripNumber++;
                }
            }
            else if (bitmapSource.Format == PixelFormats.Gray16)
            {
                WriteCommonTIFFTags(1, 16);

                int rowsPerStrip = LibTiff.DefaultStripSize(0);
                LibTiff.SetField((int)TiffTag.ROWSPERSTRIP, rowsPerStrip);
                
                int PropWidth = bitmapSource.PixelWidth;
                int PropHeigth = bitmapSource.PixelHeight;

                Int32Rect rowToCopy = new Int32Rect();
                rowToCopy.Width = PropWidth;
                rowToCopy.Height = 1;

                // Allocate buffer for d strip image
                byte[] stripBuf = new byte[
                    PropWidth * 2 * rowsPerStrip];

                int stripNumber = 0;
                for (int i = 0; i < PropHeigth; )
                {
                    rowToCopy.Y = i;
                    rowToCopy.Height = Math.Min(rowsPerStrip, PropHeigth - i);
                    // Two bytes per grey pixel; for example, width 1000 gives a 2000-byte row
                    // stride.
                    bitmapSource.CopyPixels(rowToCopy, stripBuf, PropWidth * 2, 0);

                    int result = LibTiff.WriteEncodedStrip(
                        stripNumber, stripBuf, PropWidth * 2 * rowToCopy.Height);
                    HandleLibTiffWriteError(result);
                    i += rowToCopy.Height;
                    stripNumber++;
                }
            }
            else if (bitmapSource.Format == PixelFormats.Bgr24)
            {
                WriteCommonTIFFTags(3, 8);

                int rowsPerStrip = LibTiff.DefaultStripSize(0);
                LibTiff.SetField((int)TiffTag.ROWSPERSTRIP, rowsPerStrip);

                // Contiguous planar configuration stores the three samples of each pixel side by
                // side, matching the interleaved WPF buffer.
                LibTiff.SetField((int)TiffTag.PLANARCONFIG, (int)PlanarConfig.CONTIG);

                int PropWidth = bitmapSource.PixelWidth;
                int PropHeigth = bitmapSource.PixelHeight;

                Int32Rect rowToCopy = new Int32Rect();
                rowToCopy.Width = PropWidth;
                rowToCopy.Height = 1;

                // Three bytes per pixel with no padding; for example, width 10 gives a 30-byte
                // row.
                int strideToCopy = 3 * PropWidth;

                // Allocate buffer for d strip image
                byte[] stripBuf = new byte[strideToCopy * rowsPerStrip];

                int stripNumber = 0;
                for (int i = 0; i < PropHeigth; )
                {
                    rowToCopy.Y = i;
                    rowToCopy.Height = Math.Min(rowsPerStrip, PropHeigth - i);
                    
                    bitmapSource.CopyPixels(rowToCopy, stripBuf, strideToCopy, 0);
                    
                    // Bgr24 holds blue, green, red while the directory is tagged RGB. The buffer
                    // is reordered in place for the rows just copied, before they are written.
                    ExportUtilities.ConvertRGBtoBGRInplace(
                        stripBuf, PropWidth, rowToCopy.Height, strideToCopy);

                    int result = LibTiff.WriteEncodedStrip(
                        stripNumber, stripBuf, strideToCopy * rowToCopy.Height);
                    HandleLibTiffWriteError(result);
                    i += rowToCopy.Height;
                    stripNumber++;
                }
            }
            else if (bitmapSource.Format == PixelFormats.Rgb48)
            {
                WriteCommonTIFFTags(3, 16);

                int rowsPerStrip = LibTiff.DefaultStripSize(0);
                LibTiff.SetField((int)TiffTag.ROWSPERSTRIP, rowsPerStrip);

                LibTiff.SetField((int)TiffTag.PLANARCONFIG, (int)PlanarConfig.CONTIG);

                int PropWidth = bitmapSource.PixelWidth;
                int PropHeigth = bitmapSource.PixelHeight;

                Int32Rect rowToCopy = new Int32Rect();
                rowToCopy.Width = PropWidth;
                rowToCopy.Height = 1;

                // Six bytes per pixel, so width 10 gives 60 bytes. Rgb48 is already in red, green,
                // blue order, so no reordering step follows.
                int strideToCopy = 3 * PropWidth * 2;

                // Allocate buffer for d strip image
                byte[] stripBuf = new byte[strideToCopy * rowsPerStrip];

                int stripNumber = 0;
                for (int i = 0; i < PropHeigth; )
                {
                    rowToCopy.Y = i;
                    rowToCopy.Height = Math.Min(rowsPerStrip, PropHeigth - i);

                    bitmapSource.CopyPixels(rowToCopy, stripBuf, strideToCopy, 0);

                    int result = LibTiff.WriteEncodedStrip(
                        stripNumber, stripBuf, strideToCopy * rowToCopy.Height);
                    HandleLibTiffWriteError(result);
                    i += rowToCopy.Height;
                    stripNumber++;
                }
            }
        }

        #endregion
    }
}
