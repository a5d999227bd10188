    /*
     * Registers the common raster extensions with the file type pool and implements the codec
     * hooks for opening, filling sub-block pixels on demand, saving and disposing image documents.
     * Opening clears the document's sub-blocks and hands the document to a StandardFileReader.
     * InitializeSubBlockDataCore later receives a "path|frame" string and decodes that single
     * frame into one sub-block. Saving writes a downscaled preview to the target file, an optional
     * XML metadata file beside it, and, when the document splits into more than one slice, an
     * image and a metadata file per slice in a "<name><ext>_files" folder. SaveFramesInFile
     * chooses the WPF encoder from the extension, and the Supports16Bit and SupportsFloat flags
     * decide how each slice is rendered.
     */
    using System;
    using System.IO;
    using System.Windows.Media.Imaging;
using CyriTix;
using Zenlelio.Micro;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Reflection;
    using CyriTix.View;

namespace CyriTix.Codecs
{
    /// <summary>
    /// Converter for a standard image files.
    /// </summary>
    [PlugIn(typeof(FileTypeInfo))]
    public class StandardFileCodec : ImageCodec
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StandardFileCodec"/> class.
        /// </summary>
        public StandardFileCodec()
        {
            // In SaveCore, options.TrySaveInplace skips every pixel write (preview and slices),
            // while the metadata XML files are still written.
            this.Capabilities = CodecCapabilities.CanUpdateMetadataInplace;
        }

        /// <summary>
        /// Adds the file type infos of this converter to the global file type pool.
        /// </summary>
        public static void AddFileTypeInfos()
        {
            // Each spelling is registered on its own (jpg/jpeg, tif/tiff, wmp/wdp).
            // SaveFramesInFile needs a matching dotted case for every extension added here, or
            // saving that type throws ArgumentException.
            FileTypeInfoPool.AddInfo(new FileTypeInfo("jpg", "JPEG files", typeof(ImageDocument), FileTypeGroups.Images, FileTypeUsage.LoadAndSave, typeof(StandardFileCodec)));
            FileTypeInfoPool.AddInfo(new FileTypeInfo("jpeg", "JPEG files", typeof(ImageDocument), FileTypeGroups.Images, FileTypeUsage.LoadAndSave, typeof(StandardFileCodec)));
            FileTypeInfoPool.AddInfo(new FileTypeInfo("png", "Portable Network Graphics", typeof(ImageDocument), FileTypeGroups.Images, FileTypeUsage.LoadAndSave, typeof(StandardFileCodec)));
            FileTypeInfoPool.AddInfo(new FileTypeInfo("tif", "Tagged Image Files", typeof(ImageDocument), FileTypeGroups.Images, FileTypeUsage.LoadAndSave, typeof(StandardFileCodec)));
            FileTypeInfoPool.AddInfo(new FileTypeInfo("tiff", "Tagged Image Files", typeof(ImageDocument), FileTypeGroups.Images, FileTypeUsage.LoadAndSave, typeof(StandardFileCodec)));
            FileTypeInfoPool.AddInfo(new FileTypeInfo("bmp", "Windows Bitmap", typeof(ImageDocument), FileTypeGroups.Images, FileTypeUsage.LoadAndSave, typeof(StandardFileCodec)));
            FileTypeInfoPool.AddInfo(new FileTypeInfo("gif", "Graphics Interchange File format", typeof(ImageDocument), FileTypeGroups.Images, FileTypeUsage.LoadAndSave, typeof(StandardFileCodec)));
            FileTypeInfoPool.AddInfo(new FileTypeInfo("wmp", "Windows media (HD)photo", typeof(ImageDocument), FileTypeGroups.Images, FileTypeUsage.LoadAndSave, typeof(StandardFileCodec)));
            FileTypeInfoPool.AddInfo(new FileTypeInfo("wdp", "JPEG XR", typeof(ImageDocument), FileTypeGroups.Images, FileTypeUsage.LoadAndSave, typeof(StandardFileCodec)));
        }

        /// <summary>
        /// The open handler.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="options">The options.</param>
        protected override void OpenCore(string fileName, ImageOpeningOptions options)
        {
            var imageDocument = this.GetImageDocument();
            // The old sub-blocks are cleared before the reader initializes the document, so blocks
            // from an earlier open are not mixed with the new ones.
            imageDocument.SubBlocks.Clear();

            var reader = new StandardFileReader();
            reader.InitializeImageDocument(this, fileName, imageDocument);

            // OnOpened runs only after the reader has returned.
            this.OnOpened(options);
        }

        /// <summary>
        /// The initialize sub block data handler.
        /// </summary>
        /// <param name="subBlock">The sub block.</param>
        /// <param name="codecParameters">The codec parameters.</param>
        /// <param name="decoderData">The decoder data.</param>
        protected override void InitializeSubBlockDataCore(ImageSubBlock subBlock, object codecParameters, object decoderData)
        {
            // Times the decode at detail level under "Imaging". Stop is reached only when the
            // method runs to its end.
            var timingSection = new TimingSection(this, TimingLevel.Details, "InitializeSubBlockMemory", "Imaging");

            // The parameter must be a string of the form "file|frame", for example "scan.tif|2". A
            // non-string value, or a path that itself contains '|' and so splits into more than
            // two parts, leaves the sub-block untouched.
            var param = codecParameters as string;

            if (param == null)
            {
                return;
            }

            string[] optArray = param.Split('|');

            if (optArray.Length != 2)
            {
                return;
            }

            // InitializeFromBitmapSource has to run inside this using block. With
            // BitmapCacheOption.None, WPF reads pixels from the stream on demand. FileShare.Read
            // lets other readers open the same file meanwhile.
            using (var imageStream = new FileStream(optArray[0], FileMode.Open, FileAccess.Read, FileShare.Read))
            {
#pragma warning disable 168

                // Loading the complete metadata from the file is not very fast, we avoid it because 
                // we hook here only bitmap data which have to be set with the given metadata
                BitmapDecoder bitmapDecoder = BitmapDecoder.Create(imageStream, BitmapCreateOptions.PreservePixelFormat | BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
#pragma warning restore 168
                int numberOfFrames = bitmapDecoder.Frames.Count;
                int frameNumber;
                // If the frame text is not a number, TryParse leaves frameNumber at 0, so
                // "scan.tif|x" decodes the first frame.
                int.TryParse(optArray[1], out frameNumber);

                // With 3 frames, indices 0 to 2 are decoded. A value of "3" or higher returns
                // without changing the sub-block.
                if (frameNumber >= numberOfFrames)
                {
                    return;
                }

                var frame = bitmapDecoder.Frames[frameNumber];

                if (frame != null)
                {
                    // Bounds are cloned before InitializeFromBitmapSource and restored afterwards
                    // through Clear plus Union. Whatever the initialization does to Bounds, the
                    // sub-block ends with the bounds it had before.
                    var bounds = subBlock.Bounds.Clone();
                    subBlock.InitializeFromBitmapSource(frame);
                    subBlock.Bounds.Clear();
                    subBlock.Bounds.Union(bounds, false);
                }
            }

            timingSection.Stop();
        }

        /// <summary>
        /// The initialize sub block metadata.
        /// </summary>
        /// <param name="subBlock">The sub block.</param>
        /// <param name="codecParameters">The codec parameters.</param>
        protected override void InitializeSubBlockMetadataCore(ImageSubBlock subBlock, object codecParameters)
        {
        }

        /// <summary>
        /// The save handler.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="options">The options.</param>
        protected override void SaveCore(string fileName, ImageSavingOptions options)
        {
            var document = this.GetImageDocument();
            bool trySaveInplace = options.TrySaveInplace;
            fileName = Path.GetFullPath(fileName);
            var directoryName = Path.GetDirectoryName(fileName);
            var baseFileName = Path.GetFileNameWithoutExtension(fileName);
            // An explicit options.FileExtension wins over the one in the file name. The file
            // name's extension includes the dot and is lower-cased, so ".JPG" matches the ".jpg"
            // cases in SaveFramesInFile and in the Supports helpers.
            var fileExtension = options.FileExtension ?? Path.GetExtension(fileName).ToLower();

            this.SetProgressInfo(0, string.Empty);

            var displaySetting = document.Metadata.DisplaySetting;
            // The slice folder keeps the extension in its name: "photo.tif" gives
            // "photo.tif_files" in the same directory.
            var filesDirectoryName = Path.Combine(directoryName, baseFileName + fileExtension + "_files");

            // Create preview image
            if (!trySaveInplace)
            {
                int imageWidth = document.Bounds.SizeX;
                int imageHeight = document.Bounds.SizeY;
                double desiredPreviewWidth = 4000;
                double desiredPreviewHeight = 3000;

                double scaleX = desiredPreviewWidth / imageWidth;
                double scaleY = desiredPreviewHeight / imageHeight;
                // The preview must fit 4000×3000 and is never enlarged. For an 8000×4000 image,
                // scaleX is 0.5 and scaleY is 0.75, so it is written at 0.5 (4000×2000). For
                // 2000×1000, the scales 2 and 3 are capped at 1.0.
                double viewScale = Math.Min(scaleX, scaleY);
                viewScale = Math.Min(1.0, viewScale);

                var imageAccessor = document.CreateAccessor();
                var previewBitmap = imageAccessor.GetBitmapSource(null, displaySetting, viewScale);
                
                // The preview is the only frame written to the target file itself; slices go to
                // separate files below.
                SaveFramesInFile(fileName, fileExtension, new[] { previewBitmap }, options);

                // Remove the "file_files" folder, as all images are saved as one file
                if (Directory.Exists(filesDirectoryName))
                {
                    // Only the files are deleted. The folder stays and is reused if the slice loop
                    // below runs.
                    foreach (var fileNameEntry in Directory.EnumerateFiles(filesDirectoryName))
                    {
                        File.Delete(fileNameEntry);
                    }
                }
            }

            // Only .wmp and .wdp report 16-bit and float support. Every other extension, TIFF
            // included, takes the 8-bit path.
            bool supports16Bit = Supports16Bit(fileExtension);
            bool supportsFloat = SupportsFloat(fileExtension);

            var metadataToSave = document.Metadata;

            if (options.AddXmlMetadata)
            {
                metadataToSave = document.Metadata;

                // For 8-bit targets the metadata is cloned before editing, so the document's own
                // metadata keeps its values. For .wmp/.wdp the document metadata is written as it
                // is.
                if (!supports16Bit && !supportsFloat)
                {
                    // Only in case of 8 Bit we need to change it. Otherwise we are just cloning the image data
                    metadataToSave = document.Metadata.Clone();

                    // modify the xml metadata to write 8 but by adjusting the display scalings
                    // to save one "paked" channel in TIFF file
                    if (!trySaveInplace)
                    {
                        // Outside in-place saves, the cloned display channels are reset and all
                        // pixel types are rewritten to Bgr24 with 8 bits per component. In-place
                        // saves write the clone with no changes.
                        foreach (var channel in metadataToSave.DisplaySetting.Channels)
                        {
                            channel.Reset(0, 1);
                        }

                    metadataToSave.Information.Image.PixelType = PixelType.Bgr24;
                        metadataToSave.Information.Image.ComponentBitCount = 8;

                        // set standard image document to rgb24-8bit document
                        foreach (DimensionChannelMetadata channel in metadataToSave.Information.Image.Dimensions.Channels)
                    {
                        channel.PixelType = PixelType.Bgr24;
                            channel.ComponentBitCount = 8;
                        }
                    }
                }

                // The file name is built as "photo" + ".tif" + "_metadata.xml" =
                // "photo.tif_metadata.xml", next to the image. It is written in in-place saves
                // too.
                metadataToSave.SaveToXmlFile("ImageMetadata", Path.Combine(directoryName, baseFileName) + fileExtension + "_metadata.xml");
            }

            var slices = document.CreateAccessor().Split2dBySubBlocks();

            // Per-slice files are written only when the split yields more than one slice. With a
            // single slice, the preview written above is the whole output.
            if (slices.Count > 1)
            {
                Directory.CreateDirectory(filesDirectoryName);

                // Save metadata information, too, mergeChannels = true
                displaySetting = displaySetting.Clone();
                // displaySetting was cloned just before, so merging, uncoloring and selecting
                // every channel affects only the slice renderings, not the document's setting.
                displaySetting.MergeChannels = true;

                foreach (var channel in displaySetting.Channels)
                {
                    channel.ColorMode = ChannelColorModes.None;
                    channel.IsSelected = true;
                }

                var slicesCount = 0;
                var expectedSlicesCount = slices.Count;
                var signalProgress = 0;
                var lastSignalProgress = -1;
                var lastTime = DateTime.Now;
                var signalProgressInterval = TimeSpan.FromMilliseconds(200);

                foreach (var slice in slices)
                {
                    BitmapSource previewSource = null;
                    // With 400 slices, slices 0 to 3 give 0% and slice 4 gives 1%. A report is
                    // sent when the percentage changed and more than 200 ms have passed, and
                    // always for the last slice. The text uses the count before the increment, so
                    // the last message reads "Item 399 of 400".
                    signalProgress = (slicesCount * 100) / expectedSlicesCount;

                    if (slicesCount == expectedSlicesCount - 1 || ((signalProgress != lastSignalProgress) && (DateTime.Now - lastTime > signalProgressInterval)))
                    {
                        this.SetProgressInfo(signalProgress, string.Format("Item {0:0} of {1:N0}", slicesCount, expectedSlicesCount));
                        lastTime = DateTime.Now;
                        lastSignalProgress = signalProgress;
                    }


                    slicesCount++;

                    if (!trySaveInplace) 
                    {
                        // For 8-bit formats the slice is rendered through the merged display
                        // setting at scale 1.0. For .wmp/.wdp the first sub-block's data is taken
                        // through a default DataMapping.
                        previewSource = GetBitmapSourceForImageAccessor(slice, displaySetting, 1.0, supports16Bit, supportsFloat);
                    }

                    // Slice files are named base + "_" + the bounds' storage suffix + extension,
                    // inside the _files folder. The slice's metadata goes to that name plus
                    // "_metadata.xml".
                    var sliceFileName = Path.Combine(filesDirectoryName, baseFileName + "_" + slice.Bounds.GetStorageSuffix(true) + fileExtension);

                    var metadataFileName = sliceFileName + "_metadata.xml";

                    if (!trySaveInplace)
                    {
                        SaveFramesInFile(sliceFileName, fileExtension, new[] { previewSource }, options);
                    }

                    // This metadata comes from the slice's first pixel sub-block and is written
                    // even in in-place saves.
                    slice.FirstPixelSubBlock.Metadata.SaveToXmlFile("METADATA", metadataFileName);

                    // Each slice is emptied and disposed inside the loop, before the next slice is
                    // rendered.
                    slice.MakeSpace(0);
                    slice.Dispose();
                }
            }
            else if (Directory.Exists(filesDirectoryName) && !trySaveInplace)
            {
                // Remove the "file_files" folder, as all images are saved as one file
                Directory.Delete(filesDirectoryName);
            }

            // Progress is set to 100 on every path that reaches the end, whether or not slices
            // were written.
            this.SetProgressInfo(100, string.Empty);
        }

        /// <summary>
        /// The dispose handler.
        /// </summary>
        /// <param name="disposing">The disposing.</param>
        protected override void DisposeCore(bool disposing)
        {
            // TryGetImageDocument may return null, and then nothing is done. Otherwise
            // ResetDecoder is called with this codec on every sub-block.
            var image = this.TryGetImageDocument();

            if (image != null)
            {
                foreach (var subBlock in image.SubBlocks)
                {
                    subBlock.ResetDecoder(this);
                }
            }
        }

        private static void SaveFramesInFile(string fileName, string extension, BitmapSource[] bitmaps, ImageSavingOptions options)
        {
            // Instanciate encoder depending on extension
            BitmapEncoder encoder = null;

            // Cases match exact strings, so the extension must be lower-case and dotted. Any other
            // value leaves encoder null and leads to the ArgumentException below.
            switch (extension)
            {
                case ".bmp":
                    encoder = new BmpBitmapEncoder();
                    break;
                case ".tif":
                case ".tiff":
                    encoder = new TiffBitmapEncoder();
                    
                    TiffCompressOption compressionMethod;

                    // The compression name is parsed ignoring case, so "lzw" gives
                    // TiffCompressOption.Lzw. A name that does not parse leaves the encoder's
                    // default compression.
                    if (Enum.TryParse(options.CompressionMethod, true, out compressionMethod))
                    {
                        ((TiffBitmapEncoder)encoder).Compression = compressionMethod;
                    }

                    break;
                case ".jpg":
                case ".jpeg":
                    encoder = new JpegBitmapEncoder { QualityLevel = options.Quality };
                    break;
                case ".png":
                    encoder = new PngBitmapEncoder();
                    break;
                case ".gif":
                    encoder = new GifBitmapEncoder();
                    break;
                case ".wmp":
                case ".wdp":
                    // Quality is cast to byte for both settings. A value of 100 selects lossless;
                    // 90 gives lossy output at level 90.
                    encoder = new WmpBitmapEncoder { Lossless = (byte)options.Quality > 99, QualityLevel = (byte)options.Quality };
                    break;
            }

            if (encoder == null)
            {
                throw new ArgumentException(string.Format("No Encoder support for file type {0} when trying to save {1}", extension, fileName));
            }

            // Add frame(s) to encoder
            using (var file = new FileStream(fileName, FileMode.Create))
            {
                // Each BitmapSource becomes one frame. Both callers in this class pass a single
                // bitmap.
                foreach (var bitmap in bitmaps)
                {
                    var frame = BitmapFrame.Create(bitmap);
                    encoder.Frames.Add(frame);
                }

                // Save bitmap
                encoder.Save(file);
            }
        }

        private static bool Supports16Bit(string extension)
        {
            switch (extension)
            {
                // TIFF falls through to false like the default case, so only .wmp and .wdp return
                // true.
                case ".tif":
                case ".tiff":
                    return false;
                case ".wmp":
                case ".wdp":
                    return true;
                default:
                    return false;
            }
        }

        private static bool SupportsFloat(string extension)
        {
            switch (extension)
            {
                case ".wmp":
                case ".wdp":
                    return true;
                default:
                    return false;
            }
        }

        private static BitmapSource GetBitmapSourceForImageAccessor(ImageAccessor imageAccessor, DisplaySetting displaySetting, double scale, bool supports16Bit, bool supportsFloat)
        {
            BitmapSource result;

            // The 16-bit/float path renders only the first sub-block, through a fresh DataMapping
            // at the requested scale. The 8-bit path uses the display setting and always renders
            // at 1.0, ignoring the scale argument.
            if (supports16Bit || supportsFloat)
            {
                DataMapping dataMapping = new DataMapping();
                result = imageAccessor.GetSubBlocks()[0].GetBitmapSource(null, dataMapping, scale, supports16Bit, supportsFloat);
            }
            else
            {
                result = imageAccessor.GetBitmapSource(null, displaySetting, 1.0);
            }

            return result;
        }
    }
}
