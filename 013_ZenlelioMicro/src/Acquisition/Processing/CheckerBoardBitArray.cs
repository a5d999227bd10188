/*
 * Records which tiles of a rectangular scan grid are occupied, one bit per cell, stored row by row
 * in a BitArray. Callers set and test cells by row and column and can ask about the four direct
 * neighbours of an occupied cell. They can find the first occupied cell in row-major order, or the
 * first one that has a neighbour. The grid converts to and from a text form where X marks an
 * occupied tile, and equality compares size and every cell.
 */
using System;
using System.Collections;
using System.Text;

namespace Zenlelio.Micro.Acquisition.Processing
{
    public class CheckerBoardBitArray
    {
        private readonly int rowCount;
        private readonly int columnCount;

        private readonly BitArray bitArray;

        /// <summary>
        /// The argument order is columns first, while every other method takes row before column.
        /// All cells start cleared.
        /// </summary>
        public CheckerBoardBitArray(int columnCount, int rowCount)
        {
            if (rowCount <= 0 || columnCount <= 0)
                throw new ArgumentException("rowCount and columnCount must be greater than 0.");
            this.rowCount = rowCount;
            this.columnCount = columnCount;
            bitArray = new BitArray(rowCount*columnCount, false);
        }

        public int RowCount
        {
            get { return rowCount; }
        }

        public int ColumnCount
        {
            get { return columnCount; }
        }

        /// <summary>
        /// Each line is one row, and the first line sets the width. A trailing empty or
        /// whitespace-only line is dropped, so text from ToInformalString round-trips: X. and .X,
        /// each followed by a newline, split into three parts and give width 2 and height 2.
        /// Shorter rows leave their missing cells clear, and longer rows are cut to the width. X, x
        /// or * mark set cells. Empty input gives height 0, and the constructor throws.
        /// </summary>
        public static CheckerBoardBitArray FromInformalString(string s)
        {
            string[] sr = s.Split(new[] {Environment.NewLine}, StringSplitOptions.None);

            int width = sr[0].Length;
            int height = sr.Length;

            if (string.IsNullOrWhiteSpace(sr[sr.Length - 1]))
                height--;

            var cbBitArray = new CheckerBoardBitArray(width, height);

            for (int row = 0; row < height; row++)
            {
                string srr = sr[row];
                
                for (int j = 0; j < Math.Min(width, srr.Length); j++)
                {
                    if (srr[j] == 'X' || srr[j] == 'x' || srr[j] == '*')
                        cbBitArray.Set(row, j, true);
                }
            }

            return cbBitArray;
        }

        public bool IsSet(int row, int column)
        {
            ThrowIfInvalidRowOrColumn(row,column);
            int index = RowColToIndex(row, column);
            return bitArray.Get(index);
        }

        public void Set(int row, int column, bool value)
        {
            ThrowIfInvalidRowOrColumn(row, column);
            int index = RowColToIndex(row, column);
            bitArray.Set(index, value);
        }

        /// <summary>
        /// Each direction test throws ArgumentException when the cell itself is not occupied, so
        /// call this only for set cells.
        /// </summary>
        public bool HasNeighbours(int row, int column)
        {
            if (HasNeighbourAtBottom(row, column) ||
                HasNeighbourAtTop(row, column) ||
                HasNeighbourToTheLeft(row, column) ||
                HasNeighbourToTheRight(row, column))
                return true;
            return false;
        }

        public bool HasNeighbourAtTop(int row, int column)
        {
            if (!IsSet(row, column))
                throw new ArgumentException(string.Format("There is no tile at Row={0} and Column={1}.",row,column));
            // A cell on the grid edge reports no neighbour beyond it instead of failing the bounds
            // check.
            if (row <= 0)
                return false;
            return IsSet(row - 1, column);
        }

        public bool HasNeighbourAtBottom(int row, int column)
        {
            if (!IsSet(row, column))
                throw new ArgumentException(string.Format("There is no tile at Row={0} and Column={1}.", row, column));
            if (row + 1 >= RowCount)
                return false;
            return IsSet(row + 1, column);
        }

        public bool HasNeighbourToTheLeft(int row, int column)
        {
            if (!IsSet(row, column))
                throw new ArgumentException(string.Format("There is no tile at Row={0} and Column={1}.", row, column));
            if (column <= 0)
                return false;
            return IsSet(row, column - 1);
        }

        public bool HasNeighbourToTheRight(int row, int column)
        {
            if (!IsSet(row, column))
                throw new ArgumentException(string.Format("There is no tile at Row={0} and Column={1}.", row, column));
            if (column + 1 >= ColumnCount)
                return false;
            return IsSet(row, column + 1);
        }

        /// <summary>
        /// Scans rows top to bottom and each row left to right, so a hit in an upper row wins. With
        /// no occupied cell, both outputs are -1.
        /// </summary>
        public bool GetTopLeftOccupiedTile(out int row, out int column)
        {
            for (int r = 0; r < RowCount; r++)
            {
                for (int c = 0; c < ColumnCount; c++)
                {
                    if (IsSet(r, c))
                    {
                        row = r;
                        column = c;
                        return true;
                    }
                }
            }
            row = column = -1;
            return false;
        }

        public bool GetTopLeftOccupiedTileWhichIsNotLonesome(out int row, out int column)
        {
            for (int r = 0; r < RowCount; r++)
            {
                for (int c = 0; c < ColumnCount; c++)
                {
                    // IsSet is tested first, so HasNeighbours, which throws on empty cells, only
                    // sees occupied ones.
                    if (IsSet(r, c) && HasNeighbours(r,c))
                    {
                        row = r;
                        column = c;
                        return true;
                    }
                }
            }
            row = column = -1;
            return false;
        }

        public string ToInformalString()
        {
            var sb = new StringBuilder();
            for (int row = 0; row < RowCount; row++)
            {
                for (int col = 0; col < ColumnCount; col++)
                {
                    // Every row, including the last, ends with Environment.NewLine, and
                    // FromInformalString drops the empty part this leaves.
                    sb.Append(IsSet(row, col) ? "X" : ".");
                }
                sb.Append(Environment.NewLine);
            }
            return sb.ToString();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            var cbb = obj as CheckerBoardBitArray;
            if (cbb == null)
                return false;
            else
                return Equals(cbb);
        }

        public bool Equals(CheckerBoardBitArray ba)
        {
            if (ba == null)
                return false;

            if (RowCount != ba.RowCount || ColumnCount != ba.ColumnCount)
                return false;

            for (int r = 0; r < RowCount; r++)
            {
                for (int c = 0; c < ColumnCount; c++)
                {
                    if (IsSet(r, c) != ba.IsSet(r, c))
                        return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Only the dimensions feed the hash. Equal grids always have equal dimensions, so this
            // stays consistent with Equals.
            return RowCount.GetHashCode() ^ ColumnCount.GetHashCode();
        }

        private int RowColToIndex(int row, int column)
        {
            // Row-major index: in a grid with 4 columns, row 2, column 1 maps to 2*4+1 = 9.
            return (row*ColumnCount) + column;
        }

        private void ThrowIfInvalidRowOrColumn(int row, int column)
        {
            // Neighbour checks hit this through IsSet before their edge tests, so an out-of-range
            // cell throws there too.
            if (row >= RowCount || column >= ColumnCount || row < 0 || column < 0)
                throw new ArgumentException("Illegal value for row or column passed in.");
        }
    }
}
