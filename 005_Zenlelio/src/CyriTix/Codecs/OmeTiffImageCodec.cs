/*
 * Loads OME-TIFF files into an ImageDocument. OpenCore opens a libtiff reader and reads the OME
 * XML from the ImageDescription tag when there is one; otherwise it rebuilds the layout from
 * baseline TIFF tags. It then creates one lazily decoded sub-block per image and fills the
 * document, channel, display, scaling and instrument metadata. Each sub-block stores the TIFF
 * directory that holds its plane, computed from the OME dimension order. Later,
 * InitializeSubBlockDataCore seeks to that directory on the shared reader under a lock and copies
 * the decoded pixels into the sub-block. The reader stays open from a successful OpenCore until
 * DisposeCore, and saving is refused.
 */
using System;
using Zenlelio.Micro;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Win32;

namespace CyriTix.Codecs {
    /// <summary>
    /// Registered as a plug-in through FileTypeInfo; the file types it serves are added by
    /// AddFileTypeInfos, for loading only.
    /// </summary>
    [PlugIn(typeof(FileTypeInfo))]
    internal class OmeTiffImageCodec : ImageCodec {
        #region constructor/destructor
        /// <summary>
        /// The finalizer reaches DisposeCore with disposing false, which leaves the reader
        /// untouched; the reader is released only on the disposing path.
        /// </summary>
        ~OmeTiffImageCodec() {
            this.Dispose(false);
        }
        #endregion

        #region public methodes
        /// <summary>
        /// Registers the same codec under both the ome.tiff and ome.tif spellings, with identical
        /// description, document type and load-only usage, so either extension opens through
        /// OpenCore.
        /// </summary>
        internal static void AddFileTypeInfos() {
            FileTypeInfoPool.AddInfo(
              new FileTypeInfo(
                "ome.tiff",
                "OME-TIFF Files",
                typeof(ImageDocument),
                FileTypeGroups.Images,
                FileTypeUsage.Load,
                typeof(OmeTiffImageCodec)));

            FileTypeInfoPool.AddInfo(
              new FileTypeInfo(
                "ome.tif",
                "OME-TIFF Files",
                typeof(ImageDocument),
                FileTypeGroups.Images,
                FileTypeUsage.Load,
                typeof(OmeTiffImageCodec)));
        }
        #endregion

        #region protected methodes
        /// <summary>
        /// Builds the whole document structure up front while the pixel data stays in the file.
        /// Every step after creating the reader may throw; any failure disposes the reader and
        /// rethrows. Only after every step succeeds is the reader stored in libTiffReader and
        /// OnOpened raised, so a failed open never leaves the codec holding a reader.
        /// </summary>
        protected override void OpenCore(string fileName, ImageOpeningOptions options) {
            ILibTiffRead reader = CreateLibTiffReader(fileName);
            try {
            // Null when the file has no usable ImageDescription; all metadata steps below are then
            // skipped and the pixel layout comes from raw TIFF tags.
            OmeMetadataParser metadataParser = CreateMetadataHelper(reader);

            // Either the pixel description from the OME XML or one rebuilt from baseline TIFF
            // tags; it supplies the sizes, per-channel pixel types and dimension order used below.
            OmePixelsEx pixels = GetPixels(reader, metadataParser);

            // The bounds span SizeX by SizeY and, where given, SizeZ, SizeT and RealSizeC; they
            // decide which images get a sub-block.
            SubsetBounds pixelsBounds = GetBoundsFromOmePixels(pixels);

            ImageDocument imageDocument = this.GetImageDocument();

            // Must run before the loop: the loop reads GetPixelType(...).Value, which would
            // otherwise fail with a generic exception instead of the localized
            // unsupported-pixel-type message.
            CheckPixelTypesForValidity(pixels, pixelsBounds);

            // The lambda receives the bounds of one image; its StartZ, StartC and StartT select
            // the channel's pixel type and the TIFF directory to read later.
            BoundsHelper.IterateAllImages(pixelsBounds, (SubsetBounds b) => {
                ImageSubBlock bl = new ImageSubBlock();
                // The pixel type is looked up per channel, so channels with different types get
                // sub-blocks of different formats.
                bl.Initialize(pixels.GetPixelType(b.StartC).Value, b);
                // No pixels are read here; the decoder and the directory number are stored so
                // InitializeSubBlockDataCore can load the plane on demand.
                bl.SetDecoder(this, new InitializeSubBlockInfo(BoundsToTiffDirNo(pixels, b)));

                imageDocument.SubBlocks.Add(bl);
            });
            

            // Recomputes the document bounds from the sub-blocks just added, before they are
            // aligned.
            imageDocument.RecalculateBounds();

            // The directory numbers were already captured from the original starts in each
            // InitializeSubBlockInfo, so this alignment does not change which plane a sub-block
            // reads.
            imageDocument.SubBlocks.AlignBoundsToZero(true);


            InformationImageMetadata informationImage = imageDocument.Metadata.Information.Image;
            // Both channel collections are sized to the channel count before the metadata steps,
            // which index them directly from 0 to SizeC - 1.
            imageDocument.Metadata.DisplaySetting.Channels.SetSize(pixelsBounds.SizeC);
            informationImage.Dimensions.Channels.SetSize(pixelsBounds.SizeC);

            // Without OME XML there is no description, channel or instrument data to copy.
            // SetDocumentMetadata must run before SetDisplaySettings, because the latter reads the
            // Fluor values the former writes.
            if (metadataParser != null) {
                SetDocumentMetadata(imageDocument, pixels, metadataParser);
                SetDisplaySettings(imageDocument, pixels, metadataParser);

            }

            // Runs even without OME XML; the tag fallback leaves the physical sizes null, so no
            // scaling is set for such files.
            SetScaling(imageDocument, pixels);
            } catch {
                // The reader is not yet stored in the field, so DisposeCore could not reach it; it
                // has to be released here before rethrowing.
                reader.Dispose();
                throw;
            }

            // From here on the codec owns the reader until DisposeCore.
            libTiffReader = reader;
            this.OnOpened(options);
        }
        /*------------------------------------------------------------------------*/
        protected override unsafe void InitializeSubBlockDataCore(ImageSubBlock subBlock, object codecParameters, object decoderData) {
            // codecParameters is the InitializeSubBlockInfo attached in OpenCore; its directory
            // number selects which TIFF directory this sub-block decodes.
            InitializeSubBlockInfo info = codecParameters as InitializeSubBlockInfo;

            // Describes the target buffer to libtiff using the sub-block's own geometry and pixel
            // type, so the decoded rows match the sub-block layout.
            LibTiffReadImageInfo imageReadInfo = new LibTiffReadImageInfo();

            imageReadInfo.Width = subBlock.Bounds.GetSize(ImageDimension.X);
            imageReadInfo.Height = subBlock.Bounds.GetSize(ImageDimension.Y);
            imageReadInfo.LineStride = subBlock.Stride;
            imageReadInfo.PixelType = subBlock.PixelType;
            // The buffer size uses the sub-block's stride rather than width times bytes per pixel,
            // so the bytes libtiff writes can be streamed into the sub-block unchanged; for
            // example, 512 rows with a 1024-byte stride need 524288 bytes.
            imageReadInfo.SizeBuffer = imageReadInfo.Height * imageReadInfo.LineStride;
            GlobalUnmanagedMemory buffer = new GlobalUnmanagedMemory(imageReadInfo.SizeBuffer);
            // The DataLock is held for as long as the raw pointer is in use, which covers both the
            // native read and the stream copy.
            using (new DataLock(buffer)) {
                imageReadInfo.PtrBuffer = buffer.GetPtr();


                // Unsupported layouts surface as NotImplementedException or ArgumentException.
                // Those leave readSuccess false, so the copy is skipped and the sub-block's pixels
                // are not filled. Any other exception propagates to the caller.
                bool readSuccess = false;
                try {
                    // Seek and ReadImage both act on the reader's current directory, so the pair
                    // must run under one lock. Otherwise a concurrent decode could move the
                    // directory between this seek and this read.
                    lock (this.libTiffLocker) {
                        this.libTiffReader.Seek(info.TiffDirectoryNumber);
                        this.libTiffReader.ReadImage(imageReadInfo);
                    }

                    readSuccess = true;
                } catch (NotImplementedException) {
                } catch (ArgumentException) {
                }

                if (readSuccess) {
                    // Exposes exactly SizeBuffer bytes of the filled unmanaged buffer as a stream,
                    // from which the sub-block copies its pixels.
                    using (Stream stream = new UnmanagedMemoryStream((byte*)buffer.GetPtr(), imageReadInfo.SizeBuffer)) {
                        subBlock.ReadPixelsFromStream(stream);
                    }
                }
            } // using(DataLock)

            // Freed only after the DataLock scope has ended.
            buffer.Dispose();
        }
        /*------------------------------------------------------------------------*/
        protected override void SaveCore(string fileName, ImageSavingOptions options) {
            // The format is registered for loading only.
            throw new NotSupportedException("Cannot save in OME-TIFF format");
        }
        /*------------------------------------------------------------------------*/
        protected override void InitializeSubBlockMetadataCore(ImageSubBlock subBlock, object codecParameters) {
            // Nothing is needed per sub-block, because all metadata is written to the document
            // once, during OpenCore.
            return;
        }
        /*------------------------------------------------------------------------*/
        protected override void DisposeCore(bool disposing) {
            // Setting the field to null after disposing makes a repeated call do nothing.
            if(disposing && libTiffReader != null) {
                libTiffReader.Dispose();
                libTiffReader = null;
            }
        }
        #endregion

        #region private members
        /// <summary>
        /// Decoder data attached to each sub-block in OpenCore: the fixed index of the TIFF
        /// directory that holds that sub-block's plane.
        /// </summary>
        private class InitializeSubBlockInfo {
            public InitializeSubBlockInfo(int tiffDirNo) {
                this.tiffDirectoryNo = tiffDirNo;
            }

            public int TiffDirectoryNumber {
                get { return this.tiffDirectoryNo; }
            }

            private readonly int tiffDirectoryNo;
        }
        /*------------------------------------------------------------------------*/
        private readonly Object libTiffLocker = new Object();

        /// <summary>
        /// The one open reader shared by all sub-blocks; it is null before a successful OpenCore
        /// and after DisposeCore.
        /// </summary>
        private ILibTiffRead libTiffReader;
        #endregion

        #region private static methodes
        /// <summary>
        /// Gets the class factory from the application service provider and opens the file for
        /// reading through it. A missing service or a null factory result is reported as an
        /// ApplicationException before the file is touched.
        /// </summary>
        private static ILibTiffRead CreateLibTiffReader(string fileName) {
            IClassFactoryService factoryService = ApplicationServiceProvider.Instance.GetService(typeof(IClassFactoryService)) as IClassFactoryService;
            if(factoryService == null) {
                throw new ApplicationException("Did not get ClassFactoryService.");
            }

            IOpenLibTiff libTiff = factoryService.CreateLibTiff();
            if(libTiff == null) {
                throw new ApplicationException("Did not get ClassFactoryService.");
            }

            return libTiff.TiffOpenRead(fileName);
        }
        /*------------------------------------------------------------------------*/
        private static OmeMetadataParser CreateMetadataHelper(ILibTiffRead reader) {
            // TIFF tag 270: ImageDescription
            byte[] buf = reader.GetFieldAsByte(270);
            // A buffer of zero or one byte counts as no description, so the OME parser is created
            // only from real content.
            if(buf != null && buf.Length > 1) {
                OmeMetadataParser parser = OmeMetadataParser.Create(buf);
                return parser;
            }

            return null;
        }
        /*------------------------------------------------------------------------*/
        private static SubsetBounds GetBoundsFromOmePixels(OmePixelsEx omePixels) {
            // Width and height are required. Z, T and C keep whatever SubsetBounds uses when they
            // are unset.
            if(omePixels.SizeX == null || omePixels.SizeY == null) {
                throw new ApplicationException("SizeX or SizeY not specified.");
            }

            SubsetBounds bounds = new SubsetBounds(omePixels.SizeX.Value, omePixels.SizeY.Value);
            if(omePixels.SizeZ != null) {
                bounds.SizeZ = omePixels.SizeZ.Value;
            }
            if(omePixels.SizeT != null) {
                bounds.SizeT = omePixels.SizeT.Value;
            }
            // RealSizeC, not SizeC, sets the channel count, which is the same count
            // BoundsToTiffDirNo prefers for the plane index.
            if(omePixels.RealSizeC != null) {
                bounds.SizeC = omePixels.RealSizeC.Value;
            }
            return bounds;
        }
        /*------------------------------------------------------------------------*/
        private static PixelType GetPixelType(OmePixels pixels, bool isRgb) {
            // Maps the 8- and 16-bit OME types to a gray or BGR pixel type according to isRgb; for
            // example, uint16 with isRgb true gives Bgr48. Any other type, uint32 included,
            // throws.
            switch(pixels.Type.Value) {
                case OmePixelType.uint8:
                    return isRgb ? PixelType.Bgr24 : PixelType.Gray8;

                case OmePixelType.uint16:
                    return isRgb ? PixelType.Bgr48 : PixelType.Gray16;

                default:
                    throw new ApplicationException("Pixeltype not implemented.");
            }
        }
        /*------------------------------------------------------------------------*/
        private static OmePixelsEx GetPixels(ILibTiffRead reader, OmeMetadataParser metadataParser) {
            OmePixelsEx pixels;
            if(metadataParser != null) {
                pixels = metadataParser.GetPixelsEx();

                // When the XML carries no valid per-channel RGB information, each of the SizeC
                // channels is marked non-RGB; SizeC must be set here, since its Value is read.
                if(!pixels.IsRgbInfoValid) {
                    pixels = new OmePixelsEx(pixels, Enumerable.Repeat<bool>(false, pixels.SizeC.Value));
                }
            }
            else {
                // Without OME XML, the layout is rebuilt from baseline TIFF tags.
                pixels = ReadPixtype(reader);
            }

            return pixels;
        }
        /*------------------------------------------------------------------------*/
        private static OmePixelsEx ReadPixtype(ILibTiffRead reader) {
            OmePixels pixels = new OmePixels();
            int? samplesPerPixel, bitsPerSample, planarConfigure;

            // TIFF tag 256: ImageWidth
            pixels.SizeX = reader.GetFieldAsInt(256);
            // Plain TIFF tags carry no physical pixel size here, so SetScaling sets nothing for
            // such files.
            pixels.PhysicalSizeX = null;

            // TIFF tag 257: ImageLength
            pixels.SizeY = reader.GetFieldAsInt(257);
            pixels.PhysicalSizeY = null;

            // TIFF tags 277: SamplesPerPixel, 258: BitsPerSample, 284: PlanarConfiguration
            samplesPerPixel = reader.GetFieldAsInt(277);
            bitsPerSample = reader.GetFieldAsInt(258);
            planarConfigure = reader.GetFieldAsInt(284);

            // A missing BitsPerSample tag leaves Type unset.
            if(bitsPerSample != null) {
                pixels.Type = BitsPerSample2OmePixelType(bitsPerSample.Value);
            }

            // planar configuration 1: contiguous, 2: separate
            if(planarConfigure != null && planarConfigure != 1) {
                // Only separate planes, value 2, turn samples into channels: SamplesPerPixel 3
                // with planar configuration 2 gives SizeC = 3. Contiguous, unknown or missing
                // configuration leaves SizeC unset.
                switch(planarConfigure) {
                    case 2:
                        pixels.SizeC = samplesPerPixel;
                        break;

                    default:
                        break;
                }
            }

            return new OmePixelsEx(pixels);
        }
        /*------------------------------------------------------------------------*/
        private static OmePixelType BitsPerSample2OmePixelType(int bitsPerSample) {
            // Unlisted sample widths fall through to the default label shared with 8, so 12 bits
            // maps to uint8 while 32 maps to uint32.
            switch(bitsPerSample) {
                default:
                case 8:
                    return OmePixelType.uint8;
                case 16:
                    return OmePixelType.uint16;
                case 32:
                    return OmePixelType.uint32;
            }
        }
        /*------------------------------------------------------------------------*/
        private static int BoundsToTiffDirNo(OmePixels pixels, SubsetBounds b) {
            // A dimension that the bounds do not mark as valid counts as index 0.
            int z = b.ValidZ ? b.StartZ : 0;
            int c = b.ValidC ? b.StartC : 0;
            int t = b.ValidT ? b.StartT : 0;

            // Missing sizes count as 1, so an absent dimension contributes nothing to the plane
            // index.
            int numZ = pixels.SizeZ ?? 1;
            OmePixelsEx pixelsEx = pixels as OmePixelsEx;
            // RealSizeC is used when pixels is an OmePixelsEx and has it; otherwise SizeC, and
            // otherwise 1.
            int numC = (pixelsEx != null ? pixelsEx.RealSizeC : null) ?? pixels.SizeC ?? 1;
            int numT = pixels.SizeT ?? 1;

            // DimensionOrder must be set, and an order not listed below throws
            // ApplicationException.
            switch(pixels.DimensionOrder.Value) {
                case OmePixelsDimensionOrder.XYZCT:
                    // Plane index for the dimension order: the letter right after XY varies
                    // fastest. For XYZCT with numZ = 3 and numC = 2, the plane z = 1, c = 1, t = 2
                    // maps to 2*3*2 + 1*3 + 1 = 16. The sizes come from SizeZ, RealSizeC (else
                    // SizeC) and SizeT,
                    // not from the document bounds.
                    return t * numZ * numC + c * numZ + z;

                case OmePixelsDimensionOrder.XYZTC:
                    // With numZ = 3 and numT = 4, the plane z = 2, t = 1, c = 1 maps to 1*3*4 +
                    // 1*3 + 2 = 17.
                    return c * numZ * numT + t * numZ + z;

                case OmePixelsDimensionOrder.XYCTZ:
                    // With numC = 2 and numT = 4, the plane c = 1, t = 3, z = 1 maps to 1*2*4 +
                    // 3*2 + 1 = 15.
                    return z * numC * numT + t * numC + c;

                case OmePixelsDimensionOrder.XYCZT:
                    // With numC = 2 and numZ = 3, the plane c = 1, z = 2, t = 1 maps to 1*3*2 +
                    // 2*2 + 1 = 11.
                    return t * numZ * numC + z * numC + c;

                case OmePixelsDimensionOrder.XYTCZ:
                    // With numT = 4 and numC = 2, the plane t = 3, c = 1, z = 1 maps to 1*2*4 +
                    // 1*4 + 3 = 15.
                    return z * numC * numT + c * numT + t;

                case OmePixelsDimensionOrder.XYTZC:
                    // With numT = 4 and numZ = 3, the plane t = 1, z = 2, c = 1 maps to 1*4*3 +
                    // 2*4 + 1 = 21.
                    return c * numT * numZ + z * numT + t;

                default:
                    throw new ApplicationException("Illegal DimensionOrder");
            }
        }
        /*------------------------------------------------------------------------*/
        private static void SetDisplaySettings(
          ImageDocument imageDocument,
          OmePixelsEx pixels,
          OmeMetadataParser metadataParser
        ) {
            // Channels with no OME channel entry keep their default display settings.
            for(int i = 0; i < imageDocument.Bounds.SizeC; i++) {
                OmeChannel ch = metadataParser.GetChannel(i);
                if(ch != null) {
                    // A null isRgb leaves the color mode untouched. False selects Color mode and
                    // applies the XML channel color if there is one. True selects None.
                    bool? isRgb = pixels.GetIsRgb(i);
                    if(!(isRgb ?? true)) {
                        imageDocument.Metadata.DisplaySetting.Channels[i].ColorMode = CyriTix.View.ChannelColorModes.Color;
                        Color? color = ch.GetChannelColor();
                        if(color != null) {
                            imageDocument.Metadata.DisplaySetting.Channels[i].Color = color.Value;
                        }
                    }
                    if(isRgb ?? false) { // RGB 
                        imageDocument.Metadata.DisplaySetting.Channels[i].ColorMode = CyriTix.View.ChannelColorModes.None;
                    }
                    // The XML name is applied first and may be replaced by the fluor name in the
                    // loop below.
                    if(!String.IsNullOrEmpty(ch.Name)) {
                        imageDocument.Metadata.DisplaySetting.Channels[i].Name = ch.Name;
                    }
                }
            }

            // This runs after the first loop, so a non-empty Fluor in the information metadata
            // overrides both the dye name and the display name. The Count check keeps the index
            // inside the information channel list.
            if(imageDocument.Metadata.Information.HasImage
              && imageDocument.Metadata.Information.Image.HasDimensions
              && imageDocument.Metadata.Information.Image.Dimensions.HasChannels) {
                for(int i = 0; i < imageDocument.Bounds.SizeC; i++) {
                    if(i < imageDocument.Metadata.Information.Image.Dimensions.Channels.Count) {
                        DimensionChannelMetadata chMd = imageDocument.Metadata.Information.Image.Dimensions.Channels[i];
                        if(!String.IsNullOrEmpty(chMd.Fluor)) {
                            imageDocument.Metadata.DisplaySetting.Channels[i].DyeName = chMd.Fluor;
                            imageDocument.Metadata.DisplaySetting.Channels[i].Name = chMd.Fluor;
                        }
                    }
                }
            }
        }
        /*------------------------------------------------------------------------*/
        private static void SetScaling(ImageDocument imageDocument, OmePixelsEx pixels) {
            double x, y, z;

            // X and Y are set only as a pair, and neither may be NaN. Values are rounded to five
            // decimals and taken as micrometers; for example, 0.1234567 becomes 0.12346 µm.
            if(pixels.PhysicalSizeX != null && pixels.PhysicalSizeY != null && !Single.IsNaN(pixels.PhysicalSizeX.Value) && !Single.IsNaN(pixels.PhysicalSizeY.Value)) {
                x = Math.Round((double)pixels.PhysicalSizeX.Value, 5);
                y = Math.Round((double)pixels.PhysicalSizeY.Value, 5);

                imageDocument.Metadata.Scaling[ImageDimension.X] = DistanceUnitItem.FromMicrometers(x);
                imageDocument.Metadata.Scaling[ImageDimension.Y] = DistanceUnitItem.FromMicrometers(y);

                // The unit format is applied after the FromMicrometers items are assigned, since
                // it is set on the item now stored in Scaling.
                imageDocument.Metadata.Scaling[ImageDimension.X].DefaultUnitFormat = "µm";
                imageDocument.Metadata.Scaling[ImageDimension.Y].DefaultUnitFormat = "µm";
            }

            // Z is handled independently of X and Y and is set whenever PhysicalSizeZ is present
            // and not NaN.
            if(pixels.PhysicalSizeZ != null && !Single.IsNaN(pixels.PhysicalSizeZ.Value)) {
                z = Math.Round((double)pixels.PhysicalSizeZ.Value, 5);

                imageDocument.Metadata.Scaling[ImageDimension.Z] = DistanceUnitItem.FromMicrometers(z);
                imageDocument.Metadata.Scaling[ImageDimension.Z].DefaultUnitFormat = "µm";
            }
        }

        /// <summary>
        /// Sets the Metadata for Document, Channels and Image.
        /// </summary>
        private static void SetDocumentMetadata(ImageDocument imageDocument, OmePixelsEx pixels, OmeMetadataParser metadataParser) {
            // Gathers the pixel types of all typed channels so the image-wide type can be chosen
            // after the loop.
            List<PixelType> pixelTypes = new List<PixelType>(imageDocument.Bounds.SizeC);

            // The description and acquisition date are copied only when the parser returns a
            // value, so any existing document values are otherwise kept.
            string description = metadataParser.GetDescripton();
            if(description != null) {
                imageDocument.Metadata.Information.Document.Description = description;
            }

            DateTime? dt = metadataParser.GetAcquiredDate();
            if(dt.HasValue) {
                imageDocument.Metadata.Information.Image.AcquisitionDateAndTime = dt.Value;
            }

            for(int i = 0; i < imageDocument.Bounds.SizeC; i++) {
                // Relies on OpenCore having sized this list to the channel count before this call.
                DimensionChannelMetadata chMd = imageDocument.Metadata.Information.Image.Dimensions.Channels[i];

                // A channel without a pixel type keeps its default PixelType and is left out of
                // the image-wide choice.
                PixelType? pixelType = pixels.GetPixelType(i);

                if(pixelType.HasValue) {
                    chMd.PixelType = pixelType.Value;
                    chMd.ComponentBitCount = PixelHelper.GetComponentBitCount(pixelType.Value);
                    pixelTypes.Add(pixelType.Value);
                }


                // Every value below is copied only when the XML specifies it; absent values leave
                // the channel metadata as it was.
                OmeChannel ch = metadataParser.GetChannel(i);
                if(ch != null) {
                    if(ch.ExcitationWavelength != null) {
                        chMd.ExcitationWavelength = ch.ExcitationWavelength.Value;
                    }

                    if(ch.EmissionWavelength != null) {
                        chMd.EmissionWavelength = ch.EmissionWavelength.Value;
                    }

                    if(!String.IsNullOrEmpty(ch.Fluor)) {
                        chMd.Fluor = ch.Fluor;
                    }

                    if(ch.PinholeSize != null) {
                        chMd.PinholeSize = ch.PinholeSize.Value;
                    }

                    Color? chColor = ch.GetChannelColor();
                    if(chColor != null) {
                        chMd.Color = chColor.Value;
                    }

                    if(ch.AcquisitionMode != null) {
                        // The acquisition mode, contrast method and illumination type are stored
                        // as the names of their enum members, not as numbers.
                        chMd.AcquisitionMode = Enum.GetName(typeof(OmeChannelAcquisitionMode), ch.AcquisitionMode.Value);
                    }

                    if(ch.ContrastMethod != null) {
                        chMd.ContrastMethod = Enum.GetName(typeof(OmeChannelContrastMethod), ch.ContrastMethod.Value);
                    }

                    if(ch.IlluminationType != null) {
                        chMd.IlluminationType = Enum.GetName(typeof(OmeChannelIlluminationType), ch.IlluminationType.Value);
                    }

                    // Multiphoton acquisition overrides the mode and contrast method written just
                    // above. A pinhole size gives LaserScanningConfocalMicroscopy, otherwise
                    // WideField, and the contrast method becomes MultiPhotonFluorescence.
                    if(ch.AcquisitionMode != null && ch.AcquisitionMode.Value == OmeChannelAcquisitionMode.MultiPhotonMicroscopy) {
                        chMd.AcquisitionMode = ch.PinholeSize != null ? "LaserScanningConfocalMicroscopy" : "WideField";

                        chMd.ContrastMethod = "MultiPhotonFluorescence";
                    }

                    // A detector settings entry is created whenever the element exists, even if
                    // none of its values is specified; only the values flagged as specified are
                    // copied.
                    if(ch.DetectorSettings != null) {
                        ChannelDetectorSettingsMetadata detectorSettingsMd = new ChannelDetectorSettingsMetadata();
                        if(!String.IsNullOrEmpty(ch.DetectorSettings.ID)) {
                            ObjectReference detectorRef = new ObjectReference() { Id = ch.DetectorSettings.ID };
                            detectorSettingsMd.DetectorRef = detectorRef;
                        }
                        if(ch.DetectorSettings.OffsetSpecified) {
                            detectorSettingsMd.Offset = ch.DetectorSettings.Offset;
                        }
                        if(ch.DetectorSettings.VoltageSpecified) {
                            detectorSettingsMd.Voltage = ch.DetectorSettings.Voltage;
                        }
                        if(ch.DetectorSettings.ReadOutRateSpecified) {
                            detectorSettingsMd.ReadOutRate = ch.DetectorSettings.ReadOutRate;
                        }
                        if(ch.DetectorSettings.GainSpecified) {
                            detectorSettingsMd.Gain = ch.DetectorSettings.Gain;
                        }
                        if(ch.DetectorSettings.BinningSpecified) {
                            // An unlisted binning value leaves BinningString unset.
                            switch(ch.DetectorSettings.Binning) {
                                case OMEDetectorSettingsBinning.Item1x1:
                                    detectorSettingsMd.BinningString = "1x1";
                                    break;
                                case OMEDetectorSettingsBinning.Item2x2:
                                    detectorSettingsMd.BinningString = "2x2";
                                    break;
                                case OMEDetectorSettingsBinning.Item4x4:
                                    detectorSettingsMd.BinningString = "4x4";
                                    break;
                                case OMEDetectorSettingsBinning.Item8x8:
                                    detectorSettingsMd.BinningString = "8x8";
                                    break;
                                case OMEDetectorSettingsBinning.Other:
                                    detectorSettingsMd.BinningString = "Other";
                                    break;
                                default:
                                    break;
                            }
                        }
                        chMd.DetectorSettings = detectorSettingsMd;
                    }
                }
            }

            // The image-wide type is the highest-ranked type found; for example, channels Gray8
            // and Gray16 give Gray16. When no channel is typed, the image defaults are kept.
            if(pixelTypes.Count > 0) {
                imageDocument.Metadata.Information.Image.PixelType = FindLargestPixelType(pixelTypes);
                imageDocument.Metadata.Information.Image.ComponentBitCount = PixelHelper.GetComponentBitCount(imageDocument.Metadata.Information.Image.PixelType);
            }

            SetInstrumentMetadata(imageDocument, metadataParser);
        }

        /// <summary>
        /// Sets the metadata for Instrument/Microscope, Objective and Detector.
        /// </summary>
        private static void SetInstrumentMetadata(ImageDocument imageDocument, OmeMetadataParser metadataParser) {
            #region Microscope
            // The microscope and objective use the fixed ids Microscope:0 and Objective:0. The
            // image references each one only when at least one of its attributes was non-empty.
            string instrumentRef = metadataParser.GetInstrumentRef();

            if(!String.IsNullOrEmpty(instrumentRef)) {
                string model = metadataParser.GetFromInstrumentsMicroscope(instrumentRef, "Model");
                string manufacturer = metadataParser.GetFromInstrumentsMicroscope(instrumentRef, "Manufacturer");
                string lotNumber = metadataParser.GetFromInstrumentsMicroscope(instrumentRef, "LotNumber");
                string serialNumber = metadataParser.GetFromInstrumentsMicroscope(instrumentRef, "SerialNumber");
                string type = metadataParser.GetFromInstrumentsMicroscope(instrumentRef, "Type");

                if(!String.IsNullOrEmpty(model) || !String.IsNullOrEmpty(manufacturer) || !String.IsNullOrEmpty(lotNumber) || !String.IsNullOrEmpty(serialNumber) || !String.IsNullOrEmpty(type)) {
                    InstrumentMicroscopeMetadata microscopeMd = imageDocument.Metadata.Information.Instrument.Microscopes.Open("Microscope:0");

                    if(!String.IsNullOrEmpty(model))
                        microscopeMd.Manufacturer.Model = model;
                    if(!String.IsNullOrEmpty(manufacturer))
                        microscopeMd.Manufacturer.Manufacturer = manufacturer;
                    if(!String.IsNullOrEmpty(lotNumber))
                        microscopeMd.Manufacturer.LotNumber = lotNumber;
                    if(!String.IsNullOrEmpty(serialNumber))
                        microscopeMd.Manufacturer.SerialNumber = serialNumber;
                    // The microscope type is taken only when it exactly matches one of five names,
                    // using ordinal, case-sensitive comparison.
                    if(!String.IsNullOrEmpty(type) && (String.CompareOrdinal(type, "Upright") == 0 || String.CompareOrdinal(type, "Inverted") == 0 || String.CompareOrdinal(type, "Dissection") == 0 || String.CompareOrdinal(type, "Electrophysiology") == 0 || String.CompareOrdinal(type, "Other") == 0))
                        microscopeMd.Type = type;

                    imageDocument.Metadata.Information.Image.MicroscopeRef.Id = "Microscope:0";
                }
            }
            #endregion

            #region Objective
            string medium = metadataParser.GetObjectiveSettingsAttribute("Medium");
            // The medium must be one of the names accepted by IsValidMedium; anything else leaves
            // the setting unchanged.
            if(!String.IsNullOrEmpty(medium) && IsValidMedium(medium)) {
                imageDocument.Metadata.Information.Image.ObjectiveSettings.Medium = medium;
            }

            string refractiveIndex = metadataParser.GetObjectiveSettingsAttribute("RefractiveIndex");

            double d;
            // Parsed with the invariant culture, so "1.518" reads as 1.518 on any system locale;
            // NaN and infinite results are rejected.
            if(!String.IsNullOrEmpty(refractiveIndex) && Double.TryParse(refractiveIndex, NumberStyles.Float, CultureInfo.InvariantCulture, out d) && !Double.IsNaN(d) && !Double.IsInfinity(d)) {
                imageDocument.Metadata.Information.Image.ObjectiveSettings.RefractiveIndex = d;
            }

            string correctionCollar = metadataParser.GetObjectiveSettingsAttribute("CorrectionCollar");

            double d2;
            if(!String.IsNullOrEmpty(correctionCollar) && Double.TryParse(correctionCollar, NumberStyles.Float, CultureInfo.InvariantCulture, out d2) && !Double.IsNaN(d2) && !Double.IsInfinity(d2)) {
                imageDocument.Metadata.Information.Image.ObjectiveSettings.CorrectionCollar = d2;
            }

            // Objective details are looked up by the objective ID from the settings together with
            // the instrument reference found above.
            string objectiveID = metadataParser.GetObjectiveSettingsAttribute("ID");
            if(!String.IsNullOrEmpty(objectiveID)) {
                string model = metadataParser.GetFromInstrumentsObjective(instrumentRef, objectiveID, "Model");
                string manufacturer = metadataParser.GetFromInstrumentsObjective(instrumentRef, objectiveID, "Manufacturer");
                string lotNumber = metadataParser.GetFromInstrumentsObjective(instrumentRef, objectiveID, "LotNumber");
                string serialNumber = metadataParser.GetFromInstrumentsObjective(instrumentRef, objectiveID, "SerialNumber");
                string correction = metadataParser.GetFromInstrumentsObjective(instrumentRef, objectiveID, "Correction");
                string immersion = metadataParser.GetFromInstrumentsObjective(instrumentRef, objectiveID, "Immersion");
                string nominalMagnification = metadataParser.GetFromInstrumentsObjective(instrumentRef, objectiveID, "NominalMagnification");
                string workingDistance = metadataParser.GetFromInstrumentsObjective(instrumentRef, objectiveID, "WorkingDistance");
                string lensNA = metadataParser.GetFromInstrumentsObjective(instrumentRef, objectiveID, "LensNA");
                string calibratedMagnification = metadataParser.GetFromInstrumentsObjective(instrumentRef, objectiveID, "CalibratedMagnification");

                if(!String.IsNullOrEmpty(model) || !String.IsNullOrEmpty(manufacturer) || !String.IsNullOrEmpty(lotNumber) || !String.IsNullOrEmpty(serialNumber) || !String.IsNullOrEmpty(correction) || !String.IsNullOrEmpty(immersion) || !String.IsNullOrEmpty(nominalMagnification) || !String.IsNullOrEmpty(workingDistance) || !String.IsNullOrEmpty(lensNA) || !String.IsNullOrEmpty(calibratedMagnification)) {
                    InstrumentObjectiveMetadata objectiveMd = imageDocument.Metadata.Information.Instrument.Objectives.Open("Objective:0");

                    if(!String.IsNullOrEmpty(model))
                        objectiveMd.Manufacturer.Model = model;
                    if(!String.IsNullOrEmpty(manufacturer))
                        objectiveMd.Manufacturer.Manufacturer = manufacturer;
                    if(!String.IsNullOrEmpty(lotNumber))
                        objectiveMd.Manufacturer.LotNumber = lotNumber;
                    if(!String.IsNullOrEmpty(serialNumber))
                        objectiveMd.Manufacturer.SerialNumber = serialNumber;
                    if(!String.IsNullOrEmpty(correction) && IsValidCorrection(correction))
                        objectiveMd.Correction = correction;
                    if(!String.IsNullOrEmpty(immersion) && IsValidImmersion(immersion))
                        objectiveMd.Immersion = immersion;

                    double d3;
                    // Of the parsed objective numbers, only the nominal magnification also rejects
                    // negative values.
                    if(!String.IsNullOrEmpty(nominalMagnification) && Double.TryParse(nominalMagnification, NumberStyles.Float, CultureInfo.InvariantCulture, out d3) && !Double.IsNaN(d3) && !Double.IsInfinity(d3) && d3 >= 0)
                        objectiveMd.NominalMagnification = d3;

                    double d4;
                    if(!String.IsNullOrEmpty(workingDistance) && Double.TryParse(workingDistance, NumberStyles.Float, CultureInfo.InvariantCulture, out d4) && !Double.IsNaN(d4) && !Double.IsInfinity(d4))
                        objectiveMd.WorkingDistance = d4;

                    double d5;
                    if(!String.IsNullOrEmpty(lensNA) && Double.TryParse(lensNA, NumberStyles.Float, CultureInfo.InvariantCulture, out d5) && !Double.IsNaN(d5) && !Double.IsInfinity(d5))
                        objectiveMd.LensNA = d5;

                    double d6;
                    if(!String.IsNullOrEmpty(calibratedMagnification) && Double.TryParse(calibratedMagnification, NumberStyles.Float, CultureInfo.InvariantCulture, out d6) && !Double.IsNaN(d6) && !Double.IsInfinity(d6))
                        objectiveMd.CalibratedMagnification = d6;

                    imageDocument.Metadata.Information.Image.ObjectiveSettings.ObjectiveRef.Id = "Objective:0";
                }
            }
            #endregion

            #region Detectors
            // Each detector of the instrument is opened under its own id, not a fixed one, when it
            // has any non-empty manufacturer field or a valid type.
            foreach(string id in metadataParser.EnumerateInstrumentDetectorIds(instrumentRef)) {
                string model = metadataParser.GetFromInstrumentsDetector(instrumentRef, id, "Model");
                string manufacturer = metadataParser.GetFromInstrumentsDetector(instrumentRef, id, "Manufacturer");
                string lotNumber = metadataParser.GetFromInstrumentsDetector(instrumentRef, id, "LotNumber");
                string serialNumber = metadataParser.GetFromInstrumentsDetector(instrumentRef, id, "SerialNumber");
                string type = metadataParser.GetFromInstrumentsDetector(instrumentRef, id, "Type");

                if(!String.IsNullOrEmpty(model) || !String.IsNullOrEmpty(manufacturer) || !String.IsNullOrEmpty(lotNumber) || !String.IsNullOrEmpty(serialNumber) || IsValidDetectorType(type)) {
                    InstrumentDetectorMetadata detectorMd = imageDocument.Metadata.Information.Instrument.Detectors.Open(id);

                    if(!String.IsNullOrEmpty(model))
                        detectorMd.Manufacturer.Model = model;
                    if(!String.IsNullOrEmpty(manufacturer))
                        detectorMd.Manufacturer.Manufacturer = manufacturer;
                    if(!String.IsNullOrEmpty(lotNumber))
                        detectorMd.Manufacturer.LotNumber = lotNumber;
                    if(!String.IsNullOrEmpty(serialNumber))
                        detectorMd.Manufacturer.SerialNumber = serialNumber;
                    if(IsValidDetectorType(type))
                        detectorMd.Type = type;
                }
            }
            #endregion
        }

        /// <summary>
        /// This method returns true if the given parameter equals a valid detector type.
        /// </summary>
        private static bool IsValidDetectorType(string str) {
            // Exact ordinal match against fourteen names; a null or empty string gives false.
            if(!String.IsNullOrEmpty(str)) {
                if(String.CompareOrdinal(str, "CCD") == 0 || String.CompareOrdinal(str, "IntensifiedCCD") == 0 || String.CompareOrdinal(str, "AnalogVideo") == 0 || String.CompareOrdinal(str, "PMT") == 0 || String.CompareOrdinal(str, "Photodiode") == 0 || String.CompareOrdinal(str, "Spectroscopy") == 0 || String.CompareOrdinal(str, "LifetimeImaging") == 0 || String.CompareOrdinal(str, "CorrelationSpectroscopy") == 0 || String.CompareOrdinal(str, "FTIR") == 0 || String.CompareOrdinal(str, "EMCCD") == 0 || String.CompareOrdinal(str, "APD") == 0 || String.CompareOrdinal(str, "CMOS") == 0 || String.CompareOrdinal(str, "EBCCD") == 0 || String.CompareOrdinal(str, "Other") == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// This method returns true if the given parameter equals a valid medium.
        /// </summary>
        private static bool IsValidMedium(string str) {
            // An exact, case-sensitive match against five names, so "oil" is rejected.
            if(String.CompareOrdinal(str, "Air") == 0 || String.CompareOrdinal(str, "Oil") == 0 || String.CompareOrdinal(str, "Water") == 0 || String.CompareOrdinal(str, "Glycerol") == 0 || String.CompareOrdinal(str, "Other") == 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// This method returns true if the given parameter equals a valid immersion.
        /// </summary>
        private static bool IsValidImmersion(string str) {
            // An exact, case-sensitive match against seven immersion names.
            if(String.CompareOrdinal(str, "Oil") == 0 || String.CompareOrdinal(str, "Water") == 0 || String.CompareOrdinal(str, "WaterDipping") == 0 || String.CompareOrdinal(str, "Air") == 0 || String.CompareOrdinal(str, "Multi") == 0 || String.CompareOrdinal(str, "Glycerol") == 0 || String.CompareOrdinal(str, "Other") == 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// This method returns true if the given parameter equals a valid correction.
        /// </summary>
        private static bool IsValidCorrection(string str) {
            // An exact, case-sensitive match against fifteen correction names.
            if(String.CompareOrdinal(str, "UV") == 0 || String.CompareOrdinal(str, "PlanApo") == 0 || String.CompareOrdinal(str, "PlanFluor") == 0 || String.CompareOrdinal(str, "SuperFluor") == 0 || String.CompareOrdinal(str, "VioletCorrected") == 0 || String.CompareOrdinal(str, "Achro") == 0 || String.CompareOrdinal(str, "Achromat") == 0 || String.CompareOrdinal(str, "Fluor") == 0 || String.CompareOrdinal(str, "Fl") == 0 || String.CompareOrdinal(str, "Fluar") == 0 || String.CompareOrdinal(str, "Neofluar") == 0 || String.CompareOrdinal(str, "Fluotar") == 0 || String.CompareOrdinal(str, "Apo") == 0 || String.CompareOrdinal(str, "PlanNeofluar") == 0 || String.CompareOrdinal(str, "Other") == 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Scans a fixed priority list from Bgr96Float down to Gray8 and returns the first type
        /// present; for example, {Gray16, Bgr24} gives Bgr24. Types outside the list are ignored,
        /// and Gray8 is returned when none match.
        /// </summary>
        private static PixelType FindLargestPixelType(IEnumerable<PixelType> pixelTypes) {
            List<PixelType> types = new List<PixelType>() {
        PixelType.Bgr96Float,
        PixelType.Bgr48,
        PixelType.Bgr24,
        PixelType.Gray32Float,
        PixelType.Gray16,
        PixelType.Gray8
      };

            foreach(var t in types) {
                if(pixelTypes.Contains(t)) return t;
            }

            return PixelType.Gray8;
        }

        /// <summary>
        /// Checks each channel index from StartC across SizeC channels. The first channel without a
        /// supported pixel type stops the open with a localized InvalidDataException.
        /// </summary>
        private static void CheckPixelTypesForValidity(OmePixelsEx pixels, SubsetBounds documentBounds) {
            for(int i = documentBounds.StartC; i < documentBounds.StartC + documentBounds.SizeC; i++) {

                if(pixels.GetPixelType(i) == null) {
                    OmePixelType? t = pixels.Type;
                    string msg = Localizer.Instance.GetString("ImageCodec_UnsupportedPixelType", "The file contains an unsupported pixeltype{0}.");
                    // The placeholder receives the OME type name in quotes, for example "
                    // 'uint32'", when Type is set, and an empty string otherwise.
                    msg = String.Format(msg, t != null ? (" '" + t.Value + "'") : String.Empty);
                    throw new InvalidDataException(msg);
                }
            }
        }
        #endregion
    }
}
