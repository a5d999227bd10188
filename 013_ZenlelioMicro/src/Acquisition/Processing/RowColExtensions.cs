/*
 * Adds one-step moves on RowCol and a test for two cells sharing an edge, built from those moves;
 * the moves apply no bounds, so row 0 moved up becomes row -1.
 */
namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
    /// This class provides some convenience methods for easier
    /// handling of (row/column) accessors.
    /// </summary>
    internal static class RowColExtensions
    {
        public static RowCol MoveUpOneRow(this RowCol rowCol)
        {
            return new RowCol(rowCol.Row - 1, rowCol.Column);
        }


        public static RowCol MoveDownOneRow(this RowCol rowCol)
        {
            return new RowCol(rowCol.Row + 1, rowCol.Column);
        }


        public static RowCol MoveLeftOneColumn(this RowCol rowCol)
        {
            return new RowCol(rowCol.Row, rowCol.Column - 1);
        }


        public static RowCol MoveRightOneColumn(this RowCol rowCol)
        {
            return new RowCol(rowCol.Row, rowCol.Column + 1);
        }




        /// <summary>
        /// Terminology:
        /// Another is a direct eight-neighbour around rowCol, with at least one identical row or
        /// column component, but not identical with itself. (i.e. AreDirectNeighbors(a,a) is false.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public static bool AreDirectNeighbors(this RowCol rowCol, RowCol other)
        {
            // True only when other is exactly one step up, down, left or right. For (2,3), both
            // (2,4) and (1,3) give true, while the diagonal (3,4) and (2,3) itself give false.
            if (rowCol.MoveDownOneRow() == other ||
                rowCol.MoveUpOneRow() == other ||
                rowCol.MoveLeftOneColumn() == other ||
                rowCol.MoveRightOneColumn() == other) return true;

            return false;
        }


    }
}
