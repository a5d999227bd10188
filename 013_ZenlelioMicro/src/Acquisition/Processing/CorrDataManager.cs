/*
 * Decides, one tile at a time, where microscope tiles go in the stitched image by growing outward
 * from tiles whose absolute position is already known. Callers feed in correlation results and
 * processing items through AddCorrelationResult, fix positions with SetAnchorTile or
 * AddAnchorTileAndTryBulkStitch, and poll GetNextPositionedTile. That method reevaluates only
 * after a data change and returns results queued in doneItems. All per-tile state lives in
 * TileInformationStore, where handing out a processing item also locks that tile so it cannot be
 * handed out twice. The other public methods release tiles that cannot be joined, pick a new
 * anchor when every anchor is stuck, and cap how many items stay resident.
 */
namespace Zenlelio.Micro.Acquisition.Processing
{
    using static PairwiseCorrelation;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// This class manages a set of tiles, each with a correlation result.
    /// </summary>
    public class CorrDataManager : CorrelationDataMaintainerBase
    {
        /// <summary>
        /// The store which contains all tile information, even the information (ProcessingItem), which is not used until TileStitching hands over a ProcessingItem.
        /// </summary>
        private readonly TileInformationStore tileInformationStore;

        /// <summary>
        /// The manager which stores the already positioned tiles.
        /// </summary>
        private readonly PositionedTilesMinAreaManager positionedTilesManager;

        /// <summary>
        /// Contains the result items.
        /// </summary>
        private readonly ConcurrentQueue<PositionedTiles> doneItems = new ConcurrentQueue<PositionedTiles>();

        /// <summary>
        /// Synchronizes the access to the tile information.
        /// </summary>
        private readonly object locker = new object();

        /// <summary>
        /// Holds the row from which on tiles are regarded as overdue.
        /// </summary>
        private readonly LastCallState overDue = new LastCallState();

        /// <summary>
        /// Tracks whether the data has changed since the last evaluation.
        /// </summary>
        private readonly NeedsToCheck needsToCheck = new NeedsToCheck();

        /// <summary>
        /// Initializes a new instance of the <see cref="CorrDataManager"/> class.
        /// </summary>
        /// <param name="checkerBoardBitArray">describes exactly the set of tiles to be stitched together.</param>
        public CorrDataManager(CheckerBoardBitArray checkerBoardBitArray)
            : this(checkerBoardBitArray, null)
        {
            //// pass
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CorrDataManager"/> class.
        /// </summary>
        /// <param name="checkerBoardBitArray">describes exactly the set of tiles to be stitched together.</param>
        /// <param name="funcIsCorrelationSufficient">Function which decides if a calculated CorrelatioResult is sufficient to be used.</param>
        public CorrDataManager(CheckerBoardBitArray checkerBoardBitArray, Func<CorrelationResult, bool> funcIsCorrelationSufficient)
            : base(checkerBoardBitArray, funcIsCorrelationSufficient)
        {
            // The store and the positioned-tile manager are both built from the same checkerboard,
            // so a row and column used below address the same grid cell in both of them.
            this.tileInformationStore = new TileInformationStore(checkerBoardBitArray);
            this.positionedTilesManager = new PositionedTilesMinAreaManager(checkerBoardBitArray);
        }

        #region "overrides"

        /// <summary>
        /// Sets an anchor tile. An anchor tile is a tile which has an absolut x,y coordinate.
        /// </summary>
        /// <param name="sourceColumn">x-coordinate of tile </param>
        /// <param name="sourceRow">y-coordinate of tile</param>
        /// <param name="positionX">x-position on abolut coordinate system</param>
        /// <param name="positionY">y-position on abolut coordinate system</param>
        public override void SetAnchorTile(int sourceColumn, int sourceRow, int positionX, int positionY)
        {
            // This lock is also held by AddAnchorTileAndTryBulkStitch when it calls this method,
            // which works because C# locks are re-entrant for the owning thread. The store, the
            // positioned-tile manager and the change flag are updated with no other locked method
            // running in between.
            lock (this.locker)
            {
                // Get returns null for grid cells that got no TileInformation when the store was
                // built. Such a tile is then only registered as positioned below, without an
                // absolute position being stored and without any item being removed.
                TileInformation tileInformation = this.TileInfoStore.Get(sourceRow, sourceColumn);
                if (tileInformation != null)
                {
                    // The absolute position is stored first. The tile's processing item is then
                    // taken and locked, so GetNextPositionedTile can no longer hand this tile out,
                    // and later SetProcessingItem calls for it are ignored.
                    tileInformation.SetAbsolutePositioned(positionX, positionY);

                    // This is some sort of a hack. The masterslave operates directly on bwh-Files as anchors. If those anchors are created
                    // in this manager, the associated processing item must be retrieved immediately. In the same call. This ensures that
                    // the matching processing item will not be retrieved be masterslave if it calls getNextPositionedTile().
                    this.TileInfoStore.GetProcessingItemAndLock(sourceRow, sourceColumn);
                }

                // IsAbsolutePositioned reads this registration, and TryToPositionTiles enumerates
                // anchors from this manager. The change trigger then makes the next
                // GetNextPositionedTile call run a new positioning pass.
                this.PositionedTilesManager.SetPositionedTile(sourceRow, sourceColumn);
                this.needsToCheck.TriggerDataChanged();
            }
        }

        /// <summary>
        /// Adds an anchor tile. this method will check if there are neighbors to be found by using the correlation being present.
        /// For each connected neighbor which is not positioned yet, the correlation results to already positioned tiles are collected
        /// and bulk stitching will be performed. The results of the bulk stitching are handed over to the position delegate.
        /// </summary>
        /// <param name="sourceColumn">x-coordinate of tile</param>
        /// <param name="sourceRow">y-coordinate of tile</param>
        /// <param name="positionX">x-position on abolut coordinate system</param>
        /// <param name="positionY">y-position on abolut coordinate system</param>
        /// <param name="positionDelegate">receives each bulk stitching result.</param>
        public override void AddAnchorTileAndTryBulkStitch(int sourceColumn, int sourceRow, int positionX, int positionY, Func<PositionedTiles, bool> positionDelegate)
        {
            // The whole bulk step runs under the lock, including every call to positionDelegate.
            // No other locked method can change the store between finding the neighbours and
            // reporting them.
            lock (this.locker)
            {
                this.SetAnchorTile(sourceColumn, sourceRow, positionX, positionY);

                // Collects the unpositioned tiles that can be reached from the new anchor through
                // chains of sufficient correlations, listed in the order they were found, nearest
                // rings first. Null means no such tile exists, and nothing is reported.
                List<RowCol> unpositionedNeighborsWhichAreConnected = this.GetUnpositionedNeighborsWhichAreConnected2(sourceColumn, sourceRow);
                if (unpositionedNeighborsWhichAreConnected == null)
                {
                    return;
                }

                foreach (RowCol neighbor in unpositionedNeighborsWhichAreConnected)
                {
                    // For each reachable tile, pairs to its already positioned neighbours are
                    // gathered in top, bottom, left, right order. They are then reduced to the
                    // pairs with a present and sufficient correlation. The first surviving pair
                    // becomes the main placement in CreatePositionedTilesInfo.
                    List<RowColPair> listOfRowColPairsToAnchorTileOrder = this.GetListOfRowColPairsInOrderToAnchorTile(neighbor);
                    List<Tuple<CorrelationResult, RowColPair>> pairs = this.GetCorrelationResults(listOfRowColPairsToAnchorTileOrder);

                    PositionedTiles pos = this.CreatePositionedTilesInfo(neighbor, pairs);
                    // A null result means the tile's processing item was already gone or no usable
                    // pair survived, and such tiles are skipped. The delegate's boolean return
                    // value is not used here.
                    if (pos != null)
                    {
                        positionDelegate(pos);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a correlation result item, identified by source and template.
        /// </summary>
        /// <param name="source">processing item of the source tile</param>
        /// <param name="sourceColumn">x-coordinate of tile </param>
        /// <param name="sourceRow">y-coordinate of tile </param>
        /// <param name="template">processing item of the template tile</param>
        /// <param name="templateColumn">x-coordinate of other tile</param>
        /// <param name="templateRow">y-coordinate of other tile</param>
        /// <param name="correlationResult">The correlation result to add.</param>
        public override void AddCorrelationResult(IProcessingItem source, int sourceColumn, int sourceRow, IProcessingItem template, int templateColumn, int templateRow, CorrelationResult correlationResult)
        {
            Tuple<int, int, StitchingDirection, CorrelationResult> canonicalForm;

            lock (this.locker)
            {
                // Canonicalize stores every edge once, on its top or left tile, as a ToBottom or
                // ToRight result. Example: source (row 2, col 3) and template (row 1, col 3) give
                // Item1 = 3, Item2 = 1 and ToBottom, so the result lands on tile (1, 3). Tiles
                // that are not direct neighbours throw ArgumentException here, before anything is
                // changed.
                canonicalForm = this.Canonicalize(sourceColumn, sourceRow, templateColumn, templateRow, correlationResult);

                TileInformation tileInformation = this.TileInfoStore.Get(canonicalForm.Item2, canonicalForm.Item1); // row, column
                // Sufficiency is decided once, when the result is added, by the base class test.
                // It is kept as the flag that every later lookup returns as Item2. A second result
                // for the same edge replaces the first one together with its flag.
                tileInformation.SetCorrelationResultAvailable(canonicalForm.Item3, canonicalForm.Item4, this.IsCorrelationResultSufficient(canonicalForm.Item4));

                // Both items are offered to the store. The store ignores them for tiles already
                // handed out and counts a slot only when it goes from empty to filled, so repeated
                // results for the same tile do not raise ProcessingItemsHeldCount.
                this.TileInfoStore.SetProcessingItem(sourceRow, sourceColumn, source);
                this.TileInfoStore.SetProcessingItem(templateRow, templateColumn, template);

                this.needsToCheck.TriggerDataChanged();
            }
        }

        /// <summary>
        /// returns the number of IProcessingItems currently held
        /// </summary>
        /// <returns>Numer of IProcessingItems currently held</returns>
        public override int GetNumberOfProcessingItemsHeld()
        {
            // Reads the store's interlocked counter without taking the lock, so the value can lag
            // behind while another thread is adding or removing items.
            return this.TileInfoStore.ProcessingItemsHeldCount;
        }

        /// <summary>
        /// Gets a new tile to be stitched,
        /// The result from the the PositionedTiles class from the List will be returned. The
        /// selection depends on the calculation of the neighbors and the acquisition structure
        /// and in its and its internal priority.
        /// If no tiles are available at the point of time, null is returned and the function has to be called again later.
        /// </summary>
        /// <returns>PositionedTile, since the memory is managed elsewhere, this is a collection of simple types.</returns>
        public override PositionedTiles GetNextPositionedTile()
        {
            // The overdue row is honoured, and a positioning pass runs only if data changed since
            // the last evaluation. A pass queues at most one new result, and each call dequeues at
            // most one.
            return this.GetNextPositionedTile(false, false);
        }

        /// <summary>
        /// Sets the row which was acquired last, tiles up to this row are regarded as overdue.
        /// </summary>
        /// <param name="row">the last row.</param>
        public override void LastCall(int row)
        {
            // Runs without the lock. Afterwards, templates in rows up to this value are tried
            // against up to four ranked stitching directions instead of only the preferred one;
            // see TryToStitch.
            this.overDue.SetLastCallRow(row);
            this.needsToCheck.TriggerDataChanged();
        }

        #endregion

        /// <summary>
        /// The current whole tile manager. all tiles and results are stored here.
        /// </summary>
        protected TileInformationStore TileInfoStore
        {
            get { return this.tileInformationStore; }
        }

        /// <summary>
        /// The current position manager, all positions are stored here.
        /// </summary>
        protected PositionedTilesMinAreaManager PositionedTilesManager
        {
            get { return this.positionedTilesManager; }
        }

        /// <summary>
        /// Gets all IProcessingitems which up to row y from the last positiona reached. Processing Items are the results of
        /// CompareMeasuredXXX. To get IProcessingItems via this methods means that the memory managemnt has to take place even for
        /// this case where internal memory managemt is brought in, in order to prevent memory infliction when there a lot of tiles.
        /// For example, a tile set where ten thausends of Tiles where in memory because the stitching took place
        /// row by row.
        /// </summary>
        /// <param name="row">y coordinate</param>
        /// <param name="maxNumberToRetrieve">maximum number of items to retrieve, zero or less means no limit.</param>
        /// <returns>all items from last found position up to provided row.</returns>
        public override IList<Tuple<IProcessingItem, int, int>> GetAllTilesUpToRow(int row, int maxNumberToRetrieve)
        {
            // A limit of zero or less becomes int.MaxValue, so the count check below cannot stop
            // the walk early.
            if (maxNumberToRetrieve <= 0)
            {
                maxNumberToRetrieve = int.MaxValue;
            }

            List<Tuple<IProcessingItem, int, int>> processingItemsUpToRow = new List<Tuple<IProcessingItem, int, int>>();
            lock (this.locker)
            {
                TileInformationStore tileInfoStore = this.TileInfoStore;
                // The walk visits resident tiles row by row, so returning false at the first tile
                // whose row exceeds the limit ends the scan correctly: every later tile lies in
                // that row or a later one. Example: row = 2 with a limit of 3 returns the first
                // three resident tiles found in rows 0 to 2.
                tileInfoStore.ForAllTilesWhichAreResident((r, c, info) =>
                {
                    if (r <= row)
                    {
                        // Each returned item is taken and locked, which also lowers the held
                        // count. The caller now holds the item, and GetNextPositionedTile can no
                        // longer hand out this tile.
                        processingItemsUpToRow.Add(new Tuple<IProcessingItem, int, int>(this.TileInfoStore.GetProcessingItemAndLock(r, c), c, r));
                        if (processingItemsUpToRow.Count >= maxNumberToRetrieve)
                        {
                            return false;
                        }

                        return true;
                    }

                    return false;
                });
            }

            // An empty result is returned as null, not as an empty list.
            return processingItemsUpToRow.Count > 0 ? processingItemsUpToRow : null;
        }

        /// <summary>
        /// Gets all IProcessingitems currently held.
        /// </summary>
        /// <returns>all items held, or null if there are none.</returns>
        public override IList<Tuple<IProcessingItem, int, int>> GetAllTiles()
        {
            // int.MaxValue as the row and a negative limit together take every resident tile.
            return this.GetAllTilesUpToRow(int.MaxValue, -1);
        }

        /// <summary>
        /// Checks if there are Tiles which are anchors but can not be placed and sucessful stitched with neighbours, this means none of the neighbours can be stitched with
        /// them, because all correlationresult which are insufficient. Those Tiles can not be positioned, thus mess up the stitchingprocess since directions are not stitchable.
        /// </summary>
        /// <param name="maxRowNumber">maximmun row numbers in our checkerboard, indicationg the last dataset taken in previous camera acquisition sweeps</param>
        /// <param name="shouldSetUnstitchableTilesAsAnchors">if all empty or false</param>
        /// <returns>IEnumerable for all Items affected and removed as IProcessingitems wiht X and Y coordinates.</returns>
        public override IList<Tuple<IProcessingItem, int, int>> GetUnStitchableTiles(int maxRowNumber, out bool shouldSetUnstitchableTilesAsAnchors)
        {
            // The out flag is set to true on every call in this class.
            shouldSetUnstitchableTilesAsAnchors = true;
            IList<Tuple<IProcessingItem, int, int>> listOfRemovedItems = new List<Tuple<IProcessingItem, int, int>>();

            lock (this.locker)
            {
                TileInformationStore tileInformationStore = this.TileInfoStore;
                // Visits every resident tile without stopping early; tiles in rows above
                // maxRowNumber are passed over.
                tileInformationStore.ForAllTilesWhichAreResident((row, col, info) =>
                {
                    if (row <= maxRowNumber)
                    {
                        // A tile qualifies when each of its unpositioned neighbours already has a
                        // stored correlation and every one of those is insufficient. A tile with
                        // no unpositioned neighbour at all also qualifies, because the check then
                        // loops over an empty list and returns true. Qualifying tiles have their
                        // items taken, so they leave the resident set.
                        if (this.CheckIfAllCorrelationsAreInsufficient(row, col))
                        {
                            listOfRemovedItems.Add(new Tuple<IProcessingItem, int, int>(this.TileInfoStore.GetProcessingItemAndLock(row, col), col, row));
                        }
                    }

                    return true;
                });
            }

            return listOfRemovedItems.Count > 0 ? listOfRemovedItems : null;
        }

        /// <summary>
        /// This interesting situation will occur if all anchors are unstitchable. This means, all anchors will not find any tile to stitch with them, which can not be set as an anchor,
        /// because we do not know if it could be stitched and misaligned or not. Therefore, the stitching will be stopped until we get unstitchable tiles out of memory, which would mean
        /// that the stitching process will not be stopped any longer, and the remaining tiles will be stitched together.
        /// To enable this, we will find one Tile to become the anchor. It will be the one with the higest Row number, and if it has the same row number, the tile with the lowest colum number
        /// will be chosen.
        /// </summary>
        /// <returns>A candidate to set as an anchor, if any, else null.</returns>
        public override Tuple<IProcessingItem, int, int> IfAnchorTilesAreUnstitchableGetCandidateForAnchor()
        {
            lock (this.locker)
            {
                // Each anchor from the positioned-tile manager gets the same test as in
                // GetUnStitchableTiles. A single anchor with an unpositioned neighbour whose
                // correlation is missing or sufficient means stitching can still go on.
                IEnumerable<RowCol> prunedPositionedTiles = this.PositionedTilesManager.GetEnumeratorForPrunedPositionedTiles();

                foreach (RowCol anchorRowCol in prunedPositionedTiles)
                {
                    bool correlationResultsAvailableAndInsufficient = this.CheckIfAllCorrelationsAreInsufficient(anchorRowCol.Row, anchorRowCol.Column);
                    if (correlationResultsAvailableAndInsufficient == false)
                    {
                        return null; // there is still an anchor which can get stitched, return null, the stitching process will be continued.
                    }
                }

                // if we are still here we have found anchors which can not be stitched and have only insufficient correlation rsults. Now find the current tile.
                var residentTileWithHighestRow = this.TileInfoStore.GetResidentTileWithHighestRow();
                // This point is also reached when there are no anchors at all, since the loop then
                // runs zero times. The candidate is the resident tile in the highest row and,
                // within that row, the lowest column. The result is null when no item is held
                // anywhere.
                if (residentTileWithHighestRow == null)
                {
                    return null;
                }

                // The candidate's item is taken and locked before returning, so the same tile is
                // not offered again. As in the other methods that return items, the tuple puts
                // column before row.
                IProcessingItem processingItem = this.TileInfoStore.GetProcessingItemAndLock(residentTileWithHighestRow.Item1.Row, residentTileWithHighestRow.Item1.Column);
                return new Tuple<IProcessingItem, int, int>(processingItem, residentTileWithHighestRow.Item1.Column, residentTileWithHighestRow.Item1.Row);
            }
        }

        /// <summary>
        /// Removes processing items held, so that no more than maxNumber of them remain.
        /// </summary>
        /// <param name="maxNumber">how many tiles should be prunded at max (bigger means prunning less tiles)</param>
        /// <param name="removedProcessingItemFunc">removedProcessingItemFunc is called so the caller an know the index's of the pruned items, takes processingitem, row (0 based) and column (0 based) as argument)</param>
        /// <returns>the number of iprocessing Items which where prunded.</returns>
        public override int Prune(int maxNumber, Func<IProcessingItem, int, int, bool> removedProcessingItemFunc)
        {
            // TryEnter keeps pruning non-blocking: if another thread holds the lock, -1 is
            // returned at once and nothing is removed.
            if (!Monitor.TryEnter(this.locker)) // TryEnter can return true (lock is free, we got the lock) or false
            {
                return -1; // if we could not enter, just return
            }

            // TryEnter has already entered the monitor, so this lock statement enters it a second
            // time on the same thread. Each return below first calls Monitor.Exit once to balance
            // the TryEnter, and leaving the lock block releases the second entry.
            lock (this.locker)
            {
                int count = this.GetNumberOfProcessingItemsHeld();
                if (count <= maxNumber)
                {
                    Monitor.Exit(this.locker);
                    return 0;
                }

                // Example: with 10 items held and maxNumber 6, numberToRemove is 4, so the first
                // four resident tiles in row-major order are taken.
                int numberToRemove = count - maxNumber;
                int itemsRemoved = 0;

                this.TileInfoStore.ForAllTilesWhichAreResident((r, c, info) =>
                {
                    // The item is taken and counted before the callback sees it. When the callback
                    // returns false the walk stops, but that item is already removed and is
                    // included in the returned count.
                    IProcessingItem p = this.TileInfoStore.GetProcessingItemAndLock(r, c);
                    itemsRemoved++;

                    if (!removedProcessingItemFunc(p, r, c))
                    {
                        return false;
                    }

                    // Stops once numberToRemove items are out; otherwise the walk moves on to the
                    // next resident tile.
                    return itemsRemoved >= numberToRemove ? false : true;
                });

                Monitor.Exit(this.locker);
                return itemsRemoved;
            }
        }

        /// <summary>
        /// Checks if all correlation results are available for a particular template (tile) when bulk stitching.
        /// The input parameters are used to get all correlation results tha possible can be calculated and then to
        /// check weather all of them are present. If not present bulk stitching is not sensible, since it mights
        /// lead to wrong alignments.
        /// </summary>
        /// <param name="rowColTemplate">The template (tile) to test for.</param>
        /// <param name="stitchingInfo">The stitchingInfo provides all needed rowCols for neigbors.</param>
        /// <returns>true, if all correlation data are accounted for</returns>
        protected virtual bool CheckIfAllCorrelationResultsAreAvailable(RowCol rowColTemplate, GeneratePreferedStitchingDirection.TileStitchingInfo stitchingInfo)
        {
            // Stub
            // to be overwritten by immediate derived classes
            return true;
        }

        /// <summary>
        /// Gets STitching direction.
        /// </summary>
        /// <param name="rowColPair">The pair of rows and columns for getting directionality.</param>
        /// <returns>StitchingDirection</returns>
        private static StitchingDirection GetDirection(RowColPair rowColPair)
        {
            // The pair is read as first tile and second tile. A second tile one row lower gives
            // ToBottom and one column right gives ToRight; the reverse offsets give ToTop and
            // ToLeft, and any non-adjacent pair gives Invalid. Example: first (row 2, col 3) and
            // second (row 3, col 3) give ToBottom. Canonical pairs therefore yield only ToBottom
            // or ToRight, the two directions TileInformation stores.
            if ((rowColPair.RowFirst + 1 == rowColPair.RowSecond) && (rowColPair.ColumnFirst == rowColPair.ColumnSecond))
            {
                return StitchingDirection.ToBottom;
            }

            if ((rowColPair.ColumnFirst + 1 == rowColPair.ColumnSecond) && (rowColPair.RowFirst == rowColPair.RowSecond))
            {
                return StitchingDirection.ToRight;
            }

            if ((rowColPair.RowFirst - 1 == rowColPair.RowSecond) && (rowColPair.ColumnFirst == rowColPair.ColumnSecond))
            {
                return StitchingDirection.ToTop;
            }

            if ((rowColPair.ColumnFirst - 1 == rowColPair.ColumnSecond) && (rowColPair.RowFirst == rowColPair.RowSecond))
            {
                return StitchingDirection.ToLeft;
            }

            return StitchingDirection.Invalid;
        }

        /// <summary>
        /// Tries to position tiles, if the data has changed or reevaluation is forced, and returns the next positioned tile.
        /// </summary>
        /// <param name="doNotHonorOverDue">Overdue is irrelevant.</param>
        /// <param name="forceReevaluation">flag to indicate that reevaluation is forced.</param>
        /// <returns>The found positioned tile result.</returns>
        private PositionedTiles GetNextPositionedTile(bool doNotHonorOverDue, bool forceReevaluation)
        {
            // With forceReevaluation the pass runs unconditionally. Otherwise NeedsToEvaluateData
            // is tested once without the lock, so polling callers do not block while nothing has
            // changed.
            if (forceReevaluation)
            {
                this.TryToPositionTiles(doNotHonorOverDue);
                // TriggerDataEvaluation is called after the pass, so the current data counts as
                // evaluated until the next TriggerDataChanged.
                this.needsToCheck.TriggerDataEvaluation();
            }
            else if (this.needsToCheck.NeedsToEvaluateData())
            {
                lock (this.locker)
                {
                    // checked again, since the data may have been evaluated meanwhile by another thread
                    if (this.needsToCheck.NeedsToEvaluateData())
                    {
                        this.TryToPositionTiles(doNotHonorOverDue);
                        this.needsToCheck.TriggerDataEvaluation();
                    }
                }
            }

            PositionedTiles ret;
            // doneItems is a concurrent queue, so dequeuing needs no lock. Null means nothing is
            // ready and the caller should poll again later.
            if (this.doneItems.TryDequeue(out ret))
            {
                return ret;
            }

            return null;
        }

        /// <summary>
        /// Creates Positioned Tiles corrsponding to the correlation results found.
        /// </summary>
        /// <param name="rowColTemplate">The template for the anchor tile.</param>
        /// <param name="results">The results of the correlation to an anchor.</param>
        /// <returns>PositionedTiles corresponding to that correlation and rows and columns</returns>
        private PositionedTiles CreatePositionedTilesInfo(RowCol rowColTemplate, IEnumerable<Tuple<CorrelationResult, RowColPair>> results)
        {
            // The template's item is taken first. Null means it was already handed out or never
            // stored, and no result is built. The item is taken before the pair check, so with an
            // empty pair list the method returns null after the item has been removed and the tile
            // locked.
            IProcessingItem processingItem = this.TileInfoStore.GetProcessingItemAndLock(rowColTemplate.Row, rowColTemplate.Column);
            if (processingItem == null)
            {
                return null;
            }

            // assume if we create positioned tile info, all data is still present ...

            // 1st step calculate first item
            Tuple<CorrelationResult, RowColPair> firstPair = results.FirstOrDefault();
            if (firstPair == null)
            {
                return null;
            }

            // The first pair, in top, bottom, left, right order, supplies the reference tile whose
            // absolute position anchors the main result. The reference tile is whichever member of
            // the pair is not the template.
            RowCol otherTile = GetOtherTile(firstPair.Item2, rowColTemplate);

            // BulkStitch marks this result as coming from bulk stitching rather than from
            // neighbour stitching.
            PositionedTiles retValue = new PositionedTiles(
                PositionedTiles.BasisOfDecisionMaking.BulkStitch,
                processingItem,
                rowColTemplate.Column,
                rowColTemplate.Row,
                this.TileInfoStore.Get(otherTile).AbsolutePositionX,
                this.TileInfoStore.Get(otherTile).AbsolutePositionY,
                otherTile.Column,
                otherTile.Row,
                firstPair.Item1);

            // 2nd step calculate rest
            foreach (Tuple<CorrelationResult, RowColPair> pair in results.Skip(1))
            {
                // Each further pair becomes an extra PlacementInfo relative to another positioned
                // neighbour, in the same order. The main result and the extras together cover up
                // to four neighbours.
                otherTile = GetOtherTile(pair.Item2, rowColTemplate);

                PlacementInfo placementInfo = new PlacementInfo(
                    rowColTemplate.Column,
                    rowColTemplate.Row,
                    this.TileInfoStore.Get(otherTile).AbsolutePositionX,
                    this.TileInfoStore.Get(otherTile).AbsolutePositionY,
                    otherTile.Column,
                    otherTile.Row,
                    pair.Item1);

                retValue.AddOtherResult(placementInfo);
            }

            return retValue;
        }

        /// <summary>
        /// Gets the actually present correlation results from the list of tiles pairs.
        /// </summary>
        /// <param name="pairs">The list of pairs of rows and columns to investigate.</param>
        /// <returns>all present correlation results in a list of returns.</returns>
        private List<Tuple<CorrelationResult, RowColPair>> GetCorrelationResults(IEnumerable<RowColPair> pairs)
        {
            List<Tuple<CorrelationResult, RowColPair>> ret = new List<Tuple<CorrelationResult, RowColPair>>();

            foreach (RowColPair pair in pairs)
            {
                // Pairs are canonicalized before the lookup because the store answers only
                // canonical pairs and throws otherwise. The original pair is kept in the output,
                // so callers can still find the partner tile with GetOtherTile.
                Tuple<CorrelationResult, bool> resultAndValidity = this.TileInfoStore.GetCorrelationResult(this.CreateCanonicalRowColPair(pair.First, pair.Second));

                // Missing and insufficient results are dropped, so the list keeps the input order
                // but may be shorter or empty.
                if (resultAndValidity != null && resultAndValidity.Item2 == true)
                {
                    ret.Add(new Tuple<CorrelationResult, RowColPair>(resultAndValidity.Item1, pair));
                }
            }

            return ret;
        }

        /// <summary>
        /// Tries to find a anchor tile which matches a particular neighbor tile.
        /// </summary>
        /// <param name="doNotHonorOverDue">do include overdue the last checked loaction.</param>
        private void TryToPositionTiles(bool doNotHonorOverDue)
        {
            // Anchors come from the positioned-tile manager. For each anchor, its unpositioned
            // neighbours are tried in top, bottom, left, right order.
            IEnumerable<RowCol> prunedPositionedTiles = this.PositionedTilesManager.GetEnumeratorForPrunedPositionedTiles();
            foreach (RowCol anchorRowCol in prunedPositionedTiles)
            {
                IList<RowColPair> neighbors = this.GetListOfRowColPairsToAnchorWith(anchorRowCol);
                foreach (RowColPair possibleNeighbor in neighbors)
                {
                    RowCol rowColtemplate = GetOtherTile(possibleNeighbor, anchorRowCol);
                    // Only neighbours whose processing item is still resident are considered.
                    // Items already handed out are skipped this way, which also keeps a tile from
                    // being queued twice.
                    if (this.TileInfoStore.IsProcessingItemPresent(rowColtemplate.Row, rowColtemplate.Column))
                    {
                        // Get needs no null check here: a tile can hold an item only if its
                        // TileInformation exists, because SetProcessingItem goes through that
                        // entry.
                        GeneratePreferedStitchingDirection.TileStitchingInfo stitchInfo = this.TileInfoStore.Get(rowColtemplate).PreferredStitchingInfo;

                        if (this.TryToStitch(stitchInfo, anchorRowCol, rowColtemplate, possibleNeighbor, doNotHonorOverDue))
                        {
                            // Returning after the first success limits each pass to at most one
                            // newly queued result. The next pass starts again from the beginning
                            // of the anchor list.
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tries to stitch tiles. If all conditions -> profisional positioning if conditions are full filled.
        /// also a check for overdue, if the overdueflag has been set, stitching will be retryed with up to four other
        /// correlation results from the tuple in correlation tiles list.
        /// </summary>
        /// <param name="stitchingInfo">can provide all needed rowCols for neighbors</param>
        /// <param name="rowColAnchor">The anchor row/col.</param>
        /// <param name="rowColTemplate">The template row/col.</param>
        /// <param name="pair">The rowCol Pair which faciiltates correlation data access.</param>
        /// <param name="doNotHonorOverDue">If by some means our set of anchors
        /// does not reach the last visited tiles, we change from GlobalPosition Order based acquisition to Tile Neighbor order based
        /// acquisition. This rescues the Global Poisition Order based stitching in case of GPS failures of detached camera positions
        /// which causes the anchor to be positioned wrongly.</param>
        /// <returns>if position succeeded</returns>
        private bool TryToStitch(GeneratePreferedStitchingDirection.TileStitchingInfo stitchingInfo, RowCol rowColAnchor, RowCol rowColTemplate, RowColPair pair, bool doNotHonorOverDue)
        {
            // Rows above the overdue row, and every row when doNotHonorOverDue is set, get the
            // preferred-only walk. Rows up to the overdue row get up to four ranks. Example: with
            // overdue row 5, a template in row 7 is preferred-only, while one in row 4 may also
            // use lower-ranked directions.
            if (doNotHonorOverDue || rowColTemplate.Row > this.overDue.RowNumberWhichIsOverdue)
            {
                return this.TryToStitchOnlyPreferred(stitchingInfo, rowColAnchor, rowColTemplate, pair);
            }

            // The rank count passed on to TryToStitchUpToMaxRank, which also clamps it to four.
            const int Rerun = 4;

            // retry possible alternative when overduestate has reached the last tiles, only do 4 reruns
            return this.TryToStitchUpToMaxRank(stitchingInfo, rowColAnchor, rowColTemplate, pair, Rerun);
        }

        /// <summary>
        /// Tries to stitch only preferred rank
        /// </summary>
        /// <param name="stitchingInfo">can provide all needed rowCols for neighbors</param>
        /// <param name="rowColAnchor">The anchor row/col.</param>
        /// <param name="rowColTemplate">The template row/col.</param>
        /// <param name="pair">The rowCol Pair which faciiltates correlation data access.</param>
        /// <returns>true if position takes place</returns>
        private bool TryToStitchOnlyPreferred(GeneratePreferedStitchingDirection.TileStitchingInfo stitchingInfo, RowCol rowColAnchor, RowCol rowColTemplate, RowColPair pair)
        {
            RowCol rowColCalculated;
            bool positionHasBeenExecuted = false;
            // Walks the template's ranked stitching partners starting at rank 0, and a missing
            // rank ends the walk. A rank counts only if its partner is the anchor, or if it forms
            // a left/right twin with the next rank whose partner is the anchor. Any other rank
            // breaks out, so a match below the preferred direction does not position the template
            // here.
            for (int i = 0; i < 4; i++)
            {
                if (!stitchingInfo.CalcRowColOfStitchingPartnerWithRank(i, rowColTemplate, out rowColCalculated))
                {
                    break;
                }

                Tuple<CorrelationResult, bool> resultValidity;
                if (rowColCalculated == rowColAnchor)
                {
                    // The pair comes from GetListOfRowColPairsToAnchorWith and is already
                    // canonical. A missing correlation ends the attempt, so the template waits for
                    // its preferred result. An insufficient one falls through, and the loop goes
                    // on to the next rank.
                    resultValidity = this.TileInfoStore.GetCorrelationResult(pair);
                    if (resultValidity == null)
                    {
                        break;
                    }
                    else if (resultValidity.Item2 == true)
                    {
                        // CheckIfAllCorrelationResultsAreAvailable returns true in this class.
                        // When an override returns false, the method ends without positioning.
                        if (this.CheckIfAllCorrelationResultsAreAvailable(rowColTemplate, stitchingInfo))
                        {
                            // short break if stitching was not successfull
                            if (!this.TryToPositionTemplate(true, resultValidity.Item1, rowColAnchor, rowColTemplate, pair, stitchingInfo, i))
                            {
                                break;
                            }

                            positionHasBeenExecuted = true;
                        }

                        break;
                    }
                }
                else if (
                    i < 3 &&
                     stitchingInfo.HasStitchingDirectionOfRank(i + 1) == true &&
                    ((stitchingInfo.GetStitchingDirectionOfRank(i) == GeneratePreferedStitchingDirection.TileStitchingInfo.StitchingDirection.ToLeft && stitchingInfo.GetStitchingDirectionOfRank(i + 1) == GeneratePreferedStitchingDirection.TileStitchingInfo.StitchingDirection.ToRight) ||
                     (stitchingInfo.GetStitchingDirectionOfRank(i) == GeneratePreferedStitchingDirection.TileStitchingInfo.StitchingDirection.ToRight && stitchingInfo.GetStitchingDirectionOfRank(i + 1) == GeneratePreferedStitchingDirection.TileStitchingInfo.StitchingDirection.ToLeft)) &&
                    stitchingInfo.CalcRowColOfStitchingPartnerWithRank(i + 1, rowColTemplate, out rowColCalculated) == true &&
                    rowColCalculated == rowColAnchor)
                {
                    // Reached when ranks i and i+1 are ToLeft and ToRight in either order and the
                    // anchor is the rank i+1 partner, so both horizontal neighbours count as
                    // equally preferred. The rank passed on is i+1, so the horizontal partner at
                    // rank i is not added as an extra result.
                    resultValidity = this.TileInfoStore.GetCorrelationResult(pair);
                    if (resultValidity == null)
                    {
                        break;
                    }
                    else if (resultValidity.Item2 == true)
                    {
                        if (this.CheckIfAllCorrelationResultsAreAvailable(rowColTemplate, stitchingInfo))
                        {
                            // short break if stitching was not successfull
                            if (!this.TryToPositionTemplate(true, resultValidity.Item1, rowColAnchor, rowColTemplate, pair, stitchingInfo, i + 1))
                            {
                                break;
                            }

                            positionHasBeenExecuted = true;
                        }

                        break;
                    }
                }
                else
                {
                    // Any other partner at this rank ends the walk, because the preferred
                    // direction does not point to this anchor.
                    break;
                }
            }

            return positionHasBeenExecuted;
        }

        /// <summary>
        /// Tries to stitch up to a certain rank
        /// </summary>
        /// <param name="stitchingInfo">can provide all needed rowCols for neighbors</param>
        /// <param name="rowColAnchor">The anchor row/col.</param>
        /// <param name="rowColTemplate">The template row/col.</param>
        /// <param name="pair">The rowCol Pair which faciiltates correlation data access.</param>
        /// <param name="maxRank">number of relative steps to take into account (preferred direction has rank 0).</param>
        /// <returns>true if position takes place</returns>
        private bool TryToStitchUpToMaxRank(GeneratePreferedStitchingDirection.TileStitchingInfo stitchingInfo, RowCol rowColAnchor, RowCol rowColTemplate, RowColPair pair, int maxRank)
        {
            RowCol rowColCalculated;
            bool positionHasBeenExecuted = false;
            // maxRank is clamped to four, the number of neighbour directions a tile can have.
            maxRank = Math.Min(4, maxRank);
            for (int i = 0; i < maxRank; i++)
            {
                // Unlike the preferred-only walk, a rank whose partner is not the anchor just
                // moves on to the next rank. Only a missing rank ends this walk early.
                if (!stitchingInfo.CalcRowColOfStitchingPartnerWithRank(i, rowColTemplate, out rowColCalculated))
                {
                    break;
                }

                // The anchor matches at rank i, and the template counts as preferred only when i
                // is 0. Example: a match at rank 2 yields NonPreferredNeighborStitching, with
                // extras from all positioned neighbours.
                if (rowColCalculated == rowColAnchor)
                {
                    Tuple<CorrelationResult, bool> resultValidity = this.TileInfoStore.GetCorrelationResult(pair);
                    if (resultValidity == null || resultValidity.Item2 != true)
                    {
                        continue; // go on with the for loop, because other stitching options may be available.
                    }

                    // short break if stitching was not successfull
                    if (!this.TryToPositionTemplate(i == 0, resultValidity.Item1, rowColAnchor, rowColTemplate, pair, stitchingInfo, i))
                    {
                        break;
                    }

                    positionHasBeenExecuted = true;
                    break;
                }
                else if (
                    i < 3 &&
                     stitchingInfo.HasStitchingDirectionOfRank(i + 1) == true &&
                    ((stitchingInfo.GetStitchingDirectionOfRank(i) == GeneratePreferedStitchingDirection.TileStitchingInfo.StitchingDirection.ToLeft && stitchingInfo.GetStitchingDirectionOfRank(i + 1) == GeneratePreferedStitchingDirection.TileStitchingInfo.StitchingDirection.ToRight) ||
                     (stitchingInfo.GetStitchingDirectionOfRank(i) == GeneratePreferedStitchingDirection.TileStitchingInfo.StitchingDirection.ToRight && stitchingInfo.GetStitchingDirectionOfRank(i + 1) == GeneratePreferedStitchingDirection.TileStitchingInfo.StitchingDirection.ToLeft)) &&
                    stitchingInfo.CalcRowColOfStitchingPartnerWithRank(i + 1, rowColTemplate, out rowColCalculated) &&
                    rowColCalculated == rowColAnchor)
                {
                    // The same left/right twin case as in TryToStitchOnlyPreferred. Here the
                    // preferred flag is still taken from i, so a twin match at i = 0, with the
                    // anchor at rank 1, is reported as preferred.
                    Tuple<CorrelationResult, bool> resultValidity = this.TileInfoStore.GetCorrelationResult(pair);
                    if (resultValidity == null || resultValidity.Item2 != true)
                    {
                        continue; // go on with the for loop, because other stitching options may be available.
                    }

                    // short break if stitching was not successfull
                    if (!this.TryToPositionTemplate(i == 0, resultValidity.Item1, rowColAnchor, rowColTemplate, pair, stitchingInfo, i + 1))
                    {
                        break;
                    }

                    positionHasBeenExecuted = true;
                    break;
                }
            }

            return positionHasBeenExecuted;
        }

        /// <summary>
        /// If remaining results are ready, position is fixed and a new positioned tiles result is constructed and added to results list.
        /// </summary>
        /// <param name="isPreferredStitchingDirection">If the rank is preferred, thsi is true.</param>
        /// <param name="correlationResult">from the the template to the anchor.</param>
        /// <param name="rowColAnchor">anchor row/col.</param>
        /// <param name="rowColTemplate">template row/col.</param>
        /// <param name="pair">correlation data pair.</param>
        /// <param name="stitchingInfo">can provide all needed rowCols for neighbors.</param>
        /// <param name="rank">number of relative steps to take into account (preferred direction has rank 0).</param>
        /// <returns>whether a position was established.</returns>
        private bool TryToPositionTemplate(bool isPreferredStitchingDirection, CorrelationResult correlationResult, RowCol rowColAnchor, RowCol rowColTemplate, RowColPair pair, GeneratePreferedStitchingDirection.TileStitchingInfo stitchingInfo, int rank)
        {
            // The item is taken and locked first, so the tile leaves the resident set and
            // TryToPositionTiles will not pick it again. Nothing in this method registers the
            // template as positioned; it stays outside IsAbsolutePositioned.
            IProcessingItem processingItem = this.TileInfoStore.GetProcessingItemAndLock(rowColTemplate.Row, rowColTemplate.Column);
            // The main placement is relative to the anchor's absolute position and uses the
            // correlation between anchor and template.
            PositionedTiles result = new PositionedTiles(
                isPreferredStitchingDirection ? PositionedTiles.BasisOfDecisionMaking.PrefererredStitchingDirection : PositionedTiles.BasisOfDecisionMaking.NonPreferredNeighborStitching,
                processingItem,
                rowColTemplate.Column,
                rowColTemplate.Row,
                this.TileInfoStore.Get(rowColAnchor).AbsolutePositionX,
                this.TileInfoStore.Get(rowColAnchor).AbsolutePositionY,
                rowColAnchor.Column,
                rowColAnchor.Row,
                correlationResult);

            // try to add remaining results
            if (isPreferredStitchingDirection)
            {
                RowCol rowColCalculated;
                // For a preferred match, the extras are the partners of the ranks after the
                // matched one, in rank order. Example: a match at rank 0 checks ranks 1, 2 and 3.
                // TryGetOtherPlacementInfoResult keeps only partners that have an absolute
                // position and a sufficient correlation with the template.
                for (int i = rank + 1; i < 4; i++)
                {
                    if (stitchingInfo.CalcRowColOfStitchingPartnerWithRank(i, rowColTemplate, out rowColCalculated) == true)
                    {
                        PlacementInfo placementInfoOther = this.TryGetOtherPlacementInfoResult(rowColCalculated, rowColTemplate);
                        if (placementInfoOther != null)
                        {
                            result.AddOtherResult(placementInfoOther);
                        }
                    }
                }
            }
            else
            {
                // For a non-preferred match, the extras are all positioned neighbours in top,
                // bottom, left, right order. The anchor is skipped because it already supplies the
                // main placement.
                List<RowColPair> listOfRowColPairsToAnchorTileOrder = this.GetListOfRowColPairsInOrderToAnchorTile(rowColTemplate);

                // add all pairs except for pair anchorTile, templateTile while order of regard matters
                foreach (RowColPair rowColPair in listOfRowColPairsToAnchorTileOrder)
                {
                    RowCol tempRowColSource = GetOtherTile(rowColPair, rowColTemplate);

                    if (tempRowColSource == rowColAnchor)
                    {
                        continue;
                    }

                    PlacementInfo placementInfoOther = this.TryGetOtherPlacementInfoResult(tempRowColSource, rowColTemplate);
                    if (placementInfoOther != null)
                    {
                        result.AddOtherResult(placementInfoOther);
                    }
                }
            }

            // Always enqueues exactly one result and reports success; GetNextPositionedTile hands
            // the result out later.
            this.doneItems.Enqueue(result);
            return true;
        }

        /// <summary>
        /// Gets a placement info result for the pair of the other tile and the template.
        /// </summary>
        /// <param name="rowColSource">the other source.</param>
        /// <param name="rowColTemplate">the current template.</param>
        /// <returns>the PlacementInfo, which contains correlation data as unpacked</returns>
        private PlacementInfo TryGetOtherPlacementInfoResult(RowCol rowColSource, RowCol rowColTemplate)
        {
            // Canonicalizing lets the store find the edge on its top or left tile, whatever the
            // order of the arguments.
            RowColPair pairOther = this.CreateCanonicalRowColPair(rowColSource, rowColTemplate);
            Tuple<CorrelationResult, bool> correlationResultOther = this.TileInfoStore.GetCorrelationResult(pairOther);
            if (correlationResultOther != null && correlationResultOther.Item2 == true)
            {
                TileInformation sourceTileInformation = this.TileInfoStore.Get(rowColSource);
                // A partner without an absolute position has only the int.MinValue placeholders,
                // so it yields null even when its correlation is sufficient.
                if (sourceTileInformation.IsAbsolutePositioned)
                {
                    return new PlacementInfo(
                        rowColTemplate.Column,
                        rowColTemplate.Row,
                        sourceTileInformation.AbsolutePositionX,
                        sourceTileInformation.AbsolutePositionY,
                        rowColSource.Column,
                        rowColSource.Row,
                        correlationResultOther.Item1);
                }
            }

            return null;
        }

        /// <summary>
        /// Generates a list all neighbors of the rowCol which are not positioned yet.
        /// </summary>
        /// <param name="rowCol">The column and row for the generation of neighbor row/cols.</param>
        /// <returns>A list of absolute neighbors to the tilw identified by rowCol.</returns>
        private List<RowColPair> GetListOfRowColPairsToAnchorWith(RowCol rowCol)
        {
            // Lists the neighbours that the checkerboard reports but that are not yet positioned,
            // in top, bottom, left, right order, each as a canonical pair with this tile.
            // IsAbsolutePositioned takes the column first, then the row.
            List<RowColPair> list = new List<RowColPair>();

            if (CheckerBoard.HasNeighbourAtTop(rowCol.Row, rowCol.Column) && !this.IsAbsolutePositioned(rowCol.Column, rowCol.Row - 1))
            {
                list.Add(this.CreateCanonicalRowColPair(rowCol, rowCol.MoveUpOneRow()));
            }

            if (CheckerBoard.HasNeighbourAtBottom(rowCol.Row, rowCol.Column) && !this.IsAbsolutePositioned(rowCol.Column, rowCol.Row + 1))
            {
                list.Add(this.CreateCanonicalRowColPair(rowCol, rowCol.MoveDownOneRow()));
            }

            if (CheckerBoard.HasNeighbourToTheLeft(rowCol.Row, rowCol.Column) && !this.IsAbsolutePositioned(rowCol.Column - 1, rowCol.Row))
            {
                list.Add(this.CreateCanonicalRowColPair(rowCol, rowCol.MoveLeftOneColumn()));
            }

            if (CheckerBoard.HasNeighbourToTheRight(rowCol.Row, rowCol.Column) && !this.IsAbsolutePositioned(rowCol.Column + 1, rowCol.Row))
            {
                list.Add(this.CreateCanonicalRowColPair(rowCol, rowCol.MoveRightOneColumn()));
            }

            return list;
        }

        /// <summary>
        /// Gets a list of RowColPair to all neighbors which are already positioned, in the order top, bottom, left, right.
        /// This is used in tile stitching and bulkstitching.
        /// </summary>
        /// <param name="rowCol">The row/col position for which the information is to be calculated.</param>
        /// <returns>Returns the pairs to the positioned neighbors.</returns>
        private List<RowColPair> GetListOfRowColPairsInOrderToAnchorTile(RowCol rowCol)
        {
            // The same scan as GetListOfRowColPairsToAnchorWith with the position test reversed:
            // only neighbours already positioned are paired. The order is the same, and it is the
            // order later used for the main placement and the extras.
            List<RowColPair> list = new List<RowColPair>();

            if (CheckerBoard.HasNeighbourAtTop(rowCol.Row, rowCol.Column) && this.IsAbsolutePositioned(rowCol.Column, rowCol.Row - 1))
            {
                list.Add(this.CreateCanonicalRowColPair(rowCol, rowCol.MoveUpOneRow()));
            }

            if (CheckerBoard.HasNeighbourAtBottom(rowCol.Row, rowCol.Column) && this.IsAbsolutePositioned(rowCol.Column, rowCol.Row + 1))
            {
                list.Add(this.CreateCanonicalRowColPair(rowCol, rowCol.MoveDownOneRow()));
            }

            if (CheckerBoard.HasNeighbourToTheLeft(rowCol.Row, rowCol.Column) && this.IsAbsolutePositioned(rowCol.Column - 1, rowCol.Row))
            {
                list.Add(this.CreateCanonicalRowColPair(rowCol, rowCol.MoveLeftOneColumn()));
            }

            if (CheckerBoard.HasNeighbourToTheRight(rowCol.Row, rowCol.Column) && this.IsAbsolutePositioned(rowCol.Column + 1, rowCol.Row))
            {
                list.Add(this.CreateCanonicalRowColPair(rowCol, rowCol.MoveRightOneColumn()));
            }

            return list;
        }

        /// <summary>
        /// Creates the canonical rowColPair of two rowCols which are neighbors.
        /// Canonical means ascending: for horizontal neighbors the left one is first, for vertical neighbors the top one is first.
        /// This is used to access tile info for example.
        /// </summary>
        /// <param name="rowColSource">first rowCol</param>
        /// <param name="rowColTemplate">second rowCol</param>
        /// <returns>a RowColPair, in which the smaller RowCol value is first.</returns>
        protected RowColPair CreateCanonicalRowColPair(RowCol rowColSource, RowCol rowColTemplate)
        {
            // Example: source (row 1, col 2) and template (row 1, col 3). The source is the
            // template moved left, so the pair is (source, template). With source (row 1, col 4)
            // the template comes first instead. Vertical pairs likewise put the upper tile first,
            // and equal or diagonal tiles throw.
            if (rowColSource == rowColTemplate.MoveLeftOneColumn())
            {
                return new RowColPair(rowColSource, rowColTemplate);
            }

            if (rowColSource == rowColTemplate.MoveRightOneColumn())
            {
                return new RowColPair(rowColTemplate, rowColSource);
            }

            if (rowColSource == rowColTemplate.MoveUpOneRow())
            {
                return new RowColPair(rowColSource, rowColTemplate);
            }

            if (rowColSource == rowColTemplate.MoveDownOneRow())
            {
                return new RowColPair(rowColTemplate, rowColSource);
            }

            throw new ArgumentException("The two arguments must be neighbors!");
        }

        /// <summary>
        /// Gets the member who is not myself.
        /// </summary>
        /// <param name="pair">the pair of rowCols</param>
        /// <param name="myself">the rowCol which should be different from the other member rowCol</param>
        /// <returns>the rowCol which is not myself.</returns>
        private static RowCol GetOtherTile(RowColPair pair, RowCol myself)
        {
            // When myself matches neither member, First is returned.
            return (pair.First == myself) ? pair.Second : pair.First;
        }

        /// <summary>
        /// Canonicalize: always the smaller of the two is put first. This facilitates equality.
        /// </summary>
        /// <param name="sourceColumn">source column</param>
        /// <param name="sourceRow">source row</param>
        /// <param name="templateColumn">template column</param>
        /// <param name="templateRow">template row</param>
        /// <param name="correlationResult">correlation result.</param>
        /// <returns>Item1 ... column, Item2 ... row, Item3 ... direction (offsetVector), Item4 ... the correlation result corresposding to the direction</returns>
        private Tuple<int, int, StitchingDirection, CorrelationResult> Canonicalize(int sourceColumn, int sourceRow, int templateColumn, int templateRow, CorrelationResult correlationResult)
        {
            RowCol source = new RowCol(sourceRow, sourceColumn);
            RowCol template = new RowCol(templateRow, templateColumn);

            // Vertical edges are recorded as ToBottom on the upper tile and horizontal edges as
            // ToRight on the left tile, whichever of source or template comes first. The
            // correlation result is passed through as given, whichever tile was the source.
            if (source.MoveDownOneRow() == template)
            {
                return new Tuple<int, int, StitchingDirection, CorrelationResult>(source.Column, source.Row, StitchingDirection.ToBottom, correlationResult);
            }
            else if (source.MoveUpOneRow() == template)
            {
                return new Tuple<int, int, StitchingDirection, CorrelationResult>(template.Column, template.Row, StitchingDirection.ToBottom, correlationResult);
            }
            else if (source.MoveRightOneColumn() == template)
            {
                return new Tuple<int, int, StitchingDirection, CorrelationResult>(source.Column, source.Row, StitchingDirection.ToRight, correlationResult);
            }
            else if (source.MoveLeftOneColumn() == template)
            {
                return new Tuple<int, int, StitchingDirection, CorrelationResult>(template.Column, template.Row, StitchingDirection.ToRight, correlationResult);
            }

            throw new ArgumentException("Tiles must be next to each other.");
        }

        /// <summary>
        /// Checks if anchor is tile is racked.
        /// </summary>
        /// <param name="column">column to be tested</param>
        /// <param name="row">row to be tested</param>
        /// <returns>true, if row column is already once anchor tile</returns>
        private bool IsAbsolutePositioned(int column, int row)
        {
            // Answered by the positioned-tile manager, not by
            // TileInformation.IsAbsolutePositioned, so tiles that SetAnchorTile registered without
            // a TileInformation entry also count.
            return this.PositionedTilesManager.IsPositioned(row, column);
        }

        /// <summary>
        /// Returns true only when every unpositioned neighbour has a stored correlation and each of
        /// those is insufficient. A missing or sufficient result returns false at once. A tile
        /// without unpositioned neighbours returns true.
        /// </summary>
        private bool CheckIfAllCorrelationsAreInsufficient(int row, int col)
        {
            List<RowColPair> neighbors = this.GetListOfRowColPairsToAnchorWith(new RowCol(row, col));
            foreach (RowColPair rowColPairWithNeighbor in neighbors)
            {
                // A canonical pair keeps the edge's top or left tile in First, which is where its
                // result is stored. GetDirection then yields ToBottom or ToRight, the only
                // directions the tile accepts.
                TileInformation tile = this.TileInfoStore.Get(rowColPairWithNeighbor.RowFirst, rowColPairWithNeighbor.ColumnFirst);

                StitchingDirection dir = GetDirection(rowColPairWithNeighbor);
                Tuple<CorrelationResult, bool> corRes = tile.GetCorrelationResult(dir);
                if (corRes == null || corRes.Item2 == true)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets the neighbours of the give row/column position which are not posiutioned so far, but are conected to this position.
        /// </summary>
        /// <param name="column">The index of the column in the checkerboard bitarray.</param>
        /// <param name="row">The index of the row in the checkerboard bitarray.</param>
        /// <returns>A list of rows and columns to be "told" to this tile.</returns>
        private List<RowCol> GetUnpositionedNeighborsWhichAreConnected2(int column, int row)
        {
            RowCol source = new RowCol(row, column);
            List<RowCol> retValue = new List<RowCol>();
            // The first pass grows square rings around the tile until one ring adds nothing. It
            // needs no duplicate check because each ring is visited once. A tile is accepted when
            // a sufficient correlation joins it to the centre or to a tile already found.
            Tuple<int, int> result = this.AddUnpositionedTilesByRectangleGrowing(source, int.MaxValue, retValue, null);

            // if no elements could be added, we are are locally completed, there is no neighbor not considered. Return null.
            if (result.Item2 == 0)
            {
                return null;
            }

            // A single pass misses tiles that are joined only through a tile found in a later
            // ring. So passes repeat over rings up to the last size reached, now skipping tiles
            // already listed. Example: a first pass that adds tiles in rings 3 and 5 stops at 7;
            // the next pass covers rings 3 and 5 again, and if it adds anything the limit grows to
            // 9, so ring 7 is covered too.
            int maxRectLength = result.Item1;

            while (true)
            {
                result = this.AddUnpositionedTilesByRectangleGrowing(
                    source,
                    maxRectLength,
                    retValue,
                    (rowColToCheck, list) =>
                    {
                        int index = list.IndexOf(rowColToCheck);

                        // returns below zero if not found
                        return (index < 0) ? false : true;
                    });

                // A pass that adds nothing means the connected set is complete. The list is
                // returned in discovery order.
                if (result.Item2 == 0)
                {
                    return retValue;
                }

                maxRectLength = result.Item1 + 2; // increase rectangle
            }
        }

        /// <summary>
        /// Adds any tiles which are not already in the list.
        /// But only if they are neighbours which are connected to the tile identified by center.
        /// </summary>
        /// <param name="center">The center of the square rectangle to test for.</param>
        /// <param name="maxRectLength">The maximum rectagle length.</param>
        /// <param name="list">The list which may be augmented by items not already in the list.</param>
        /// <param name="checkListIfAlreadyPresentDelegate">defines the way to check if item is already in the list, if null, the item is always added.</param>
        /// <returns>Tuple: Item1 ... lastMaxRect (odd number >= 3), Item2 ... number of items added.</returns>
        private Tuple<int, int> AddUnpositionedTilesByRectangleGrowing(RowCol center, int maxRectLength, IList<RowCol> list, Func<RowCol, IList<RowCol>, bool> checkListIfAlreadyPresentDelegate)
        {
            int ret = 0;

            int maxRectLengthLocal;
            // Ring lengths run 3, 5, 7 and so on, and length L covers the border of the L by L
            // square centred on the tile. The loop stops before reaching maxRectLength. For the
            // unbounded call it also stops after the first ring that adds nothing.
            for (maxRectLengthLocal = 3; maxRectLengthLocal < maxRectLength; maxRectLengthLocal += 2)
            {
                int addedCount = 0;

                int column;
                int row;
                // The top-left corner of the ring. Example: centre (row 5, col 5) with length 3
                // gives corner (row 4, col 4), and the ring is the eight tiles around the centre.
                column = center.Column - maxRectLengthLocal / 2;
                row = center.Row - maxRectLengthLocal / 2;

                this.CallForEach(
                    column,
                    row,
                    maxRectLengthLocal,
                    (x, y) =>
                   {
                       if (this.CheckIfConnectedAndUnpositionedAndTryToAddIfSo(x, y,

                           // check if connection to list or center is wanted
                           (rowColToCheck) =>
                           {
                               // A tile counts as connected when a present and sufficient
                               // correlation joins it to the centre or to any tile already in the
                               // list. Tiles added earlier in the same pass count as well, so
                               // connectivity can spread within one ring.
                               if (rowColToCheck.AreDirectNeighbors(center) && this.IsCorrelationBetweenTilesPresentAndValid(rowColToCheck, center))
                               {
                                   return true;
                               }

                               foreach (RowCol tile in list)
                               {
                                   if (rowColToCheck.AreDirectNeighbors(tile) && this.IsCorrelationBetweenTilesPresentAndValid(rowColToCheck, tile))
                                   {
                                       return true;
                                   }
                               }

                               return false;
                           },

                           // add item if not already contained in list
                           (rowColToAdd) =>
                           {
                               // With no delegate, every connected tile is added. The delegate
                               // used by the later passes rejects tiles already in the list by an
                               // IndexOf search.
                               if ((checkListIfAlreadyPresentDelegate == null) || (checkListIfAlreadyPresentDelegate(rowColToAdd, list) == false))
                               {
                                   list.Add(rowColToAdd);
                                   return true;
                               }
                               else
                               {
                                   return false;
                               }
                           }))
                       {
                           addedCount++;
                       }
                   });

                ret += addedCount;

                // optimization: if no finite size was wanted, we can stop instantly
                if (maxRectLength == int.MaxValue && addedCount == 0)
                {
                    break;
                }
            }

            // Returns the ring length at which the loop stopped and the total number of tiles
            // added. That length is the first one that reached maxRectLength, or, for the
            // unbounded call, the first ring that added nothing.
            return new Tuple<int, int>(maxRectLengthLocal, ret);
        }

        /// <summary>
        /// Called from AddUnpositionedTilesByRectangleGrowing.
        /// </summary>
        /// <param name="column">x caoordinate</param>
        /// <param name="row">y coordinate</param>
        /// <param name="checkIfHasPositionedNeigbor">delegate to check if this tile is connected to any tile</param>
        /// <param name="tryToAddDelegate">delegate which deceides if the tiles should be added, if not already preesent.</param>
        /// <returns>true, if the tile was added by the add delegate.</returns>
        private bool CheckIfConnectedAndUnpositionedAndTryToAddIfSo(int column, int row, Func<RowCol, bool> checkIfHasPositionedNeigbor, Func<RowCol, bool> tryToAddDelegate)
        {
            // Cells the checkerboard does not mark as set, and tiles already positioned, are not
            // added.
            if (!CheckerBoard.IsSet(row, column) || this.positionedTilesManager.IsPositioned(row, column))
            {
                return false;
            }

            RowCol rowCol = new RowCol(row, column);
            if (checkIfHasPositionedNeigbor(rowCol))
            {
                return tryToAddDelegate(rowCol);
            }

            return false;
        }

        /// <summary>
        /// Calls action on all row/columns of the border of a square defined by its topleft cpordinate and its length.
        /// </summary>
        /// <param name="xTopLeft">x coordinate of top left point</param>
        /// <param name="yTopLeft">y coordinate of top left point</param>
        /// <param name="rectLength">edge length of the square</param>
        /// <param name="action">action to be called, must define two arguments, x and a y</param>
        private void CallForEach(int xTopLeft, int yTopLeft, int rectLength, Action<int, int> action)
        {
            // Visits each border cell of the square once, clipped to the grid. The top and bottom
            // edges include the corners; the left and right edges cover only the rows in between.
            // Example: length 3 visits three cells on top, three on the bottom and one on each
            // side, eight in all. Near the grid edge, cells outside the grid are skipped, so the
            // ring has fewer cells.
            int y = yTopLeft;

            if (y >= 0)
            {
                for (int x = Math.Max(0, xTopLeft), l = Math.Min(xTopLeft + rectLength, CheckerBoard.ColumnCount); x < l; x++)
                {
                    action(x, y);
                }
            }

            y = yTopLeft + rectLength - 1;
            if (y < CheckerBoard.RowCount)
            {
                for (int x = Math.Max(0, xTopLeft), l = Math.Min(xTopLeft + rectLength, CheckerBoard.ColumnCount); x < l; x++)
                {
                    action(x, y);
                }
            }

            for (y = Math.Max(0, yTopLeft + 1); y < Math.Min(yTopLeft + rectLength - 1, CheckerBoard.RowCount); y++)
            {
                if (xTopLeft >= 0)
                {
                    action(xTopLeft, y);
                }

                if (xTopLeft + rectLength - 1 < CheckerBoard.ColumnCount)
                {
                    action(xTopLeft + rectLength - 1, y);
                }
            }
        }

        /// <summary>
        /// Checks if the correlation between two neighboring tiles in the checkerboard is present and valid.
        /// </summary>
        /// <param name="a">One tile.</param>
        /// <param name="b">The other tile.</param>
        /// <returns>True if a correlation result is present and valid.</returns>
        private bool IsCorrelationBetweenTilesPresentAndValid(RowCol a, RowCol b)
        {
            // Either argument order works because the pair is canonicalized. A missing result and
            // an insufficient one both give false.
            Tuple<CorrelationResult, bool> result = this.TileInfoStore.GetCorrelationResult(this.CreateCanonicalRowColPair(a, b));
            return (result != null && result.Item2 == true) ? true : false;
        }

        /// <summary>
        /// This class keeps all temporary information for a single tile.
        /// </summary>
        protected class TileInformation
        {
            /// <summary>
            /// True if the tile has been positioned absolutely.
            /// </summary>
            private bool isAbsolutePositioned;

            /// <summary>
            /// The absolute position x.
            /// </summary>
            private int absolutePositionX;

            /// <summary>
            /// The absolute position y.
            /// </summary>
            private int absolutePositionY;

            /// <summary>
            /// The correlation easult betwee us and the right neighbor.
            /// </summary>
            private CorrelationResult correlationResultWithNeighborAtTheRight;

            /// <summary>
            /// True if correlation result with neighbor right is available and deemed to be reasonable.
            /// </summary>
            private bool correlationResultWithNeighborAtTheRightIsAcceptable;

            /// <summary>
            /// The correlation result between us and the neighbor at the bottom.
            /// </summary>
            private CorrelationResult correlationResultWithNeighborAtTheBottom;

            /// <summary>
            /// True if correlation result with neighbor at the bottom is available and deemed to be reasonable.
            /// </summary>
            private bool correlationResultWithNeighborAtTheBottomIsAcceptable;

            /// <summary>
            /// This the prefered stitching info.
            /// </summary>
            private GeneratePreferedStitchingDirection.TileStitchingInfo preferredStitchingInfo;

            /// <summary>
            /// Initializes a new instance of the <see cref="TileInformation"/> class.
            /// </summary>
            /// <param name="stitchingInfo">Prefeered stitching info.</param>
            protected TileInformation(GeneratePreferedStitchingDirection.TileStitchingInfo stitchingInfo)
            {
                this.preferredStitchingInfo = stitchingInfo;
                // Both positions stay at int.MinValue until SetAbsolutePositioned is called.
                // Readers such as TryGetOtherPlacementInfoResult check IsAbsolutePositioned before
                // using them.
                this.absolutePositionY = this.absolutePositionX = int.MinValue;
            }

            /// <summary>
            /// Gets the  absolute position x.
            /// </summary>
            public int AbsolutePositionX
            {
                get { return this.absolutePositionX; }
            }

            /// <summary>
            /// Gets the absolute position y.
            /// </summary>
            public int AbsolutePositionY
            {
                get { return this.absolutePositionY; }
            }

            /// <summary>
            /// Gets a value indicating whether or not we have had been positioned absolutely.
            /// </summary>
            public bool IsAbsolutePositioned
            {
                get { return this.isAbsolutePositioned; }
            }

            /// <summary>
            /// Gets the prefered stitching info.
            /// </summary>
            public GeneratePreferedStitchingDirection.TileStitchingInfo PreferredStitchingInfo
            {
                get { return this.preferredStitchingInfo; }
            }

            /// <summary>
            /// Sets the absolute position.
            /// </summary>
            /// <param name="positionX">x coordinate</param>
            /// <param name="positionY">y coordinate</param>
            public void SetAbsolutePositioned(int positionX, int positionY)
            {
                // The position can be set again: the latest call wins and the flag stays true.
                this.absolutePositionX = positionX;
                this.absolutePositionY = positionY;
                this.isAbsolutePositioned = true;
            }

            /// <summary>
            /// Sets the correlation result which is available from us to a particular direction.
            /// </summary>
            /// <param name="dir">The direction with respect to us.</param>
            /// <param name="result">The correlation result.</param>
            /// <param name="isAcceptable">How reliable is this result.</param>
            public void SetCorrelationResultAvailable(StitchingDirection dir, CorrelationResult result, bool isAcceptable)
            {
                // Only the right and bottom edges are stored on a tile, because Canonicalize
                // always turns a left or top edge into the neighbour's right or bottom edge. Any
                // other direction throws ArgumentException.
                switch (dir)
                {
                    case StitchingDirection.ToRight:
                        this.correlationResultWithNeighborAtTheRight = result;
                        this.correlationResultWithNeighborAtTheRightIsAcceptable = isAcceptable;
                        break;

                    case StitchingDirection.ToBottom:
                        this.correlationResultWithNeighborAtTheBottom = result;
                        this.correlationResultWithNeighborAtTheBottomIsAcceptable = isAcceptable;
                        break;

                    case StitchingDirection.ToTop:
                    default:
                        throw new ArgumentException("Invalid Direction argument.");
                }
            }

            /// <summary>
            /// Gets the correlation result with respect to us to a particular direction.
            /// </summary>
            /// <param name="dir">The direction.</param>
            /// <returns>The correlation result or null if not available.</returns>
            public Tuple<CorrelationResult, bool> GetCorrelationResult(StitchingDirection dir)
            {
                // Returns null while no result is stored for that edge. Otherwise it returns the
                // result with the sufficiency flag captured when the result was added, in a new
                // tuple on every call.
                switch (dir)
                {
                    case StitchingDirection.ToRight:
                        if (this.correlationResultWithNeighborAtTheRight == null)
                        {
                            return null;
                        }

                        return new Tuple<CorrelationResult, bool>(this.correlationResultWithNeighborAtTheRight, this.correlationResultWithNeighborAtTheRightIsAcceptable);

                    case StitchingDirection.ToBottom:
                        if (this.correlationResultWithNeighborAtTheBottom == null)
                        {
                            return null;
                        }

                        return new Tuple<CorrelationResult, bool>(this.correlationResultWithNeighborAtTheBottom, this.correlationResultWithNeighborAtTheBottomIsAcceptable);

                    case StitchingDirection.ToTop:
                    default:
                        throw new ArgumentException("Invalid Direction argument.");
                }
            }
        }

        /// <summary>
        /// Provides the method for taking tiles and providing the processing item, while keeping all the correlation results available.
        /// </summary>
        protected class TileInformationStore
        {
            /// <summary>
            /// The extended information structure, which also holds the processingItem.
            /// </summary>
            private class TileInformationEx : TileInformation
            {
                /// <summary>
                /// it is possible to lock a processingItem so, pending work can be finished despite de allocation of a reused processingItem.
                /// </summary>
                private bool isLocked;

                /// <summary>
                /// The processing item which should be returned on request alongside its stitching info.
                /// </summary>
                private IProcessingItem processingItem;

                /// <summary>
                /// Initializes a new instance of the <see cref="TileInformationEx"/> class.
                /// </summary>
                /// <param name="stitchingInfo">prefered stitching info</param>
                public TileInformationEx(GeneratePreferedStitchingDirection.TileStitchingInfo stitchingInfo)
                    : base(stitchingInfo)
                {
                    // pass
                }

                /// <summary>
                /// Sets the processing item if we are not locked.
                /// </summary>
                /// <param name="processingItem">The processing item.</param>
                /// <returns>overwrite = true if ther was already a processingItem available</returns>
                public bool SetProcessingItem(IProcessingItem processingItem)
                {
                    // Once the tile is locked, new items are ignored and false is returned, so a
                    // tile handed out once cannot become resident again. When unlocked, the slot
                    // is replaced, and the return value tells whether it was already filled, which
                    // the store uses for its count.
                    if (!this.isLocked)
                    {
                        bool overrriden = this.processingItem == null ? false : true;
                        this.processingItem = processingItem;
                        return overrriden;
                    }

                    return false;
                }

                /// <summary>
                /// Gets a value indicating wether or not a processingItem is present
                /// </summary>
                /// <returns>A value indicating wether or not a processingItem is present</returns>
                public bool IsProcessingItemPresent()
                {
                    return (this.processingItem == null) ? false : true;
                }

                /// <summary>
                /// Gets the processing item and locks the item so its not given out any future calls.
                /// </summary>
                /// <returns>The processing item.</returns>
                public IProcessingItem GetProcessingItemAndLock()
                {
                    // Clears the slot and sets the lock even when the slot is empty. Calling this
                    // on a tile that never had an item therefore still blocks any later item for
                    // it. Nothing in this class clears the lock again.
                    IProcessingItem ret = this.processingItem;
                    this.processingItem = null;
                    this.isLocked = true;
                    return ret;
                }
            }

            /// <summary>
            /// The number of rows.
            /// </summary>
            private readonly int rows;

            /// <summary>
            /// The number of columns.
            /// </summary>
            private readonly int columns;

            /// <summary>
            /// The number of slots holding an item. It changes only through Interlocked and is read
            /// through Thread.VolatileRead, so GetNumberOfProcessingItemsHeld can read it without
            /// the manager's lock.
            /// </summary>
            private int processingItemCounter;

            /// <summary>
            /// The linear array of rows*columns containing TileInformation
            /// </summary>
            private TileInformationEx[] store;

            /// <summary>
            /// Initializes a new instance of the <see cref="TileInformationStore"/> class.
            /// </summary>
            /// <param name="checkerBoardBitArray">The description of the checkerboard.</param>
            public TileInformationStore(CheckerBoardBitArray checkerBoardBitArray)
            {
                //// We could internally store only the set positions in a dictionary, since usually a large amount of tiles is not set ....
                this.rows = checkerBoardBitArray.RowCount;
                this.columns = checkerBoardBitArray.ColumnCount;

                // The array is row-major, with one slot per grid cell. Slots for cells missing
                // from the generated stitching info stay null, and Get returns null for them.
                this.store = new TileInformationEx[this.rows * this.columns];

                // The preferred stitching directions are computed here once for the whole
                // checkerboard and kept with each tile for TryToStitch.
                GeneratePreferedStitchingDirection grr = new GeneratePreferedStitchingDirection(checkerBoardBitArray);
                var info = grr.GeneratePreferedStitchingDirectionInfo();

                foreach (KeyValuePair<RowCol, GeneratePreferedStitchingDirection.TileStitchingInfo> result in info)
                {
                    this.SetEx(result.Key.Row, result.Key.Column, new TileInformationEx(result.Value));
                }
            }

            /// <summary>
            /// How many ProcessingItems are currently held
            /// </summary>
            public int ProcessingItemsHeldCount
            {
                get { return Thread.VolatileRead(ref this.processingItemCounter); }
            }

            /// <summary>
            /// Gets the tile information.
            /// </summary>
            /// <param name="row">The y index.</param>
            /// <param name="column">The x index.</param>
            /// <returns>The tile information.</returns>
            public TileInformation Get(int row, int column)
            {
                int index = this.RowColToIndex(row, column);
                return this.store[index];
            }

            /// <summary>
            /// Gets the tile information.
            /// </summary>
            /// <param name="rowCol">x and y indexes.</param>
            /// <returns>The tile information.</returns>
            public TileInformation Get(RowCol rowCol)
            {
                return this.Get(rowCol.Row, rowCol.Column);
            }

            /// <summary>
            /// Gets the processing item and locks the processing item, so all functions regarding this processing item return null.
            /// </summary>
            /// <param name="row">row y coordinate</param>
            /// <param name="col">colum x coordinate</param>
            /// <returns>the processing item (will fail if item is not present as well as when it has been locked.</returns>
            public IProcessingItem GetProcessingItemAndLock(int row, int col)
            {
                TileInformationEx info = this.GetEx(row, col);
                IProcessingItem ret = info.GetProcessingItemAndLock();
                if (ret != null)
                {
                    // The counter goes down only when an item was actually removed, so repeated
                    // calls on the same tile lower it once.
                    Interlocked.Decrement(ref this.processingItemCounter);
                }

                return ret;
            }

            /// <summary>
            /// Sets the processing item for a particular tile item.
            /// </summary>
            /// <param name="row">y coordinate</param>
            /// <param name="col">x coordinate</param>
            /// <param name="processingItem">the associated processingitem.</param>
            /// <returns>true, if processingItem was overwritten.</returns>
            public bool SetProcessingItem(int row, int col, IProcessingItem processingItem)
            {
                TileInformationEx info = this.GetEx(row, col);
                bool ret = info.SetProcessingItem(processingItem);
                // The counter goes up only when the slot was empty before and holds an item now.
                // Replacing an item, offering to a locked tile, or offering a null item all leave
                // it unchanged.
                if (!ret && info.IsProcessingItemPresent())
                {
                    Interlocked.Increment(ref this.processingItemCounter);
                }

                return ret;
            }

            /// <summary>
            /// Checks if a processingItem is present.
            /// </summary>
            /// <param name="row">y coordinate</param>
            /// <param name="col">x coordinate</param>
            /// <returns>true, if the processing item is present</returns>
            public bool IsProcessingItemPresent(int row, int col)
            {
                TileInformationEx info = this.GetEx(row, col);
                return info.IsProcessingItemPresent();
            }

            /// <summary>
            /// Gets the correlation result for a particular row col pair.
            /// </summary>
            /// <param name="rowColPair">Pair of row and cols.</param>
            /// <returns>the correlation result and its validityor null.</returns>
            public Tuple<CorrelationResult, bool> GetCorrelationResult(RowColPair rowColPair)
            {
                // Only canonical pairs are accepted. A right-hand neighbour reads the first tile's
                // ToRight result and a lower neighbour reads its ToBottom result. Reversed or
                // non-adjacent pairs throw ArgumentException.
                if (rowColPair.First.MoveRightOneColumn() == rowColPair.Second)
                {
                    return this.Get(rowColPair.First).GetCorrelationResult(StitchingDirection.ToRight);
                }

                if (rowColPair.First.MoveDownOneRow() == rowColPair.Second)
                {
                    return this.Get(rowColPair.First).GetCorrelationResult(StitchingDirection.ToBottom);
                }

                throw new ArgumentException("RowColPair was non in canonical order.");
            }

            /// <summary>
            /// Does a loop over all resident tiles and calls it with particualr row and column arguments.
            /// </summary>
            /// <param name="func">
            /// int ... row,<br/>
            /// int ... col,<br/>
            /// TileInformation ... tile information,<br/>
            /// result: true ... continue with further items, false ... terminate.
            /// </param>
            public void ForAllTilesWhichAreResident(Func<int, int, TileInformation, bool> func)
            {
                // Scans row by row and, within a row, column by column, skipping null slots and
                // slots without an item. The scan indexes the array directly, so a callback may
                // take the current item without upsetting the walk.
                for (int r = 0; r < this.rows; r++)
                {
                    for (int c = 0; c < this.columns; c++)
                    {
                        TileInformationEx info = this.GetEx(r, c);
                        if (info != null && info.IsProcessingItemPresent())
                        {
                            if (!func(r, c, info))
                            {
                                return;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Gets tile with highest row. If a row-tile tie occurs, the tile with the lowest colum number is chosen.
            /// </summary>
            /// <returns>the row/col position of the tile</returns>
            public Tuple<RowCol, TileInformation> GetResidentTileWithHighestRow()
            {
                // Scanning rows from the last one upward, and columns from the left, returns the
                // lowest-column resident tile of the highest occupied row. The result is null when
                // no tile is resident.
                for (int r = this.rows - 1; r >= 0; r--)
                {
                    for (int c = 0; c < this.columns; c++)
                    {
                        TileInformationEx info = this.GetEx(r, c);
                        if (info != null && info.IsProcessingItemPresent())
                        {
                            return new Tuple<RowCol, TileInformation>(new RowCol(r, c), info);
                        }
                    }
                }

                return null;
            }

            /// <summary>
            /// Internal function to set a tile information for a row and column.
            /// </summary>
            /// <param name="row">y coordinate</param>
            /// <param name="column">x coordinate</param>
            /// <param name="information">the information to set to that particular location.</param>
            private void SetEx(int row, int column, TileInformationEx information)
            {
                int index = this.RowColToIndex(row, column);
                this.store[index] = information;
            }

            /// <summary>
            /// Internal function to get an extended information element for a particular row and column..
            /// </summary>
            /// <param name="row">y coordinate</param>
            /// <param name="column">x coordinate</param>
            /// <returns>tile information extended.</returns>
            private TileInformationEx GetEx(int row, int column)
            {
                int index = this.RowColToIndex(row, column);
                return this.store[index];
            }

            /// <summary>
            /// Gets an extended info from the array using a rowcol argument.
            /// </summary>
            /// <param name="rowCol">x/y coordinate</param>
            /// <returns>tile information extended.</returns>
            private TileInformationEx GetEx(RowCol rowCol)
            {
                return this.GetEx(rowCol.Row, rowCol.Column);
            }

            /// <summary>
            /// Converting a row and column information to array index of linear array containing all stored tiles information.
            /// </summary>
            /// <param name="row">y coordinate</param>
            /// <param name="column">x coordinate</param>
            /// <returns>array index</returns>
            private int RowColToIndex(int row, int column)
            {
                // Example: with 10 columns, row 2 and column 3 map to index 23.
                return (row * this.columns) + column;
            }
        }

        /// <summary>
        /// specifies the direction from left to right top to bottom in which something is stitched.
        /// </summary>
        protected enum StitchingDirection : byte
        {
            /// <summary>
            /// If no stitching possiblity exist
            /// </summary>
            Invalid = 0,

            /// <summary>
            /// if someting is placed to the left.
            /// </summary>
            ToLeft,

            /// <summary>
            /// if someting is placed to the right.
            /// </summary>
            ToRight,

            /// <summary>
            /// if someting is placed above.
            /// </summary>
            ToTop,

            /// <summary>
            /// if someting is placed to bottom.
            /// </summary>
            ToBottom,
        }
    }
}
