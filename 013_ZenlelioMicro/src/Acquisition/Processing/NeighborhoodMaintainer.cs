/*
 * Keeps tiles that still wait for stitching in a concurrent map keyed by row and column, and hands
 * work out to many threads. AddCorrelationItem stores a tile. GetNextCorrelationPair scans the map
 * for a tile whose right or bottom cell is set on the checkerboard and is also present in the map.
 * Under one lock it marks both tiles with the side they were paired on, then drops each tile whose
 * every set neighbour side is marked. A tile with no set neighbour cell is taken out and returned
 * alone, and GetAllItemsUpToRow and GetAllItems drain tiles that were never paired.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Zenlelio.Micro.Acquisition.Processing;
using Zenlelio.Micro;


namespace Zenlelio.Micro.Acquisition.Processing  
{  
    /// <summary>
    /// This class provides a dispatching algorithm for tiles.
    /// Usage:
    /// Multiple threads may call AddCorrelationItem, which adds image data to be correlated.
    /// Multiple threads may call GetNextCorrelationPair, which returns a pair of two
    /// new items to correlate next. Multiple threads may also receive the same pair!
    /// A checkerboard defines for each tile the other neighbouring tiles.
    /// </summary>
    public class NeighborhoodMaintainer
    {
        /// <summary>
        /// Simple class holding stitching data for single tiles. Management (housekeeping)
        /// is done inside the NeighborhoodMaintainer class. This class provides additional 
        /// methods for accessing its data in a synchronized way.
        /// </summary>
        private class TileData
        {
            /// <summary>
            /// Tile payload handed back to callers unchanged; it is only assigned in the
            /// constructor.
            /// </summary>
            private IProcessingItem dataItem;
            /// <summary>
            /// This integer acts as a bit field. It accumulates the correlations already done by first neighbours,
            /// just set bits. If needed, CompareAndExchange is used to update the field without locking.
            /// </summary>
            private int correlationsDone;


            /// <summary>
            /// Constructor takes the new DataItem.
            /// </summary>
            /// <param name="processingItem"></param>
            public TileData(IProcessingItem processingItem)
            {
                // The side bits start at zero, so a new tile counts as not paired on any side.
                this.dataItem = processingItem;
            }

            /// <summary>
            /// Allows to get the neighbours correlations which are set.
            /// </summary>
            public Neighbour CorrelatedWithNeighbours
            {
                get
                {
                    // VolatileRead makes a thread see the latest bits written by another thread,
                    // for example flags set under the lock in TryMarkTilesForCorrelation. The int
                    // is cast straight to Neighbour, so its bits line up with the enum values.
                    return (Neighbour)System.Threading.Thread.VolatileRead(ref this.correlationsDone);
                }
                set
                {
                    // Plain overwrite of all bits, not a merge. Callers in this class write it
                    // only while holding lockTilesManipulation, and the pairing one reads, ORs and
                    // writes back, so two pairings cannot lose each other's bit.
                    this.correlationsDone = (Int32)value;
                }
            }

            /// <summary>
            /// Returns true if any correlation has been done to a neighbour.
            /// </summary>
            public bool HasBeenCorrelatedWithAnyNeighbour
            {
                // True as soon as any one side bit is set, for example 2 after a single Bottom
                // pairing; GetAllItemsUpToRow uses this to hold such tiles back from draining.
                get { return (this.CorrelatedWithNeighbours != 0); }
            }


            /// <summary>
            /// Returns the data item associated with this instance. AddRef() will not have been called.
            /// </summary>
            /// <returns>The data item.</returns>
            public IProcessingItem GetDataItemNoAddRef()
            {
                return this.dataItem;
            }


            /// <summary>
            /// Each of these four sets the bit of the matching Neighbour value (Top 1, Bottom 2,
            /// Left 4, Right 8). Each returns true only to the one caller that turned that bit from
            /// clear to set.
            /// </summary>
            public bool SetUsedForCorrelationWithTopNeighbour()
            {
                return TryToOr(1);
            }

            public bool SetUsedForCorrelationWithBottomNeighbour()
            {
                return TryToOr(2);
            }

            public bool SetUsedForCorrelationWithLeftNeighbour()
            {
                return TryToOr(4);
            }

            public bool SetUsedForCorrelationWithRightNeighbour()
            {
                return TryToOr(8);
            }


            /// <summary>
            /// Sets one bit without a lock. It reads the field and returns false if the bit is
            /// already there; otherwise it tries to swap in the OR'd value and retries when another
            /// thread changed the field in between. Example: field 2 and valueToOr 4 give c = 6. If
            /// CompareExchange still finds 2 it stores 6 and returns true; if it finds 3, the loop
            /// rereads 3 and tries 7.
            /// </summary>
            private bool TryToOr(int valueToOr)
            {
                while (true)
                {
                    int b = System.Threading.Thread.VolatileRead(ref this.correlationsDone);
                    if ((b & valueToOr) != 0) return false;  // Bit is already set
                    int c = b | valueToOr;
                    // CompareExchange writes c only if the field still holds b, and it always
                    // returns the value it found, so d == b means this thread's write took effect.
                    int d = System.Threading.Interlocked.CompareExchange(ref this.correlationsDone, c, b);
                    if (d == b)
                    {
                        if ((d & valueToOr) != 0) return false;  // Bit has been set by another thread.
                        return true;
                    }
                    continue;
                }
            }
        }


        /// <summary>
        /// Enum type that helps identifying the relation between two tiles.
        /// </summary>
        [Flags]
        private enum Neighbour
        {
            /// <summary>
            /// Each value is a single bit, so sides combine with | and fit in TileData's int.
            /// RemoveIfIsDone compares such a combination with the one GetNeighboursToCorrelateWith
            /// builds.
            /// </summary>
            Top = 1,
            Bottom = 2,
            Left = 4,
            Right = 8,
        }


        /// <summary>
        /// Grid whose set cells are the tiles taking part; its RowCount and ColumnCount bound every
        /// neighbour lookup below.
        /// </summary>
        private readonly CheckerBoardBitArray checkerBoard;

        /// <summary>
        /// Tiles still waiting for at least one pairing, at most one per cell because keys are
        /// unique. Entries leave through GetCorrelationPair, GetLoneSomeTile or the drain methods.
        /// </summary>
        private readonly ConcurrentDictionary<RowCol, TileData> dataItems;

        // Guards the update of the correlation flags of two tiles at once.
        private readonly object lockTilesManipulation = new Object();


        /// <summary>
        /// The checkerboard is kept by reference and read at every lookup, so any later change to
        /// it affects later pairings and removals.
        /// </summary>
        public NeighborhoodMaintainer(CheckerBoardBitArray checkerBoardBitArray)
        {
            this.checkerBoard = checkerBoardBitArray;
            this.dataItems = new ConcurrentDictionary<RowCol, TileData>();
        }


        /// <summary>
        /// Returns the number of items which still need to be correlated.
        /// </summary>
        /// <returns></returns>
        public int GetNumberOfProcessingItemsHeld()
        {
            // Counts every tile still held, including ones already paired on some but not all
            // sides; under concurrent use it is only a momentary value.
            return this.dataItems.Count;
        }

        /// <summary>
        /// With multiple threads usage, other correlaions may be done as well.
        /// </summary>
        /// <param name="processingItem">Image tile data</param>
        /// <param name="column">Column of this tile</param>
        /// <param name="row">Row of this tile</param>
        public void AddCorrelationItem(IProcessingItem processingItem, int column, int row)
        {
            // If the cell is already held, TryAdd leaves the existing tile in place and does not
            // store the new one; the bool it returns is not checked. A newly added tile can be
            // paired by any thread's next GetNextCorrelationPair call.
            this.dataItems.TryAdd(new RowCol(row, column), new TileData(processingItem));
        }


        /// <summary>
        /// GetNextCorrelationPair is thread safe. But both threads may receive the same values. Thus this is okay
        /// if only read out is done, or we make calls otherwise thread safe, eg. by locking.
        /// </summary>
        /// <returns>Returns one item to process</returns>
        public CorrelationPair GetNextCorrelationPair()
        {
            RowCol neighbourKey;

            // Enumerating a ConcurrentDictionary while other threads add or remove entries is
            // allowed and does not throw. The loop may or may not see those changes, and its order
            // is unspecified, so which ready pair comes back first is not fixed.
            foreach (var tileData in this.dataItems)
            {
                // right neighbour
                if (TryGetRightCorrelationNeighbour(tileData.Key, out neighbourKey))
                {
                    // Null when the right tile has not been added yet, or when either side bit is
                    // already set by another thread; the scan then tries the bottom side and later
                    // tiles.
                    CorrelationPair resultPair = GetCorrelationPair(tileData, neighbourKey, Neighbour.Right);

                    if (resultPair != null) return resultPair;
                }


                // bottom neighbour
                if (TryGetBottomCorrelationNeighbour(tileData.Key, out neighbourKey))
                {
                    // The upper tile gets Bottom and the lower one Top. Only right and bottom are
                    // tried from each tile, so every adjacent pair is reached from its left or
                    // upper member.
                    CorrelationPair resultPair = GetCorrelationPair(tileData, neighbourKey, Neighbour.Bottom);

                    if (resultPair != null) return resultPair;
                }


                // check for lonesome tile
                if (IsLoneSomeTile(tileData.Key))
                {
                    // A lonesome tile never passes the two neighbour tests above, so it reaches
                    // here. Null means another thread removed it between the check and TryRemove.
                    CorrelationPair resultPair = GetLoneSomeTile(tileData.Key);
                    if (resultPair != null) return resultPair;
                }
            }


            // Null when nothing is ready at the moment, for example when every held tile still
            // waits for a neighbour that has not been added.
            return null;
        }


        /// <summary>
        /// GetAllItemUpToRow returns all items up to Row that have not been used for correlation
        /// with any neighbour. The returned items are removed from the internal list.
        /// </summary>
        /// <param name="row"></param>
        /// <returns>The items found, or null if there are none.</returns>
        public IList<Tuple<IProcessingItem, int, int>> GetAllItemsUpToRow(int row)
        {
            var keysToRemove = new List<RowCol>();

            // collect items to remove
            foreach (var item in this.dataItems)
            {
                // Picks tiles in rows 0 through row that have no side bit set. Tiles paired on any
                // side are left for GetNextCorrelationPair to finish and are never returned here.
                if (item.Key.Row <= row && !item.Value.HasBeenCorrelatedWithAnyNeighbour)
                {
                    keysToRemove.Add(item.Key);
                }
            }


            // now remove the keys
            TileData tileData;

            if (keysToRemove.Count > 0)
            {
                List<Tuple<IProcessingItem, int, int>> result = new List<Tuple<IProcessingItem, int, int>>();

                foreach (RowCol key in keysToRemove)
                {
                    // TryRemove fails when another thread took the tile after the scan; that key
                    // is then skipped.
                    if (this.dataItems.TryRemove(key, out tileData))
                    {
                        // Rechecked under the lock after removal because a pairing may have set a
                        // bit between the scan and TryRemove. Such a tile is put back so its
                        // remaining pairings can still happen; an unpaired one gets every side
                        // marked, so a worker that already holds it cannot pair it as well.
                        bool unpaired;
                        lock (this.lockTilesManipulation)
                        {
                            unpaired = !tileData.HasBeenCorrelatedWithAnyNeighbour;
                            if (unpaired) tileData.CorrelatedWithNeighbours = Neighbour.Top | Neighbour.Bottom | Neighbour.Left | Neighbour.Right;
                        }
                        if (unpaired)
                        {
                            result.Add(new Tuple<IProcessingItem, int, int>(tileData.GetDataItemNoAddRef(), key.Column, key.Row));
                        }
                        else
                        {
                            // oops, this item has been used for correlation in the meantime, put it back
                            this.dataItems.TryAdd(key, tileData);
                        }
                    }
                }

                // Null rather than an empty list, both when no key matched and when every match
                // was taken by another thread or put back.
                if (result.Count > 0) return result;
            }


            return null;
        }


        /// <summary>
        /// Returns all items yet left to process, even of those that have not been finally stitched with any other item.
        /// The items are removed from the internal list at the time how they are returned by this method.
        /// </summary>
        /// <returns></returns>
        public IList<Tuple<IProcessingItem, int, int>> GetAllItems()
        {
            // int.MaxValue as the bound lets every row pass the Row <= row test, so all
            // never-paired tiles are drained; tiles paired on some sides still stay.
            return GetAllItemsUpToRow(int.MaxValue);
        }


        /// <summary>
        /// GetLoneSomeTile returns a single tile, which does not have any neighbour to be stitched with.
        /// This tile is removed from the internal list of items.
        /// </summary>
        /// <param name="lonesomeTileCoord">The coordinates of this tile.</param>
        /// <returns>A CorrelationPair with the tile to process, and null for the template</returns>
        private CorrelationPair GetLoneSomeTile(RowCol lonesomeTileCoord)
        {
            TileData tileData;

            // Removing before building the pair means only one thread gets this tile: a concurrent
            // caller's TryRemove fails and that caller gets null.
            if (this.dataItems.TryRemove(lonesomeTileCoord, out tileData))
            {
                return new CorrelationPair(tileData.GetDataItemNoAddRef(), lonesomeTileCoord.Column, lonesomeTileCoord.Row);
            }

            return null;
        }


        /// <summary>
        /// Produces a correllation pair from the two given tile data. Both data items must
        /// be mutual neigbours.
        /// </summary>
        /// <param name="tileA">First tile - this key:value pair will not be removed from collection!</param>
        /// <param name="tileB">Second tile - this tile will be removed, if possible</param>
        /// <returns>A correlation pair to be be processed.</returns>
        private CorrelationPair GetCorrelationPair(KeyValuePair<RowCol, TileData> tileA, RowCol tileB, Neighbour neighbourHoodReleationShip)
        {
            // Only tileB is looked up, because tileA comes from the caller's enumeration. A
            // missing tileB means its tile has not been added yet or was already removed.
            bool setCorrelationResult;
            TileData tileDataB;

            // Try to access the second tile and mark both as used for correlation handling.

            if (!this.dataItems.TryGetValue(tileB, out tileDataB)) return null;


            // tileA is always the left or upper tile, so it gets the side facing B and B gets the
            // opposite side. Both bits must be clear for the pairing to go ahead.
            switch (neighbourHoodReleationShip)
            {
                case Neighbour.Bottom:
                    setCorrelationResult = TryMarkTilesForCorrelation(tileA.Value, Neighbour.Bottom, tileDataB, Neighbour.Top);
                    break;

                case Neighbour.Right:
                    setCorrelationResult = TryMarkTilesForCorrelation(tileA.Value, Neighbour.Right, tileDataB, Neighbour.Left);
                    break;

                // GetNextCorrelationPair only passes Right or Bottom; any other value throws.
                default:
                    throw new ArgumentException("Must not happen.");
            }



            // False means one of the two sides was already taken by another thread, so this call
            // yields no work.
            if (setCorrelationResult == false) return null;


            // Generate a correlation result from the found neighbours
            CorrelationPair result = new CorrelationPair(tileA.Value.GetDataItemNoAddRef(), tileA.Key.Column, tileA.Key.Row, tileDataB.GetDataItemNoAddRef(), tileB.Column, tileB.Row);


            // Remove tile data from queue, if the tile has been correlated with all of its neighbours
            RemoveIfIsDone(tileA.Key, tileA.Value);
            // Each tile is checked on its own. A corner tile with only right and bottom neighbours
            // leaves after its second pairing, while an inner tile stays until all four bits are
            // set. In the returned pair, Source is the left or upper tile and Template the right
            // or lower one.
            RemoveIfIsDone(tileB, tileDataB);

            return result;
        }


        /// <summary>
        /// This method will remove the tile data from internal queue, if the tile has correlation 
        /// with all of its neighbours.
        /// </summary>
        /// <param name="rowCol"></param>
        /// <param name="tileData"></param>
        private void RemoveIfIsDone(RowCol rowCol, TileData tileData)
        {
            // The required sides come from the checkerboard, not from which tiles were added, so a
            // tile whose set neighbour never arrives stays in the map.
            Neighbour allNeighbours = GetNeighboursToCorrelateWith(rowCol);

            // Exact equality: required Right|Bottom = 10 with done 10 removes the tile, while done
            // 8 keeps it.
            if (allNeighbours == tileData.CorrelatedWithNeighbours)
            {
                TileData discard;

                // Another thread may already have removed it; TryRemove then just returns false.
                this.dataItems.TryRemove(rowCol, out discard);
            }
        }


        /// <summary>
        /// For a given row col, this method will return all present top, bottom, left and right
        /// neighbours, with which the tile is to be correlated.
        /// </summary>
        /// <param name="rowCol"></param>
        /// <returns></returns>
        private Neighbour GetNeighboursToCorrelateWith(RowCol rowCol)
        {
            // Builds the set of sides whose cell lies on the board and is set. On a 3 x 3 board
            // with every cell set, (0,0) gives Right|Bottom = 10 and (1,1) gives 15.
            Neighbour result = 0;

            // Each bounds test runs before IsSet, so IsSet is never asked about a row or column
            // outside 0 to Count-1.
            if (rowCol.Column + 1 < this.checkerBoard.ColumnCount &&
                this.checkerBoard.IsSet(rowCol.Row, rowCol.Column + 1))
            {
                result |= Neighbour.Right;
            }

            if (rowCol.Column > 0 && this.checkerBoard.IsSet(rowCol.Row, rowCol.Column - 1))
            {
                result |= Neighbour.Left;
            }

            if (rowCol.Row + 1 < this.checkerBoard.RowCount &&
                this.checkerBoard.IsSet(rowCol.Row + 1, rowCol.Column))
            {
                result |= Neighbour.Bottom;
            }

            if (rowCol.Row > 0 &&
                this.checkerBoard.IsSet(rowCol.Row - 1, rowCol.Column))
            {
                result |= Neighbour.Top;
            }


            return result;
        }


        /// <summary>
        /// This method will mark tiles as being used for correlation to the specified neighbour.
        /// </summary>
        /// <param name="tileDataA"></param>
        /// <param name="usedWithNeighbourA"></param>
        /// <param name="tileDataB"></param>
        /// <param name="usedWithNeighbourB"></param>
        /// <returns></returns>
        private bool TryMarkTilesForCorrelation(TileData tileDataA, Neighbour usedWithNeighbourA,
                                                TileData tileDataB, Neighbour usedWithNeighbourB)
        {
            // One lock for all tiles makes the test and the update of two separate tiles happen as
            // a unit. Without it, two threads could both find the bits clear and hand out the same
            // pair twice.
            Monitor.Enter(this.lockTilesManipulation);


            // Snapshots of both tiles' bits; other lock holders cannot change them until Exit.
            Neighbour currentStateA = tileDataA.CorrelatedWithNeighbours;
            Neighbour currentStateB = tileDataB.CorrelatedWithNeighbours;


            if (!currentStateA.HasFlag(usedWithNeighbourA) && !currentStateB.HasFlag(usedWithNeighbourB))
            {
                // We should be the only one caring about these flags, but we may receive another pair of tiles
                // to correlate with in another thread. Thus, it may happen that tilesA or tileB are already
                // involved in the correlation process.

                currentStateA |= usedWithNeighbourA;
                currentStateB |= usedWithNeighbourB;

                // Both tiles are written before the lock is released, so no other caller of this
                // method sees only one of them marked.
                tileDataA.CorrelatedWithNeighbours = currentStateA;
                tileDataB.CorrelatedWithNeighbours = currentStateB;

                Monitor.Exit(this.lockTilesManipulation);

                return true;
            }

            Monitor.Exit(this.lockTilesManipulation);


            return false;
        }


        /// <summary>
        /// This method checks whether a given tile has either a left, right, bottom or top neighbour.
        /// </summary>
        /// <param name="tile">Tile to check</param>
        /// <returns>True if the tile has no neighbour</returns>
        private bool IsLoneSomeTile(RowCol tile)
        {
            // right neighbour set?
            int c = tile.Column;

            // Returns false at the first side whose cell lies on the board and is set. Only a tile
            // whose four adjacent cells are all clear or off the board is lonesome.
            if (c + 1 < checkerBoard.ColumnCount && checkerBoard.IsSet(tile.Row, c + 1)) return false;

            // left neighbour set?
            if (c > 0 && checkerBoard.IsSet(tile.Row, c - 1)) return false;


            // bottom neighbour set?
            int r = tile.Row;
            if (r + 1 < checkerBoard.RowCount && checkerBoard.IsSet(r + 1, tile.Column)) return false;

            // top neighbour set?
            if (r > 0 && checkerBoard.IsSet(r - 1, tile.Column)) return false;

            // Reached for a single-cell board, or for a set cell surrounded by clear cells.
            return true;
        }




        /// <summary>
        /// If the eight neighbourhood of *tile* has got a right neighbour, the method returns
        /// true, and the row and column components are copied to the output value *neighbour*.
        /// Neighbour is invalid, if there is no valid right neighbour.
        /// </summary>
        /// <param name="tile"></param>
        /// <param name="neighbour"></param>
        /// <returns></returns>
        private bool TryGetRightCorrelationNeighbour(RowCol tile, out RowCol neighbour)
        {
            // right neighbour set?
            int c = tile.Column;
            // A tile in the last column has no right cell. (-1,-1) fills the out value because C#
            // requires it to be assigned before returning.
            if (c + 1 >= checkerBoard.ColumnCount)
            {
                neighbour = new RowCol(-1, -1);
                return false;
            }


            // A set cell counts even if no tile for it has been added yet; GetCorrelationPair then
            // finds nothing and returns null.
            neighbour = new RowCol(tile.Row, tile.Column + 1);

            if (checkerBoard.IsSet(neighbour.Row, neighbour.Column)) return true;

            neighbour = new RowCol(-1, -1);
            return false;
        }


        /// <summary>
        /// If the eight neighbourhood of *tile* has got a bottom neighbour, the method returns
        /// true, and the row and column components are copied to the output value *neighbour*.
        /// Neighbour is invalid, if there is no valid bottom neighbour.
        /// </summary>
        /// <param name="tile"></param>
        /// <param name="neighbour"></param>
        /// <returns></returns>
        private bool TryGetBottomCorrelationNeighbour(RowCol tile, out RowCol neighbour)
        {
            // bottom neighbour set?
            int r = tile.Row;
            // A tile in the last row has no bottom cell; the out value gets the same (-1,-1)
            // filler.
            if (r + 1 >= checkerBoard.RowCount)
            {
                neighbour = new RowCol(-1, -1);
                return false;
            }


            // As with the right side, only the checkerboard is consulted here, not the map of
            // added tiles.
            neighbour = new RowCol(tile.Row + 1, tile.Column);

            if (checkerBoard.IsSet(neighbour.Row, neighbour.Column)) return true;

            neighbour = new RowCol(-1, -1);
            return false;
        }


        /// <summary>
        /// This class represents a pair of correlation items. Its has at least a Source property. It may also
        /// hold a Template. If a template is present, row and column are those of the corresponding 
        /// loweright tile in the overlap. If there is no template, the Source must be added to the main image
        /// as is (at row and column as reported).
        /// </summary>
        public class CorrelationPair
        {
            /// <summary>
            /// Source is the left or upper tile and Template its right or lower neighbour, as
            /// GetCorrelationPair builds them; a lonesome pair holds only Source.
            /// </summary>
            private IProcessingItem source;
            private int sourceRow;
            private int sourceColumn;

            private IProcessingItem template;
            private int templateRow;
            private int templateColumn;


            /// <summary>
            /// Parameters come column before row for each tile; callers here pass Key.Column and
            /// then Key.Row.
            /// </summary>
            public CorrelationPair(IProcessingItem source, int sourceColumn, int sourceRow, IProcessingItem template, int templateColumn, int templateRow)
            {
                this.source = source;
                this.template = template;

                this.sourceRow = sourceRow;
                this.sourceColumn = sourceColumn;

                this.templateRow = templateRow;
                this.templateColumn = templateColumn;

            }


            /// <summary>
            /// Lonesome form: the template is null and its row and column are -1.
            /// </summary>
            public CorrelationPair(IProcessingItem source, int sourceColumn, int sourceRow)
                : this(source, sourceColumn, sourceRow, null, -1, -1)
            {

            }


            public IProcessingItem Source
            {
                get { return source; }
            }

            public int SourceRow
            {
                get { return sourceRow; }
            }

            public int SourceColumn
            {
                get { return sourceColumn; }
            }

            public IProcessingItem Template
            {
                get { return template; }
            }

            public int TemplateRow
            {
                get { return templateRow; }
            }

            public int TemplateColumn
            {
                get { return templateColumn; }
            }

            public bool IsLoneSomeTile
            {
                // Decided by the null template alone, not by the -1 coordinates.
                get { return template == null; }
            }
        }
    }
}
