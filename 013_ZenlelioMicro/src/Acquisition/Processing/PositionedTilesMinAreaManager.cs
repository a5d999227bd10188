/*
 * Tracks which tiles of a scan grid have been positioned and keeps a second map of the positioned
 * tiles that still border unpositioned scan tiles. checkerBoardBitArray marks which cells belong
 * to the scan, positionedTiles records every positioned cell, and positionedTilesPruned holds only
 * the positioned cells that have at least one unpositioned scan neighbour. Each SetPositionedTile
 * call updates both maps and then re-checks the four neighbours, so the pruned map stays correct
 * whatever order tiles arrive in. GetEnumeratorForPrunedPositionedTiles then yields the current
 * edge of the positioned area.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.Acquisition.Processing
{
    public class PositionedTilesMinAreaManager
    {
        private readonly CheckerBoardBitArray checkerBoardBitArray;
        private readonly CheckerBoardBitArray positionedTiles;
        private readonly CheckerBoardBitArray positionedTilesPruned;
        
        public PositionedTilesMinAreaManager(CheckerBoardBitArray checkerBoardBitArray)
        {
            this.checkerBoardBitArray = checkerBoardBitArray;
            // Both maps get the same size as the scan grid, so the same row and column index is
            // valid in all three arrays.
            this.positionedTiles = new CheckerBoardBitArray(checkerBoardBitArray.ColumnCount, checkerBoardBitArray.RowCount);
            this.positionedTilesPruned = new CheckerBoardBitArray(checkerBoardBitArray.ColumnCount, checkerBoardBitArray.RowCount);
        }

        public void SetPositionedTile(int row, int column)
        {
            this.positionedTiles.Set(row, column, true);
            // A tile gets a pruned bit only while some scan neighbour is unpositioned. For
            // example, in a one-row grid of three scan cells, positioning column 0 sets its pruned
            // bit because column 1 is still open.
            if (!CheckIfSurroundedByPositionedTiles(row, column))
                SetPruned(row, column, true);
            // Positioning this tile can complete a neighbour's surroundings. Continuing the
            // example, positioning column 1 marks column 1 as pruned and clears column 0.
            // Positioning column 2 then clears column 1, which leaves the pruned map empty.
            CheckTilesInNeighborhood(row, column);
        }

        public bool IsPositioned(int row, int column)
        {
            return this.positionedTiles.IsSet(row, column);
        }

        private void SetPruned(int row, int column, bool isSet)
        {
            this.positionedTilesPruned.Set(row, column, isSet);
        }

        private void CheckTilesInNeighborhood(int row, int column)
        {
            var rc = new RowCol(row, column);
            var rcAbove = rc.MoveUpOneRow();
            // Only neighbours that already carry a pruned bit are re-checked, because unpositioned
            // or fully surrounded tiles have nothing to clear.
            if (TestIfValid(rcAbove) && this.positionedTilesPruned.IsSet(rcAbove.Row, rcAbove.Column))
                CheckAndResetIfSurroundedByPositionedTiles(rcAbove);
            var rcBelow = rc.MoveDownOneRow();
            if (TestIfValid(rcBelow) && this.positionedTilesPruned.IsSet(rcBelow.Row, rcBelow.Column))
                CheckAndResetIfSurroundedByPositionedTiles(rcBelow);
            var rcLeft = rc.MoveLeftOneColumn();
            if (TestIfValid(rcLeft) && this.positionedTilesPruned.IsSet(rcLeft.Row, rcLeft.Column))
                CheckAndResetIfSurroundedByPositionedTiles(rcLeft);
            var rcRight = rc.MoveRightOneColumn();
            if (TestIfValid(rcRight) && this.positionedTilesPruned.IsSet(rcRight.Row, rcRight.Column))
                CheckAndResetIfSurroundedByPositionedTiles(rcRight);
        }

        private void CheckAndResetIfSurroundedByPositionedTiles(RowCol rc)
        {
            var isSet = CheckIfSurroundedByPositionedTiles(rc);
            if (isSet)
                SetPruned(rc.Row, rc.Column, false);
        }

        private bool CheckIfSurroundedByPositionedTiles(int row, int column)
        {
            var rc = new RowCol(row, column);
            return CheckIfSurroundedByPositionedTiles(rc);
        }

        /// <summary>
        /// Out-of-grid cells and cells not set in the scan map never block a tile. Only a scan cell
        /// that is not yet positioned makes this return false.
        /// </summary>
        private bool CheckIfSurroundedByPositionedTiles(RowCol rc)
        {
            var rcBelow = rc.MoveDownOneRow();
            if (TestIfValid(rcBelow) && this.checkerBoardBitArray.IsSet(rcBelow.Row, rcBelow.Column) && !this.positionedTiles.IsSet(rcBelow.Row, rcBelow.Column))
                return false;
            var rcAbove = rc.MoveUpOneRow();
            if (TestIfValid(rcAbove) && this.checkerBoardBitArray.IsSet(rcAbove.Row, rcAbove.Column) && !this.positionedTiles.IsSet(rcAbove.Row, rcAbove.Column))
                return false;
            var rcLeft = rc.MoveLeftOneColumn();
            if (TestIfValid(rcLeft) && this.checkerBoardBitArray.IsSet(rcLeft.Row, rcLeft.Column) && !this.positionedTiles.IsSet(rcLeft.Row, rcLeft.Column))
                return false;
            var rcRight = rc.MoveRightOneColumn();
            if (TestIfValid(rcRight) && this.checkerBoardBitArray.IsSet(rcRight.Row, rcRight.Column) && !this.positionedTiles.IsSet(rcRight.Row, rcRight.Column))
                return false;
            return true;
        }

        private bool TestIfValid(RowCol rc)
        {
            if (rc.Column >= 0 && rc.Column < this.checkerBoardBitArray.ColumnCount && rc.Row >= 0 && rc.Row < this.checkerBoardBitArray.RowCount)
                return true;
            return false;
        }

        /// <summary>
        /// Yields cells in row-major order. It is lazy, so it reflects the pruned map at the moment
        /// of enumeration, not the moment of the call.
        /// </summary>
        public IEnumerable<RowCol> GetEnumeratorForPrunedPositionedTiles()
        {
            for (var r = 0; r < this.positionedTilesPruned.RowCount; r++)
            {
                for (var c = 0; c < this.positionedTilesPruned.ColumnCount; c++)
                {
                    if (this.positionedTilesPruned.IsSet(r, c))
                        yield return new RowCol(r, c);
                }
            }
        }
    }
}
