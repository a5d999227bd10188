/*
 * Reads and writes image documents stored as OLE compound files. An "Image" storage holds a root
 * header stream and one "Item(n)" child storage per subblock, each with its own header and pixels.
 * Opening reads only the structure and metadata, registers this codec as each subblock's decoder
 * with its item index, and closes the file again; InitializeSubBlockDataCore later reopens the
 * file on demand to load one item's pixels. Saving creates a new file and writes tags, the root
 * header and one item per full-scale subblock with uncompressed pixels. Loaded pixels may be raw,
 * JPEG, or chunk-compressed data read through a nested forward-only stream, and a shared lock
 * object guards the compound file handle used by all of these steps.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using CyriTix;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Win32.Storage;
using System.Linq;
using Zenlelio.Micro.Utilities;
using System.Reflection;
using CyriTix.View;
using Zenlelio.Micro;

namespace CyriTix.Codecs
{
	/// <summary>
	/// This class represents the ZVI OLE compound file image codec.
	/// </summary>
	[PlugIn(typeof(FileTypeInfo))]
	public sealed class ZviImageCodec : ImageCodec, IVerifySaveExtension
	{
		#region Class ZviLzwDecompressStream

        /// <summary>
        /// Presents the compressed pixel data that follows the marker in an item stream as a
        /// forward-only readable stream. It refills a 512 KiB output buffer by inflating one
        /// length-prefixed chunk at a time from the underlying OLE stream, so ReadPixelsFromStream
        /// can read exact byte counts without knowing the chunk layout.
        /// </summary>
        internal class ZviLzwDecompressStream : Stream
        {
            #region ICSharpCodeInflater

            /// <summary>
            /// Wraps an inflater object created from an assembly-qualified type name and drives it
            /// through reflection, so that library is only loaded when the first compressed item is
            /// actually read.
            /// </summary>
            private sealed class ICSharpCodeInflater
            {
                /// <summary>
                /// Fills buf from offset with up to len decompressed bytes from the input last
                /// given to SetInput and returns the count; the Read loop treats a return of zero
                /// as the sign that the current chunk is used up.
                /// </summary>
                public int Inflate(byte[] buf, int offset, int len)
                {
                    Initialize();
                    return (int)inflateMethod.Invoke(inflater, new object[] { buf, offset, len });
                }

                /// <summary>
                /// Hands one whole compressed chunk to the inflater; the Read loop calls this each
                /// time Inflate has returned zero and a new length prefix has been read.
                /// </summary>
                public void SetInput(byte[] buf)
                {
                    Initialize();
                    setInputMethod.Invoke(inflater, new object[] { buf });
                }

                /// <summary>
                /// Creates the inflater and looks up its Inflate(byte[], int, int) and
                /// SetInput(byte[]) overloads once, on the first call to either public method; the
                /// false argument goes to the inflater's constructor. Later calls skip the lookup
                /// because initializeDone stays true.
                /// </summary>
                private void Initialize()
                {
                    if (!initializeDone)
                    {
                        inflater = Helpers.ObjectFromString("ICSharpCode.SharpZipLib, Version=0.84.0.0, Culture=neutral, PublicKeyToken=1b03e6acf1164f73", "ICSharpCode.SharpZipLib.Zip.Compression.Inflater", new object[] { false });
                        inflateMethod = inflater.GetType().GetMethod("Inflate", new Type[] { typeof(byte[]), typeof(int), typeof(int) });
                        setInputMethod = inflater.GetType().GetMethod("SetInput", new Type[] { typeof(byte[]) });

                        initializeDone = true;
                    }
                }

                private MethodInfo inflateMethod;
                private MethodInfo setInputMethod;
                private object inflater;
                private bool initializeDone;
            }

            #endregion

            /// <summary>
            /// Source of the length-prefixed chunks; it is read forward only and is left positioned
            /// just after the last chunk consumed.
            /// </summary>
            private OleStream oleStream;
            /// <summary>
            /// curPos and bytesRead delimit the unread part of buffer: the bytes from curPos up to
            /// bytesRead are decompressed but not yet returned. Both start at zero, so the first
            /// Read refills at once.
            /// </summary>
            private int curPos;
            private int bytesRead;
            private ICSharpCodeInflater inflate = new ICSharpCodeInflater();
            /// <summary>
            /// Output buffer of 524288 bytes. One Inflate call writes at most this many bytes, so a
            /// chunk that expands to more is drained over several refills.
            /// </summary>
            private byte[] buffer = new byte[1024 * 512];

            internal ZviLzwDecompressStream(OleStream oleStream)
            {
                this.oleStream = oleStream;
            }

            #region Implementation of abstract Stream class

            public override bool CanRead
            {
                get
                {
                    return true;
                }
            }

            public override bool CanSeek
            {
                get
                {
                    return false;
                }
            }

            public override bool CanWrite
            {
                get
                {
                    return false;
                }
            }

            public override long Length
            {
                get
                {
                    // Length, Position, Seek, SetLength and Write all throw, because the stream
                    // only knows how much it has decompressed so far and not the total; callers
                    // must read sequentially.
                    throw new NotImplementedException();
                }
            }

            public override long Position
            {
                get
                {
                    throw new NotImplementedException();
                }
                set
                {
                    throw new NotImplementedException();
                }
            }

            /// <summary>
            /// Copies count bytes into destBuffer, refilling buffer as needed, and returns how many
            /// bytes it delivered; a short count means the chunk stream ended. Example: with curPos
            /// 500, bytesRead 1000 and count 800, the else branch copies 500 bytes, leaves count at
            /// 300 and refills; the next pass copies 300 and returns 800.
            /// </summary>
            public override int Read(byte[] destBuffer, int offset, int count)
            {
                int result = 0;
                while (true)
                {
                    // Fast path: the bytes still buffered cover the whole request, so they are
                    // copied and curPos advances without touching the inflater.
                    if ((this.curPos + count) <= this.bytesRead)
                    {
                        result += count;
                        Array.Copy(this.buffer, this.curPos, destBuffer, offset, count);
                        this.curPos += count;
                        return result;
                    }
                    else
                    {
                        // Whatever is left in the current buffer is drained first. copyBytes is
                        // zero on the first call because both fields start at zero.
                        int copyBytes = this.bytesRead - this.curPos;
                        result += copyBytes;

                        Array.Copy(this.buffer, this.curPos, destBuffer, offset, copyBytes);
                        offset += copyBytes;
                        count -= copyBytes;

                        // Read next chunk
                        this.curPos = 0;
                        // The inflater is first asked for more output from the chunk it already
                        // holds; a new chunk is read from the OLE stream only when this returns
                        // nothing.
                        this.bytesRead = this.inflate.Inflate(this.buffer, this.curPos, this.buffer.Length - this.curPos);
                        if (this.bytesRead == 0)
                        {
                            // Read next chunk of compressed data
                            byte[] b = new byte[4];

                            // Each chunk is a 4-byte size followed by that many compressed bytes.
                            // If the size cannot be read, the compressed data has ended and result
                            // holds the bytes delivered so far.
                            if (this.oleStream.Read(b, 4) == 0)
                                return result; // End of compressed data

                            int compressedSize = BitConverter.ToInt32(b, 0);
                            // The current position and the stream end are measured so the declared
                            // chunk size can be checked against the bytes that actually remain;
                            // the position is restored before the chunk is read. Example: at
                            // position 100 in a 1100-byte stream, a size of 1001 is rejected and a
                            // size of 1000 is accepted.
                            long position = this.oleStream.Seek(0, SeekOrigin.Current);
                            long length = this.oleStream.Seek(0, SeekOrigin.End);
                            this.oleStream.Seek(position, SeekOrigin.Begin);
                            if (compressedSize < 0 || compressedSize > length - position)
                            {
                                throw new InvalidDataException("Invalid compressed chunk size");
                            }
                            // The whole chunk is read into memory before inflating; the size check
                            // above limits this allocation to the bytes left in the stream.
                            byte[] compData = new byte[compressedSize];
                            this.oleStream.Read(compData, compressedSize);
                            this.inflate.SetInput(compData);
                            // The loop then repeats with the refilled buffer. curPos stays 0, so
                            // the fast-path test compares count with the freshly inflated byte
                            // count.
                            this.bytesRead = this.inflate.Inflate(this.buffer, this.curPos, this.buffer.Length - this.curPos);
                        }
                    }
                }
            }

            public override void Flush()
            {
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new NotImplementedException();
            }

            public override void SetLength(long value)
            {
                throw new NotImplementedException();
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                throw new NotImplementedException();
            }

            #endregion
        }

		#endregion

        #region Private types

        /// <summary>
        /// Lets SubsetBounds serve as dictionary keys for SaveCore's per-group tile counter.
        /// Equality is Matches and the hash is the string from GetKey(true), so any two bounds that
        /// Matches reports equal must give the same key string, or lookups would miss them.
        /// </summary>
        private sealed class SubsetBoundsEqualityComparer : IEqualityComparer<SubsetBounds>
        {
            public bool Equals(SubsetBounds x, SubsetBounds y)
            {
                return x.Matches(y);
            }

            public int GetHashCode(SubsetBounds obj)
            {
                return obj.GetKey(true).GetHashCode();
            }
        }

        /// <summary>
        /// Well placement of the single scene being saved, copied from the scene's shape metadata.
        /// It is written as mark-and-find tags into the document tags, the root header and every
        /// item header.
        /// </summary>
        private class ZVISceneInformation
        {
            public int WellRowNumber { get; set; }
            public int WellColumnNumber { get; set; }
            public string WellName { get; set; }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Serializes access to oleCompoundFile and storageOwnerThread across structure loading,
        /// on-demand pixel loading and the open and close calls, which may come from different
        /// threads.
        /// </summary>
        private object syncObject = new object();

		/// <summary>
		/// Gets or sets a value indicating whether to keep the image file open as long as the pixels of at least 
		/// one ImageSubBlock of the ImageDocument are loaded from disk.
		/// </summary>
        public bool KeepFileOpen { get; set; }

		/// <summary>
		/// Internal field to save the FileName.
		/// </summary>
		private string fileName;

		/// <summary>
		/// Internal field to save the open readonly state.
		/// </summary>
		private bool openReadOnly;
        
        /// <summary>
		/// Internal field to save the Thread owning the reference to the storageFile.
		/// </summary>
		private System.Threading.Thread storageOwnerThread;

		/// <summary>
		/// Internal field to save the OLE Compound File.
		/// </summary>
        private OleCompoundFile oleCompoundFile;

		/// <summary>
		/// This member is validated in the method <see cref="InitializeSubBlockDataCore"/>
		/// </summary>
        private bool loadImageStructureCompleted;
        #endregion

        #region Implementation of IVerifySaveExtension

        public bool VerifySaveExtension(DocumentBase document, string extension)
        {
            ImageDocument imageDoc = document as ImageDocument;
            if (imageDoc == null)
            {
                return true; // Not our problem
            }
            
            // Use a copy of the SubsetBounds 
            SubsetBounds testBounds = imageDoc.Bounds.Clone();
            // UpdateValidities runs on the clone, so the size checks below see current validity
            // flags without changing the document's own bounds.
            testBounds.UpdateValidities(); // This is memory only and will not affect the document

            // We cannot save 4D images
            if ((testBounds.Contains(ImageDimension.B) && (testBounds.SizeB > 1)) ||
                (testBounds.Contains(ImageDimension.H) && (testBounds.SizeH > 1)) ||
                (testBounds.Contains(ImageDimension.R) && (testBounds.SizeR > 1)) ||
                (testBounds.Contains(ImageDimension.S) && (testBounds.SizeS > 1)) ||
                (testBounds.Contains(ImageDimension.I) && (testBounds.SizeI > 1)) ||
                (testBounds.Contains(ImageDimension.V) && (testBounds.SizeV > 1)))
                return false;

            return true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initializes the file types infos for the <see cref="ImageDocument"/>.
        /// </summary>
        internal static void AddFileTypeInfos()
        {
            // Registers the extension for loading only (FileTypeUsage.Load) and points the file
            // type pool at this codec.
            FileTypeInfoPool.AddInfo(new FileTypeInfo("zvi", "Zenlelio Image Files (Version 4.x)", typeof(ImageDocument), FileTypeGroups.Images, FileTypeUsage.Load, typeof(ZviImageCodec)));		
		}

        /// <summary>
        /// e.g. Used in the interactive image loading process.
        /// </summary>
        /// <param name="fileName">The file name to open.</param>
        /// <param name="options">Cannot be null.</param>
        protected override void OpenCore(string fileName, ImageOpeningOptions options)
        {
            // Opens the file, reads the document type and structure, then closes it again. The
            // subblocks keep this codec as their decoder and reopen the file when their pixels are
            // first needed.
            TimingSection timingSection = new TimingSection(this, 1, outputItem: "Imaging");

            // Any compound file left over from an earlier open or save is closed first, because
            // OpenImageFile only opens a file when none is held.
            CloseImageFile();

            this.fileName = fileName;
            this.openReadOnly = options.IsReadOnly;
            OpenImageFile();

            ImageDocument resultDoc = GetImageDocument();

            try
            {
                bool loadAsPhaseImage;
                // The document type and the phase-image flag come from the tags in the image
                // storage. A SIM type takes the conversion path below; any other value, or null,
                // is read straight into the result document.
                string docType = this.ReadDocumentType(out loadAsPhaseImage);
               
                if (docType == "SIM") // Structured Illumination Microscopy
                {
                    // SIM data is read into a temporary document and turned into the result by
                    // ZviConvertSIMImage. The phase-image keyword switches ImmediateProcessing
                    // off; without it, ImmediateProcessing is on.
                    ImageDocument tempDoc = new ImageDocument();
                    this.ReadImageStructure(tempDoc);
                    ZviConvertSIMImage convert = new ZviConvertSIMImage();
                    if (loadAsPhaseImage)
                    {
                        convert.ImmediateProcessing = false;
                    }
                    else
                    {
                        convert.ImmediateProcessing = true;
                    }
                    convert.Input = tempDoc;
                    convert.Output = GetImageDocument();
                    convert.Execute();
                }
                else
                {
                    this.ReadImageStructure(resultDoc);
                }
            }
            catch (Exception)
            {
                // The file is closed on failure as well as on success, so no handle outlives this
                // call; the exception is rethrown unchanged.
                CloseImageFile();
                throw;
            }

            CloseImageFile();

            // OnOpened runs before the graphic layers are shifted by the document's StartX and
            // StartY. SaveCore applies the opposite shift to a clone of the layers when writing.
            OnOpened(options);

            // Negative positions probably result from problems in ZEN when creating documents.
            MoveLayerItems(resultDoc.Metadata.Layers, resultDoc.Bounds.StartX, resultDoc.Bounds.StartY);

            timingSection.Stop(string.Format("Open: {0},{1:N0} SubBlocks", fileName, GetImageDocument().SubBlocks.Count));
        }

        /// <summary>
        /// Save the ZVI container file.
        /// </summary>
        /// <param name="fileName">The file name to save to.</param>
        /// <param name="options">The options. Cannot be null.</param>
        protected override void SaveCore(string fileName, ImageSavingOptions options)
        {
            // Saving always creates a new compound file at fileName in place of the one held. Only
            // subblocks with pixels at full scale are written, each into its own Item(n) storage
            // whose name is also listed in the root contents stream.
            ImageDocument doc = this.GetImageDocument();
            TimingSection timingSection = new TimingSection(this, 2, outputItem: "Imaging");

            CloseImageFile();

            this.fileName = fileName;

            this.openReadOnly = false;
            // openReadOnly is cleared, so a later OpenImageFile on this instance opens the written
            // file writable.
            this.CreateImageFile();

            try
            {

            SetProgressInfo(0, string.Empty);

            // Example: a pyramid with scale 1 and scale 0.5 blocks keeps only the scale 1 blocks,
            // and blocks without pixels are dropped.
            ImageSubBlock[] subBlocksToSave = GetSubBlocksToSave(doc.SubBlocks);

            // This is null unless the document is narrowed to exactly one scene that has well
            // shape metadata; with null, AddSceneInformation writes nothing.
            ZVISceneInformation zviSceneInfo = GetSceneInformation(doc);

            // The tags stream is written only when there is at least one subblock, and its
            // per-image tags come from the first subblock.
            if (subBlocksToSave.Length > 0)
            {
                ZviTagCollection tags = new ZviTagCollection();
                MetadataToTagsConverter.SetTagsFromImageMetadata(tags, subBlocksToSave[0], doc.Metadata, true);
                MetadataToTagsConverter.SetTagsFromDisplaySetting(tags, 0, doc.Metadata.DisplaySetting);
                MetadataToTagsConverter.SetImageCountTags(tags, doc);
                AddSceneInformation(zviSceneInfo, tags);

                using (OleStream tagsStream = this.oleCompoundFile.CreateChildStream("Tags"))
                {
                    tagsStream.WriteObject(tags);
                }
            }

            // Add image contents.
            bool isMosaicImage = IsMosaicImage(doc);

            // Storage for single ZVI item
            using (OleStorage imageStorage = this.CreateImageStorage())
            {
                // Item header stream
                using (OleStream contentsStream = imageStorage.CreateChildStream("Contents"))
                {
                    // The root header carries the scaling, the shifted layer clone, the first
                    // subblock's geometry and tags, and the item count. SaveToOleStream writes it
                    // before any item, so the item name tokens appended later in the loop follow
                    // it in the same stream.
                    ZVIImageItemInfo headerInfo = new ZVIImageItemInfo();

                    // Make copies of crucial data, because when saving, 
                    // the info objects are still alive afterwards.
                    headerInfo.Scaling = doc.Metadata.Scaling;
                    // The clone keeps the shift on the next line from moving the layers that the
                    // document still holds.
                    headerInfo.Layers = doc.Metadata.Layers.Clone();
                    // Negative positions probably result from problems in ZEN when creating documents.
                    MoveLayerItems(headerInfo.Layers, -1 * doc.Bounds.StartX, -1 * doc.Bounds.StartY);

                    if (subBlocksToSave.Length > 0)
                    {
                        headerInfo.InitializeFromSubBlock(subBlocksToSave[0], doc.Metadata.Scaling, 0);
                        MetadataToTagsConverter.SetTagsFromImageMetadata(headerInfo.ZviTags, subBlocksToSave[0], doc.Metadata, true);
                        MetadataToTagsConverter.SetTagsFromDisplaySetting(headerInfo.ZviTags, 0, doc.Metadata.DisplaySetting);
                        AddSceneInformation(zviSceneInfo, headerInfo.ZviTags);

                        headerInfo.Count = subBlocksToSave.Length;
                        headerInfo.DocumentSubtype = doc.DocumentSubType;
                    }

                    headerInfo.SaveToOleStream(contentsStream, imageStorage);

                    // Progress is updated at most every 200ms
                    int progress = 0;
                    // lastProgress starts at -1 so the first index always counts as a change, but
                    // an update is only sent when more than 200 ms have passed since the previous
                    // one. Example: with 3 subblocks, index 1 gives progress 33.
                    int lastProgress = -1;
                    DateTime startTime = DateTime.Now;
                    DateTime lastProgressUpdateTime = startTime;
                    TimeSpan progressUpdateInterval = TimeSpan.FromMilliseconds(200);

                    // Loop thru all ImageSubBlockss and save them.
                    int numberOfSubBlocks = subBlocksToSave.Length;
                    // mCounter holds the tile number passed to each item header; it stays 0 for
                    // non-mosaic images.
                    int mCounter = 0;
                    // ZEN2011 sorts ascending by channel index, then by z, then by t
                    // Ohne kanonische Reihenfolge in Zenlelio-ZEN2012 keine Empfindlichkeitsanzeige mehr
                    if (isMosaicImage)
                    {
                        // The sort uses C, Z and T only where the document bounds mark them valid,
                        // then M, so the tiles of one channel, z and time group come out together
                        // in M order. Example: tiles (C1,M0), (C0,M1), (C0,M0) sort to (C0,M0),
                        // (C0,M1), (C1,M0).
                        bool checkChannel = doc.Bounds.ValidC;
                        bool checkZ = doc.Bounds.ValidZ;
                        bool checkT = doc.Bounds.ValidT;
                        Array.Sort(subBlocksToSave, 
                            (b1, b2) =>
                                {
                                    int res;
                                    if (checkChannel)
                                    {
                                        int c = b1.Bounds.StartC;
                                        res = c.CompareTo(b2.Bounds.StartC);
                                        if (res != 0)
                                        {
                                            return res;
                                        }
                                    }
                                    if (checkZ)
                                    {
                                        int z = b1.Bounds.StartZ;
                                        res = z.CompareTo(b2.Bounds.StartZ);
                                        if (res != 0)
                                        {
                                            return res;
                                        }
                                    }
                                    if (checkT)
                                    {
                                        int t = b1.Bounds.StartT;
                                        res = t.CompareTo(b2.Bounds.StartT);
                                        if (res != 0)
                                        {
                                            return res;
                                        }
                                    }
                                    return b1.Bounds.StartM.CompareTo(b2.Bounds.StartM);
                                }
                            );
                       // As many scenes / tiles are unnamed, we have to count them ourselves
                    }
                    // Counts how many items with each C, Z and T key have been written so far; the
                    // count before incrementing becomes the item's tile number.
                    Dictionary<SubsetBounds, int> countsDict = new Dictionary<SubsetBounds, int>(new SubsetBoundsEqualityComparer());

                    for (int index = 0; index < numberOfSubBlocks; index++)
                    {
                        ImageSubBlock subBlockToSave = subBlocksToSave[index];

                        // Save progress
                        progress = (index * 100) / numberOfSubBlocks;
                        // The last index passes this test even when the percentage did not change,
                        // but it is still subject to the 200 ms interval.
                        if (index == numberOfSubBlocks - 1 ||
                            progress != lastProgress)
                        {
                            var now = DateTime.Now;
                            if ((now - lastProgressUpdateTime) > progressUpdateInterval)
                            {
                                SetProgressInfo(progress, string.Format("SubBlock: {0:0} / {1:N0}", index, numberOfSubBlocks));
                                lastProgressUpdateTime = now;
                                lastProgress = progress;
                            }
                        }

                        // Storage for item in mosaic image
                        string itemName = string.Format("Item({0})", index.ToString(CultureInfo.InvariantCulture));
                        // Item storages are named Item(0), Item(1) and so on, in sorted order and
                        // with invariant digits. InitializeSubBlockDataCore and ReadImageStructure
                        // open them by the same name pattern.
                        using (OleStorage itemStorage = imageStorage.CreateChildStorage(itemName))
                        {
                            var imageItemInfo = new ZVIImageItemInfo();

                            if (isMosaicImage)
                            {
                                // Example: two channels with three tiles each, sorted by C then M,
                                // get tile numbers 0, 1, 2 for channel 0 and again 0, 1, 2 for
                                // channel 1, because each channel forms its own key.
                                var key = GetSubsetBoundsAsKey(doc, subBlockToSave);
                                if (!countsDict.ContainsKey(key))
                                {
                                    countsDict.Add(key, 1);
                                    mCounter = 0;
                                }
                                else
                                {
                                    mCounter = countsDict[key];
                                    countsDict[key] = 1 + mCounter;
                                }
                            }
                            imageItemInfo.IsMosaicImage = isMosaicImage;
                            imageItemInfo.InitializeFromSubBlock(subBlockToSave, doc.Metadata.Scaling, mCounter);
                            MetadataToTagsConverter.SetTagsFromImageMetadata(imageItemInfo.ZviTags, subBlockToSave, doc.Metadata, false);
                            // Display settings are looked up by this subblock's channel index,
                            // while the root header above used channel 0.
                            MetadataToTagsConverter.SetTagsFromDisplaySetting(imageItemInfo.ZviTags, subBlockToSave.Bounds.StartC, doc.Metadata.DisplaySetting);
                            AddSceneInformation(zviSceneInfo, imageItemInfo.ZviTags);

                            // Item header stream
                            using (OleStream itemStream = itemStorage.CreateChildStream("Contents"))
                            {
                                // The item header is written first, and the pixel header and
                                // pixels follow in the same stream. This is the order
                                // ReadPixelsFromOleStream expects after LoadFromOleStream.
                                imageItemInfo.SaveToOleStream(itemStream, itemStorage);

                                // ITEM Pixels
                                WritePixelsToOleStream(subBlockToSave, itemStream);

                                // Add save list element for this subblock
                                contentsStream.WriteStoredObjectToken(itemName);
                            }
                        }
                    }
                }
            }

            }
            catch (Exception)
            {
                // The file is closed before rethrowing, so a failed save leaves no handle open.
                this.CloseImageFile();
                throw;
            }

            SetProgressInfo(100, string.Empty);

            // Close ZVI File
            this.CloseImageFile();

            // Report stats
            double mb = doc.Size / (1024.0 * 1024.0);
            // Example: a 52428800-byte document saved in 2 seconds reports 50.00 MB and 25.00
            // MB/sec. A zero elapsed time reports n/a instead of dividing.
            double seconds = timingSection.Stopwatch.Elapsed.TotalSeconds;
            string rate = Math.Abs(seconds - 0.0) < float.Epsilon ? "n/a" : (mb / seconds).ToString("N2");
            timingSection.Stop(string.Format("Save: {0:N0} items, {1:N2} MB, {2} MB/sec", doc.SubBlocks.Count, mb, rate));
        }

        /// <summary>
        /// Initializes the sub block memory.
        /// </summary>
        /// <param name="subBlock">The sub block.</param>
        /// <param name="codecParameters">The codec parameters.</param>
        /// <param name="decoderData">The decoder data.</param>
        protected override void InitializeSubBlockDataCore(ImageSubBlock subBlock, object codecParameters, object decoderData)
        {
            // Loads one subblock's pixels on demand under the shared lock. codecParameters is the
            // item index given to SetDecoder in ReadImageStructure, and it selects which
            // Item(index) storage to open before the item header and pixels are read.
            TimingSection timingSection = new TimingSection(this, 2, "InitializeSubBlockMemory", "Imaging");
            lock (this.syncObject)
            {
                // If another thread last opened the image storage and structure loading has
                // finished, the file is closed, so that OpenImageStorage reopens it and records
                // the current thread as owner.
                if (this.storageOwnerThread != Thread.CurrentThread && this.loadImageStructureCompleted)
                {
                    this.CloseImageFile();
                }

                using (OleStorage imageStorage = this.OpenImageStorage())
                {
                    int index = (int)codecParameters;
                    using (OleStorage itemStorage = imageStorage.OpenChildStorage("Item(" + index.ToString(CultureInfo.InvariantCulture) + ")"))
                    {
                        ZVIImageItemInfo imageItemInfo = new ZVIImageItemInfo();

                        // ITEM Header
                        using (OleStream itemContents = itemStorage.OpenChildStream("contents"))
                        {
                            // The item header must be read first, because reading it moves the
                            // stream to the pixel header that ReadPixelsFromOleStream expects.
                            imageItemInfo.LoadFromOleStream(itemContents, itemStorage);
                            ReadPixelsFromOleStream(subBlock, itemContents);
                        }
                    }
                }

                // Unless KeepFileOpen is set, the file is closed after every subblock, so each
                // pixel load reopens it.
                if (!this.KeepFileOpen)
                {
                    this.CloseImageFile();
                }

                timingSection.Stop();
            }
        }

        /// <summary>
        /// Initializes the SubBlock Metadata.
        /// </summary>
        /// <param name="subBlock">The sub block.</param>
        /// <param name="codecParameters">The codec parameters.</param>
        protected override void InitializeSubBlockMetadataCore(ImageSubBlock subBlock, object codecParameters)
        {
            // not used by this codec
        }

        /// <summary>
        /// Releases all resources.
        /// </summary>
        /// <param name="disposing">True when called from Dispose.</param>
        protected override void DisposeCore(bool disposing)
        {
            // Only the compound file is released; a second call does nothing because
            // CloseImageFile checks for null.
            this.CloseImageFile();
        }

        /// <summary>
        /// Builds the grouping key for tile numbering from a copy of the subblock bounds. X, Y, S
        /// and B are marked invalid, and C, Z or T are also dropped when the document does not use
        /// them, so tiles that differ only in position share one key.
        /// </summary>
        private static SubsetBounds GetSubsetBoundsAsKey(ImageDocument imageDocument, ImageSubBlock subBlock)
        {
            SubsetBounds key = subBlock.Bounds.Clone(true);
            key.ValidX = key.ValidY = false;
            if (!(imageDocument.Bounds.ValidC))
            {
                key.ValidC = false;
            }
            
            if (!(imageDocument.Bounds.ValidZ))
            {
                key.ValidZ = false;
            }

            if (!(imageDocument.Bounds.ValidT))
            {
                key.ValidT = false;
            }
            key.ValidS = key.ValidB = false; // We create new files for each scene
           
            return key;
        }

        /// <summary>
        /// Only a document narrowed to exactly one scene yields well information, taken from the
        /// scene at StartS; any other scene count gives null.
        /// </summary>
        private static ZVISceneInformation GetSceneInformation(ImageDocument imageDocument)
        {
            // ZEN metadata: Get the well coordinates from the metadata
            if (imageDocument.Bounds.SizeS == 1)
            {   // Create own ZEN file for each scene
                int index = imageDocument.Bounds.StartS;
                return GetSceneMetaDataForScene(imageDocument.Metadata, index);
            }
            return null;
        }


        /// <summary>
        /// Walks the optional metadata chain down to the scene's shape. Any missing level, or an
        /// index with no matching scene, returns null instead of throwing.
        /// </summary>
        private static ZVISceneInformation GetSceneMetaDataForScene(ImageMetadataStore metadataStore, int sceneIndex)
        {
            if (!metadataStore.HasInformation)
            {
                return null;
            }
            if (!metadataStore.Information.HasImage)
            {
                return null;
            }
            if (!metadataStore.Information.Image.HasDimensions)
            {
                return null;
            }
            if (!metadataStore.Information.Image.Dimensions.HasS)
            {
                return null;
            }
            DimensionsSMetadata datasetSceneMetadata = metadataStore.Information.Image.Dimensions.S;
            if (!datasetSceneMetadata.HasScenes)
            {
                return null;
            }
            DimensionSceneMetadata scene =
                datasetSceneMetadata.Scenes.Find(sceneIndex);
            if (scene == null)
            {
                return null;
            }
            if (!scene.HasShape)
            {
                return null;
            }


            SampleHolderShapeMetadata shape = scene.Shape;
            return new ZVISceneInformation()
            {
                WellRowNumber = shape.RowIndex ?? 0, // zero is ignored when loading
                WellColumnNumber = shape.ColumnIndex ?? 0, // zero is ignored when loading
                WellName = shape.Name
            };
        }

        /// <summary>
        /// Row and column are written whenever scene information exists, as 0 when the shape had
        /// none; the well name is written only when it is not null.
        /// </summary>
        private static void AddSceneInformation(ZVISceneInformation zviSceneInfo, ZviTagCollection zviTags)
        {
            // Well coordinates for mark & find
            if (zviSceneInfo != null)
            {
                MetadataToTagsConverter.SetTagValue(zviTags, ZviTagIds.MarkAndFindPositionContainingWellRow, zviSceneInfo.WellRowNumber);
                MetadataToTagsConverter.SetTagValue(zviTags, ZviTagIds.MarkAndFindPositionContainingWellColumn, zviSceneInfo.WellColumnNumber);
                if (zviSceneInfo.WellName != null)
                {
                    MetadataToTagsConverter.SetTagValue(zviTags, ZviTagIds.MarkAndFindWellName, zviSceneInfo.WellName);
                }
            }
        }

        /// <summary>
        /// Treats the document as a mosaic when its subblocks start at different X positions or any
        /// one has an M start above 0. Example: blocks at X 0 and 512 give true; blocks all at X 0
        /// with M 0 give false; an empty collection gives false.
        /// </summary>
        private static bool IsMosaicImage(ImageDocument imageDocument)
        {
            int startX = int.MinValue;

            foreach (ImageSubBlock sb in imageDocument.SubBlocks)
            {
                if (startX == int.MinValue)
                {
                    startX = sb.Bounds.StartX;
                }
                else if (sb.Bounds.StartX != startX)
                    return true;

                if (sb.Bounds.StartM > 0)
                    return true;
            }
            
            return false;
        }

        /// <summary>
        /// Skips six 4-byte header fields and then branches on the seventh. Values up to 1 lead to
        /// ReadCompressed, and anything larger means raw pixels follow directly. Width and height
        /// are not checked; the subblock's own size decides how many bytes are read.
        /// </summary>
        private static void ReadPixelsFromOleStream(ImageSubBlock subBlock, OleStream oleStream)
        {
            if (subBlock == null)
            {
                throw new ArgumentNullException("subBlock");
            }
            if (oleStream == null)
            {
                throw new ArgumentNullException("oleStream");
            }

            // Item Pixel (Bitmap) stream
            oleStream.ReadI4(); // size
            oleStream.ReadI4(); // width, actual width taken from subBlock
            oleStream.ReadI4(); // height, actual height taken from subBlock
            oleStream.ReadI4(); // planes = 1
            oleStream.ReadI4(); // Bpp/Bpc = 1 | 2
            oleStream.ReadI4(); // ZI_DTYPE = 1|2
            int compression = oleStream.ReadI4();

            if (compression <= 1)
            {
                ReadCompressed(subBlock, oleStream);
            }
            else
            {
                subBlock.ReadPixelsFromStream(oleStream);
            }
        }

        /// <summary>
        /// Writes the seven-field pixel header followed by the raw pixels. The seventh field, which
        /// loading reads as the compression value, holds the valid bit count; when that count is
        /// above 1, loading takes the uncompressed branch of ReadPixelsFromOleStream.
        /// </summary>
        private static void WritePixelsToOleStream(ImageSubBlock subBlock, OleStream oleStream)
        {
            if (subBlock == null)
            {
                throw new ArgumentNullException("subBlock");
            }
            if (oleStream == null)
            {
                throw new ArgumentNullException("oleStream");
            }

            int uncompressedSize = 0;

            // Item Pixel (Bitmap) stream
            uncompressedSize += oleStream.WriteI4(0x10002000); // 268443648
            uncompressedSize += oleStream.WriteI4(subBlock.PixelBounds.SizeX); // width
            uncompressedSize += oleStream.WriteI4(subBlock.PixelBounds.SizeY); // height
            uncompressedSize += oleStream.WriteI4(1); // planes = 1
            uncompressedSize += oleStream.WriteI4(PixelHelper.GetBytesPerPixel(subBlock.PixelType)); // bpp = 1 | 2
            int dt = (int)ZiplPixelTypeMapper.GetZIPixelType(subBlock.PixelType);
            uncompressedSize += oleStream.WriteI4(dt); // dataType = 1|2
            int validBits = PixelHelper.GetBitsPerPixel(subBlock.PixelType);
            uncompressedSize += oleStream.WriteI4(validBits); // validBits - determined by pixel type

            // Write uncompressed data
            subBlock.WritePixelsToStream(oleStream);
        }

        /// <summary>
        /// Reads the 4-byte value after the pixel header and uses it as a format marker. The marker
        /// commented as LZW wraps the stream in ZviLzwDecompressStream, the JPEG marker hands the
        /// bytes to a WPF decoder, and any other value throws.
        /// </summary>
        private static void ReadCompressed(ImageSubBlock subBlock, OleStream oleStream)
        {
            int uncompressedSize = oleStream.ReadI4();

            if (uncompressedSize == 0x4C5A5700) // LZW
            {
                subBlock.ReadPixelsFromStream(new ZviLzwDecompressStream(oleStream));
            }
            else if (uncompressedSize == unchecked((int)0xE0FFD8FF)) // Jpeg (FF D8 FF E0)
            {
                // Stepping back four bytes puts the JPEG start bytes back in front of the decoder,
                // which needs them to recognize the image.
                long offsetInOriginalStream = oleStream.Seek(-4, System.IO.SeekOrigin.Current);

                long offsetInStream = oleStream.Seek(0, SeekOrigin.Current);
                // The decoder reads from the current OLE position through an offset wrapper and
                // loads the image fully (OnLoad). The first frame is then converted to Bgr24 at 3
                // bytes per pixel. Example: a 100 x 50 frame gives a stride of 300 and a
                // 15000-byte array.
                var jpgDecoder = BitmapDecoder.Create(
                        new ReadonlyStreamWithOffset(oleStream, (int)offsetInStream),
                        BitmapCreateOptions.PreservePixelFormat | BitmapCreateOptions.IgnoreColorProfile | BitmapCreateOptions.IgnoreImageCache,
                        BitmapCacheOption.OnLoad);
                int stride = jpgDecoder.Frames[0].PixelWidth * 3;
                var jpgPixelData = new Byte[jpgDecoder.Frames[0].PixelHeight * stride];
                new FormatConvertedBitmap(jpgDecoder.Frames[0], System.Windows.Media.PixelFormats.Bgr24, null, 0).CopyPixels(jpgPixelData, stride, 0);

                // The array is copied into the subblock with PixelType.Bgr24 as its source type
                // and empty rectangles for every bounds argument.
                subBlock.CopyPixelsFromArray(null, Int32Rect.Empty, //sourceBounds
                                            jpgPixelData, stride, 0,
                                            PixelType.Bgr24, Int32Rect.Empty, //targetBounds
                                            Int32Rect.Empty, //unclippedBounds
                                            BoundsOrigin.Absolute);
            }
            else
            {
                throw new ApplicationException("Unsupported compression");
            }
        }

        /// <summary>
        /// Shifts every element of every layer by the same delta, and returns at once for an empty
        /// collection or a zero delta. OpenCore calls it with the document start, and SaveCore
        /// calls it with the negated start on a clone.
        /// </summary>
        private static void MoveLayerItems(GraphicLayerCollection layers, int deltaX, int deltaY)
        {
            if (layers.Count == 0 || (deltaX == 0 && deltaY == 0)) return; // Nothing to do

            foreach (GraphicLayer layer in layers)
            {
                foreach (GraphicElement elem in layer.Elements)
                {
                    elem.MoveElement(deltaX, deltaY);
                }
            }
        }

        /// <summary>
        /// Looks at Item(0) to learn whether the file stores JPEG pixels. Only a compression value
        /// of exactly 1 followed by the JPEG marker gives true, and any exception raised while
        /// reading yields false.
        /// </summary>
        private static bool IsJpegCompressed(OleStorage oleStorage)
        {
            // Go see whether first subblock is jpeg compressed
            try
			{
				using (OleStorage itemStorage = oleStorage.OpenChildStorage("Item(0)"))
				{
					ZVIImageItemInfo imageItemInfo = new ZVIImageItemInfo();

					// ITEM Header
					using (OleStream itemContents = itemStorage.OpenChildStream("contents"))
					{
						imageItemInfo.LoadFromOleStream(itemContents, itemStorage);
					
						// ITEM Pixel stream
						itemContents.ReadI4(); // size
						itemContents.ReadI4(); // width
						itemContents.ReadI4(); // height
						itemContents.ReadI4(); // planes
						itemContents.ReadI4(); // bpp
						itemContents.ReadI4(); // dataType
						int compression = itemContents.ReadI4();

						if (compression == 1)
						{ // May be compressed
							// Check uncompressed size
							int uncompressedSize = itemContents.ReadI4();
							if (uncompressedSize == unchecked((int)0xE0FFD8FF))
							{ // Compression == Jpeg
								return true;
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}

			return false;
        }

        /// <summary>
        /// Keeps the subblocks whose scale is above 0.99 and that have pixels, so
        /// reduced-resolution copies are not written.
        /// </summary>
        private static ImageSubBlock[] GetSubBlocksToSave(ImageSubBlockCollection allSubBlocks)
        {
            return allSubBlocks.Where(b => b.Scale > 0.99 && b.HasPixels).ToArray();
        }

        /// <summary>
        /// Builds the document from the file structure in two passes. The root contents header
        /// supplies document metadata, scaling, layers, subtype and item count; then each Item(n)
        /// header becomes a subblock whose pixels are left to this codec. Afterwards the method
        /// fills in z positions, assigns mosaic M indices, compacts dimensions and prunes channel
        /// metadata. A null document returns before the file is touched.
        /// </summary>
        private void ReadImageStructure(ImageDocument imageDocument)
        {
            int numberOfItems = 0;
            if (imageDocument == null)
                return;

            // tagIdList is passed to every converter call in this method, so all items share one
            // list.
            List<int> tagIdList = new List<int>();
            ImageDimension forceDimension = ImageDimension.None;

            ZviTagCollection imageTags;
            bool isJpegCompressed;

            using (OleStorage imageStorage = this.OpenImageStorage())
            {
                isJpegCompressed = IsJpegCompressed(imageStorage);
                using (OleStream contents = imageStorage.OpenChildStream("contents"))
                {
                    // ZVI structure, header etc.
                    ZVIImageItemInfo imageItemInfo = new ZVIImageItemInfo();
                    imageItemInfo.LoadFromOleStream(contents, imageStorage);

                    // A forced dimension from the header later overrides each subblock's start in
                    // that dimension with the subblock's list index.
                    forceDimension = imageItemInfo.ForceDimension205;

                    // First, add image metadata from tags in item header
                    TagsToMetadataConverter.SetImageMetadataFromZviTags(imageItemInfo.ZviTags, imageDocument.Metadata);

                    imageDocument.DocumentSubType = imageItemInfo.DocumentSubtype;
                    imageDocument.Metadata.Scaling = imageItemInfo.Scaling;
                    imageDocument.Metadata.Layers = imageItemInfo.Layers;

                    // For multi part
                    imageTags = imageItemInfo.ZviTags.Clone();

                    // Get item count
                    numberOfItems = imageItemInfo.Count;

                    // Item header only (StartX/StartY and others wrong)
                    if (imageItemInfo.Count == 0)
                    {
                        // We'll have to evaluate positions prior to creation of the document, 
                        // because the bounds of the document are initialized with the item header size and position.
                        ImageSubBlock newSubBlock = new ImageSubBlock();
                        // With a zero item count, the header stream itself carries the only image.
                        // Its pixels follow the header and are read at once, so this subblock gets
                        // no decoder.
                        imageItemInfo.InitializeSubBlock(newSubBlock, imageDocument.Metadata.Scaling);

                        TagsToMetadataConverter.SetSubBlockAndImageMetadataFromZviTags(imageItemInfo.ZviTags, null,
                                                                                    newSubBlock.Bounds.StartC,
                                                                                    newSubBlock.Metadata, imageDocument.Metadata,
                                                                                    imageItemInfo.PixelType, imageItemInfo.ValidBitsPerPixel,
                                                                                    tagIdList, isJpegCompressed);
                        ReadPixelsFromOleStream(newSubBlock, contents);
                        imageDocument.SubBlocks.Add(newSubBlock);
                    }
                }
            }

            bool isMosaicImage = false;

            // The second pass holds the same lock as InitializeSubBlockDataCore, so no pixel load
            // can open or close the file while the items are being read.
            lock (this.syncObject)
            {
                // List of z positions
                List<double> focusPositions = new List<double>();

                // Look for every other of these named streams inside
                using (OleStorage imageStorage = this.OpenImageStorage())
                {
                    // numberOfItems is zero for header-only files, so this loop is skipped and
                    // only the subblock added above remains.
                    for (int index = 0; index < numberOfItems; index++)
                    {
                        // ZVI structure, header etc.
                        ZVIImageItemInfo imageItemInfo = new ZVIImageItemInfo();

                        //load OLE header for contents
                        using (OleStorage itemStorage = imageStorage.OpenChildStorage("Item(" + index.ToString() + ")"))
                        {
                            // Only the item header is read here. Setting the decoder with the
                            // index as its parameter lets InitializeSubBlockDataCore open the same
                            // Item(index) later.
                            imageItemInfo.LoadFromOleStorage(itemStorage);
                        }

                        // ImageItemInfo
                        ImageSubBlock newSubBlock = new ImageSubBlock();

                        imageItemInfo.InitializeSubBlock(newSubBlock, imageDocument.Metadata.Scaling);

                        // Check for mosaic image
                        isMosaicImage = isMosaicImage || imageItemInfo.IsMosaicImage;

                        // Let ICodec instance create the pixels
                        newSubBlock.SetDecoder(this, index);

                        // save focus position for later use
                        if (newSubBlock.Bounds.ValidZ)
                        {
                            // Collects one focus position per z index. The list is padded with NaN
                            // up to z, and the first non-NaN value seen for a z index is kept.
                            // Example: a first value at z 3 on an empty list adds three NaN and
                            // then the value at index 3; a later value for z 1 replaces that NaN.
                            int z = newSubBlock.Bounds.StartZ;
                            double zPos = TagsToMetadataConverter.GetFocusPositionFromTags(imageItemInfo.ZviTags);

                            if (!double.IsNaN(zPos))
                            {
                                if (z >= focusPositions.Count)
                                {
                                    // fill the list with NaN
                                    int missingCount = z - focusPositions.Count;
                                    for (int listIndex = 0; listIndex < missingCount; listIndex++)
                                    {
                                        focusPositions.Add(double.NaN);
                                    }

                                    focusPositions.Add(zPos);
                                }
                                else if (double.IsNaN(focusPositions[z]))
                                {
                                    focusPositions[z] = zPos;
                                }
                            }
                        }

                        TagsToMetadataConverter.SetSubBlockAndImageMetadataFromZviTags(imageItemInfo.ZviTags, imageTags, newSubBlock.Bounds.StartC,
                                                                                    newSubBlock.Metadata,
                                                                                    imageDocument.Metadata,
                                                                                    imageItemInfo.PixelType, imageItemInfo.ValidBitsPerPixel,
                                                                                    tagIdList, isJpegCompressed);

                        // Read additional subblock metadata from root tags into first subblock
                        // This allows for arbitrary extra metadata reading without the program knowing about it
                        //      when loading subblocks from ZVI files written by an ImageCodez that doesn't
                        //      have the metadata refernce in root tags.
                        // Because of its previous use, metadata is also stored in root element
                        if (index == 0)
                        {
                            // Only the first subblock also receives the extra metadata read from
                            // the root tags.
                            TagsToMetadataConverter.TryToGetSubBlockMetadataFromRootTags(imageTags, imageItemInfo.ZviTags, newSubBlock.Metadata);
                        }

                        imageDocument.SubBlocks.Add(newSubBlock);
                    }
                }

                // Store focus positions into document
                if (focusPositions.Count > 0)
                {
                    // SetListTryToCompact stores the collected list. If the result has an interval
                    // whose increment differs from the Z scaling by more than 0.001 micrometers,
                    // the increment is replaced by the scaling value.
                    imageDocument.Metadata.Information.Image.Dimensions.Z.Positions.SetListTryToCompact(focusPositions);

                    // Adjust z-interval
                    PositionDefinitionMultiZ zSpan = imageDocument.Metadata.Information.Image.Dimensions.Z.Positions;
                    if (zSpan.HasInterval && imageDocument.Metadata.Scaling.Items.Contains("Z"))
                    {
                        DistanceUnitItem zScaling = imageDocument.Metadata.Scaling.Items["Z"] as DistanceUnitItem;
                        if (zScaling != null && Math.Abs(zSpan.Interval.Increment - zScaling.TotalMicrometers) > 0.001)
                        {
                            zSpan.Interval.Increment = zScaling.TotalMicrometers;
                        }
                    }
                }

                // For mosaic images set each M value and clear each X/Y value
                int mCounter = 0;
                // lastBounds is taken from the first subblock and not updated, so only the
                // subblocks with the same C, Z and T as the first one get consecutive M values 0,
                // 1, 2; the others keep their bounds. Without a mosaic, X, Y and M are reset, so
                // all items sit at the origin.
                SubsetBounds lastBounds = null;
                foreach (var item in imageDocument.SubBlocks)
                {
                    if (isMosaicImage)
                    {
                        //mark the subblock as a mosaic, with postion assigned in M
                        //only if there is no other dimension to describe another position
                        if (lastBounds == null)
                        {
                            //remember the last subblocks bounds (C,Z,T) for compare
                            lastBounds = item.Bounds.Clone();
                        }

                        if (lastBounds.StartC == item.Bounds.StartC &&
                            lastBounds.StartZ == item.Bounds.StartZ &&
                            lastBounds.StartT == item.Bounds.StartT)
                        {
                            item.Bounds.StartM = mCounter++;
                            item.Bounds.ValidM = true;
                        }
                        
                    }
                    else
                    {
                        item.Bounds.StartX = 0;
                        item.Bounds.StartY = 0;
                        item.Bounds.StartM = 0;
                        item.Bounds.ValidM = false;
                    }
                }

                // Use tags for forced dimension
                if (forceDimension != ImageDimension.None)
                {
                    // Example: with forceDimension set to T and four subblocks, their T starts
                    // become 0, 1, 2 and 3 in list order.
                    for (int i = 0; i < imageDocument.SubBlocks.Count; i++)
                    {
                        var subBlock = imageDocument.SubBlocks[i];

                        subBlock.Bounds.SetStart(forceDimension, i);
                    }
                }

                // Remove redundancies
                bool[] affectedChannelIndices = imageDocument.SubBlocks.CompactAndAlign(true);
                // recompact image metadata to remove redundant image T and also compact T and M
                imageDocument.Metadata.MetadataNodes.CompactAndAlign(true);

                // Remove unused channel settings and channel info
                DimensionChannelMetadataCollection channels = imageDocument.Metadata.Information.Image.Dimensions.Channels;
                ChannelSettingCollection channelSettings = imageDocument.Metadata.DisplaySetting.Channels;

                // CompactAndAlign returns one flag per channel index. Channels whose flag is false
                // are collected from both the channel info list and the display setting list,
                // skipping indices past the end of either list, and are removed only afterwards,
                // so the removals cannot shift the indices still being read.
                var remainingChannelInfos = new List<DimensionChannelMetadata>();
                var remainingChannelSettings = new List<ChannelSetting>();
                for (int channelIndex = 0; channelIndex < affectedChannelIndices.Length; channelIndex++)
                {
                    if (!affectedChannelIndices[channelIndex])
                    { // Add only unused items
                        if (channelIndex < channels.Count)
                        {
                            remainingChannelInfos.Add(channels[channelIndex]);
                        }
                        if (channelIndex < channelSettings.Count)
                        {
                            remainingChannelSettings.Add(channelSettings[channelIndex]);
                        }
                    }
                }
                
                // Remove 'single band' items from collections
                foreach(var remainingInfo in remainingChannelInfos)
                    channels.Remove(remainingInfo);

                foreach(var remainingSetting in remainingChannelSettings)
                    channelSettings.Remove(remainingSetting);

                // Get largest bits per pixel from infos
                InformationImageMetadata imageInfo = imageDocument.Metadata.Information.Image;
                // The pixel type of the first channel with the highest ComponentBitCount wins, and
                // ties keep the earlier channel. With no channels, the count stays 0 and the
                // document's pixel type is kept.
                int maxBitCount = 0;
                PixelType pixelType = imageDocument.PixelType;
                foreach (DimensionChannelMetadata chanInfo in imageDocument.Metadata.Information.Image.Dimensions.Channels)
                {
                    if (maxBitCount < chanInfo.ComponentBitCount)
                    {
						maxBitCount = chanInfo.ComponentBitCount;
						pixelType = chanInfo.PixelType;
                    }
                }
                imageInfo.ComponentBitCount = maxBitCount;
                imageInfo.PixelType = pixelType;
            }

            // If pruning left no channels, one default display setting and one channel info are
            // added with the ID for index 0. A single remaining channel is shown without color.
            if (imageDocument.Metadata.DisplaySetting.Channels.Count == 0)
            {
                // Create default color info
                ChannelSetting channel = new ChannelSetting { ColorMode = ChannelColorModes.None };
                channel.AssignIdForIndex(0);
                imageDocument.Metadata.DisplaySetting.Channels.Add(channel);

                // Create default channel info
                DimensionChannelMetadata channelInfo = new DimensionChannelMetadata();
                channelInfo.AssignIdForIndex(0);
                imageDocument.Metadata.Information.Image.Dimensions.Channels.Add(channelInfo);
            }
            // Revert single channel LUT to grays to not see blue
            else if (imageDocument.Metadata.DisplaySetting.Channels.Count == 1)
            {
                imageDocument.Metadata.DisplaySetting.Channels[0].ColorMode = ChannelColorModes.None;
            }

            // Bounds are recalculated last, so they reflect the M, X, Y and forced-dimension
            // changes. The completed flag then allows InitializeSubBlockDataCore to close a file
            // that another thread opened.
            imageDocument.RecalculateBounds();

            this.loadImageStructureCompleted = true;
        }

        /// <summary>
        /// Reads the tags stream under Image/Tags and returns the DocumentSubType string, or null
        /// when that tag is absent. loadAsPhaseImage is true only when DocumentKeywords equals the
        /// keyword exactly.
        /// </summary>
        private string ReadDocumentType(out bool loadAsPhaseImage)
        {
            ZviTagCollection imageTags = new ZviTagCollection();
            using (OleStorage imageStorage = this.OpenImageStorage())
            using (OleStorage tagStorage = imageStorage.OpenChildStorage("Tags"))
            using (OleStream tagsStream = tagStorage.OpenChildStream("contents"))
                imageTags.ReadFromOleStream(tagsStream, tagStorage);

            loadAsPhaseImage = false;
            if (imageTags.Contains(ZviTagIds.DocumentKeywords))
                loadAsPhaseImage = imageTags[ZviTagIds.DocumentKeywords].StringValue == "ZISLoadAsPhaseImage";

            string documentType = null;
            if (imageTags.Contains(ZviTagIds.DocumentSubType))
            {
                documentType = imageTags[ZviTagIds.DocumentSubType].StringValue;
            }

            return documentType;
        }

		/// <summary>
		/// Opens the compound file with the stored name and read-only flag only when none is held,
		/// so repeated calls reuse one handle.
		/// </summary>
		private void OpenImageFile()
        {
            lock (this.syncObject)
            {
                if (this.oleCompoundFile == null)
                {
                    this.oleCompoundFile = new OleCompoundFile();
                    this.oleCompoundFile.Open(this.fileName, this.openReadOnly);
                }
            }
        }

        /// <summary>
        /// Closes the handle and forgets it under the lock; with no file open it does nothing.
        /// </summary>
        private void CloseImageFile()
        {
            lock (this.syncObject)
            {
                if (this.oleCompoundFile != null)
                {
                    this.oleCompoundFile.Close();
                    this.oleCompoundFile = null;
                }
            }
        }

		/// <summary>
		/// Replaces any open file with a newly created one at fileName. It is called by SaveCore
		/// and CreateImageStorage.
		/// </summary>
		private void CreateImageFile()
		{
            this.CloseImageFile();

            this.oleCompoundFile = new OleCompoundFile();
            this.oleCompoundFile.CreateNew(this.fileName);
		}

        /// <summary>
        /// Returns the Image storage, opening the file first if it was closed, and records the
        /// calling thread as owner for the check in InitializeSubBlockDataCore. Callers dispose the
        /// storage; the file itself stays open until CloseImageFile.
        /// </summary>
        private OleStorage OpenImageStorage()
        {
            lock (this.syncObject)
            {
                if (this.oleCompoundFile == null)
                {
                    this.OpenImageFile();
                }

                var result = this.oleCompoundFile.OpenChildStorage("Image");
                this.storageOwnerThread = System.Threading.Thread.CurrentThread;
                return result;
            }
        }

        /// <summary>
        /// Save-side counterpart of OpenImageStorage: it creates a file if none is held, creates
        /// the Image storage in it and records the current thread as owner.
        /// </summary>
        private OleStorage CreateImageStorage()
        {
            if (this.oleCompoundFile == null)
            {
                this.CreateImageFile();
            }

            var result = this.oleCompoundFile.CreateChildStorage("Image");
            this.storageOwnerThread = System.Threading.Thread.CurrentThread;
            return result;
        }

        #endregion
	}
}
