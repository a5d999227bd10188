using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using Zenlelio.Micro.Diagnostics;
using CyriTix.Codecs;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Win32;
using Zenlelio.Micro;

namespace CyriTix
{
    /// <summary>
    /// The data structure that describes the image.
    /// </summary>
    [DebuggerDisplay("{DebuggerInfo}")]
    public partial class ImageSubBlock : IDisposable, IImage
    {
        /// <summary>
        /// The maximum chunk size as advised by Microsoft.
        /// This value is the maximum count that may be passed to any multi-byte Stream Read or Write method.
        /// </summary>
        private static readonly int MaximumChunkSize = Environment.Is64BitProcess ? 500000000 : 30000000;

        /// <summary>
        /// Guards imageData and the decoder state. ShallowClone hands this same object to the
        /// clone, so both instances serialize on one lock.
        /// </summary>
        private object imageDataLock = new object();

        /// <summary>
        /// When true, the copy routines limit each chunk passed to the memory operation to
        /// MaximumChunkSize rounded down to whole lines.
        /// </summary>
        private bool clipToMaximumChunkSize = true;

        /// <summary>
        /// Starts at 100 until a codec sets a different value through the internal setter.
        /// </summary>
        private int originalEncodingQuality = 100;

        /// <summary>
        /// Cached histogram result. It is rebuilt only when the parameters recorded in
        /// ipHistogramStatus change.
        /// </summary>
        private object ipHistogram;
        /// <summary>
        /// Records the parameters and the write time of the last histogram computation, so later
        /// calls can tell whether the cached histogram is stale.
        /// </summary>
        private ValueComparer ipHistogramStatus;

        /// <summary>
        /// A very small, invisible bitmap to return instead of null. Typed object so that the
        /// class loads where the WPF assemblies are absent (Mono).
        /// </summary>
        private static object invalidBitmap;

        /// <summary>
        /// Handles the creation of a unique cross process channel within an AIM application.
        /// </summary>
        private static int sharedCommunicationId;

        /// <summary>
        /// Handles the creation of a unique id per image.
        /// </summary>
        private static int sharedUniqueId;

        /// <summary>
        /// The uniqueId identifies this instance among other instances.
        /// </summary>
        private int uniqueId;

        /// <summary>
        /// Together with pixelBounds, this defines the byte size: total pixel count times the bytes
        /// per pixel of this type.
        /// </summary>
        private PixelType pixelType;

        /// <summary>
        /// Logical extent of the block. Scale and GetMemoryRect divide pixelBounds by it, so its X
        /// and Y sizes must not be zero when those run.
        /// </summary>
        private SubsetBounds logicalBounds;

        /// <summary>
        /// Extent of the stored pixels. It can be smaller than logicalBounds when the data is
        /// downscaled. The Initialize overloads freeze it after cloning.
        /// </summary>
        private SubsetBounds pixelBounds;

        /// <summary>
        /// The pyramid type specifies, what kind of ImageSubBlock we are handling.
        /// </summary>
        private PyramidType pyramidType;

        /// <summary>
        /// The image decoder instance and parameters are saved in order to lazy load the image data just in time.
        /// </summary>
        private ImageCodec decoder;

        /// <summary>
        /// The decoder parameters used to instantiate the decoder just in time.
        /// </summary>
        private object decoderParameters;

        /// <summary>
        /// Extra data used by decoders.
        /// </summary>
        private object decoderAdditionalData;

        /// <summary>
        /// The isDisposed flag is true, when the object has been disposed.
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// The isDirty state is set to true when the image has been written to.
        /// </summary>
        private bool isDirty;

        /// <summary>
        /// The cross process channel name is used for sharing memory between independent processes.
        /// </summary>
        private string crossProcessChannelName;

        /// <summary>
        /// The metadata stores information that does not belong to the pixel information, i.e. attachments and tags.
        /// This member is initialized on demand.
        /// </summary>
        private ImageSubBlockMetadata metadata;

        /// <summary>
        /// Created lazily. It can be replaced by decoding, by SetData or by a shared memory
        /// section, and is reset to null when unloaded or invalidated.
        /// </summary>
        private BinaryData imageData;

        /// <summary>
        /// Set before the decoder runs so the decoder is never invoked twice. Cleared whenever the
        /// image data is discarded.
        /// </summary>
        private bool isDataLoaded;

        /// <summary>
        /// Extra binary payload stored next to the pixels. The getter creates it on demand.
        /// </summary>
        private BinaryData attachment;

        /// <summary>
        /// The isMetadataLoaded flag determines whether the metadata has been loaded or not.
        /// </summary>
        private bool isMetadataLoaded;

        /// <summary>
        /// The time stamp of the last write access to this ImageSubBlock instance.
        /// </summary>
        private DateTime lastWriteAccessTime;

        /// <summary>
        /// The time stamp of the last access (read and write) to this ImageSubBlock instance.
        /// </summary>
        private DateTime lastAccessTime;

        /// <summary>
        /// The number of objects that are operating on this ImageSubBlock.
        /// </summary>
        private int accessCount;
        /// <summary>
        /// The compression currently applied to the data, as opposed to the one it was originally
        /// stored with.
        /// </summary>
        private string actualCompressionMethod;
        private string originalCompressionMethod;

        /// <summary>
        /// The IsDisposeLocked flag is true, when the object is expected to be disposed by a deliberate ownership relationship. 
        /// </summary>
        private bool isDisposeLocked;
        /// <summary>
        /// The memory kind used whenever this instance creates its own BinaryData. A shared memory
        /// channel ignores it.
        /// </summary>
        private MemoryKind memoryKind;

        /// <summary>
        /// Gets the histogram of the image.
        /// </summary>
        public object GetHistogram()
        {
            // A disposed block has no data to evaluate, so no histogram is produced.
            if (IsDisposed)
            {
                return null;
            }
            // Complex pixel types have no meaningful per-component histogram, so their magnitude
            // is evaluated instead.
            StatisticsEvaluationMode evaluationMode = StatisticsEvaluationMode.ComponentWise;
            if (this.pixelType == PixelType.Bgr192ComplexFloat || this.pixelType == PixelType.Gray64ComplexFloat)
            {
                evaluationMode = StatisticsEvaluationMode.Absolute;
            }
            // Uses 65536 bins, which matches the value range of 16-bit data. The -1 passes no
            // explicit limit for the 2D data size.
            return this.GetHistogram(65536, -1, evaluationMode, true);
        }

        /// <summary>
        /// Gets the histogram.
        /// </summary>
        /// <returns>Returns the computed histogram.</returns>
        public HistogramCollection GetHistogram(int histogramLength, int maximum2dDataSize, StatisticsEvaluationMode evaluationMode, bool scaleHistogram)
        {
            // Initialized lazily. ValueComparer.Equals reads its values array, which SetValues
            // fills.
            if (this.ipHistogramStatus == null)
            {
                this.ipHistogramStatus = new ValueComparer();
            }

            // The last write time is part of the key, so any write to the pixels invalidates the
            // cached histogram. The first time through, ipHistogram is null, so Equals is skipped
            // on an empty comparer.
            if (this.ipHistogram == null || !this.ipHistogramStatus.Equals(new object[] { histogramLength, maximum2dDataSize, evaluationMode, scaleHistogram, this.LastWriteAccessTime.Ticks }))
            {
                // The histogram operation is created from a type name and configured by property
                // name through reflection. A property that is renamed or missing is silently left
                // unset.
                object instance = Helpers.ObjectFromSource("Zenlelio.Micro.Processing;Zenlelio.Micro.Processing.ImageHistogram");
                ImageProcessingFunction operation = instance as ImageProcessingFunction;
                if (operation != null)
                {
                    // Keeps this internal computation out of the job manager's list of visible
                    // jobs.
                    operation.IsJobmanagerVisible = false;
                    PropertyInfo[] functionProperties = operation.GetType().GetProperties();
                    foreach (PropertyInfo functionProperty in functionProperties)
                    {
                        switch (functionProperty.Name)
                        {
                            case "Input":
                            {
                                functionProperty.SetValue(operation, this, null);
                                break;
                            }
                            case "HistogramLength":
                            {
                                functionProperty.SetValue(operation, histogramLength, null);
                                break;
                            }
                            case "Maximum2dDataSize":
                            {
                                functionProperty.SetValue(operation, maximum2dDataSize, null);
                                break;
                            }
                            case "EvaluationMode":
                            {
                                functionProperty.SetValue(operation, evaluationMode, null);
                                break;
                            }
                            case "ScaleHistogram":
                            {
                                functionProperty.SetValue(operation, scaleHistogram, null);
                                break;
                            }
                        }
                    }
                    // A failure is logged as a warning and reported as null. The previous cache
                    // and its key stay unchanged.
                    try
                    {
                        operation.Execute();

                        if (operation.LastError != null)
                        {
                            ProcessingExceptionHelper.ThrowIfFaulted("ImageHistogram", operation);
                        }
                    }
                    catch (Exception ex)
                    {
                        LocalEventLog.Instance.Add(LocalEventType.Warning, ex);
                        return null;
                    }
                    foreach (PropertyInfo functionProperty in functionProperties)
                    {
                        if (functionProperty.Name == "Histogram")
                        {
                            this.ipHistogram = functionProperty.GetValue(operation, null);
                            break;
                        }
                    }
                    // The key is recorded only after a successful run. A failed run leaves the old
                    // key in place, so the same parameters are tried again on the next call.
                    this.ipHistogramStatus.SetValues(new object[] { histogramLength, maximum2dDataSize, evaluationMode, scaleHistogram, this.lastWriteAccessTime.Ticks });
                }
            }
            // Returns a clone so callers cannot modify the cached histogram. If the operation type
            // cannot be created, ipHistogram stays null and this cast dereferences null.
            return ((HistogramCollection)this.ipHistogram).Clone();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageSubBlock"/> class.
        /// </summary>
        public ImageSubBlock()
        {
            // Interlocked keeps ids unique when blocks are created concurrently on several
            // threads.
            this.uniqueId = Interlocked.Increment(ref sharedUniqueId);
            // Both timestamps are in UTC and start out equal. The histogram cache compares against
            // the write time.
            this.lastWriteAccessTime = this.lastAccessTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageSubBlock"/> class.
        /// </summary>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <param name="sizeX">The size x.</param>
        /// <param name="sizeY">The size y.</param>
        public ImageSubBlock(PixelType pixelType, int sizeX, int sizeY)
            : this()
        {
            // This overload stores bounds on logicalBounds itself and passes null pixel bounds, so
            // the pixel bounds become a copy of the logical ones.
            this.Initialize(pixelType, new SubsetBounds(sizeX, sizeY));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageSubBlock"/> class.
        /// </summary>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <param name="bounds">The bounds.</param>
        public ImageSubBlock(PixelType pixelType, SubsetBounds bounds)
            : this()
        {
            this.Initialize(pixelType, bounds, bounds);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageSubBlock"/> class.
        /// </summary>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <param name="bounds">The bounds.</param>
        /// <param name="pixelBounds">The pixel bounds.</param>
        public ImageSubBlock(PixelType pixelType, SubsetBounds bounds, SubsetBounds pixelBounds)
            : this()
        {
            this.Initialize(pixelType, bounds, pixelBounds);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageSubBlock"/> class.
        /// </summary>
        [Obsolete("This constructor has been deprecated, use empty constructor followed by InitializeFromBitmapSource")]
        public ImageSubBlock(BitmapSource bitmapSource)
            : this()
        {
            this.InitializeFromBitmapSource(bitmapSource);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageSubBlock"/> class.
        /// </summary>
        /// <param name="crossProcessChannelName">Name of the cross process channel.</param>
        public ImageSubBlock(string crossProcessChannelName)
            : this()
        {
            // A non-empty channel name makes the later Initialize and BeginImageDataAccess calls
            // back the data with a named shared memory section.
            this.crossProcessChannelName = crossProcessChannelName;
        }

        /// <summary>
        /// Gets a unique name that may be used for cross process communication.
        /// </summary>
        /// <value>The name of the unique.</value>
        public static string UniqueName
        {
            get
            {
                // Combining the process id with a process-wide counter keeps names distinct
                // between processes and between calls.
                int id = Interlocked.Increment(ref sharedCommunicationId);
                int pid = System.Diagnostics.Process.GetCurrentProcess().Id;
                string name = string.Format(CultureInfo.InvariantCulture, "ACQ {0}{1}", pid, id);
                return name;
            }
        }

        /// <summary>
        /// Gets the invalid bitmap.
        /// </summary>
        /// <value>The invalid bitmap.</value>
        public static BitmapSource InvalidBitmap
        {
            get
            {
                if (invalidBitmap == null)
                {
                    // A 1x1 Bgra32 pixel with only a low alpha value, so it shows as nearly
                    // invisible.
                    byte[] alpha = new byte[4];
                    alpha[3] = 40;
                    BitmapSource bitmap = BitmapSource.Create(1, 1, 96, 96, System.Windows.Media.PixelFormats.Bgra32, null, alpha, 4);
                    // Frozen so one shared instance can be used from any thread. A race on the
                    // first access only creates a duplicate.
                    bitmap.Freeze();
                    invalidBitmap = bitmap;
                }
                return (BitmapSource)invalidBitmap;
            }
        }

        /// <summary>
        /// Gets a reference to the metadata of the image sub block.
        /// </summary>
        /// <value>The metadata reference.</value>
        public ImageSubBlockMetadata Metadata
        {
            get
            {
                if (this.metadata == null)
                {
                    // The metadata gets this instance as its owner. Clone and InitializeFrom
                    // instead clone it and re-point the owner.
                    this.metadata = new ImageSubBlockMetadata(this);
                }
                return this.metadata;
            }
        }

        /// <summary>
        /// The kind of memory to be used to prepare the image data.
        /// </summary>
        public MemoryKind ImageMemoryKind
        {
            get
            {
                return this.memoryKind;
            }
            set
            {
                this.memoryKind = value;
            }
        }

        /// <summary>
        /// A statistically unique value. This number is important for sockets serialized shared memory
        /// communication.
        /// </summary>
        public int UniqueId
        {
            get { return this.uniqueId; }
        }

        /// <summary>
        /// Defines the logical bounds of the image sub block in a 10-dimensional cartesian product space.
        /// </summary>
        /// <value>
        /// The combined logical bounds of the image sub block.
        /// </value>
        [NotNull]
        public SubsetBounds Bounds
        {
            get
            {
                if (this.logicalBounds == null)
                {
                    this.logicalBounds = new SubsetBounds();
                }
                return this.logicalBounds;
            }
        }

        /// <summary>
        /// Gets the pixel bounds of the image sub block.
        /// </summary>
        /// <value>
        /// The bounds in pixels.
        /// </value>
        [NotNull]
        public SubsetBounds PixelBounds
        {
            get
            {
                if (this.pixelBounds == null)
                {
                    this.pixelBounds = new SubsetBounds();
                }
                return this.pixelBounds;
            }
        }

        /// <summary>
        /// Gets or sets the attachment.
        /// </summary>
        /// <value>
        /// The attachment.
        /// </value>
        public BinaryData Attachment
        {
            get
            {
                if (this.attachment == null)
                {
                    this.attachment = new BinaryData();
                }
                return this.attachment;
            }
            set
            {
                this.attachment = value;
            }
        }

        /// <summary>
        /// Gets the image data.
        /// </summary>
        /// <value>
        /// The image data to be accessed.
        /// </value>
        public BinaryData Data
        {
            get
            {
                lock (this.imageDataLock)
                {
                    if (this.imageData == null)
                    {
                        // The data is created with the current ImageMemoryKind but without
                        // storage. Calls that need storage go through BeginImageDataAccess.
                        this.imageData = new BinaryData(this.ImageMemoryKind);
                    }
                    return this.imageData;
                }
            }
        }

        /// <summary>
        /// Determines whether the pixels are allocated.
        /// </summary>
        /// <value>
        /// <c>true</c> if [pixels are allocated]; otherwise, <c>false</c>.
        /// </value>
        public bool IsMemoryAllocated
        {
            get
            {
                lock (this.imageDataLock)
                {
                    // Returns false after disposal even if a BinaryData object is still attached.
                    return this.imageData != null && this.imageData.IsAllocated && !this.IsDisposed;
                }
            }
        }

        /// <summary>
        /// Determines whether the metadata is loaded.
        /// </summary>
        /// <value>
        /// <c>true</c> if the metadata is loaded; otherwise, <c>false</c>.
        /// </value>
        public bool IsMetadataLoaded
        {
            get
            {
                return this.isMetadataLoaded;
            }
        }

        /// <summary>
        /// Determines whether the data has been loaded.
        /// </summary>
        /// <value>
        /// <c>true</c> if the data has been loaded; otherwise, <c>false</c>.
        /// </value>
        public bool IsDataLoaded
        {
            get
            {
                return this.isDataLoaded;
            }
        }

        /// <summary>
        /// Gets the event handle.
        /// </summary>
        /// <value>The event handle.</value>
        public EventWaitHandle EventHandle
        {
            get
            {
                EventWaitHandle handle = null;
                lock (this.imageDataLock)
                {
                    if (this.imageData != null)
                    {
                        handle = this.imageData.EventHandle;
                    }
                }
                return handle;
            }
        }

        /// <summary>
        /// Gets the name of the cross process channel.
        /// </summary>
        /// <value>The name of the cross process channel.</value>
        public string CrossProcessChannelName
        {
            get { return this.crossProcessChannelName; }
        }

        /// <summary>
        /// Gets the total memory size required for the uncompressed bounds of the image sub block.
        /// </summary>
        /// <value>
        /// The total memory size.
        /// </value>
        public long TotalMemorySize
        {
            get
            {
                // For example, a 1000x800 Gray16 image gives 800,000 pixels times 2 bytes, which
                // is 1,600,000 bytes.
                return this.PixelBounds.GetTotalSize() * PixelHelper.GetBytesPerPixel(this.pixelType);
            }
        }

        /// <summary>
        /// Gets the time stamp of the last write access to this ImageSubBlock instance.
        /// </summary>
        /// <value>
        /// The last write access time.
        /// </value>
        public DateTime LastWriteAccessTime
        {
            get
            {
                return this.lastWriteAccessTime;
            }
        }

        /// <summary>
        /// Gets a time stamp about the last access (read and write) to this pixel buffer.
        /// </summary>
        /// <value>
        /// The time of the last access.
        /// </value>
        public DateTime LastAccessTime
        {
            get
            {
                return this.lastAccessTime;
            }
        }

        /// <summary>
        /// Gets the pixel type.
        /// </summary>
        /// <value>
        /// The pixel type.
        /// </value>
        public PixelType PixelType
        {
            get { return this.pixelType; }
        }

        /// <summary>
        /// Gets the type of the pyramid.
        /// </summary>
        /// <value>
        /// The type of the pyramid.
        /// </value>
        public PyramidType PyramidType
        {
            get { return this.pyramidType;}
            set { this.pyramidType = value; }
        }

        /// <summary>
        /// How many bits per pixel are valid.
        /// </summary>
        public int ValidBitsPerPixel
        {
            get
            {
                // Accessing the bits per pixel loads the metadata lazily, which may run the
                // decoder.
                this.BeginImageMetadataAccess();
                int validBitsPerPixel = this.Metadata.DataSchema.ValidBitsPerPixel;
                // A schema value of zero or less means none was recorded, so the full bit depth of
                // the pixel type is used.
                if (validBitsPerPixel <= 0)
                {
                    validBitsPerPixel = PixelHelper.GetBitsPerPixel(this.pixelType);
                }
                return validBitsPerPixel;
            }
            set
            {
                this.Metadata.DataSchema.ValidBitsPerPixel = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ImageSubBlock"/> has pixel information.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has pixels; otherwise, <c>false</c>.
        /// </value>
        public bool HasPixels
        {
            get
            {
                return this.Stride > 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has attachment.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has attachment; otherwise, <c>false</c>.
        /// </value>
        public bool HasAttachment
        {
            get
            {
                return this.attachment != null && this.attachment.Length > 0;
            }
        }

        /// <summary>
        /// Gets the stride of the image data, i.e. the number of bytes per line of pixels.
        /// </summary>
        /// <value>
        /// The stride in bytes.
        /// </value>
        public int Stride
        {
            get
            {
                // Reads the field directly, so this throws if pixelBounds is still null, for
                // example on a block created with the parameterless constructor and never
                // initialized.
                if (this.pixelBounds.Dimensionality == 0)
                {
                    return 0;
                }
                PixelType requested = this.PixelType;
                return this.PixelBounds.SizeX * PixelHelper.GetBytesPerPixel(requested);
            }
        }

        /// <summary>
        /// Gets the scale of the memory layout, which may be lower than 1 if the image data has been compressed.
        /// </summary>
        /// <value>
        /// The scale.
        /// </value>
        public double Scale
        {
            get
            {
                // Uses the longer axis, which gives the more precise ratio. For example, pixel
                // width 512 over logical width 2048 gives 0.25.
                if (this.PixelBounds.SizeX > this.PixelBounds.SizeY)
                {
                    return (double)this.PixelBounds.SizeX / this.logicalBounds.SizeX;
                }
                return (double)this.PixelBounds.SizeY / this.logicalBounds.SizeY;
            }
        }

        public bool IsDownscaled
        {
            get
            {
                // Only shrinking counts here. IsScaled below also reports enlargement.
                return PixelBounds.SizeX < Bounds.SizeX || PixelBounds.SizeY < Bounds.SizeY;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is scaled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is scaled; otherwise, <c>false</c>.
        /// </value>
        public bool IsScaled
        {
            get
            {
                return PixelBounds.SizeX != Bounds.SizeX || !(PixelBounds.SizeY == Bounds.SizeY);
            }
        }

        /// <summary>
        /// A flag that is set to true, once the object gets disposed. After disposal it can no longer be accessed.
        /// </summary>
        /// <value>
        /// Disposed flag.
        /// </value>
        public bool IsDisposed
        {
            get
            {
                return this.isDisposed;
            }
        }

        /// <summary>
        /// Gets the quality after decoding (see remarks).
        /// </summary>
        /// <remarks>
        /// This value does not apply to encoded data that has not yet been decoded.
        /// If pixel data has been modified, the original value is stored in this property when saving the data.
        /// </remarks>
        /// <value>
        /// The quality percentage value.
        /// </value>
        public int OriginalEncodingQuality
        {
            get
            {
                return this.originalEncodingQuality;
            }
            internal set
            {
                this.originalEncodingQuality = value;
            }
        }

        /// <summary>
        /// Gets the original compression method.
        /// </summary>
        /// <value>
        /// The original compression method.
        /// </value>
        public string OriginalCompressionMethod
        {
            get
            {
                return this.originalCompressionMethod;
            }
            internal set
            {
                this.originalCompressionMethod = value;
            }
        }

        /// <summary>
        /// Gets or sets the actual compression method.
        /// </summary>
        /// <value>
        /// The actual compression method.
        /// </value>
        public string ActualCompressionMethod
        {
            get
            {
                return this.actualCompressionMethod;
            }
            set
            {
                this.actualCompressionMethod = value;
            }
        }

        /// <summary>
        /// Gets the actual size of the image data in bytes.
        /// </summary>
        /// <value>
        /// The size of the data.
        /// </value>
        public long DataSize
        {
            get
            {
                lock (this.imageDataLock)
                {
                    // Unallocated or absent data falls back to the computed uncompressed size, so
                    // this reports a size even before loading.
                    long size = this.imageData == null ? 0 : (!this.imageData.IsAllocated ? 0 : this.imageData.Length);
                    if (size == 0)
                    {
                        size = this.TotalMemorySize;
                    }
                    return size;
                }
            }
        }

        public int AttachmentSize
        {
            get
            {
                if (this.attachment != null && this.attachment.IsAllocated)
                {
                    return (int)this.attachment.Length;
                }
                return 0;
            }
        }

        /// <summary>
        /// Gets the current memory usage in bytes.
        /// </summary>
        /// <value>
        /// The memory usage in bytes.
        /// </value>
        public long MemoryUsage
        {
            get
            {
                lock (this.imageDataLock)
                {
                    // Unlike DataSize, this reports 0 when nothing is allocated.
                    return this.imageData == null ? 0 : (!this.imageData.IsAllocated ? 0 : this.imageData.Length);
                }
            }
        }

        /// <summary>
        /// Gets or sets the required memory capacity.
        /// </summary>
        /// <value>
        /// The required memory capacity.
        /// </value>
        internal long RequiredMemoryCapacity { get; set; }

        /// <summary>
        /// Gets the decoder.
        /// </summary>
        /// <value>
        /// The decoder.
        /// </value>
        internal Codecs.ImageCodec Decoder
        {
            get
            {
                return this.decoder;
            }
        }

        /// <summary>
        /// Gets the data mapping structure for existing data.
        /// </summary>
        /// <value>
        /// The data mapping.
        /// </value>
        internal DataMapping DataMapping
        {
            get
            {
                // Describes the value range of the current pixel type using its per-component bit
                // count.
                if (IsDisposedCheck())
                {
                    return null;
                }
                DataMapping mapping = new DataMapping();
                int bitsPerPixel = PixelHelper.GetComponentBitCount(PixelType);
                mapping.InitializeRange(bitsPerPixel, PixelType);
                return mapping;
            }
        }

        private string DebuggerInfo
        {
            get
            {
                // Shows the inverse of Scale, so a scale of 0.25 appears as 1/4.0.
                return string.Format(CultureInfo.CurrentCulture, "ImageSubBlock ({0}): {1} - {2} - 1/{4:F1} - {3} bytes", GetHashCode(), pixelType.ToString(), logicalBounds.ToString(), GetStoredSizeInBytes(), 1 / Scale);
            }
        }

        /// <summary>
        /// Determines whether the specified other instance has the same scale.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>
        /// <c>true</c> if the specified other has the same scale; otherwise, <c>false</c>.
        /// </returns>
        public bool HasSameScale(ImageSubBlock other)
        {
            return this.PixelBounds.SizeX == other.PixelBounds.SizeX && this.PixelBounds.SizeY == other.PixelBounds.SizeY;
        }

        /// <summary>
        /// Begins an access to the data provided by this ImageSubBlock in order to potentially create a shared memory section.
        /// </summary>
        /// <param name="mutex">The mutex.</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns>Returns true, if the access has been established.</returns>
        public bool BeginAccess(Mutex mutex, TimeSpan timeout)
        {
            if (this.IsDisposedCheck())
            {
                return false;
            }
            lock (this.imageDataLock)
            {
                if (this.imageData != null)
                {
                    // Only existing data can be accessed. This does not create or load anything.
                    return this.imageData.BeginAccess(mutex, timeout);
                }
            }
            return false;
        }

        /// <summary>
        /// Ends the access.
        /// </summary>
        /// <param name="raiseEvent">if set to <c>true</c> [raise event].</param>
        public void EndAccess(Mutex mutex, bool raiseEvent)
        {
            if (this.IsDisposedCheck())
            {
                return;
            }
            lock (this.imageDataLock)
            {
                if (this.imageData != null)
                {
                    this.imageData.EndAccess(mutex, raiseEvent);
                }
            }
        }

        /// <summary>
        /// Gets the logical bounds of the image.
        /// </summary>
        /// <returns>Returns a copy of the bounds.</returns>
        public SubsetBounds GetBounds()
        {
            return this.Bounds.Clone();
        }

        /// <summary>
        /// Gets a BitmapSource that represents the pixels.
        /// </summary>
        /// <returns></returns>
        public BitmapSource GetBitmapSource()
        {
            // A zoom of 1 over the logical bounds, without 16-bit or float display support, so
            // deep data is reduced to 8 bits per channel.
            return this.GetBitmapSource(null, this.DataMapping, 1, false, false);
        }

        /// <summary>
        /// Gets a BitmapSource that represents the pixels in this ImageSubBlock, restricted to the given SubsetBounds in their respective (current) zoom level.
        /// </summary>
        /// <param name="bounds">A SubsetBounds instance that describes the boundaries of all dimensions that were not encoded lossless.
        /// This is a trick that allows loading, verifying, displaying, and releasing encoded images one by one.</param>
        /// <param name="dataMapping">The data mapping.</param>
        /// <param name="zoom">The zoom factor.</param>
        /// <param name="supports16Bit">if set to <c>true</c> 16bit gray data is converted to 16bitgray. Otherwise 8bitgray.</param>
        /// <param name="supportsFloat">if set to <c>true</c> 32bit float data is handled and converted to 32bit float wpf. Otherwise it is converted to 16bit.</param>
        /// <returns>
        /// An interoperable bitmap that may be used in WPF.
        /// </returns>
        public unsafe BitmapSource GetBitmapSource(SubsetBounds bounds, DataMapping dataMapping, double zoom, bool supports16Bit, bool supportsFloat)
        {
            if (this.IsDisposedCheck())
            {
                return InvalidBitmap;
            }
            SubsetBounds effectiveBounds;
            if (bounds != null)
            {
                // A region that has no X or Y range takes the full width or height of this block.
                effectiveBounds = bounds.Clone();

                if (!effectiveBounds.Contains(ImageDimension.X))
                {
                    effectiveBounds.SizeX = this.Bounds.SizeX;
                }
                if (!effectiveBounds.Contains(ImageDimension.Y))
                {
                    effectiveBounds.SizeY = this.Bounds.SizeY;
                }
            }
            else
            {
                effectiveBounds = this.Bounds;
            }
            // The size is truncated and then clamped to at least one pixel, so an extreme zoom-out
            // still gives a 1x1 bitmap.
            int width = (int)(zoom * effectiveBounds.SizeX);
            int height = (int)(zoom * effectiveBounds.SizeY);
            width = Math.Max(width, 1);
            height = Math.Max(height, 1);
            PixelType target;
            // Maps the stored pixel type to one that WPF can display. Every type not listed here
            // becomes Bgr24.
            switch (this.PixelType)
            {
                case PixelType.Gray8:
                    target = PixelType.Gray8;
                    break;
                case PixelType.Gray16:
                    target = supports16Bit ? PixelType.Gray16 : PixelType.Gray8;
                    break;
                case PixelType.Gray32Float:
                    target = supportsFloat ? PixelType.Gray32Float : PixelType.Gray8;
                    break;
                case PixelType.Bgr48:
                    target = supports16Bit ? PixelType.Bgr48 : PixelType.Bgr24;
                    break;
                case PixelType.Bgra32:
                    target = PixelType.Bgra32;
                    break;
                default:
                    target = PixelType.Bgr24;
                    break;
            }
            System.Windows.Media.PixelFormat format = PixelHelper.GetPixelFormatFromPixelType(target);
            int stride = PixelHelper.GetBytesPerPixel(target) * width;
            Int32Rect sourceRect = new Int32Rect(0, 0, width, height);
            BitmapSource bitmap;
            int size = stride * height;
            using (GlobalUnmanagedMemory data = new GlobalUnmanagedMemory(size))
            {
                IntPtr buffer = data.GetPtr();
                // The original bounds argument is passed on, not effectiveBounds. The zoom is
                // applied by sizing the destination rectangle.
                bool valid = this.CopyPixelsToBuffer(bounds, Int32Rect.Empty, buffer, size, stride, target, sourceRect, Int32Rect.Empty, dataMapping, BoundsOrigin.Absolute);
                // Bgr48 data is stored with its channels reversed relative to the WPF 48-bit
                // format, so red and blue are swapped in place. Each pixel is 6 bytes.
                if (target == PixelType.Bgr48)
                {
                    Bgr48Pixel* swapData = (Bgr48Pixel*)buffer;
                    int pixels = size / 6;
                    for (int i = 0; i < pixels; i++)
                    {
                        ushort swap = swapData[i].Red;
                        swapData[i].Red = swapData[i].Blue;
                        swapData[i].Blue = swap;
                    }
                }
                // A failed copy returns the shared placeholder instead of a bitmap with undefined
                // contents.
                if (!valid)
                {
                    bitmap = InvalidBitmap;
                }
                else
                {
                    bitmap = BitmapSource.Create(width, height, 96, 96, format, null, buffer, size, stride);
                    // The bitmap copies from the buffer before the unmanaged memory is freed, then
                    // is frozen for use across threads.
                    bitmap.Freeze();
                }
            }
            return bitmap;
        }

        /// <summary>
        /// Prevents this instance from being disposed.
        /// </summary>
        public void Lock()
        {
            // A nonzero count blocks Dispose, MakeSpace and TryUnload. Every Lock call must be
            // paired with an Unlock call.
            Interlocked.Increment(ref this.accessCount);
        }

        /// <summary>
        /// Releases the Lock.
        /// </summary>
        public void Unlock()
        {
            Interlocked.Decrement(ref this.accessCount);
        }

        /// <summary>
        /// Disposes the image data and provides nothing on errors. This method can be used when the ImageSubBlock
        /// is suspected to not own the data (anymore).
        /// </summary>
        public void SafeDisposeImageData()
        {
            this.TryDisposeImageData();
        }

        /// <summary>
        /// Gets the size of the image data in memory as if all bits were expanded.
        /// </summary>
        /// <returns></returns>
        public long GetSizeInBytes()
        {
            // Uses the logical bounds rather than the pixel bounds, so a downscaled block reports
            // its full-resolution size.
            long sizeInBytes = PixelHelper.GetBytesPerPixel(this.pixelType);
            foreach (ImageDimensionRange range in Bounds)
            {
                sizeInBytes *= range.Size;
            }
            return sizeInBytes;
        }

        /// <summary>
        /// Gets the size of the stored image data in the most efficient way.
        /// </summary>
        /// <returns>The size of the image data in bytes.</returns>
        public long GetStoredSizeInBytes()
        {
            return PixelBounds.GetTotalSize() * PixelHelper.GetBytesPerPixel(pixelType);
        }

        /// <summary>
        /// Initializes the ImageSubBlock and allocates memory for it, if memory has not yet been allocated.
        /// </summary>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <param name="sizeX">The size x.</param>
        /// <param name="sizeY">The size y.</param>
        public void Initialize(PixelType pixelType, int sizeX, int sizeY)
        {
            var bounds = new SubsetBounds(sizeX, sizeY);
            this.Initialize(pixelType, bounds, bounds);
        }

        public void Initialize(PixelType pixelType, int sizeX, int sizeY, bool restrictSharedMemorySizeToMinimum)
        {
            var bounds = new SubsetBounds(sizeX, sizeY);
            this.Initialize(pixelType, bounds, bounds, restrictSharedMemorySizeToMinimum);
        }

        /// <summary>
        /// Initializes the ImageSubBlock and allocates memory for it, if memory has not yet been allocated.
        /// </summary>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <param name="bounds">The bounds.</param>
        public void Initialize(PixelType pixelType, SubsetBounds bounds)
        {
            this.logicalBounds = bounds.Clone();
            // logicalBounds is set here, but the overload it calls sets it again from the same
            // bounds.
            this.Initialize(pixelType, bounds, null);
        }

        /// <summary>
        /// Reinitialize the ImageSubBlock metadata and allocates memory for it, if necessary.
        /// </summary>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <param name="bounds">The bounds.</param>
        /// <param name="pixelBounds">The pixel bounds.</param>
        public void Reinitialize(PixelType pixelType, SubsetBounds bounds, SubsetBounds pixelBounds)
        {
            if (this.IsDisposedCheck())
            {
                return;
            }
            this.logicalBounds = bounds == null ? new SubsetBounds() : bounds.Clone();
            // Only the metadata changes. Existing memory is kept, and when it is too small and
            // cannot grow, the required size is recorded in RequiredMemoryCapacity.
            this.pixelBounds = pixelBounds == null ? this.logicalBounds.Clone() : pixelBounds.Clone();
            this.pixelBounds.Freeze();
            this.pixelType = pixelType;
            long oldSize = (this.imageData == null) ? 0 : this.imageData.Capacity;
            long newSize = this.GetStoredSizeInBytes();
            if (this.IsMemoryAllocated && newSize > oldSize && !this.imageData.CanGrow)
            {
                this.RequiredMemoryCapacity = newSize;
            }
        }

        /// <summary>
        /// Initializes the ImageSubBlock and allocates memory for it, if memory has not yet been allocated.
        /// </summary>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <param name="bounds">The bounds.</param>
        /// <param name="pixelBounds">The pixel bounds.</param>
        public void Initialize(PixelType pixelType, SubsetBounds bounds, SubsetBounds pixelBounds)
        {
            this.Initialize(pixelType, bounds, pixelBounds, null, false);
        }

        public void Initialize(PixelType pixelType, SubsetBounds bounds, SubsetBounds pixelBounds, bool restrictSharedMemorySizeToMinimum)
        {
            this.Initialize(pixelType, bounds, pixelBounds, null, restrictSharedMemorySizeToMinimum);
        }

        public void Initialize(PixelType pixelType, SubsetBounds bounds, SubsetBounds pixelBounds, BinaryData data)
        {
            this.Initialize(pixelType, bounds, pixelBounds, data, false);
        }

        public void Initialize(PixelType pixelType, SubsetBounds bounds, SubsetBounds pixelBounds, BinaryData data, bool restrictSharedMemorySizeToMinimum)
        {
            if (this.IsDisposedCheck())
            {
                return;
            }
            this.logicalBounds = bounds == null ? new SubsetBounds() : bounds.Clone();
            this.pixelBounds = pixelBounds == null ? this.logicalBounds.Clone() : pixelBounds.Clone();
            this.pixelBounds.Freeze();
            this.pixelType = pixelType;
            // Resets the pyramid type. Callers that copy from another block set it again
            // afterwards.
            this.pyramidType = PyramidType.None;
            // Replaces any previous data without disposing it. A null value means the data is
            // allocated or decoded lazily later.
            this.imageData = data;
            if (!string.IsNullOrEmpty(this.crossProcessChannelName))
            {
                // Shared memory is created immediately so the named section exists before another
                // process opens it.
                this.BeginImageDataAccess(restrictSharedMemorySizeToMinimum);
            }
        }

        /// <summary>
        /// Initializes this instance based on the given image sub block and initialization modes.
        /// </summary>
        /// <param name="imageSubBlock">The image sub block.</param>
        /// <param name="modes">The initialization modes of how to use the given instance.</param>
        public void InitializeFrom(ImageSubBlock imageSubBlock, ImageSubBlockInitializeModes modes)
        {
            this.InitializeFrom(imageSubBlock, modes, false, imageSubBlock.PixelType);
        }

        /// <summary>
        /// Initializes this instance based on the given image sub block and initialization modes.
        /// </summary>
        /// <param name="imageSubBlock">The image sub block.</param>
        /// <param name="modes">The initialization modes.</param>
        /// <param name="externalPixelType">Type of the external pixel.</param>
        public void InitializeFrom(ImageSubBlock imageSubBlock, ImageSubBlockInitializeModes modes, PixelType externalPixelType)
        {
            this.InitializeFrom(imageSubBlock, modes, true, externalPixelType);
        }

        /// <summary>
        /// Initializes this instance based on the given image sub block and initialization modes.
        /// </summary>
        /// <param name="forceExternalPixelType">if set to <c>true</c> the externalPixelType will be forced even when modes indicates pixel type should be used.</param>
        public void InitializeFrom(ImageSubBlock imageSubBlock, ImageSubBlockInitializeModes modes, bool forceExternalPixelType, PixelType externalPixelType)
        {
            if (this.IsDisposedCheck())
            {
                return;
            }
            // A forced pixel type skips the pixel copy, because the source bytes would not match
            // the new layout.
            if (forceExternalPixelType)
            {
                this.Initialize(externalPixelType, imageSubBlock.Bounds, imageSubBlock.PixelBounds);
            }
            else
            {
                this.Initialize(imageSubBlock.PixelType, imageSubBlock.Bounds, imageSubBlock.PixelBounds);
            }
            this.PyramidType = imageSubBlock.PyramidType;
            if (!forceExternalPixelType && (modes & ImageSubBlockInitializeModes.Pixels) != 0)
            {
                var otherData = imageSubBlock.BeginImageDataAccess();
                var data = this.BeginImageDataAccess();
                otherData.CopyDataTo(data);
                // Marks the source as read and this block as written, so this block's histogram
                // cache is refreshed.
                imageSubBlock.SetReadAccess();
                this.SetWriteAccess();
            }
            if ((modes & ImageSubBlockInitializeModes.Metadata) != 0)
            {
                this.metadata = imageSubBlock.Metadata.Clone();
                // The cloned metadata must point back to this block, not to the source.
                this.metadata.SetOwner(this);
            }
        }

        /// <summary>
        /// Initializes the ImageSubBlock instance from URI string.
        /// </summary>
        /// <param name="name">The name.</param>
        [Obsolete("Unused, will be removed!")]
        public void InitializeFromUriString(string name)
        {
            if (this.IsDisposedCheck())
            {
                return;
            }
            var uri = new Uri(name, UriKind.RelativeOrAbsolute);
            var decoder = BitmapDecoder.Create(uri, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
            var source = decoder.Frames[0];
            this.Bounds.SizeX = source.PixelWidth;
            this.Bounds.SizeY = source.PixelHeight;
            this.InitializeFromBitmapSource(source);
        }

        /// <summary>
        /// Gets the visual for this image sub block.
        /// </summary>
        /// <param name="bounds">The bounds of the image to be visualized.</param>
        /// <param name="dataMapping">The data mapping.</param>
        /// <param name="bitmapZoom">The zoom factor of the bitmap created before the visual is drawn.</param>
        /// <returns>
        /// A WPF visual.
        /// </returns>
        [Obsolete("Unused, will be removed!")]
        public Visual GetVisual(SubsetBounds bounds, DataMapping dataMapping, double bitmapZoom)
        {
            if (this.IsDisposedCheck())
            {
                return null;
            }

            SubsetBounds effectiveBounds;
            if (bounds != null)
            {
                effectiveBounds = bounds.Clone();
                effectiveBounds.Intersect(this.Bounds);
                if (!effectiveBounds.Contains(ImageDimension.X))
                {
                    effectiveBounds.SizeX = this.Bounds.SizeX;
                }
                if (!effectiveBounds.Contains(ImageDimension.Y))
                {
                    effectiveBounds.SizeY = this.Bounds.SizeY;
                }
            }
            else
            {
                effectiveBounds = this.Bounds;
            }
            Visual visual = null;
            BitmapSource bitmap = this.GetBitmapSource(effectiveBounds, dataMapping, bitmapZoom, false, false);
            var drawingVisual = new DrawingVisual();
            DrawingContext dc = drawingVisual.RenderOpen();
            // The image is drawn at logical size. A downscaled bitmap is stretched to fill it.
            dc.DrawImage(bitmap, new Rect(0, 0, effectiveBounds.SizeX, effectiveBounds.SizeY));
            dc.Close();
            double scaleX = (double)this.Bounds.SizeX / this.PixelBounds.SizeX;
            double scaleY = (double)this.Bounds.SizeY / this.PixelBounds.SizeY;
            ScaleTransform scale = null;
            TranslateTransform translate = null;
            Transform final = null;
            if (scaleX != 1 && scaleY != 1)
            {
                scale = new ScaleTransform(scaleX, scaleY);
            }
            if (effectiveBounds.StartX != 0 || effectiveBounds.StartY != 0)
            {
                translate = new TranslateTransform(effectiveBounds.StartX, effectiveBounds.StartY);
            }
            if (scale != null && translate != null)
            {
                final = new TransformGroup()
                {
                    Children = { translate, scale }
                };
            }
            if (final == null && scale != null)
            {
                final = scale;
            }
            if (final == null && translate != null)
            {
                final = translate;
            }
            if (final != null)
            {
                drawingVisual.Transform = final;
            }
            visual = drawingVisual;
            this.SetReadAccess();
            return visual;
        }

        /// <summary>
        /// Gets the thumbnail.
        /// </summary>
        /// <returns>A bitmap or null.</returns>
        public BitmapSource GetThumbnail()
        {
            if (this.IsDisposedCheck())
            {
                return null;
            }
            double sizeX = this.Bounds.SizeX;
            double sizeY = this.Bounds.SizeY;
            // Fits the longer side to 256 pixels. For example, 2048x1024 gives a zoom of 0.125 and
            // a 256x128 thumbnail.
            double zoomX = 256d / sizeX;
            double zoomY = 256d / sizeY;
            double zoom = Math.Min(zoomX, zoomY);
            var thumbnail = this.GetBitmapSource(this.Bounds, null, zoom, false, false);
            return thumbnail;
        }

        /// <summary>
        /// Initializes this pixel buffer from a BitmapSource instance.
        /// </summary>
        /// <param name="bitmapSource">The bitmap source.</param>
        public void InitializeFromBitmapSource(BitmapSource bitmapSource)
        {
            if (this.IsDisposedCheck())
            {
                return;
            }

            // Converts unsupported WPF formats first, so the pixel type always matches the
            // bitmap's bytes.
            var bitmapPixelType = PrepareBitmapCopy(bitmapSource);
            bitmapSource = bitmapPixelType.Item1;
            var pixelType = bitmapPixelType.Item2;

            // Any existing data object is captured before Initialize resets imageData to null,
            // then reattached so it is reused.
            var data = this.Data;
            this.Initialize(pixelType, bitmapSource.PixelWidth, bitmapSource.PixelHeight);
            this.SetData(data);

            this.CopyPixelsFromBitmapSource(bitmapSource);
        }

        /// <summary>
        /// Creates a new accessor for this ImageSubBlock.
        /// </summary>
        /// <param name="bounds">The bounds.</param>
        /// <returns>
        /// A new accessor for this ImageSubBlock.
        /// </returns>
        public ImageAccessor CreateAccessor(SubsetBounds bounds)
        {
            if (bounds == null)
            {
                bounds = this.Bounds;
            }
            return new ImageAccessor(this, bounds);
        }

        /// <summary>
        /// Copies the pixel data from a BitmapSource to this ImageSubBlock.
        /// </summary>
        /// <param name="bitmapSource">The source.</param>
        public unsafe void CopyPixelsFromBitmapSource(BitmapSource bitmapSource)
        {
            if (this.IsDisposedCheck())
            {
                return;
            }
            var bitmapPixelType = PrepareBitmapCopy(bitmapSource);
            bitmapSource = bitmapPixelType.Item1;
            var pixelType = bitmapPixelType.Item2;

            // The stride is rounded up to whole bytes per pixel, with no padding at the end of
            // each line.
            int stride = bitmapSource.PixelWidth * ((bitmapSource.Format.BitsPerPixel + 7) / 8);
            int length = stride * bitmapSource.PixelHeight;

            using (GlobalUnmanagedMemory data = new GlobalUnmanagedMemory(length))
            {
                IntPtr sourceBuffer = data.GetPtr();

                // Copy image into unmanaged buffer
                bitmapSource.CopyPixels(Int32Rect.Empty, sourceBuffer, length, stride);

                // fix red/blue channel swap for bgr48
                if (bitmapSource.Format == System.Windows.Media.PixelFormats.Rgb48 && pixelType == PixelType.Bgr48)
                {
                    Bgr48Pixel* pixels = (Bgr48Pixel*)sourceBuffer;
                    int bgrCount = length / 6;
                    for (int i = 0; i < bgrCount; i++)
                    {
                        ushort value = pixels[i].Red;
                        pixels[i].Red = pixels[i].Blue;
                        pixels[i].Blue = value;
                    }
                }

                this.CopyPixelsFromBuffer(null, Int32Rect.Empty, sourceBuffer, length, stride, pixelType, new Int32Rect(0, 0, bitmapSource.PixelWidth, bitmapSource.PixelHeight), Int32Rect.Empty, BoundsOrigin.Absolute);
            }
            this.SetWriteAccess();
        }

        /// <summary>
        /// Copies data to an array.
        /// </summary>
        /// <remarks>The source rect and clip region will be intersected.</remarks>
        /// <param name="bounds">The reference bounds upon which rect is based (default: logical bounds).</param>
        /// <param name="sourceClipRect">The source clip rect. Astute (default: source rect).</param>
        /// <param name="pixels">The pixels.</param>
        /// <param name="stride">The stride to be used when processing the given array.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <param name="rect">The copy rect (default: logic bounds).</param>
        /// <param name="clipRect">The clip rect. Astute (default: buffer size).</param>
        /// <param name="dataMapping">The data mapping.</param>
        /// <param name="origin">The origin of the given bounds and rectangle.</param>
        /// <returns>
        /// true, if the copying succeeded.
        /// </returns>
        public bool CopyPixelsToArray(SubsetBounds bounds, Int32Rect sourceClipRect, Array pixels, int stride, int offset, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, DataMapping dataMapping, BoundsOrigin origin)
        {
            return this.CopyPixelsToArray(bounds, sourceClipRect, pixels, stride, offset, pixelType, rect, clipRect, dataMapping, origin, CancellationToken.None);
        }

        /// <summary>
        /// Copies the pixels to an array buffer; bounds are absolute, no data mapping.
        /// </summary>
        public bool CopyPixelsToArray(SubsetBounds bounds, Int32Rect sourceClipRect, Array pixels, int stride, int offset, PixelType pixelType, Int32Rect rect, Int32Rect clipRect)
        {
            return this.CopyPixelsToArray(bounds, sourceClipRect, pixels, stride, offset, pixelType, rect, clipRect, null, BoundsOrigin.Absolute);
        }

        /// <summary>
        /// Copies the pixels to an array buffer; bounds are absolute.
        /// </summary>
        public bool CopyPixelsToArray(SubsetBounds bounds, Int32Rect sourceClipRect, Array pixels, int stride, int offset, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, DataMapping dataMapping)
        {
            return this.CopyPixelsToArray(bounds, sourceClipRect, pixels, stride, offset, pixelType, rect, clipRect, dataMapping, BoundsOrigin.Absolute);
        }

        /// <summary>
        /// Copies the pixels from an array buffer; bounds are absolute.
        /// </summary>
        public bool CopyPixelsFromArray(SubsetBounds bounds, Int32Rect sourceClipRect, Array pixels, int stride, int offset, PixelType pixelType, Int32Rect rect, Int32Rect clipRect)
        {
            return this.CopyPixelsFromArray(bounds, sourceClipRect, pixels, stride, offset, pixelType, rect, clipRect, BoundsOrigin.Absolute);
        }

        /// <summary>
        /// Copies data to an array.
        /// </summary>
        /// <remarks>The source rect and clip region will be intersected.</remarks>
        /// <param name="bounds">The reference bounds upon which rect is based (default: logical bounds).</param>
        /// <param name="sourceClipRect">The source clip rect. Astute (default: source rect).</param>
        /// <param name="pixels">The pixels.</param>
        /// <param name="stride">The stride to be used when processing the given array.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <param name="rect">The copy rect (default: logic bounds).</param>
        /// <param name="clipRect">The clip rect. Astute (default: buffer size).</param>
        /// <param name="dataMapping">The data mapping.</param>
        /// <param name="origin">The origin.</param>
        /// <param name="cancel">The cancellation token.</param>
        /// <returns>
        /// true, if the copying succeeded.
        /// </returns>
        public bool CopyPixelsToArray(SubsetBounds bounds, Int32Rect sourceClipRect, Array pixels, int stride, int offset, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, DataMapping dataMapping, BoundsOrigin origin, CancellationToken cancel)
        {
            if (this.IsDisposedCheck())
            {
                return false;
            }
            bool valid = false;
            // The array is pinned only while the copy runs. valid is assigned inside the callback
            // and stays false if the callback never runs.
            ArrayHelper.DoPinnedOperation(pixels, offset, (parameter, buffer, bufferSize) => valid = this.CopyPixelsToBuffer(bounds, sourceClipRect, buffer, bufferSize, stride, pixelType, rect, clipRect, dataMapping, origin, cancel), null);
            return valid;
        }

        /// <summary>
        /// Copies data to an array.
        /// </summary>
        /// <remarks>The source rect and clip region will be intersected.</remarks>
        /// <param name="bounds">The reference bounds upon which rect is based (default: logical bounds).</param>
        /// <param name="sourceClipRect">The source clip rect. Astute (default: source rect).</param>
        /// <param name="buffer">The pixels.</param>
        /// <param name="bufferSize">Size of the buffer.</param>
        /// <param name="stride">The stride to be used when processing the given array.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <param name="rect">The copy rect (default: logic bounds).</param>
        /// <param name="clipRect">The clip rect. Astute (default: buffer size).</param>
        /// <param name="dataMapping">The data mapping.</param>
        /// <param name="origin">The origin.</param>
        /// <returns>
        /// true, if the copying succeeded.
        /// </returns>
        [SecurityCritical]
        public bool CopyPixelsToBuffer(SubsetBounds bounds, Int32Rect sourceClipRect, IntPtr buffer, int bufferSize, int stride, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, DataMapping dataMapping, BoundsOrigin origin)
        {
            return this.CopyPixelsToBuffer(bounds, sourceClipRect, buffer, bufferSize, stride, pixelType, rect, clipRect, dataMapping, origin, CancellationToken.None);
        }

        /// <summary>
        /// Copies data to an array.
        /// </summary>
        /// <remarks>The source rect and clip region will be intersected.</remarks>
        /// <param name="bounds">The reference bounds upon which rect is based (default: logical bounds).</param>
        /// <param name="sourceClipRect">The source clip rect. Astute (default: source rect).</param>
        /// <param name="buffer">The pixels.</param>
        /// <param name="bufferSize">Size of the buffer.</param>
        /// <param name="stride">The stride to be used when processing the given array.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <param name="rect">The copy rect (default: logic bounds).</param>
        /// <param name="clipRect">The clip rect. Astute (default: buffer size).</param>
        /// <param name="dataMapping">The data mapping.</param>
        /// <param name="origin">The origin.</param>
        /// <param name="cancel">The cancellation token.</param>
        /// <returns>
        /// true, if the copying succeeded.
        /// </returns>
        [SecurityCritical]
        public bool CopyPixelsToBuffer(SubsetBounds bounds, Int32Rect sourceClipRect, IntPtr buffer, int bufferSize, int stride, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, DataMapping dataMapping, BoundsOrigin origin, CancellationToken cancel)
        {
            return this.InternalCopyPixelsToBuffer(bounds, sourceClipRect, buffer, bufferSize, stride, pixelType, rect, clipRect, dataMapping, origin, cancel);
        }

        /// <summary>
        /// Copies pixels from a buffer to an array.
        /// </summary>
        /// <remarks>The source rect and clip region will be intersected.</remarks>
        /// <param name="bounds">The reference bounds upon which rect is based (default: logical bounds).</param>
        /// <param name="sourceClipRect">The source clip rect. Astute (default: source rect).</param>
        /// <param name="pixels">The pixels.</param>
        /// <param name="stride">The stride to be used when processing the given array.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <param name="rect">The copy rect (default: logic bounds).</param>
        /// <param name="clipRect">The clip rect. Astute (default: buffer size).</param>
        /// <param name="origin">The origin of the given bounds and rectangle.</param>
        /// <returns>
        /// true, if the copying succeeded.
        /// </returns>
        public bool CopyPixelsFromArray(SubsetBounds bounds, Int32Rect sourceClipRect, Array pixels, int stride, int offset, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, BoundsOrigin origin)
        {
            return this.CopyPixelsFromArray(bounds, sourceClipRect, pixels, stride, offset, pixelType, rect, clipRect, origin, CancellationToken.None);
        }

        /// <summary>
        /// Copies pixels from a buffer to an array.
        /// </summary>
        /// <remarks>The source rect and clip region will be intersected.</remarks>
        /// <param name="bounds">The reference bounds upon which rect is based (default: logical bounds).</param>
        /// <param name="sourceClipRect">The source clip rect. Astute (default: source rect).</param>
        /// <param name="pixels">The pixels.</param>
        /// <param name="stride">The stride to be used when processing the given array.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <param name="rect">The copy rect (default: logic bounds).</param>
        /// <param name="clipRect">The clip rect. Astute (default: buffer size).</param>
        /// <param name="origin">The origin.</param>
        /// <param name="cancel">The cancellation token.</param>
        /// <returns>
        /// true, if the copying succeeded.
        /// </returns>
        public bool CopyPixelsFromArray(SubsetBounds bounds, Int32Rect sourceClipRect, Array pixels, int stride, int offset, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, BoundsOrigin origin, CancellationToken cancel)
        {
            if (this.IsDisposedCheck())
            {
                return false;
            }
            bool valid = true;
            // This starts as true, unlike the read path, so a callback that never runs still
            // reports success.
            ArrayHelper.DoPinnedOperation(pixels, offset, (parameter, buffer, bufferSize) => valid = this.CopyPixelsFromBuffer(bounds, sourceClipRect, buffer, bufferSize, stride, pixelType, rect, clipRect, origin, cancel), null);
            return valid;
        }

        /// <summary>
        /// Copies pixels to buffer.
        /// </summary>
        /// <remarks>The source rect and clip region will be intersected.</remarks>
        /// <param name="bounds">The logic bounds.</param>
        /// <param name="sourceClipRect">The source clip rect. Astute (default autonomous).</param>
        /// <param name="buffer">The buffer.</param>
        /// <param name="bufferSize">Size of the buffer.</param>
        /// <param name="stride">The stride.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <param name="rect">The rect.</param>
        /// <param name="clipRect">The clip rect. Astute (default: buffer size).</param>
        public bool CopyPixelsFromBuffer(SubsetBounds bounds, Int32Rect sourceClipRect, IntPtr buffer, int bufferSize, int stride, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, BoundsOrigin origin)
        {
            return this.CopyPixelsFromBuffer(bounds, sourceClipRect, buffer, bufferSize, stride, pixelType, rect, clipRect, origin, CancellationToken.None);
        }

        /// <summary>
        /// Copies pixels to buffer.
        /// </summary>
        /// <remarks>The source rect and clip region will be intersected.</remarks>
        /// <param name="bounds">The logic bounds.</param>
        /// <param name="sourceClipRect">The source clip rect. Astute (default autonomous).</param>
        /// <param name="buffer">The buffer.</param>
        /// <param name="bufferSize">Size of the buffer.</param>
        /// <param name="stride">The stride.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <param name="rect">The rect.</param>
        /// <param name="clipRect">The clip rect. Astute (default: buffer size).</param>
        /// <param name="origin">The origin.</param>
        /// <param name="cancel">The cancellation token.</param>
        public bool CopyPixelsFromBuffer(SubsetBounds bounds, Int32Rect sourceClipRect, IntPtr buffer, int bufferSize, int stride, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, BoundsOrigin origin, CancellationToken cancel)
        {
            var valid = this.InternalCopyPixelsFromBuffer(bounds, sourceClipRect, buffer, bufferSize, stride, pixelType, rect, clipRect, origin, cancel);
            return valid;
        }

        /// <summary>
        /// Invalidates the decoded data.
        /// </summary>
        /// <param name="newDecoderData">The new decoder data.</param>
        public void InvalidateDecodedData(object newDecoderData)
        {
            lock (this.imageDataLock)
            {
                // Loads the metadata first so the schema edit below is not overwritten by a later
                // lazy load.
                this.BeginImageMetadataAccess();
                this.decoderAdditionalData = newDecoderData;
                IXStorage newDecoderParameters = newDecoderData as IXStorage;
                this.Metadata.DataSchema.RawDecoderParameters = newDecoderParameters;
                this.isDataLoaded = false;
                // The old data is dropped without being disposed. The next access decodes again
                // with the new parameters.
                this.imageData = null;
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Performs the supplied memory operation on the image data.
        /// </summary>
        /// <param name="op">The memory operation.</param>
        /// <param name="parameter">The parameter that is supplied to memory operation.</param>
        /// <param name="offset">The offset in the underlying data structure.</param>
        /// <param name="count">The count.</param>
        /// <param name="chunkSize">The number of bytes to be copied between calls to the memory operation.</param>
        /// <param name="access">The access.</param>
        /// <returns>Returns true, if the operation succeeded.</returns>
        public bool DoMemoryOperation(MemoryOperation op, object parameter, long offset, long count, int chunkSize, MemoryAccessFlags access)
        {
            BinaryData data = this.BeginImageDataAccess();
            if (data == null)
            {
                return false;
            }
            bool valid;
            try
            {
                // Holding the count keeps MakeSpace and Dispose from releasing the data during the
                // operation.
                Interlocked.Increment(ref this.accessCount);
                // The count is limited to the stored size, so an oversized request cannot run past
                // the pixel data.
                count = Math.Min(count, GetStoredSizeInBytes());
                valid = data.DoMemoryOperation(op, parameter, offset, count, chunkSize, access);
            }
            finally
            {
                Interlocked.Decrement(ref this.accessCount);
            }
            if (valid)
            {
                if ((access & MemoryAccessFlags.Write) != 0)
                {
                    this.SetWriteAccess();
                }
                if ((access & MemoryAccessFlags.Read) != 0)
                {
                    this.SetReadAccess();
                }
            }
            return valid;
        }

        /// <summary>
        /// Fills the image data with the specified color.
        /// </summary>
        /// <param name="red">The red.</param>
        /// <param name="green">The green.</param>
        /// <param name="blue">The blue.</param>
        public void Fill(float red, float green, float blue)
        {
            this.DoMemoryOperation((parameter, data, count) => PixelConverter.Fill(data, count, this.PixelType, red, green, blue), null, 0, this.GetStoredSizeInBytes(), MaximumChunkSize, MemoryAccessFlags.Write);
        }

        /// <summary>
        /// Fills the image with given value.
        /// </summary>
        /// <param name="value">The value.</param>
        public void Fill(float value)
        {
            this.DoMemoryOperation((parameter, data, count) => PixelConverter.Fill(data, count, this.PixelType, value), null, 0, this.GetStoredSizeInBytes(), MaximumChunkSize, MemoryAccessFlags.Write);
        }

        /// <summary>
        /// Read pixel data from a stream.
        /// </summary>
        /// <param name="stream">The stream containing pixel data.</param>
        public void ReadPixelsFromStream(Stream stream)
        {
            this.ReadPixelsFromStream(stream, this.GetStoredSizeInBytes(), false);
        }

        /// <summary>
        /// Read pixel data from a stream and treat the data as an update to this subblock.
        /// </summary>
        /// <param name="stream">The stream to read pixel data from.</param>
        /// <param name="length">The total number of bytes to add to the image data.</param>
        public void ReadPixelsFromStream(Stream stream, long length)
        {
            this.ReadPixelsFromStream(stream, length, true);
        }

        /// <summary>
        /// Read pixel data from a stream and if boolean set updates the this subblock lastwrite.
        /// </summary>
        /// <param name="stream">The stream to read pixel data from.</param>
        /// <param name="length">The total number of bytes to add to the image data.</param>
        /// <param name="setLastWriteAccessTime">Indicates whether the lastwrite access time has to be updated.</param>
        public void ReadPixelsFromStream(Stream stream, long length, bool setLastWriteAccessTime)
        {
            BinaryData data;
            lock (this.imageDataLock)
            {
                data = this.Data;
                data.ReadFromStream(stream, length);
            }
            if (setLastWriteAccessTime)
            {
                this.SetWriteAccess();
            }
        }

        /// <summary>
        /// Write pixel data to a stream.
        /// </summary>
        /// <param name="stream">The stream to write pixel data to.</param>
        public void WritePixelsToStream(Stream stream)
        {
            BinaryData data;
            lock (this.imageDataLock)
            {
                data = this.BeginImageDataAccess();
                data.WriteToStream(stream);
            }
        }

        /// <summary>
        /// Reads the pixel at the start of <paramref name="bounds"/> (X and Y in the coordinates
        /// of <see cref="Bounds"/>).
        /// </summary>
        /// <returns>The pixel (Gray8Pixel, Gray16Pixel, …), or "-" outside the block or for other pixel types.</returns>
        public object ReadPixel(SubsetBounds bounds)
        {
            SubsetBounds blockBounds = this.Bounds;
            SubsetBounds pixelBounds = this.PixelBounds;
            if (bounds == null || blockBounds.SizeX <= 0 || blockBounds.SizeY <= 0)
            {
                return "-";
            }

            long x = (long)(bounds.StartX - blockBounds.StartX) * pixelBounds.SizeX / blockBounds.SizeX;
            long y = (long)(bounds.StartY - blockBounds.StartY) * pixelBounds.SizeY / blockBounds.SizeY;
            if (x < 0 || y < 0 || x >= pixelBounds.SizeX || y >= pixelBounds.SizeY)
            {
                return "-";
            }

            int bytesPerPixel = PixelHelper.GetBytesPerPixel(this.PixelType);
            var pixel = new byte[bytesPerPixel];
            lock (this.imageDataLock)
            {
                BinaryData data = this.BeginImageDataAccess();
                long offset = (y * pixelBounds.SizeX + x) * bytesPerPixel;
                if (data == null || offset + bytesPerPixel > data.Length)
                {
                    return "-";
                }

                System.Runtime.InteropServices.Marshal.Copy(new IntPtr(data.GetPtr().ToInt64() + offset), pixel, 0, bytesPerPixel);
            }

            switch (this.PixelType)
            {
                case PixelType.Gray8:
                    return new Gray8Pixel(pixel[0]);
                case PixelType.Gray16:
                    return new Gray16Pixel(BitConverter.ToUInt16(pixel, 0));
                case PixelType.Gray32Float:
                    return new Gray32FloatPixel(BitConverter.ToSingle(pixel, 0));
                case PixelType.Bgr24:
                    return new Bgr24Pixel(pixel[0], pixel[1], pixel[2]);
                case PixelType.Bgra32:
                    return new Bgra32Pixel(pixel[0], pixel[1], pixel[2], pixel[3]);
                case PixelType.Bgr48:
                    return new Bgr48Pixel(BitConverter.ToUInt16(pixel, 0), BitConverter.ToUInt16(pixel, 2), BitConverter.ToUInt16(pixel, 4));
                case PixelType.Gray64ComplexFloat:
                    return new Gray64ComplexFloatPixel(BitConverter.ToSingle(pixel, 0), BitConverter.ToSingle(pixel, 4));
                case PixelType.Bgr192ComplexFloat:
                    return new Bgr192ComplexFloatPixel(BitConverter.ToSingle(pixel, 0), BitConverter.ToSingle(pixel, 4), BitConverter.ToSingle(pixel, 8), BitConverter.ToSingle(pixel, 12), BitConverter.ToSingle(pixel, 16), BitConverter.ToSingle(pixel, 20));
                default:
                    return "-";
            }
        }

        /// <summary>
        /// Calculates the checksum.
        /// </summary>
        public long CalculateChecksum()
        {
            if (this.IsDisposedCheck())
            {
                return -1;
            }
            BinaryData data = this.BeginImageDataAccess();
            if (data != null)
            {
                return data.CalculateChecksum();
            }
            return 0;
        }

        /// <summary>
        /// Accumulates the histogram. This method only supports gray-scale pixel formats.
        /// </summary>
        /// <param name="binsArray">The bins array.</param>
        /// <param name="cancel">The cancel token.</param>
        public void AccumulateHistogramBins(float[][] binsArray, CancellationToken cancel)
        {
            // Each chunk holds 1000 lines. The access is flagged as a write, which updates the
            // write time and marks the block dirty even though the histogram only reads.
            DoMemoryOperation((parameter, data, count) => SimpleHistogrammer.Accumulate(data, count, this.PixelType, binsArray, cancel), null, 0, this.GetStoredSizeInBytes(), this.Stride * 1000, MemoryAccessFlags.Write);
        }

        /// <summary>
        /// Creates the access mutex.
        /// </summary>
        /// <returns></returns>
        public Mutex CreateAccessMutex()
        {
            lock (this.imageDataLock)
            {
                BinaryData binaryData = this.BeginImageDataAccess();
                if (binaryData != null)
                {
                    return binaryData.CreateAccessMutex();
                }
            }
            return null;
        }

        /// <summary>
        /// Begins the image data access.
        /// </summary>
        /// <returns>Null, if the image data is disposed and not allocatable.</returns>
        public BinaryData BeginImageDataAccess()
        {
            return this.BeginImageDataAccess(false);
        }

        /// <summary>
        /// Begins the image data access.
        /// </summary>
        /// <param name="restrictSharedMemorySizeToMinimum">if set to <c>true</c> [restrict shared memory size to minimum].</param>
        /// <returns>Null, if the image data is disposed and not allocatable.</returns>
        public BinaryData BeginImageDataAccess(bool restrictSharedMemorySizeToMinimum)
        {
            lock (this.imageDataLock)
            {
                if (this.IsDisposedCheck())
                {
                    return null;
                }
                // Data that has been swapped out is returned as-is. BinaryData is expected to
                // bring it back in on access.
                if (this.imageData != null && (this.imageData.IsAllocated || this.imageData.IsSwappedOut))
                {
                    return this.imageData;
                }
                long requiredSize = this.pixelBounds.GetTotalSize() * PixelHelper.GetBytesPerPixel(this.pixelType);
                if (!string.IsNullOrEmpty(this.crossProcessChannelName))
                {
                    string lower = this.crossProcessChannelName.ToLowerInvariant();
                    string name = lower + ".zisshm";
                    if (!restrictSharedMemorySizeToMinimum)
                    {
                        // Unless restricted, the shared section is given at least 100,000,000
                        // bytes, so later reinitialization with larger bounds fits without
                        // recreating it.
                        requiredSize = Math.Max(100000000, requiredSize);
                    }
                    this.imageData = new BinaryData(MemoryKind.Shared, requiredSize, MemoryCreationModes.UseSystemPagingFile | MemoryCreationModes.CrossProcessSynchronized, lower, name);
                }
                // Decoding is attempted only when there is no storage yet. isDataLoaded is set
                // first so a decoder that calls back here does not start a second decode.
                if (this.imageData == null || this.imageData.Capacity == 0)
                {
                    if (this.decoder != null && !this.IsDataLoaded)
                    {
                        this.isDataLoaded = true;
                        this.decoder.InitializeSubBlockData(this, this.decoderParameters, this.decoderAdditionalData);
                        this.isMetadataLoaded = true;
                        this.PostLoadMetadata();
                        // Freshly decoded data matches its source, so it is not dirty and can be
                        // discarded and decoded again under memory pressure.
                        this.isDirty = false;
                        this.SetReadAccess();
                    }
                }
                if (this.imageData == null || !this.imageData.IsAllocated)
                {
                    if (this.imageData == null)
                    {
                        // This is the fallback when nothing was decoded: zeroed memory of the full
                        // stored size.
                        this.imageData = new BinaryData(this.ImageMemoryKind, requiredSize, MemoryCreationModes.AllocateImmediately | MemoryCreationModes.ZeroInit, null, null);
                    }
                    else
                    {
                        this.imageData.Allocate(requiredSize);
                    }
                    this.SetReadAccess();
                }
                return this.imageData;
            }
        }

        /// <summary>
        /// Begins the image metadata access.
        /// </summary>
        public void BeginImageMetadataAccess()
        {
            if (this.isDisposed)
            {
                return;
            }
            if (this.isMetadataLoaded)
            {
                return;
            }
            lock (this.imageDataLock)
            {
                if (this.decoder != null)
                {
                    this.decoder.InitializeSubBlockMetadata(this, this.decoderParameters);
                }
            }
            // The flag is set even when no decoder exists, so the metadata is treated as loaded.
            this.isMetadataLoaded = true;
        }

        /// <summary>
        /// Makes space to spare memory for other applications by disposing this instance if it has not been accessed recently.
        /// </summary>
        /// <returns>The freed memory in bytes.</returns>
        public long MakeSpace()
        {
            return this.MakeSpace(2);
        }

        /// <summary>
        /// Makes space.
        /// </summary>
        /// <param name="level">
        /// The level of the attempt 2=normal 3=panic (do not attempt reload codec)
        /// </param>
        /// <returns>
        /// The freed memory in bytes.
        /// </returns>
        public long MakeSpace(int level)
        {
            BinaryData current = this.imageData;
            // These checks run outside the lock and are cheap. The swap-out state is checked again
            // under the lock.
            if (current == null || current.PreventSwapOut)
            {
                return 0;
            }
            if (this.accessCount > 0)
            {
                return 0;
            }
            lock (this.imageDataLock)
            {
                if (current.IsSwappedOut)
                {
                    return 0;
                }
                bool reloadable = false;
                bool swappable = false;
                // Clean data that has a decoder can be dropped and decoded again. Dirty data is
                // swapped out. Clean data without a decoder is kept.
                if (this.decoder != null && !this.isDirty)
                {
                    reloadable = true;
                }
                else if (level > 0 && this.isDirty)
                {
                    swappable = true;
                }
                if (!reloadable && !swappable)
                {
                    return 0;
                }
                // The size is captured before the release, because disposing clears imageData.
                long fieldSize = this.DataSize;
                if (swappable)
                {
                    current.MakeSpace(level);
                }
                else
                {
                    this.TryDisposeImageData();
                }
                return fieldSize;
            }
        }

        /// <summary>
        /// Creates an identical copy of this ImageSubBlock.
        /// </summary>
        /// <returns>Returns a copy which is allocated completely.</returns>
        public ImageSubBlock Clone()
        {
            var clone = new ImageSubBlock();
            clone.Initialize(this.PixelType, this.Bounds, this.PixelBounds);
            clone.metadata = this.Metadata.Clone();
            clone.pyramidType = this.pyramidType;

            // clone pixels
            clone.SetData(this.Data.Clone());

            // clone attachment
            if (this.attachment != null)
            {
                clone.attachment = this.attachment.Clone();
            }
            return clone;
        }

        /// <summary>
        /// Creates a shallow clone instance, which uses the same internal state as the original instance.
        /// As the source instance will get disposed, using this function while the image data has already
        /// been loaded and memory has been allocated is recommended.
        /// </summary>
        /// <returns>Returns a copy which is allocated completely.</returns>
        public ImageSubBlock ShallowClone()
        {
            var clone = new ImageSubBlock();
            clone.Initialize(this.PixelType, this.Bounds, this.PixelBounds);
            // Data is created if needed so both instances reference the same object.
            if (this.imageData == null)
            {
                this.imageData = new BinaryData(this.ImageMemoryKind);
            }
            clone.imageData = this.imageData;
            clone.imageDataLock = this.imageDataLock;
            clone.metadata = this.metadata;
            clone.attachment = this.attachment;
            clone.pyramidType = this.pyramidType;
            clone.decoder = this.decoder;
            clone.decoderAdditionalData = this.decoderAdditionalData;
            clone.decoderParameters = this.decoderParameters;
            clone.isDataLoaded = this.isDataLoaded;
            clone.isMetadataLoaded = this.isMetadataLoaded;
            clone.lastAccessTime = this.lastAccessTime;
            clone.memoryKind = this.memoryKind;
            // Both instances now share the same data, so disposal is locked on both and neither
            // can free it for the other.
            this.isDisposeLocked = true;
            clone.isDisposeLocked = true;
            return clone;
        }

        /// <summary>
        /// Sets the data. This operation should not be used in regular cases.
        /// </summary>
        /// <param name="data">The data.</param>
        public void SetData(BinaryData data)
        {
            if (data == null)
            {
                // A null argument means a fresh allocation of the stored size, not the absence of
                // data.
                data = new BinaryData(this.ImageMemoryKind);
                data.Allocate(this.GetStoredSizeInBytes());
            }
            this.imageData = data;
        }

        /// <summary>
        /// Invokes the decoder with the stored parameters, keeping the data encoded.
        /// </summary>
        internal void LoadEncodedData()
        {
            if (this.IsDisposedCheck())
            {
                return;
            }
            lock (this.imageDataLock)
            {
                if (this.decoder != null && !this.IsDataLoaded)
                {
                    this.isDataLoaded = true;
                    // Loads the data but leaves it encoded. isDataLoaded becomes true, so
                    // BeginImageDataAccess will not decode it again afterwards.
                    this.decoder.InitializeSubBlockData(this, this.decoderParameters, DecoderAdditionalData.KeepEncoded);
                }
            }
        }

        /// <summary>
        /// Sets the decoder.
        /// </summary>
        /// <param name="newDecoder">The new decoder.</param>
        /// <param name="newDecoderParameters">The new decoder parameters.</param>
        internal void SetDecoder(ImageCodec newDecoder, object newDecoderParameters)
        {
            this.decoder = newDecoder;
            this.decoderParameters = newDecoderParameters;
        }

        /// <summary>
        /// Tries to unload this instance, if it is safe to do so. Using this function to reduce memory usage incurs a performance cost on the decoder.
        /// </summary>
        internal void TryUnload()
        {
            BinaryData data = this.imageData;
            if (data == null)
            {
                return;
            }
            if (this.accessCount > 0)
            {
                return;
            }
            if (this.decoder != null && !this.isDirty)
            {
                this.TryDisposeImageData();
            }
        }

        /// <summary>
        /// Sets the metadata loaded manually. This is required for the compacted save operation.
        /// </summary>
        internal void SetMetadataLoaded()
        {
            this.isMetadataLoaded = true;
        }

        /// <summary>
        /// Resets the decoder, after the image has been saved to a file in native file format.
        /// </summary>
        /// <param name="currentDecoder">The current decoder.</param>
        internal void ResetDecoder(ImageCodec currentDecoder)
        {
            // Only the decoder that was just saved to is detached. A different decoder stays in
            // place.
            if (this.decoder == currentDecoder)
            {
                this.decoder = null;
                this.decoderParameters = null;
            }
        }

        /// <summary>
        /// Pres saves the metadata into the internal metadata element.
        /// </summary>
        internal void PreSaveMetadata()
        {
            if (this.attachment != null)
            {
                this.Metadata.AttachmentSchema.DataFormat = this.Attachment.DataFormat;
                this.Metadata.AttachmentSchema.Name = this.Attachment.Name;
            }
        }

        /// <summary>
        /// Posts the load metadata transformation from internal metadata to object model types.
        /// </summary>
        internal void PostLoadMetadata()
        {
            if (this.attachment != null)
            {
                this.Attachment.DataFormat = this.Metadata.AttachmentSchema.DataFormat;
                this.Attachment.Name = this.Metadata.AttachmentSchema.Name;
            }
        }

        /// <summary>
        /// Releases the image data, the attachment and the metadata, unless the instance is locked or in use.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release managed resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Blocks that share state through ShallowClone are never disposed through this path.
            if (this.isDisposeLocked)
            {
                return;
            }
            lock (this.imageDataLock)
            {
                // Disposal is skipped while any accessor holds the count, and the instance is not
                // marked disposed, so a later call can dispose it.
                if (!this.isDisposed && this.accessCount == 0)
                {
                    if (disposing)
                    {
                        this.TryDisposeImageData();
                        this.attachment = null;
                        this.metadata = null;
                    }
                    this.isDisposed = true;
                }
            }
        }

        /// <summary>
        /// Converts the bitmap into a supported format, if necessary, and determines the matching pixel type.
        /// </summary>
        /// <param name="bitmapSource">The bitmap source.</param>
        /// <returns>The bitmap to copy from and its pixel type.</returns>
        private static Tuple<BitmapSource, PixelType> PrepareBitmapCopy(BitmapSource bitmapSource)
        {
            System.Windows.Media.PixelFormat requiredFormat = PixelHelper.GetRequiredConversionFormat(bitmapSource.Format);
            if (bitmapSource.Format != requiredFormat)
            {
                var converted = new FormatConvertedBitmap(bitmapSource, requiredFormat, null, 0);
                bitmapSource = converted;
            }
            PixelType pixelType = PixelHelper.GetPixelTypeFromPixelFormat(requiredFormat);
            return new Tuple<BitmapSource, PixelType>(bitmapSource, pixelType);
        }
    }
}
