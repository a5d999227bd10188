/*
 * Imports a set of image files into an image document in a fixed order: Import runs PreProcessing,
 * stamps the import time, calls the derived ImportCore and then runs PostProcessing. PreProcessing
 * compares the summed size of the consistent files with free memory and picks the target for sub
 * blocks. They go either straight into the document or into a temporary file set, and
 * AppendSubBlock follows that choice. While importing, derived classes call SetBlockBounds and
 * UpdateMetadata, which fill the shared metaData dictionary and createDate. PostProcessing turns
 * those into document metadata. CheckConsistency is a separate pass that groups files by width,
 * height and pixel format.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using CyriTix;
using CyriTix.Codecs;
using CyriTix.View;
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Processing.Import
{
    /// <summary>
    /// An abstract base class for image importers.
    /// </summary>
    public abstract class ImageImporter : IImageImporter
    {
        /// <summary>
        /// Target for sub blocks when PreProcessing chose the file-set path; created there, written
        /// by AppendSubBlock and closed by Import before the document reopens it.
        /// </summary>
        private ZisRawFileSet fileSet;
        /// <summary>
        /// Path of the temporary file set. Import passes it to the document's Open once ImportCore
        /// is done.
        /// </summary>
        private string fileSetPath;
        /// <summary>
        /// Image-level tag values gathered by UpdateMetadata. SetBlockBounds reads the start time
        /// from it, and PostProcessing converts all entries into document metadata. It stays null
        /// until UpdateMetadata runs at least once.
        /// </summary>
        private ImageMetadata metaData;
        /// <summary>
        /// Base time for the acquisition time of each time point. Import sets it to the current
        /// time just before ImportCore, and SetBlockBounds may replace it with a start time parsed
        /// from the file metadata.
        /// </summary>
        private DateTime createDate;
        /// <summary>
        /// True when sub blocks go to the file set instead of the document; Import resets it to
        /// false on every call before PreProcessing decides.
        /// </summary>
        private bool useFileSet;

        /// <summary>
        /// Raised by OnProgressChanged with an integer percentage during CheckConsistency and
        /// whatever progress the derived importer reports.
        /// </summary>
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        /// <summary>
        /// Initializes a new instance of the ImageImporter class.
        /// </summary>
        /// <param name="settings">The configuration settings used for image import.</param>
        protected ImageImporter(ImageImporterSettings settings)
        {
            // The settings object is shared with the caller, so later changes to it are seen by
            // the import.
            Settings = settings;
            // Callers set this to true to stop a running CheckConsistency loop, or to make Import
            // return false after ImportCore.
            CancellationPending = false;
        }

        /// <summary>
        /// Gets or sets the configuration settings used for image import.
        /// </summary>
        /// <value>An importer settings object.</value>
        public ImageImporterSettings Settings { get; protected set; }

        /// <summary>
        /// A value indicating whether a submitted asynchronous import request is pending.
        /// </summary>
        /// <returns>Returns true if a submitted import request is pending; otherwise false. The default value is false.</returns>
        public bool CancellationPending { protected get; set; }

        /// <summary>
        /// Generates an image based on the current settings.
        /// </summary>
        /// <param name="reference">The document reference to be used for the importer to add sub blocks.</param>
        /// <returns>Returns true if the import operation was successful; otherwise false.</returns>
        public bool Import(ImageDocument reference)
        {
            // A single progress step lets the derived importer use the full 0 to 100 range for
            // this one call.
            return Import(reference, 1);
        }
        
        /// <summary>
        /// Generates an image based on the current settings.
        /// </summary>
        /// <param name="reference">The document reference to be used for the importer to add sub blocks.</param>
        /// <param name="progressSteps">The number of calls to be done.</param>
        /// <returns>Returns true if the import operation was successful; otherwise false.</returns>
        public bool Import(ImageDocument reference, int progressSteps)
        {
            // A null document yields false before any state changes or files are touched.
            if (reference == null)
            {
                return false;
            }

            // Resetting here keeps a file-set decision from an earlier call on the same instance
            // from leaking into this one, because PreProcessing only ever sets it to true.
            this.useFileSet = false;

            // do pre processing tasks
            if (!this.PreProcessing(reference))
            {
                return false;
            }

            // Taken after PreProcessing so the timestamp sits close to the actual import.
            // SetBlockBounds adds time-point offsets to this value.
            this.createDate = DateTime.Now;

            // do the import
            bool result;
            try
            {
                result = this.ImportCore(reference, progressSteps);
            }
            catch
            {
                if (this.useFileSet)
                {
                    this.fileSet.Close();
                }

                throw;
            }

            // A cancelled import returns false right after ImportCore, so the file-set hand-over
            // and PostProcessing do not run.
            if (this.CancellationPending)
            {
                if (this.useFileSet)
                {
                    this.fileSet.Close();
                }

                return false;
            }

            // if the file set is used we need to close it and open the document file set
            if (this.useFileSet)
            {
                // Closing before the document opens the same path makes sure every appended sub
                // block has been written out.
                this.fileSet.Close();

                // In file-set mode the sub blocks never went into the document's own list, so
                // reopening from the file set is how the document gets its data.
                reference.Open(this.fileSetPath);

                // Bounds are recomputed from the reopened sub blocks. Clearing IsModified marks
                // the freshly loaded document as unchanged.
                reference.RecalculateBounds();
                reference.IsModified = false;
            }

            // do post processing tasks
            this.PostProcessing(reference);

            // The result of ImportCore is returned even after PostProcessing; PostProcessing has
            // no way to turn a success into a failure.
            return result;
        }

        /// <summary>
        /// Converts a scale value in the chosen unit into a distance item; meters use the plain
        /// constructor and every other unit goes through the matching factory. An unlisted unit
        /// throws rather than guessing.
        /// </summary>
        private static DistanceUnitItem GetDistanceUnitItem(ScalingMeasuredUnit unit, double value)
        {
            switch (unit)
            {
                case ScalingMeasuredUnit.Meters:
                    return new DistanceUnitItem(value);
                case ScalingMeasuredUnit.Centimeters:
                    return DistanceUnitItem.FromCentimeters(value);
                case ScalingMeasuredUnit.Millimeters:
                    return DistanceUnitItem.FromMillimeters(value);
                case ScalingMeasuredUnit.Micrometers:
                    return DistanceUnitItem.FromMicrometers(value);
                case ScalingMeasuredUnit.Nanometers:
                    return DistanceUnitItem.FromNanometers(value);
                case ScalingMeasuredUnit.Inches:
                    return DistanceUnitItem.FromInches(value);
                case ScalingMeasuredUnit.Mils:
                    return DistanceUnitItem.FromMils(value);
                default:
                    throw new ArgumentOutOfRangeException("unit");
            }
        }

        /// <summary>
        /// Converts an interval in the given unit into a TimeSpan, so 2.5 with Minute gives 150
        /// seconds. An unlisted unit yields a zero span, so every time point then gets the same
        /// acquisition time.
        /// </summary>
        private static TimeSpan GetAquisitionTimeSpan(TimeUnit unit, double value)
        {
            switch (unit)
            {
                case TimeUnit.ms:
                    return TimeSpan.FromMilliseconds(value);
                case TimeUnit.s:
                    return TimeSpan.FromSeconds(value);
                case TimeUnit.min:
                    return TimeSpan.FromMinutes(value);
                case TimeUnit.h:
                    return TimeSpan.FromHours(value);
                case TimeUnit.days:
                    return TimeSpan.FromDays(value);
                default:
                    return new TimeSpan(0, 0, 0);
            }
        }
        
        /// <summary>
        /// The derived class implements the import of the data.
        /// </summary>
        /// <param name="reference">The document to which the image will be added.</param>
        /// <param name="progressSteps">The number of calls to be done.</param>
        /// <returns>Returns true if the import operation was successful; otherwise false</returns>
        protected abstract bool ImportCore(ImageDocument reference, int progressSteps);

        /// <summary>
        /// Checks the current configuration settings for consistency.
        /// </summary>
        /// <param name="progressSteps">The number of calls to be done.</param>
        /// <returns>The list of detected inconsistencies.</returns>
        public IList<ConsistencyCheckResult> CheckConsistency(int progressSteps)
        {
            // Multi-page images skip the per-file size and format checks and rely only on the
            // derived check.
            var results = new List<ConsistencyCheckResult>();

            if (this.Settings.IsMultiPageImage)
            {
                results.AddRange(this.CheckConsistencyCore(progressSteps));
                return results;
            }
            
            IDictionary<int, IList<IImageFileInfo>> dictionaryWidth = new Dictionary<int, IList<IImageFileInfo>>();
            IDictionary<int, IList<IImageFileInfo>> dictionaryHeight = new Dictionary<int, IList<IImageFileInfo>>();
            IDictionary<PixelFormat, IList<IImageFileInfo>> dictionaryPixelFormat = new Dictionary<PixelFormat, IList<IImageFileInfo>>();

            var standardCodec = new StandardFileCodec();

            // Each file advances progress by an equal share of this call's share of 100. For
            // example, 2 steps and 50 files give 100 / 2 / 50 = 1 percent per file. Math.Max
            // avoids division by zero when the file list is empty.
            double progressFactor = (100d / progressSteps) / Math.Max(this.Settings.Files.Count, 1);
            double currentProgress = 0;

            // foreach casts each settings entry to ImageFileInfo, so every entry in Files must be
            // of that type.
            foreach (ImageFileInfo info in this.Settings.Files)
            {
                // Cancellation returns whatever results exist so far, which is always empty at
                // this point because messages are only added after the loop.
                if (this.CancellationPending)
                {
                    return results;
                }

                // Looks up the file type by name to see whether the standard codec handles it.
                FileTypeInfo fileTypeInfo = FileTypeInfoPool.GetInfo(info.File.Name);
                bool useCodec = fileTypeInfo != null && fileTypeInfo.CodecType == standardCodec.GetType();

                // The stream stays open only while the decoder reads the first frame;
                // DelayCreation keeps decoding lazy so only header data needed here is read.
                using (Stream stream = new FileStream(info.File.FullName, FileMode.Open, FileAccess.Read))
                {
                    BitmapDecoder bitmapDecoder;
                    if (useCodec)
                    {
                        bitmapDecoder = BitmapDecoder.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.Default);
                    }
                    else
                    {
                        // For files the standard codec does not claim, a decode failure is
                        // expected. Such files are counted for progress but left out of the size
                        // and format comparison.
                        try
                        {
                            bitmapDecoder = BitmapDecoder.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.Default);
                        }
                        catch
                        {
                            // ignore all cases where the file formats don't fit
                            // this facilitates the import for e.g. compressed files
                            currentProgress = currentProgress + progressFactor;
                            this.OnProgressChanged((int) currentProgress);
                            continue;
                        }
                    }

                    // A decoder with no frames gives nothing to compare, so the file only advances
                    // progress.
                    if (bitmapDecoder.Frames.Count == 0)
                    {
                        currentProgress = currentProgress + progressFactor;
                        this.OnProgressChanged((int)currentProgress);
                        continue;
                    }
                    
                    // cache the first frame for consistency checks
                    BitmapSource bitmapSource = bitmapDecoder.Frames[0];

                    // store the image size
                    info.ImageSize = new Size(bitmapSource.PixelWidth, bitmapSource.PixelHeight);

                    // determine consistency for every file
                    if (!dictionaryWidth.ContainsKey(bitmapSource.PixelWidth))
                    {
                        dictionaryWidth.Add(bitmapSource.PixelWidth, new List<IImageFileInfo> {info});
                    }
                    else
                    {
                        dictionaryWidth[bitmapSource.PixelWidth].Add(info);
                    }

                    if (!dictionaryHeight.ContainsKey(bitmapSource.PixelHeight))
                    {
                        dictionaryHeight.Add(bitmapSource.PixelHeight, new List<IImageFileInfo> { info });
                    }
                    else
                    {
                        dictionaryHeight[bitmapSource.PixelHeight].Add(info);
                    }

                    // Pixel formats are grouped the same way as widths and heights.
                    if (!dictionaryPixelFormat.ContainsKey(bitmapSource.Format))
                    {
                        dictionaryPixelFormat.Add(bitmapSource.Format, new List<IImageFileInfo> { info });
                    }
                    else
                    {
                        dictionaryPixelFormat[(bitmapSource.Format)].Add(info);
                    }
                }
                currentProgress = currentProgress + progressFactor;
                this.OnProgressChanged((int)currentProgress);
            }
            
            // perform consistency checks to detect invalid subsets
            if (dictionaryWidth.Keys.Count > 1)
            {
                var result = new ConsistencyCheckResult
                {
                    Message = "Not all images have the same width."
                };

                results.Add(result);
            }

            if (dictionaryHeight.Keys.Count > 1)
            {
                var result = new ConsistencyCheckResult
                {
                    Message = "Not all images have the same height."
                };

                results.Add(result);
            }

            if (dictionaryPixelFormat.Keys.Count > 1)
            {
                var result = new ConsistencyCheckResult
                {
                    Message = "Not all images have the same pixel format."
                };

                results.Add(result);
            }

            // The derived check runs after the shared checks, so its results come after the width,
            // height and pixel format messages.
            results.AddRange(this.CheckConsistencyCore(progressSteps));

            // ValidateSettings writes to the local event log and does not add anything to the
            // returned list.
            this.ValidateSettings();

            return results;
        }

        /// <summary>
        /// Wraps a message as user information under the "Image Import" source and adds it to the
        /// shared local event log.
        /// </summary>
        protected void AddLocalEventLogEntry(UserInformationType informationType, string message)
        {
            var ui = new UserInformation(informationType, "Image Import", message);
            LocalEventLog.Instance.Add(ui);
        }

        /// <summary>
        /// Checks each dimension's configured index range against the range found in the file names
        /// and logs a warning for each bound that lies outside it. One error entry follows if any
        /// warning was logged.
        /// </summary>
        protected void ValidateSettings()
        {
            if (this.Settings == null)
            {
                return;
            }

            bool containsInvalidEntries = false;

            foreach (AutomaticImageDimension dim in this.Settings.Dimensions)
            {
                // The end check only runs when the file names gave a maximum. With MaxIndex 9 and
                // EndIndex 12 it warns; with MaxIndex null nothing is checked.
                if (dim.MaxIndex != null)
                {
                    if (dim.EndIndex > dim.MaxIndex.GetValueOrDefault())
                    {
                        this.AddLocalEventLogEntry(UserInformationType.Warning, Localizer.Instance.GetStringFormat("DimensionEndIndexGreaterThanExpected",
                            "The end index specified for the " + dim.Dimension.GetValueOrDefault() + " dimension is greater than the expected end index given by the file names.", dim.Dimension.GetValueOrDefault()));
                        containsInvalidEntries = true;
                    }
                }

                // Mirrors the end check: a start index below the smallest index found in the file
                // names, such as StartIndex 0 with MinIndex 1, is flagged.
                if (dim.MinIndex != null)
                {
                    if (dim.StartIndex < dim.MinIndex.GetValueOrDefault())
                    {
                        this.AddLocalEventLogEntry(UserInformationType.Warning, Localizer.Instance.GetStringFormat("ImageImport_DimensionStartIndexSmallerThanExpected",
                            "The start index specified for the " + dim.Dimension.GetValueOrDefault() + " identifier is smaller than the expected start index given by the file names.", dim.Dimension.GetValueOrDefault()));
                        containsInvalidEntries = true;
                    }
                }
            }

            if (containsInvalidEntries)
            {
                // A single summary entry is logged however many warnings came before it.
                this.AddLocalEventLogEntry(UserInformationType.Error, "There were validation errors! View the message list for further information!");
            }
        }
        
        /// <summary>
        /// Notifies standard clients that a change has been made.
        /// </summary>
        /// <param name="progressPrecentage">The progress percentage.</param>
        protected void OnProgressChanged(int progressPrecentage)
        {
            // Without subscribers nothing is raised; the user state passed with the event is
            // always null.
            if (this.ProgressChanged != null)
            {
                this.ProgressChanged(this, new ProgressChangedEventArgs(progressPrecentage, null));
            }
        }

        /// <summary>
        /// Appends sub block to the document or the file set.
        /// </summary>
        /// <param name="block">The block to be added.</param>
        /// <param name="reference">The document to which the sub block will be added.</param>
        protected void AppendSubBlock(ImageSubBlock block, ImageDocument reference)
        {
            // In file-set mode the block's image data is opened for access and written
            // uncompressed into the file set instead of the document. A null block is skipped
            // here.
            if (this.useFileSet && this.fileSet != null && block != null)
            {
                block.BeginImageDataAccess();
                this.fileSet.AppendSubBlock(block, 0, ZisRawCompression.Uncompressed);
            }

            // In document mode the block goes straight into the document's sub block list; in
            // file-set mode it is never added there, which is why Import reopens the document from
            // the file set.
            if (!this.useFileSet)
            {
                reference.SubBlocks.Add(block);
            }
        }
        
        /// <summary>
        /// The derived class implements the check for consistency of the data.
        /// </summary>
        /// <param name="progressSteps">The number of calls to be done.</param>
        /// <returns>The list of detected inconsistencies.</returns>
        protected abstract IList<ConsistencyCheckResult> CheckConsistencyCore(int progressSteps);

        /// <summary>
        /// Carries out the pre processing work of a importer
        /// </summary>
        /// <param name="document">The document to import to.</param>
        /// <returns>Returns true if the import can proceed; otherwise false</returns>
        protected virtual bool PreProcessing(ImageDocument document)
        {
            // if the overall file size exceeds the available physical memory
            // the image data has to be appended to temporary located file set
            long fileSize = this.Settings.Files.Where(imageFileInfo => imageFileInfo.IsConsistent.GetValueOrDefault(false)).Sum(imageFileInfo => imageFileInfo.File.Length);
            
            // Files not marked consistent (false or null) are left out of the size total, since
            // they are not expected to be imported. The total is compared with free memory minus
            // the low-memory threshold. For example, 3 GB of files with 4 GB free and a 1.5 GB
            // threshold gives 3 > 2.5, so the file set is used.
            long availablePhysicalMemory = MemoryInfo.CurrentAvailablePhysicalMemory;
            if (fileSize > availablePhysicalMemory - MemoryManager.LowMemorySituationThreshold)
            {
                this.useFileSet = true;
                // Counts the consistent files, the same set used for the size total, as the number
                // of tiles to reserve for.
                int tiles = this.Settings.Files.Aggregate(0, (current, automaticImageFileInfo) => current + (automaticImageFileInfo.IsConsistent.GetValueOrDefault() ? 1 : 0));
                this.fileSetPath = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.TemporaryInternetFiles), document.Name + ".czi");
                int counter = 0;
                // Appends an increasing counter until the name is unused. For a document named
                // Scan this tries Scan.czi, then Scan_1.czi, Scan_2.czi and so on, so an existing
                // temporary file is never overwritten.
                while (File.Exists(this.fileSetPath))
                {
                    counter++;
                    this.fileSetPath = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.TemporaryInternetFiles), document.Name + "_" + counter + ".czi");
                }

                // The size passed to Create grows linearly with the tile count, so 10 consistent
                // files give 1280.
                int maxSize = tiles * 128;

                this.fileSet = new ZisRawFileSet();
                this.fileSet.Create(this.fileSetPath, maxSize, 0, 0, ZisRawFileCreationFlags.Truncate);
            }

            // Always returns true; a derived override can return false to make Import stop before
            // ImportCore.
            return true;
        }

        /// <summary>
        /// Carries out the post processing work of a importer
        /// </summary>
        /// <param name="document">The document to import to.</param>
        protected virtual void PostProcessing(ImageDocument document)
        {
            // In file-set mode these are the sub blocks of the document reopened by Import, since
            // the hand-over happens before PostProcessing.
            foreach (ImageSubBlock subBlock in document.SubBlocks)
            {
                var zviTags = new ZviTagCollection();

                // add z-related metadata
                if (this.Settings.ZStackSettings.Slices > 1.0)
                {
                    zviTags.Add(new ZviTag(ZviTagIds.FocusPosition, this.Settings.ZStackSettings.Interval * subBlock.Bounds.StartZ));
                }

                // add channel-related metadata
                if (this.Settings.Channels != null && this.Settings.Channels.Count > subBlock.Bounds.StartC && this.Settings.Channels[subBlock.Bounds.StartC].ChannelSetting != null)
                {
                    zviTags.Add(new ZviTag(ZviTagIds.Channel_ExcWlen, this.Settings.Channels[subBlock.Bounds.StartC].ChannelSetting.DyeMaxExcitation));
                    zviTags.Add(new ZviTag(ZviTagIds.Channel_EmWlen, this.Settings.Channels[subBlock.Bounds.StartC].ChannelSetting.DyeMaxEmission));
                }

                // convert tags to metadata
                TagsToMetadataConverter.SetSubBlockAndImageMetadataFromZviTags(zviTags, subBlock.Bounds.StartC, subBlock.Metadata, document.Metadata, subBlock.PixelType, subBlock.ValidBitsPerPixel, new List<int>());
            }

            // deal with additional metadata
            if (this.metaData != null)
            {
                var zviTags = new ZviTagCollection();
                foreach (KeyValuePair<ZviTagIds, object> data in this.metaData)
                {
                    zviTags.Add(new ZviTag(data.Key, data.Value));
                }
                TagsToMetadataConverter.SetImageMetadataFromZviTags(zviTags, document.Metadata);
            }

            // apply channels, scaling and extended parameters to the image metadata
            this.ApplyChannels(document);
            this.ApplyScaling(document);
            this.ApplyExtendedParameter(document);
        }

        /// <summary>
        /// Fills a block's position in each dimension from the indices in the file name and derives
        /// the stage, focus and acquisition-time metadata that go with those positions. For mosaics
        /// it also works out the pixel offset of the tile.
        /// </summary>
        protected void SetBlockBounds(ImageSubBlock block, ImageFileInfo info, Size size)
        {
            // Metadata access is opened first because the time, focus and stage values below are
            // written into the block's metadata.
            block.BeginImageMetadataAccess();
            
            if (info.HasDimension(ImageDimension.T))
            {
                // Reads the time index from the file name into the block's time start.
                block.Bounds.StartT = info.GetDimensionIndex(ImageDimension.T).GetValueOrDefault();

                // that's a workaround to overcome different date locale problems
                if (this.metaData.ContainsKey(ZviTagIds.Acq_StartTime))
                {
                    var rawTimeStamp = (string)this.metaData[ZviTagIds.Acq_StartTime];
                    DateTime parsedStartTime;
                    if (DateTime.TryParse(rawTimeStamp, out parsedStartTime))
                    {
                        this.createDate = parsedStartTime;
                    }
                }

                // Each time point is offset from the base by index times interval. For example,
                // StartT 3 with an interval of 2 seconds gives base plus 6 seconds.
                block.Metadata.AcquisitionTime = this.createDate + GetAquisitionTimeSpan(this.Settings.TimeSeriesSettings.IntervalTimeUnit, block.Bounds.StartT * this.Settings.TimeSeriesSettings.Intervall);
            }

            if (info.HasDimension(ImageDimension.Z))
            {
                block.Bounds.StartZ = info.GetDimensionIndex(ImageDimension.Z).GetValueOrDefault();

                // The focus position is the slice index times the stack interval, matching the
                // focus tag written in PostProcessing.
                block.Metadata.FocusPosition = block.Bounds.StartZ * this.Settings.ZStackSettings.Interval;
            }

            if (info.HasDimension(ImageDimension.C))
            {
                block.Bounds.StartC = info.GetDimensionIndex(ImageDimension.C).GetValueOrDefault();
            }

            if (info.HasDimension(ImageDimension.M))
            {
                block.Bounds.StartM = info.GetDimensionIndex(ImageDimension.M).GetValueOrDefault();
            }

            if (info.HasDimension(ImageDimension.S))
            {
                block.Bounds.StartS = info.GetDimensionIndex(ImageDimension.S).GetValueOrDefault();

                // Stage coordinates are copied only when the scene index has a matching configured
                // position; a scene beyond the list keeps no stage position.
                if (block.Bounds.StartS < this.Settings.PositionSettings.Positions.Count)
                {
                    block.Metadata.StageXPosition = this.Settings.PositionSettings.Positions[block.Bounds.StartS].X;
                    block.Metadata.StageYPosition = this.Settings.PositionSettings.Positions[block.Bounds.StartS].Y;
                }
            }

            if (this.Settings.IsMosaicImage)
            {
                // Tiles are numbered row by row: with TilesX 4, index 6 gives row 1 and column 2.
                long pos = info.GetDimensionIndex(ImageDimension.M).GetValueOrDefault();
                int row = (int)pos / this.Settings.TilesSettings.TilesX;
                int col = (int)pos % this.Settings.TilesSettings.TilesX;

                // In meander scans every odd row runs right to left, so the column is mirrored.
                // Row 1, column 2 with TilesX 4 becomes column 4 - 2 - 1 = 1.
                if (this.Settings.TilesSettings.ScanMode == ScanMotionMode.Meander && (row % 2) == 1)
                {
                    col = this.Settings.TilesSettings.TilesX - col - 1;
                }

                // A configured tile rectangle sets the tile step in floating point and rounds only
                // the final offset. Otherwise the image size is used and truncated to whole
                // pixels.
                if (!this.Settings.TilesSettings.TileRect.IsEmpty)
                {
                     double tileLengthX = this.Settings.TilesSettings.TileRect.Width;
                     double tileLengthY = this.Settings.TilesSettings.TileRect.Height;

                    if (this.Settings.TilesSettings.TileOverlap > 0)
                    {
                        // Overlap is a percentage of the tile length: a 1000-wide tile with 10
                        // percent overlap steps by 900, so column 1 starts at X 900.
                        tileLengthX = tileLengthX - (tileLengthX / 100) * this.Settings.TilesSettings.TileOverlap;
                        tileLengthY = tileLengthY - (tileLengthY / 100) * this.Settings.TilesSettings.TileOverlap;
                    }

                    block.Bounds.StartX = (int)Math.Round(tileLengthX * col);
                    block.Bounds.StartY = (int)Math.Round(tileLengthY * row);
                }
                else
                {
                     int tileLengthX = (int)size.Width;
                     int tileLengthY = (int)size.Height;

                    if (this.Settings.TilesSettings.TileOverlap > 0)
                    {
                        // Here the shortened step is truncated: 1388 pixels with 15 percent
                        // overlap gives 1388 - 208.2 = 1179.8, which becomes 1179. The error then
                        // grows with the column number.
                        tileLengthX = (int)(tileLengthX - tileLengthX / 100d * this.Settings.TilesSettings.TileOverlap);
                        tileLengthY = (int)(tileLengthY - tileLengthY / 100d * this.Settings.TilesSettings.TileOverlap);
                    }

                    block.Bounds.StartX = tileLengthX * col;
                    block.Bounds.StartY = tileLengthY * row;
                }
            }
        }

        /// <summary>
        /// Gathers image-level tags from the decoded bitmap's metadata first. It then fills any
        /// tags still missing or null from the System.Drawing property items of the same stream.
        /// Values from the first pass therefore take precedence.
        /// </summary>
        protected void UpdateMetadata(BitmapSource bitmapSource, Stream stream)
        {
            // Created on first use and kept across calls, so values from later files overwrite or
            // add to those from earlier ones.
            if (this.metaData == null)
            {
                this.metaData = new ImageMetadata();
            }

            var metaData = bitmapSource.Metadata as BitmapMetadata;
            if (metaData != null)
            {
                try
                {
                    var sb = new StringBuilder();
                    // Multiple authors are joined with a comma and a space, so two authors A and B
                    // become "A, B". With no authors an empty string is stored.
                    if (metaData.Author != null && metaData.Author.Count > 0)
                    {
                        foreach (string author in metaData.Author)
                        {
                            if (sb.Length > 0)
                            {
                                sb.Append(", ");
                            }

                            sb.Append(author);
                        }
                    }

                    this.metaData.AddOrUpdate(ZviTagIds.DocumentAuthor, sb.ToString());

                    sb = new StringBuilder();
                    // Keywords are joined the same way as authors.
                    if (metaData.Keywords != null && metaData.Keywords.Count > 0)
                    {
                        foreach (string keyword in metaData.Keywords)
                        {
                            if (sb.Length > 0)
                            {
                                sb.Append(", ");
                            }

                            sb.Append(keyword);
                        }
                    }

                    this.metaData.AddOrUpdate(ZviTagIds.DocumentKeywords, sb.ToString());

                    // Title, comment, camera model and application name are mapped onto the
                    // matching tags.
                    this.metaData.AddOrUpdate(ZviTagIds.DocumentTitle, metaData.Title);
                    this.metaData.AddOrUpdate(ZviTagIds.DocumentComments, metaData.Comment);
                    this.metaData.AddOrUpdate(ZviTagIds.Information, metaData.CameraModel);
                    this.metaData.AddOrUpdate(ZviTagIds.Software, metaData.ApplicationName);

                    // that's a workaround to overcome different date locale problems
                    this.metaData.AddOrUpdate(ZviTagIds.Acq_StartTime, metaData.DateTaken, false);
                }
                catch
                { 
                    // fail silent
                }
            }
            
            try
            {
                // Reads the same stream with System.Drawing to reach raw property items.
                using(var image = System.Drawing.Image.FromStream(stream))
                {
                    // Each mapping pairs a tag with a property item id. Only tags that are absent
                    // or null are looked up here.
                    foreach (KeyValuePair<ZviTagIds, int> imageMetadataMapping in ImageMetadata.Mappings)
                    {
                        if (!this.metaData.ContainsKey(imageMetadataMapping.Key) || this.metaData[imageMetadataMapping.Key] == null)
                        {
                            if (image.PropertyIdList.Contains(imageMetadataMapping.Value))
                            {
                                System.Drawing.Imaging.PropertyItem item = image.GetPropertyItem(imageMetadataMapping.Value);
                                if (item != null)
                                {   
                                    string value = string.Empty;
                                    // The property type decides how the raw bytes are read: type 1
                                    // as the first byte, 2 as ASCII text, 3 as the first unsigned
                                    // 16-bit value and 4 as the first unsigned 32-bit value. Any
                                    // other type stores an empty string.
                                    switch (item.Type)
                                    {
                                        case 1:
                                            value = item.Value[0].ToString();
                                            break;
                                        case 2:
                                            value = Encoding.ASCII.GetString(item.Value);
                                            break;
                                        case 3:
                                            value = BitConverter.ToUInt16(item.Value, 0).ToString();
                                            break;
                                        case 4:
                                            value = BitConverter.ToUInt32(item.Value, 0).ToString();
                                            break;
                                    }

                                    this.metaData.AddOrUpdate(imageMetadataMapping.Key, value);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // fail silent
            }
        }
        
        /// <summary>
        /// Applies the configured channels to the document's display settings. Other channel
        /// situations are handled in the branch below.
        /// </summary>
        private void ApplyChannels(ImageDocument document)
        {
            if (document == null)
            {
                return;
            }

            // The configured channels replace the document's only when both lists have the same
            // length. Each clone gets an id for its index, and a metadata node is added for that
            // channel.
            if (this.Settings.Channels != null && this.Settings.Channels.Count == document.Metadata.DisplaySetting.Channels.Count)
            {
                document.Metadata.DisplaySetting.Channels.Clear();

                for (int currentIndex = 0; currentIndex < this.Settings.Channels.Count; currentIndex++)
                {
                    document.Metadata.DisplaySetting.Channels.Add(this.Settings.Channels[currentIndex].ChannelSetting.Clone());
                    document.Metadata.DisplaySetting.Channels[currentIndex].AssignIdForIndex(currentIndex);

                    var bounds = new SubsetBounds {StartC = currentIndex};
                    var node = new ImageMetadataNode(bounds);
                    document.Metadata.MetadataNodes.Add(node);
                }
            }
            else if (this.Settings.Channels == null || this.Settings.Channels.Count <= 1)
            {
                foreach (ChannelSetting setting in document.Metadata.DisplaySetting.Channels)
                {
                    setting.ColorMode = ChannelColorModes.Grayscale;
                }
            }
        }

        /// <summary>
        /// Sets the document scaling either from the active scaling as a whole or from separate X
        /// and Y values and units. It then adds a Z scale in micrometers for real stacks.
        /// </summary>
        private void ApplyScaling(ImageDocument document)
        {
            if (document == null)
            {
                return;
            }

            if (this.Settings.Scaling.UseActiveScaling)
            {
                document.Metadata.Scaling = this.Settings.Scaling.CurrentScaling;
            }
            else
            {
                // X and Y can use different units; an unlisted unit makes GetDistanceUnitItem
                // throw.
                document.Metadata.Scaling[ImageDimension.X] = GetDistanceUnitItem(this.Settings.Scaling.SelectedScalingUnitItemX, this.Settings.Scaling.ScaleX);
                document.Metadata.Scaling[ImageDimension.Y] = GetDistanceUnitItem(this.Settings.Scaling.SelectedScalingUnitItemY, this.Settings.Scaling.ScaleY);
            }

            // Z scaling is set only with more than one slice and a positive interval. An interval
            // of 0.5 gives 0.5 micrometers per slice.
            if (this.Settings.ZStackSettings.Slices > 1 && this.Settings.ZStackSettings.Interval > 0)
            {
                document.Metadata.Scaling[ImageDimension.Z] = GetDistanceUnitItem(ScalingMeasuredUnit.Micrometers, this.Settings.ZStackSettings.Interval);
            }
        }

        private void ApplyExtendedParameter(ImageDocument document)
        {
            if (document == null)
            {
                return;
            }

            // Writes one Z position per slice at multiples of the interval: 3 slices with interval
            // 0.5 give 0, 0.5 and 1.0.
            if (this.Settings.ZStackSettings.Slices > 0)
            {
                var positions = new List<double>((int)this.Settings.ZStackSettings.Slices - 1);
                for (int currentPosition = 0; currentPosition < this.Settings.ZStackSettings.Slices; currentPosition++)
                {
                    positions.Add(currentPosition * this.Settings.ZStackSettings.Interval);
                }

                document.Metadata.Information.Image.Dimensions.Z.Positions.List.SetValues(positions);
            }

            // Extended stack parameters are written as image-level tags. The immersion medium is
            // written twice, once as its own value and once converted to a short.
            if (this.Settings.ZStackSettings.HasExtendedParameters)
            {
                var zviTags = new ZviTagCollection
                {
                    new ZviTag(ZviTagIds.ObjectiveImmersionType, this.Settings.ZStackSettings.ImmersionMedium),
                    new ZviTag(ZviTagIds.ImmersionMediumFlt, (short)this.Settings.ZStackSettings.ImmersionMedium),
                    new ZviTag(ZviTagIds.ObjectiveMagnification, this.Settings.ZStackSettings.Amplification),
                    new ZviTag(ZviTagIds.ObjectiveNA, this.Settings.ZStackSettings.NumericAperture)
                };

                TagsToMetadataConverter.SetImageMetadataFromZviTags(zviTags, document.Metadata);
            }
        }
    }
}
