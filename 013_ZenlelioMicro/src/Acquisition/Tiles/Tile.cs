/*
 * One tile of a tile region's grid: its column and row, its centre on the stage (micrometres), its
 * place in the scan order (from 1, as the tile positions count) and the stage area it covers.
 */
using System.Windows;

namespace Zenlelio.Micro.Acquisition
{
    public class Tile
    {
        public Tile(int column, int row, double x, double y)
            : this(column, row, x, y, 0, 0, 0)
        {
        }

        public Tile(int column, int row, double x, double y, double width, double height, int scanIndex)
        {
            Column = column;
            Row = row;
            X = x;
            Y = y;
            ScanIndex = scanIndex;
            Rectangle = new Rect(x - (width * 0.5), y - (height * 0.5), width, height);
        }

        public int Column { get; private set; }

        public int Row { get; private set; }

        public double X { get; private set; }

        public double Y { get; private set; }

        /// <summary>
        /// The same as <see cref="Column"/> and <see cref="Row"/> (the stitching names them so).
        /// </summary>
        public int ColumnIndex
        {
            get { return Column; }
        }

        public int RowIndex
        {
            get { return Row; }
        }

        public int ScanIndex { get; private set; }

        /// <summary>
        /// The stage area of the tile: its top left corner and size (micrometres).
        /// </summary>
        public Rect Rectangle { get; private set; }

        /// <summary>
        /// The centre of the tile on the stage.
        /// </summary>
        public Point GetCenter()
        {
            return new Point(X, Y);
        }
    }
}
