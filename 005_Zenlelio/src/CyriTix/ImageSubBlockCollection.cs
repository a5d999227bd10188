/*
 * Keeps image sub-blocks and answers queries for the blocks that intersect requested bounds,
 * optionally filtered by scale or a predicate. The union bounds, the total stored size and, for
 * large collections, lookup buckets keyed by T or Z start are computed lazily by
 * InternalFinishCaching under cacheLock. Inserting, replacing or clearing items, Remove(predicate)
 * and every method that rewrites block bounds call InvalidateCaches, which forces that work to run
 * again on the next read. The sorted list of distinct scales is cached separately.
 * GetSubsetCoveringBounds picks, for each scene, the available scale nearest the requested one. It
 * can also keep coarser blocks and drop those fully hidden by later blocks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using Zenlelio.Micro.Diagnostics;

namespace CyriTix
{
    /// <summary>
    /// Represents a list of ImageSubBlock elements which all have the same pixel type.
    /// </summary>
    public class ImageSubBlockCollection : Collection<ImageSubBlock>, IImage
    {
        #region Fields

        /// <summary>
        /// Buckets by T or Z are built only when the collection holds more than 200 blocks.
        /// </summary>
        private const int CacheThreshold = 200;
        /// <summary>
        /// The bucket key is the block's start modulo 100. For example, T starts 5 and 105 share
        /// bucket 5, and the final intersection test in InternalGetSubset tells them apart.
        /// </summary>
        private const int MaxCacheEntries = 100;

        /// <summary>
        /// A T (or Z) bucket table is built only when the union extent along that dimension exceeds
        /// 10.
        /// </summary>
        private const int CacheLevelT = 10;
        private const int CacheLevelZ = 10;

        /// <summary>
        /// Enables moving forward to higher scales (lower resolution) when the visible 
        /// part is larger than the half of the image and so up.
        /// <see cref="GetSubsetCoveringBounds"/>.
        /// </summary>
        public static bool DisableLowerScaleSelection { get; set; }

        /// <summary>
        /// The lock object used because of the caching implementation.
        /// </summary>
        private object cacheLock = new object();

        /// <summary>
        /// These counters are static and touched only when non-null. Each subset query and each
        /// caching pass adds one count plus its elapsed ticks.
        /// </summary>
        private static LiveInfoItem numSubBlockCollectionCachingCounter;
        private static LiveInfoItem subBlockCollectionCachingTicksCounter;
        private static LiveInfoItem numSubsetRetrievalCounter;
        private static LiveInfoItem subsetRetrievalTicksCounter;

        /// <summary>
        /// Caching for IndexT
        /// </summary>
        private Dictionary<int, ImageSubBlockCollection> dictionaryT;
        /// <summary>
        /// Caching for IndexZ
        /// </summary>
        private Dictionary<int, ImageSubBlockCollection> dictionaryZ;

        /// <summary>
        /// The scales are cached separately from the other values and cleared by InvalidateCaches.
        /// </summary>
        private double[] scales;
        /// <summary>
        /// totalMemorySize and bounds are only valid after InternalFinishCaching has run;
        /// cachingDone records that it has run since the last invalidation.
        /// </summary>
        private long totalMemorySize;
        private SubsetBounds bounds;
        /// <summary>
        /// This accumulates the starts subtracted by AlignBoundsToZero, so adding it back gives
        /// each block's position before alignment.
        /// </summary>
        private SubsetBounds offsetToOriginalBounds;
        private bool cachingDone;

        #endregion Fields

        #region Public methods

        public double[] Scales
        {
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
            get
            {
                // The array is built without taking cacheLock. The same instance is handed to
                // every caller until the next invalidation.
                if (this.scales == null)
                {
                    this.scales = GetScales(this);
                }
                return this.scales;
            }
        }

        public long TotalMemorySize
        {
            // Reading this property triggers the lazy caching pass.
            get { this.InternalFinishCaching(); return this.totalMemorySize; }
        }

        public SubsetBounds Bounds
        {
            // This returns the cached instance itself, not a copy; GetBounds returns a clone
            // instead.
            get { this.InternalFinishCaching(); return this.bounds; }
        }

        /// <summary>
        /// moves all subblocks to a new ImageSubBlockCollection, sorted by scale
        /// </summary>
        public void SortByScale()
        {
            //  if there is no multiscale, we do not need to sort
            if (Scales.Length > 1)
            {
                // ToArray materializes the ordering before Clear empties the collection it reads
                // from. OrderBy is stable, so blocks with equal scales keep their relative order.
                ImageSubBlock[] ordered = this.OrderBy(b => b.Scale).ToArray();
                Clear();
                Add(ordered);
                // Clear and Add already invalidate through the ClearItems and InsertItem
                // overrides.
                this.InvalidateCaches();
            }
        }

        /// <summary>
        /// Renumbers every non-X/Y dimension so that the start positions actually used become
        /// consecutive from 0. For example, Z starts {2, 5, 9} become 0, 1, 2. With alignXY it also
        /// shifts X and Y so the union starts at 0. The returned flags mark the original C starts
        /// that were in use.
        /// </summary>
        public bool[] CompactAndAlign(bool alignXY)
        {
            SubsetBounds newBounds = new SubsetBounds();
            foreach (ImageSubBlock b in this)
            {
                // This builds the union of all block bounds, which fixes the lookup table ranges
                // below.
                newBounds.Union(b.Bounds, false);
            }

            //  Lookup tables to map old positions to
            //  compact new positions.
            bool[] channels = new bool[newBounds.StartC + newBounds.SizeC];
            {
                // For each non-X/Y dimension, the map holds the union range, an occupied flag per
                // offset from its start, and the compacted index for each offset.
                Dictionary<ImageDimension, Tuple<ImageDimensionRange, bool[], int[]>> indexMap = new Dictionary<ImageDimension, Tuple<ImageDimensionRange, bool[], int[]>>();
                foreach (ImageDimensionRange range in newBounds)
                {
                    if (range.Dimension != ImageDimension.X &&
                        range.Dimension != ImageDimension.Y)
                    {
                        // Because range is taken from newBounds, this works out to range.Size.
                        int size = range.Start + range.Size - newBounds.GetStart(range.Dimension);
                        bool[] a = new bool[size];
                        int[] coords = new int[size];
                        indexMap[range.Dimension] = new Tuple<ImageDimensionRange, bool[], int[]>(range, a, coords);
                    }
                }
                foreach (ImageSubBlock b in this)
                {
                    foreach (ImageDimensionRange range in b.Bounds)
                    {
                        if (range.Dimension != ImageDimension.X &&
                            range.Dimension != ImageDimension.Y)
                        {
                            var d = indexMap[range.Dimension];
                            // Only the block's start offset is marked, not every position it
                            // spans; a block starting at 4 with size 3 marks only offset 4.
                            d.Item2[range.Start - d.Item1.Start] = true;
                        }
                    }
                }
                //  convert bool[] to mapped positions
                foreach (KeyValuePair<ImageDimension, Tuple<ImageDimensionRange, bool[], int[]>> pair in indexMap)
                {
                    int count = 0;
                    // Numbering the marked offsets in ascending order gives the compacted indices.
                    // For example, flags at offsets 0, 3 and 7 map to 0, 1 and 2, while unmarked
                    // entries stay 0.
                    for (int i = 0; i < pair.Value.Item2.Length; ++i)
                    {
                        if (pair.Value.Item2[i])
                        {
                            pair.Value.Item3[i] = count++;
                        }
                    }
                }

                //  rearrange all subblocks
                foreach (ImageSubBlock b in this)
                {
                    foreach (ImageDimensionRange range in b.Bounds)
                    {
                        if (range.Dimension != ImageDimension.X &&
                            range.Dimension != ImageDimension.Y)
                        {
                            var d = indexMap[range.Dimension];
                            if (range.Dimension == ImageDimension.C)
                            {
                                // The channel flag uses the original C start, so it must be set
                                // before the next line rewrites that start.
                                channels[range.Start] = true;
                            }
                            b.Bounds.SetStart(range.Dimension, d.Item3[range.Start - newBounds.GetStart(range.Dimension)]);
                        }
                    }
                    if (alignXY)
                    {
                        // The X/Y shift uses the union start; for example, StartX 1000 with a
                        // union StartX of 200 becomes 800.
                        b.Bounds.StartX -= newBounds.StartX;
                        b.Bounds.StartY -= newBounds.StartY;
                    }
                }
                // Block bounds were changed in place, so the cached union, buckets and scales no
                // longer describe the blocks.
                this.InvalidateCaches();
            }
            //  return range used
            return channels;
        }

        /// <summary>
        /// Sets the X and Y start of every block to 0 wherever that dimension is valid, so tiles
        /// from different positions end up at the origin. Dimensions that are not valid are left
        /// alone.
        /// </summary>
        public void ResetXYStartIndex()
        {
            foreach (ImageSubBlock block in this)
            {
                if (block.Bounds.ValidX)
                {
                    block.Bounds.StartX = 0;
                }
                if (block.Bounds.ValidY)
                {
                    block.Bounds.StartY = 0;
                }
            }
            this.InvalidateCaches();
        }

        /// <summary>
        /// Remove the items with the given indices from all ImageSubBlock objects.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "This method cannot be reused like this because it is private but there is only one place where it is called")]
        public void RemoveItems(ImageDimension dimension, int start, int size)
        {
            // The kept blocks are gathered into a separate collection and copied back afterwards,
            // so the loop never changes the collection it is enumerating.
            ImageSubBlockCollection items = new ImageSubBlockCollection();
            foreach (ImageSubBlock current in this)
            {
                if (current.Bounds.GetValid(dimension))
                {
                    int blockStart = current.Bounds.GetStart(dimension);
                    // Blocks starting before start are kept even when they reach into the removed
                    // range. With start 3 and size 2, blocks starting at 3 or 4 are dropped, while
                    // those at 2 and 5 are kept. Kept starts are not renumbered.
                    if (blockStart >= start)
                    {
                        int blockSize = current.Bounds.GetSize(dimension);
                        // The first test can never be true once blockStart >= start; in effect blocks are
                        // kept only if they start at or after start + size.
                        if (blockStart + blockSize < start || blockStart >= start + size)
                        {
                            items.Add(current);
                        }
                    }
                    else
                    {
                        items.Add(current);
                    }
                }
                else
                {
                    // Blocks for which the dimension is not valid are always kept.
                    items.Add(current);
                }
            }
            Clear();
            Add(items);
            this.InvalidateCaches();
        }

        public ImageSubBlockCollection GetSortedSubset(SubsetBounds bounds)
        {
            ImageSubBlockCollection bc = this.InternalGetSubset(bounds, null);
            //  if 0 or 1 ImageSubBlocks do not sort
            if (bc.Count < 2)
            {
                return bc;
            }
            // Intersecting blocks are ordered by scale, then by M start.
            return new ImageSubBlockCollection { bc.OrderBy(b => b.Scale).ThenBy(b => b.Bounds.StartM) };
        }

        /// <summary>
        /// Unlike GetSubset, this requires the bounds to match under the chosen comparison mode
        /// rather than merely intersect. The scale window is inclusive: scale 0.5 with epsilon 0.01
        /// accepts 0.49 through 0.51.
        /// </summary>
        public ImageSubBlockCollection GetExactSubset(SubsetBounds bounds, bool withoutM, double scale, double epsilon)
        {
            ImageSubBlockCollection result = new ImageSubBlockCollection();
            SubsetComparisonMode mode = withoutM ? SubsetComparisonMode.IgnoreM : SubsetComparisonMode.Default;
            // ExcludeInvalidDimensions is always added; withoutM only decides whether M is
            // compared.
            mode |= SubsetComparisonMode.ExcludeInvalidDimensions;
            foreach (var item in this)
            {
                if (item.Bounds.Matches(bounds, mode))
                {
                    if (item.Scale <= scale + epsilon && item.Scale >= scale - epsilon)
                    {
                        result.Add(item);
                    }
                }
            }
            return result;
        }

        public ImageSubBlockCollection GetSubset(SubsetBounds bounds, double scale, double epsilon)
        {
            // This returns blocks that intersect bounds and have a scale within ±epsilon
            // inclusive.
            return this.InternalGetSubset(bounds, b => b.Scale <= scale + epsilon && b.Scale >= scale - epsilon);
        }

        public ImageSubBlockCollection GetSubsetCoveringBounds(SubsetBounds bounds, double scale, Predicate<ImageSubBlock> match)
        {
            // Because lower scales are not included, each scene contributes only the blocks within
            // 10% of its chosen scale.
            return InternalGetSubsetCoveringBounds(bounds, scale, match, false);
        }

        public ImageSubBlockCollection GetSubset(SubsetBounds bounds)
        {
            return InternalGetSubset(bounds, null);
        }

        public ImageSubBlockCollection GetSubset(SubsetBounds bounds, Predicate<ImageSubBlock> match)
        {
            return InternalGetSubset(bounds, match);
        }

        public SubsetBounds GetBounds()
        {
            this.InternalFinishCaching();

            // This returns a clone, so callers may modify it without changing the cached union.
            return this.bounds.Clone();
        }

        public ImageAccessor CreateAccessor(SubsetBounds bounds)
        {
            this.InternalFinishCaching();

            if (bounds == null)
            {
                // A null argument means the whole collection, and the cached bounds instance is
                // passed on directly.
                bounds = this.bounds;
            }
            return new ImageAccessor(this, bounds);
        }

        /// <summary>
        /// Offsets all subblocks so that the bounds start at zero.
        /// </summary>
        /// <remarks>
        /// When offseting, the m dimension is ignored.
        /// </remarks>
        public void AlignBoundsToZero(bool includeXY)
        {
            this.InternalFinishCaching();

            // The offsets to remove are the union starts, excluding M and, unless includeXY is
            // set, X and Y.
            SubsetBounds boundsToZero = this.Bounds.Clone();
            boundsToZero.ValidM = false;
            if (!includeXY)
            {
                boundsToZero.ValidX = false;
                boundsToZero.ValidY = false;
            }

            // Blocks are moved only if some included dimension starts somewhere other than 0.
            bool setToZero = false;
            foreach (ImageDimensionRange range in boundsToZero)
            {
                if (range.Start != 0)
                {
                    setToZero = true;
                    break;
                }
            }

            if (setToZero)
            {
                foreach (ImageSubBlock block in this)
                {
                    // Each block is moved by the starts in boundsToZero, and those same starts are
                    // added to OffsetToOriginalBounds so the original positions stay recoverable.
                    block.Bounds.OffsetNegative(boundsToZero);
                }
                foreach (ImageDimensionRange range in boundsToZero)
                {
                    OffsetToOriginalBounds.SetStart(range.Dimension, OffsetToOriginalBounds.GetStart(range.Dimension) + range.Start);
                }
            }

            // Caches are invalidated even when no block moved.
            InvalidateCaches();
        }

        #endregion Public methods

        #region Properties

        public SubsetBounds OffsetToOriginalBounds
        {
            get
            {
                // The bounds are created empty on first access; AlignBoundsToZero is what
                // accumulates values into them.
                if (this.offsetToOriginalBounds == null)
                {
                    this.offsetToOriginalBounds = new SubsetBounds();
                }
                return this.offsetToOriginalBounds;
            }
        }

        #endregion Properties

        #region Additional methods

        public PixelType PixelType
        {
            get
            {
                // Only the first block is consulted; on an empty collection, Enumerable.First
                // throws InvalidOperationException.
                return this.First<ImageSubBlock>().PixelType;
            }
        }
        #endregion Additional methods

        #region ICollection<ImageSubBlock> Members

        public void Add(IEnumerable<ImageSubBlock> blocks)
        {
            foreach (ImageSubBlock block in blocks)
            {
                // Each block goes through InsertItem, so nulls are rejected and caches are
                // invalidated per item.
                this.Add(block);
            }
        }

        /// <exception cref="System.ArgumentNullException">
        /// Thrown when the method is called with a <c>null</c> value for <paramref name="match"/>.
        /// </exception>
        public void Remove(Predicate<ImageSubBlock> match)
        {
            if (match == null)
            {
                throw new ArgumentNullException("match");
            }

            // Walking backwards keeps the indices of unvisited items stable while RemoveAt shifts
            // the later ones.
            for (int i = this.Count - 1; i >= 0; i--)
            {
                ImageSubBlock item = this[i];
                if (match(item))
                {
                    this.RemoveAt(i);
                }
            }
            // RemoveAt goes through the base RemoveItem, which this class does not override, so
            // the invalidation is done here once.
            this.InvalidateCaches();
        }

        #endregion ICollection<ImageSubBlock> Members

        #region Caching

        public void InvalidateCaches()
        {
            // bounds and totalMemorySize are left as they are but are recomputed before the next
            // read, because cachingDone is false.
            lock (this.cacheLock)
            {
                this.cachingDone = false;
                this.dictionaryT = null;
                this.dictionaryZ = null;
                this.scales = null;
            }
        }

        internal ImageSubBlockCollection InternalGetSubsetCoveringBounds(SubsetBounds bounds, double scale, Predicate<ImageSubBlock> match, bool includeLowerScales)
        {
            // Candidates are the blocks that intersect bounds and satisfy match. With fewer than
            // two blocks, or only one scale here or among the candidates, there is nothing to
            // choose between.
            ImageSubBlockCollection bc = this.InternalGetSubset(bounds, match);
            //  if 0 or 1 ImageSubBlocks return the result of GetSubset
            if (bc.Count < 2)
            {
                return bc;
            }
            //  if this ImageSubBlockCollection includes only one scale, return the result of GetSubset
            if (this.Scales.Length < 2)
            {
                return bc;
            }
            //  if the ImageSubBlockCollection returned in bc includes only one scale, return the result of GetSubset
            if (bc.Scales.Length < 2)
            {
                return bc;
            }

            TimingSection section = TraceSettings.GetSubset ? new TimingSection(this, 1, "GetSubsetCoveringBounds", "Imaging") : null;

            ImageSubBlockCollection icoll = new ImageSubBlockCollection();

            ImageSubBlockCollection availableSubBlocks = bc;
            // For a single scene, the candidate set and its scales are used as they are.
            double[] availableScales = bc.Scales;

            bool multiscene = bc.Bounds.IsMultiScene;
            for (int s = bc.Bounds.StartS; s < bc.Bounds.StartS + bc.Bounds.SizeS; s++)
            {
                if (multiscene)
                {
                    SubsetBounds newbounds = bounds.Clone();
                    newbounds.StartS = s;
                    newbounds.SizeS = 1;
                    // For each scene, candidates are queried again from this whole collection,
                    // restricted to that scene and without the match predicate. Scenes with no
                    // blocks are skipped.
                    availableSubBlocks = this.InternalGetSubset(newbounds, null);
                    if (availableSubBlocks.Count == 0)
                    {
                        continue;
                    }
                    availableScales = GetScales(availableSubBlocks);
                }

                //  find the scale closest to the scale we are looking for, but not a higher resolution version
                int best = 0;

                // The ratio is folded to at most 1, so 1 means an exact match. For a requested
                // scale of 0.3 with 0.25 and 0.5 available, the folded ratios are 0.833 and 0.6,
                // so 0.25 wins. Because the comparison is strict, ties keep the earlier, lower
                // scale.
                double bestFrac = double.MinValue;
                for (int bIndex = 0; bIndex < availableScales.Length; bIndex++)
                {
                    double frac = availableScales[bIndex] / scale;

                    if (frac > 1.0)
                    {
                        frac = 1 / frac;
                    }

                    if (frac > bestFrac)
                    {
                        best = bIndex;
                        bestFrac = frac;
                    }
                }
                double bestScale = availableScales[best];

                // Scales are sorted ascending, so best + 1 is the next finer one. The code
                // switches to it when the step is below 3.1 and either there are fewer than 20
                // candidates or the new scale is below 0.99. In the example, 0.25 to 0.5 is a
                // factor of 2 and 0.5 < 0.99, so 0.5 is used.
                if (bestScale < scale)
                {
                    if (best < availableScales.Length - 1)
                    {
                        //  evaluate a higher resolution scale
                        //  switch to higher resolution only if there are only 
                        //  few higher resolution subblocks and the scale transition
                        //  is small
                        double factor = availableScales[best + 1] / availableScales[best];

                        if (factor < 3.1)
                        {
                            double newScale = availableScales[best + 1];
                            if (availableSubBlocks.Count < 20 || newScale < 0.99)
                            {
                                bestScale = newScale;
                            }
                        }
                    }
                }

                //  add all subblock elements that match the main scale
                if (DisableLowerScaleSelection)
                {
                    // The static switch overrides the caller's request to include lower scales.
                    includeLowerScales = false;
                }
                if (includeLowerScales)
                {
                    // This keeps the chosen scale and everything coarser: with bestScale 0.5, the
                    // limit becomes max(0.6, scale), so blocks at 0.25 and 0.5 both stay.
                    bestScale = bestScale * 1.2;
                    foreach (ImageSubBlock item in availableSubBlocks)
                    {
                        if (item.Scale <= Math.Max(bestScale, scale))
                        {
                            icoll.Add(item);
                        }
                    }
                }
                else
                {
                    // Without lower scales, only blocks within 10% of the chosen scale stay; for
                    // 0.5, that means |s − 0.5| < 0.05.
                    double delta = bestScale * 0.1;
                    foreach (ImageSubBlock item in availableSubBlocks)
                    {
                        if (Math.Abs(item.Scale - bestScale) < delta)
                        {
                            icoll.Add(item);
                        }
                    }
                }
            }


            if (section != null)
            {
                section.Stop(string.Format("GetSubsetCoveringBounds {0} of {1}", icoll.Count, bc.Count));
            }

            // return ImageSubBlocks using the higher scale
            if (includeLowerScales)
            {
                if (icoll.Count > 1)
                {
                    // Sorting ascending puts coarser blocks first, so the finer blocks later in
                    // the list can hide them in IgnoreCoveredSubBlocks.
                    icoll.SortByScale();
                    icoll = IgnoreCoveredSubBlocks(icoll, bounds);
                }
            }

            return icoll;
        }

        protected override void SetItem(int index, ImageSubBlock item)
        {
            base.SetItem(index, item);
            // Replacing an item changes what the cached bounds and buckets describe, so they are
            // invalidated.
            this.InvalidateCaches();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            this.InvalidateCaches();
        }

        /// <exception cref="System.ArgumentNullException">
        /// Thrown when the method is called with a <c>null</c> value for <paramref name="item"/>.
        /// </exception>
        protected override void InsertItem(int index, ImageSubBlock item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // Every insertion, including those from Add(IEnumerable), passes here after the null
            // check and invalidates the caches.
            base.InsertItem(index, item);
            this.InvalidateCaches();
        }

        private static bool ScaleListContains(IEnumerable<double> list, double scale)
        {
            foreach (var val in list)
            {
                double a = (double)val;
                double res = a / scale;
                // Scales count as equal when their ratio lies strictly between 0.95 and 1.05; for
                // example, 0.51 against 0.5 gives 0.98.
                if (res > 0.95 && res < 1.05)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// For each cluster of near-equal scales, the first one met in block order is kept, and the
        /// survivors are returned sorted ascending.
        /// </summary>
        private static double[] GetScales(IEnumerable<ImageSubBlock> items)
        {
            List<double> l = new List<double>();

            foreach (ImageSubBlock block in items)
            {
                if (!ScaleListContains(l, block.Scale))
                {
                    l.Add(block.Scale);
                }

            }
            var ordered = l.OrderBy(scale => scale);
            return ordered.ToArray();
        }

        private static ImageSubBlockCollection IgnoreCoveredSubBlocks(ImageSubBlockCollection inputSubBlocks, SubsetBounds bounds)
        {
            TimingSection section = TraceSettings.GetSubset ? new TimingSection(typeof(ImageSubBlockCollection), 2, "IgnoreCoveredSubBlocks", "Imaging") : null;

            // Coverage is tested only inside the X/Y rectangle of the requested bounds.
            Rectangle area = new Rectangle(bounds.StartX, bounds.StartY, bounds.SizeX, bounds.SizeY);

            ImageSubBlockCollection result = new ImageSubBlockCollection();

            for (int i = 0, n = inputSubBlocks.Count; i < n; ++i)
            {
                ImageSubBlock currentSubBlock = inputSubBlocks[i];
                SubsetBounds currentBounds = currentSubBlock.Bounds;
                Rectangle currentArea = new Rectangle(currentBounds.StartX, currentBounds.StartY, currentBounds.SizeX, currentBounds.SizeY);
                // A block that lies entirely outside the area intersects to an empty rectangle and
                // ends up dropped.
                currentArea.Intersect(area);
                Region region = new Region(currentArea);

                // Only blocks later in the list, which after sorting are finer, are subtracted
                // from the current block's region.
                for (int j = i + 1; j < n; ++j)
                {
                    ImageSubBlock nextSubBlock = inputSubBlocks[j];
                    SubsetBounds nextBounds = nextSubBlock.Bounds;
                    Rectangle nextArea = new Rectangle(nextBounds.StartX, nextBounds.StartY, nextBounds.SizeX, nextBounds.SizeY);
                    nextArea.Intersect(area);
                    region.Exclude(nextArea);
                }

                // Region.IsVisible(Rectangle) is true if any part of the area remains in the
                // region, so a block is kept unless later blocks cover all of its part of the
                // area.
                if (region.IsVisible(area))
                {
                    result.Add(currentSubBlock);
                }

                // The Region wraps a GDI+ resource, so it is disposed on every iteration.
                region.Dispose();
            }

            if (section != null)
            {
                section.Stop(string.Format("IgnoreCoveredSubBlocks {0} of {1}", result.Count, inputSubBlocks.Count));
            }

            return result;
        }

        private ImageSubBlockCollection InternalGetSubset(SubsetBounds bounds, Predicate<ImageSubBlock> match)
        {
            // Caching runs first so the buckets exist before they are checked.
            this.InternalFinishCaching();

            Stopwatch sw = Stopwatch.StartNew();

            try
            {
                ImageSubBlockCollection icoll = new ImageSubBlockCollection();

                ImageSubBlockCollection checkCollection = null;

                //  caching
                bool checkZ = this.dictionaryZ != null && bounds.ValidZ && bounds.SizeZ == 1;
                // A bucket lookup applies only when the query covers exactly one T (or Z) plane
                // and that bucket table was built. T takes precedence over Z.
                bool checkT = this.dictionaryT != null && bounds.ValidT && bounds.SizeT == 1;

                if (checkT)
                {
                    int index = bounds.StartT % MaxCacheEntries;
                    this.dictionaryT.TryGetValue(index, out checkCollection);
                    if (checkCollection == null)
                    {
                        // A missing bucket means no block starts at a T with this remainder, so an
                        // empty result is returned at once.
                        return icoll;
                    }
                    SubsetBounds sb = bounds.Clone();
                    sb.ValidT = false;

                    // Within the bucket, T validity is cleared so the bucket is filtered by the
                    // other dimensions and match. The loop below then applies the full bounds,
                    // including T, which separates planes sharing the bucket.
                    checkCollection = checkCollection.InternalGetSubset(sb, match);
                }
                else if (checkZ)
                {
                    int index = bounds.StartZ % MaxCacheEntries;
                    this.dictionaryZ.TryGetValue(index, out checkCollection);
                    if (checkCollection == null)
                    {
                        return icoll;
                    }
                    SubsetBounds sb = bounds.Clone();
                    sb.ValidZ = false;
                    checkCollection = checkCollection.InternalGetSubset(sb, match);
                }
                if (checkCollection == null)
                {
                    // Without a usable bucket, every block in this collection is scanned.
                    checkCollection = this;
                }

                //  end caching
                for (int i = 0; i < checkCollection.Count; i++)
                {
                    ImageSubBlock block = checkCollection[i];

                    if (block.Bounds.IntersectsWith(bounds))
                    {
                        if (match == null || match(block))
                        {
                            icoll.Add(block);
                        }
                    }
                }

                return icoll;
            }
            finally
            {
                // The finally block records the count and ticks on early returns as well.
                sw.Stop();

                var ticks = sw.Elapsed.Ticks;

                if (numSubsetRetrievalCounter != null)
                {
                    numSubsetRetrievalCounter.Increment();
                }
                if (subsetRetrievalTicksCounter != null)
                {
                    subsetRetrievalTicksCounter.IncrementBy(ticks);
                }
            }
        }

        private void InternalFinishCaching()
        {
            // All cached values are rebuilt under cacheLock, at most once per invalidation.
            lock (this.cacheLock)
            {
                if (this.cachingDone)
                {
                    return;
                }
                this.cachingDone = true;

                // A single block supplies the bounds and size directly, and no buckets are built.
                if (this.Count == 1)
                {
                    this.bounds = this[0].Bounds.Clone();
                    this.totalMemorySize = this[0].GetStoredSizeInBytes();
                    return; // no further extra caching needed
                }

                Stopwatch watch = Stopwatch.StartNew();

                //  determine total size
                SubsetBounds xyBounds = new SubsetBounds();
                // On an empty collection, the bounds stay as a fresh SubsetBounds and the total
                // size stays 0.
                this.bounds = new SubsetBounds();

                this.totalMemorySize = 0;
                for (int i = 0, n = this.Count; i < n; i++)
                {
                    ImageSubBlock block = this[i];
                    this.totalMemorySize += block.GetStoredSizeInBytes();

                    this.bounds.Union(block.Bounds, false);
                    // Only blocks with no pyramid, or blocks that are not scaled, contribute to
                    // the X/Y extent used to trim the union.
                    if (block.PyramidType == PyramidType.None || !block.IsScaled)
                    {
                        xyBounds.Union(block.Bounds, false);
                    }
                }

                if (xyBounds.SizeX > 1 || xyBounds.SizeY > 1)
                {
                    //  reset x and y range
                    this.bounds.Intersect(xyBounds);
                }

                // Only one bucket table is built. T is used when its extent exceeds 10 and is
                // larger than Z; otherwise Z is used when its extent exceeds 10.
                if (this.Count > CacheThreshold)
                {
                    if (this.bounds.SizeT > CacheLevelT &&
                        this.bounds.SizeT > this.bounds.SizeZ)
                    {
                        // InvalidateCaches nulls the dictionaries, so they are rebuilt after every
                        // change.
                        if (this.dictionaryT == null)
                        {
                            this.dictionaryT = new Dictionary<int, ImageSubBlockCollection>();

                            foreach (ImageSubBlock b in this)
                            {
                                int index = b.Bounds.StartT % MaxCacheEntries;

                                ImageSubBlockCollection icoll;
                                if (!this.dictionaryT.TryGetValue(index, out icoll))
                                {
                                    this.dictionaryT[index] = new ImageSubBlockCollection();
                                }
                                this.dictionaryT[index].Add(b);
                            }
                        }
                    }
                    else if (this.bounds.SizeZ > CacheLevelZ)
                    {
                        if (this.dictionaryZ == null)
                        {
                            this.dictionaryZ = new Dictionary<int, ImageSubBlockCollection>();
                            foreach (ImageSubBlock b in this)
                            {
                                int index = b.Bounds.StartZ % MaxCacheEntries;

                                ImageSubBlockCollection icoll;
                                if (!this.dictionaryZ.TryGetValue(index, out icoll))
                                {
                                    this.dictionaryZ[index] = new ImageSubBlockCollection();
                                }
                                this.dictionaryZ[index].Add(b);
                            }
                        }
                    }
                }

                watch.Stop();

                if (numSubBlockCollectionCachingCounter != null)
                {
                    numSubBlockCollectionCachingCounter.Increment();
                }
                if (subBlockCollectionCachingTicksCounter != null)
                {
                    long ticks = watch.Elapsed.Ticks;
                    subBlockCollectionCachingTicksCounter.IncrementBy(ticks);
                }
            }
        }

        #endregion Caching
    }
}
