/*
 * Works out the largest tile size, in pixels, that derived tiling strategies may use. The inputs
 * are current memory, a configured memory cap, the number of parallel threads, a memory overhead
 * factor and the bytes per pixel of the pipeline. Usable memory is shared among the threads,
 * divided by the overhead, converted to pixels and limited so the region still yields work for
 * every thread. A retry without the low-memory reserve and a floor of 65536 pixels keep tiles from
 * becoming tiny. The constructor sets the pixel type, and Configure replaces it with the input
 * image's pixel type.
 */
namespace Zenlelio.Micro.Processing.Components
{
    using System;

    using CyriTix;
    using CyriTix.Primitives;

    /// <summary>
    /// Serves as base class for <see cref="ITilingStrategy"/> implementations whose auto-createable tile sizes
    /// are derived from hardware capabilities.
    /// </summary>
    public abstract class StandardTilingStrategyBase : ITilingStrategy
    {
        /// <summary>
        /// At least one; it divides both the available memory and the region's pixel count.
        /// </summary>
        private readonly int concurrencyLevel;
        /// <summary>
        /// At least one byte; it caps the memory used, whatever the memory manager reports as
        /// available.
        /// </summary>
        private readonly long maxMemory;
        /// <summary>
        /// A non-negative divisor of the per-thread memory, so larger values give smaller tiles.
        /// </summary>
        private readonly float memoryOverhead;
        /// <summary>
        /// Null until set; MemoryManager then falls back to DefaultMemoryManager.Instance.
        /// </summary>
        private IMemoryManager memoryManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="StandardTilingStrategyBase"/> class.
        /// </summary>
        /// <param name="concurrencyLevel">
        /// Specifies the degree of parallelism of the processing pipeline and hence
        /// must be passed also to <see cref="TileProcessorHelper.ProcessTiles2d(System.Collections.Generic.IEnumerable{TileContext},IImageReader,IImageWriter,TileProcessorHelper.TileProcessor2d,OutputAssemblerFactory)"/>.
        /// </param>
        /// <param name="maxMemory">
        /// Specifies the amount of physical memory (in bytes), that tiling should not exceed for the processing pipeline.
        /// </param>
        /// <param name="memoryOverhead">
        /// Specifies a multiplier to be applied to the calculated tile size whilst allocating tile texels.
        /// </param>
        /// <param name="pixelType"> Specifies the initial pixel type of the imaging pipeline.
        /// If not specified, the actual <see cref="PixelType"/> will be derived from the <see cref="Configure(CyriTix.ImageAccessor)"/> method call.</param>
        protected StandardTilingStrategyBase(int concurrencyLevel, long maxMemory, float memoryOverhead, PixelType pixelType)
        {
            if (concurrencyLevel < 1)
            {
                throw new ArgumentOutOfRangeException("concurrencyLevel");
            }

            if (maxMemory < 1)
            {
                throw new ArgumentOutOfRangeException("maxMemory");
            }

            if (memoryOverhead < 0)
            {
                throw new ArgumentOutOfRangeException("memoryOverhead");
            }

            this.concurrencyLevel = concurrencyLevel;
            this.maxMemory = maxMemory;
            this.memoryOverhead = memoryOverhead;
            this.PixelType = pixelType;
        }

        /// <summary>
        /// <see cref="ITilingStrategy.CreateTiles"/>
        /// </summary>
        public abstract System.Collections.Generic.IEnumerable<System.Windows.Int32Rect> CreateTiles(System.Windows.Int32Rect area);
        
        /// <summary>
        /// <see cref="ITilingStrategy.CreateTiles(Int32Box)"/>
        /// </summary>
        public abstract System.Collections.Generic.IEnumerable<CyriTix.Primitives.Int32Box> CreateTiles(CyriTix.Primitives.Int32Box region);

        #region Properties

        /// <summary>
        /// Gets the number of threads for parallel processing.
        /// </summary>
        /// <value>
        /// The number of threads for parallel processing.
        /// </value>
        public int ConcurrencyLevel
        {
            get
            {
                return this.concurrencyLevel;
            }
        }

        /// <summary>
        /// Gets the maximum amount of memory for tiling.
        /// </summary>
        /// <value>
        /// The maximum amount of memory.
        /// </value>
        public long MaxMemory
        {
            get
            {
                return this.maxMemory;
            }
        }

        /// <summary>
        /// Gets the pixel overhead that describes additional pixel per input pixel.
        /// </summary>
        /// <value>
        /// The pixel overhead that describes additional pixel per input pixel.
        /// </value>
        public float MemoryOverhead
        {
            get
            {
                return this.memoryOverhead;
            }
        }

        /// <summary>
        /// Gets or sets the pixel type of the imaging pipeline.
        /// </summary>
        public PixelType PixelType { get; set; }

        #endregion

        /// <summary>
        /// The internal setter lets another memory manager supply the memory figures, and assigning
        /// null restores the default instance.
        /// </summary>
        internal IMemoryManager MemoryManager
        {
            get
            {
                return this.memoryManager ?? DefaultMemoryManager.Instance;
            }

            set
            {
                this.memoryManager = value;
            }
        }

        #region ITilingStrategy Members

        /// <summary>
        /// <see cref="ITilingStrategy.Configure"/>
        /// </summary>
        public void Configure(ImageAccessor inputImage)
        {
            if (inputImage == null)
            {
                throw new ArgumentNullException("inputImage");
            }

            // Overwrites the pixel type passed to the constructor, and a later call with another
            // image replaces it again.
            this.PixelType = inputImage.PixelType;
        }

        #endregion

        /// <summary>
        /// Calculates the maximum pixel count per tile from the available memory, the <see cref="MaxMemory"/>,
        /// the <see cref="ConcurrencyLevel"/>, the <see cref="MemoryOverhead"/> and the bytes per pixel,
        /// limited by the pixel count of the region divided by the <see cref="ConcurrencyLevel"/>.
        /// </summary>
        /// <param name="region">
        /// The region for which to calculate the step size.
        /// </param>
        /// <returns>
        /// The area for each tile in pixels, but at least 65536.
        /// </returns>
        protected int CalculateMaximumPixelCount(Int32Box region)
        {
            // The first pass keeps the memory manager's low-memory reserve free. If that leaves
            // fewer than 65536 pixels per tile, the calculation is repeated without the reserve.
            var maximumPixelCount = this.CalculateMaximumPixelCount(region, this.MemoryManager.LowMemorySituationThreshold);
            if (maximumPixelCount < MinimumMaxPixelCount)
            {
                // if on core system the computed tile size is too small, carry out again without low mem buffer
                maximumPixelCount = this.CalculateMaximumPixelCount(region, 0);
            }

            // The result is never below 65536, even when the region itself is smaller. Example: a
            // 100x100x1 region with concurrency 4 gives 2500 pixels on both passes, so 65536 is
            // returned.
            return Math.Max(maximumPixelCount, MinimumMaxPixelCount);
        }

        private const int MinimumMaxPixelCount = 65536;

        private int CalculateMaximumPixelCount(Int32Box region, long lowMemThreshold)
        {
            var pixelType = this.PixelType;
            // Bytes per pixel follow the current PixelType, so the result changes after Configure.
            double bytesPerVoxel = PixelHelper.GetBytesPerPixel(pixelType);

            var memoryAvailable = this.MemoryManager.GetAvailablePhysicalOrVirtualMemory();

            // maximum available memory for this strategy is capped by total physical memory
            // remaining virtual memory should not be considered for adapting the tile size
            // (may cause huge pagefile IO and dramatically impact processing performance)
            memoryAvailable = Math.Min(this.MaxMemory, checked(memoryAvailable - lowMemThreshold));
           
            // The subtraction above is checked and throws OverflowException on overflow. If the
            // reserve exceeds the available memory, the value is negative, the tile area comes out
            // negative and the caller retries with a zero reserve. Example: 8589934592 bytes,
            // concurrency 4 and overhead 2 give 1073741824 bytes per thread, which is 536870912
            // pixels at 2 bytes per pixel.
            var allMemPerThread = (memoryAvailable * 1.0) / this.ConcurrencyLevel / this.MemoryOverhead;
            var tileArea = checked((int)Math.Min(Int32.MaxValue, allMemPerThread / bytesPerVoxel));

            //// reduce max pixelcount to never exceed total image pixel count
            var upperPixelSizeBound = Math.Abs((double)region.Width * region.Height * region.Depth);
            // Dividing the region's pixel count by the concurrency level leaves work for every
            // thread. Continuing the example, a 2048x2048x100 region holds 419430400 pixels; a
            // quarter of that is 104857600, and that smaller value becomes the tile area.
            tileArea = checked((int)Math.Min(upperPixelSizeBound / this.ConcurrencyLevel, tileArea));

            return Math.Min(tileArea, Int32.MaxValue);
        }
    }
}
